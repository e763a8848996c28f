/*
 * Moves a unit along the x axis of its lane each frame and tracks whether it is idle, walking,
 * shoved or riding a projectile. Update first applies the turn-around check, then gives precedence
 * to riding, then to an active shove, then to retreating. Only otherwise does it walk forward by
 * stats speed when nothing blocks it. The state, the retreat flag and shove progress are saved and
 * restored through GetState and SetState. Start must run before Update so the powerup and attack
 * components are cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Messages;
using UnityEngine;

namespace Common
{
	public class MoveComponent : Component
	{
		public enum State
		{
			Idle,
			Walking,
			Shoved,
			Riding
		}

		PowerupComponent powerup;
		AttackComponent attack;

		State state;
		public float wait;

		public void SetWait (float t)
		{
			wait = t;
		}

		public bool Walking {
			get {
				return state == State.Walking;
			}
		}

		public bool Retreating {
			get;
			private set;
		}

		/// <summary>
		/// The cost is per second, scaled by the frame length: a RETREAT_COST of 2 at a 0.05 s
		/// frame drains 0.1.
		/// </summary>
		internal static float GetRetreatCost (Simulation world, float deltaTime)
		{
			return world.globals.Get ("RETREAT_COST") * deltaTime;
		}

		GameObject gameObject;
		Simulation simulation;
		ShoveState shoveState;

		float colFactor = 0.95f; // Adjusted for unit collision.

		public MoveComponent (GameObject gameObject, Simulation simulation)
		{
			this.gameObject = gameObject;
			this.simulation = simulation;
		}

		public override void Start ()
		{
			powerup = gameObject.PowerupComponent;
			attack = gameObject.AttackComponent;
		}

		public override void Update (float deltaTime)
		{
			UnitStats stats = gameObject.Stats;

			CheckTurnAround (stats);

			// While riding, the unit does not move. It drops back to Idle once it has no
			// projectile component or no longer rides, and normal movement resumes only on the
			// following frame.
			if (state == State.Riding) {
				var projectileComponent = gameObject.ProjectileComponent;
				if (projectileComponent == null || projectileComponent.Riding == null)
					state = State.Idle;
				
				return;
			}

			if (shoveState != null) {
				UpdateShove (deltaTime);
			} else {
				bool canMove = true;

				// A power in progress blocks movement if it halts or if the attack component has
				// an enemy.
				if (powerup != null && powerup.Attacking) {
					canMove &= !powerup.CurrentPowerHalts && attack.Enemy == null;
				}

				if (gameObject.stunCooldown > 0) {
					canMove = false;
				}

				if (Retreating) {
					// If the invoker or its mana component is missing, or the drain fails, the
					// unit stays put this frame. When movement is blocked, control falls through
					// to the forward-walk code, which leaves the unit Idle.
					if (canMove && (powerup == null || !powerup.Halting)) {
						var invoker = simulation.GetObjectsByType (GameObjectType.Invoker, gameObject.team).Where (o => o.owner == gameObject.owner).FirstOrDefault ();
						if (invoker == null)
							return;
						
						ManaComponent mana = invoker.ManaComponent;
						if (mana == null)
							return;
						
						if (!mana.DrainMana (GetRetreatCost (simulation, deltaTime)))
							return;
						
						// Retreat ignores the sign of speed: Red units move toward negative x and
						// all others toward positive x. A step that would leave the range of plus
						// or minus half the lane length is dropped.
						float nextPosx = gameObject.posx - Math.Abs (stats.speed) * deltaTime * (gameObject.team != PlayerTeam.Red ? -1 : 1);
						float distance = simulation.globals.laneLength / 2;
						if (nextPosx >= -distance && nextPosx <= distance)
							gameObject.posx = nextPosx;
						return;
					}
				}

				canMove &= attack == null || !attack.HasEnemy;

				if (canMove) {
					var oldState = state;
					state = State.Idle;

					// The state before the reset to Idle is kept, so the Walking check below fires
					// OnViewWalk only when the unit was not already walking.
					float nextPosx = gameObject.posx + stats.speed * deltaTime;
					// A colliding step is not taken, and the state stays Idle.
					canMove = !GameUtils.MoveCollides (simulation, nextPosx, gameObject, colFactor);

					if (canMove) {
						gameObject.posx = nextPosx;

						state = State.Walking;

						if (oldState != State.Walking) {
							gameObject.DispatchEvent ("OnViewWalk");
						}
					}
				}
				if (!canMove) {
					state = State.Idle;
				}
			}
		}

		void CheckTurnAround (UnitStats stats)
		{
			// The turn-around line sits invokerOffset inside the lane end: with a laneLength of
			// 100 and an offset of 10, it is at x 40 for Red and x -40 for Blue. Crossing it while
			// moving outward adds the Internal-TurnAround modifier, and moving the other way while
			// inside it removes that modifier.
			var distance = simulation.globals.laneLength / 2 - simulation.globals.invokerOffset;
			if ((gameObject.team == PlayerTeam.Red && stats.speed > 0 && gameObject.posx > distance) || (gameObject.team == PlayerTeam.Blue && stats.speed < 0 && gameObject.posx < -distance)) {
				Logger.Log (string.Format ("[#{0}] Minion {1}({2}) went behind of enemy invoker and turned back.", 
					simulation.GetFrame(), stats.name, gameObject.gameObjectId), Logger.Level.Medium);
				var mod = new StatModifier ();
				mod.factor = -2;
				mod.field = "INTERNAL_MVT_SPEED";
				gameObject.AddModifiers (new[] { mod }, "Internal-TurnAround", true);
			} else if ((gameObject.team == PlayerTeam.Red && stats.speed < 0 && gameObject.posx < distance) || (gameObject.team == PlayerTeam.Blue && stats.speed > 0 && gameObject.posx > -distance)) {
				Logger.Log (string.Format ("[#{0}] Minion {1}({2}) went back ahead of enemy invoker and turned back.", 
					simulation.GetFrame(), stats.name, gameObject.gameObjectId), Logger.Level.Medium);
				gameObject.StatsComponent.RemoveModifiers ("Internal-TurnAround");
			}
		}

		#region StateMachine

		public override void SetState (GameObjectState state)
		{
			shoveState = state.moveState.shoveState != null ? state.moveState.shoveState.Copy () : null;
			this.state = state.moveState.state;
			this.Retreating = state.moveState.retreating;
		}

		public override void GetState (GameObjectState s)
		{
			s.moveState = new MoveComponentState ();
			s.moveState.state = state;
			s.moveState.retreating = Retreating;
			// Only time and speed are written, into a fresh ShoveState, so the snapshot does not
			// change as the live shove counts down.
			if (shoveState != null) {
				s.moveState.shoveState = new ShoveState ();
				s.moveState.shoveState.time = shoveState.time;
				s.moveState.shoveState.speed = shoveState.speed;
			}
		}

		#endregion

		public void Shove (float speed, float time, GameObject shover)
		{
			shoveState = new ShoveState ();
			shoveState.speed = speed;
			shoveState.time = time;

			state = State.Shoved;

			var args = new ViewEventArgs ();
			args.type = "OnViewShovedBegin";
			args.target = shover;
			// The reported end point assumes the whole shove runs unclipped: posx minus speed
			// times time, scaled by SpeedFactor.
			args.position = gameObject.posx - shoveState.speed * shoveState.time * GameUtils.SpeedFactor (gameObject);
			args.lane = gameObject.lane;
			args.parameters = new Dictionary<string, float> ();
			args.parameters ["speed"] = speed;
			args.parameters ["time"] = time;

			gameObject.DispatchEvent (args);
		}

		void UpdateShove (float deltaTime)
		{	
			float nextPosx = gameObject.posx - shoveState.speed * deltaTime * GameUtils.SpeedFactor (gameObject);

			// A step that would go out of bounds is skipped, but the shove timer still runs, so
			// the unit waits at the edge until time runs out.
			if (!GameUtils.OutOfBounds (simulation.globals, nextPosx, gameObject.Stats, colFactor)) {
				gameObject.posx = nextPosx;
			}

			shoveState.time -= deltaTime;

			if (shoveState.time <= 0) {
				shoveState = null;
				state = State.Idle;
				gameObject.DispatchEvent ("OnViewShovedEnd", gameObject);
			}
		}

		public void Retreat ()
		{
			// Repeated calls are ignored. Only an idle unit is switched to Walking here; other
			// states are left for Update.
			if (Retreating)
				return;
			
			Retreating = true;

			if (state == State.Idle) {
				state = State.Walking;
				gameObject.DispatchEvent ("OnViewWalk");
			}
		}

		public void CancelRetreat ()
		{
			if (!Retreating)
				return;
			
			Retreating = false;

			if (state == State.Walking) {
				state = State.Idle;
				gameObject.DispatchEvent ("OnViewIdle");
			}
		}


		internal void OnProjectileRiddenDeath (Projectile riding)
		{
			if (state == State.Riding && riding == null) {
				state = State.Idle;
			}
		}

		internal void StartRiding ()
		{
			state = State.Riding;
		}
	}
}
