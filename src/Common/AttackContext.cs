/*
 * Carries the data an attack needs from launch until it lands on a target. AttackDeployContext
 * gathers power id, influence, stat modifiers, hit parameters, power type and lane from a unit
 * power, a projectile config or a trap, and GameUtils.DeployAttack builds one AttackContext per
 * affected target from it. AttackContext holds attacker, enemy, hit parameters, element and the
 * round count of a fractioned attack. It can be flattened to an AttackContextState of object ids
 * and rebuilt against a Simulation.
 */
using System;
using System.Collections.Generic;
using Messages;
using UnityEngine;
using Random = UnityEngine.Random;
namespace Common
{
	public class AttackDeployContext
	{
		public Simulation simulation;
		public GameObject attacker;
		public string id;
		public Influence influence;
		public List<string> modifiers;
		public HitParams hitParams;
		public PowerType powerType;
		public int lane;

		public AttackDeployContext (Simulation simulation, GameObject attacker, UnitPower powerup, HitParams hitParams)
		{
			this.simulation = simulation;
			this.attacker = attacker;
			this.hitParams = hitParams;
			this.id = powerup.id;
			this.influence = powerup.influence;
			this.powerType = powerup.type;
			this.modifiers = powerup.parameters;
			this.lane = attacker.lane;
		}

		public AttackDeployContext (Simulation simulation, GameObject attacker, ProjectileConfig config, float posx)
		{
			this.simulation = simulation;
			this.attacker = attacker;
			this.id = config.powerId;
			this.influence = config.influence;
			this.modifiers = config.statModifiers;

			this.hitParams = CopyProtoUtils.Copy (config.hitParams);

			// When shoveToTarget is set, shove_amount becomes an offset from the attacker's
			// position, and shove_to_distance makes AttackUnit treat it as a target distance
			// rather than a duration; e.g. shoveTarget 30 with the attacker at 10 gives 20.
			if (config.shoveToTarget) {
				hitParams.shove_amount = config.shoveTarget - attacker.posx;
				hitParams.shove_to_distance = true;
				Logger.Log (string.Format ("[#{0}] Projectile has shoveToTarget={1} : impact at {2}, so shove_distance is {3}", simulation.GetFrame (), config.shoveTarget, config.ImpactPosition, hitParams.shove_amount), Logger.Level.Paranoid);
			}

			this.powerType = config.powerType;
			// The lane comes from the projectile's target lane, not the attacker's lane as in the
			// unit-power constructor.
			this.lane = config.targetLane;
		}

		public AttackDeployContext (GameObjectContainer.Trap trap)
		{
			simulation = trap.simulation;
			attacker = trap.attacker;
			this.id = trap.powerId;
			this.influence = trap.influence;
			this.modifiers = trap.statModifiers;
			this.hitParams = trap.hitParams;
			this.powerType = trap.powerType;
			this.lane = trap.lane;
		}
	}
    public class AttackContext
    {
        /// <summary>
        /// Base constructor; with no attacker the element falls back to None, so no elemental
        /// bonus can apply to an attacker-less hit.
        /// </summary>
        private AttackContext(GameObject attacker, GameObject enemy, Simulation simulation, HitParams hitParams, int currentRound = 0)
        {
            this.attacker = attacker;
            this.enemy = enemy;
            this.simulation = simulation;
            this.hitParams = hitParams;
            this.element = (attacker == null) ? Element.None : attacker.Stats.element;
            this.currentRound = currentRound;
        }

        /// <summary>
        /// Starts at round 0; AttackUnit increments currentRound before each hit.
        /// </summary>
        public AttackContext(GameObject attacker, GameObject enemy, Simulation simulation, HitParams hitParams)
            : this(attacker, enemy, simulation, hitParams, 0)
        {
        }
        
        /// <summary>
        /// AttackUnit uses this so each hit can scale and edit hitParams without touching the
        /// caller's context; hitParams goes through CopyProtoUtils.Copy while the attacker, enemy
        /// and simulation references are shared.
        /// </summary>
        public AttackContext(AttackContext other)
        {
            this.attacker = other.attacker;
            this.enemy = other.enemy;
            this.simulation = other.simulation;
            this.hitParams = CopyProtoUtils.Copy(other.hitParams);
			this.element = other.element;
            this.currentRound = other.currentRound;
        }

        /// <summary>
        /// Rebuilds a context from saved state, where a negative id means no object; the element is
        /// read from the attacker's current stats, not from the saved element.
        /// </summary>
        public AttackContext(AttackContextState state, Simulation world)
        {
			this.attacker = state.attackerId >= 0 ? world.GetObjectById (state.attackerId) : null;
			this.enemy = state.enemyId >= 0 ? world.GetObjectById (state.enemyId) : null;
			this.simulation = world;
            this.hitParams = state.hitParams;
			this.element = (attacker != null)? attacker.Stats.element : Element.None;
			this.currentRound = state.currentRound;
        }

        public GameObject attacker;
        public GameObject enemy;
        public Simulation simulation;
        public HitParams hitParams;
        public int currentRound;
        public Element element;

        /// <summary>
        /// Objects are stored as their gameObjectId, with -1 when absent, matching the negative-id
        /// check in the state constructor.
        /// </summary>
        internal AttackContextState GetState()
        {
			AttackContextState ret = new AttackContextState ();
			ret.attackerId = attacker != null? attacker.gameObjectId : -1;
			ret.enemyId = enemy != null? enemy.gameObjectId : -1;
			ret.hitParams = hitParams;
			ret.element = element;
			ret.currentRound = currentRound;
			return ret;
        }
    }
}
