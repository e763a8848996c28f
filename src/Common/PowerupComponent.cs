/*
 * Runs a unit's active and automatic powers as a frame-timed state machine. Charge moves Idle to
 * Charging, and Update deploys when the charge frame arrives, keeping whatever state the deploy
 * returns. Deploying waits for OnProjectileRiddenDeath, and Recovering ends in Idle or charges the
 * next link of the active chain. Targets are picked at charge time, kept as object ids and
 * resolved again at deploy. Active powers are paid from the mana of the invoker found in OnAdded,
 * or from its super charge when the unit is that invoker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Messages;
using UnityEngine;

namespace Common
{
	public class PowerupComponent : Component
	{
		public enum State
		{
			Idle,
			Charging,
			Recovering,
			Deploying
		}

		/// <summary>
		/// Entry 0 is for the active power and entry 1 for the automatic one; a missing power
		/// counts as halting.
		/// </summary>
		bool[] halting;

		public bool mustDieAfterPowerup;

		Simulation simulation;
		GameObject gameObject;
		GameObject invoker;
		UnitDescription unitDescription;
		PowerType currentPowerup;
		State state;
		int nextStateFrame;
		int nextCooldownFrame;
		int depth;
		List<int> targets = new List<int> ();

		internal int playerId;
		#region public API

		public PowerupComponent (GameObject gameObject, Simulation simulation, UnitDescription unitDescription, int playerId)
		{
			this.simulation = simulation;
			this.gameObject = gameObject;
			this.unitDescription = unitDescription;

			halting = new bool[2];
			halting [0] = unitDescription.active == null || Parameter.ParseBool (unitDescription.active.parameters, "halt", true);
			halting [1] = unitDescription.automatic == null || Parameter.ParseBool (unitDescription.automatic.parameters, "halt", true);

			this.playerId = playerId;
		}

		public override void OnAdded ()
		{
			if (invoker == null) {
				// Only the first call resolves the invoker: one on the same team whose summoner
				// playerId matches. It stays null if none does.
				invoker = simulation.GetObjectsByType (GameObjectType.Invoker, gameObject.team).Where (o => o.SummonerComponent.playerId == playerId).FirstOrDefault ();
			}
		}

		public bool CurrentPowerHalts
		{ 
			get
			{
				return halting [(int)currentPowerup - 1];
			}
		}

		public bool Halting {
			get {
				return Attacking && CurrentPowerHalts;
			}
		}

		public bool Attacking {
			get {
				// Recovering counts as attacking but not as launching.
				return state == State.Charging || state == State.Deploying || state == State.Recovering;
			}
		}

		public bool Launching {
			get {
				return state == State.Charging || state == State.Deploying;
			}
		}

		public bool Charging {
			get {
				return state == State.Charging;
			}
		}

		internal void OnProjectileRiddenDeath (Projectile riding)
		{
			if (state == State.Deploying && riding == null) {
				var power = GetPowerup (currentPowerup, depth);
				// Recovery is measured in whole frames, truncated: with a 0.25 s frame, 0.3 s of
				// recover lasts 1 frame.
				nextStateFrame = simulation.GetFrame () + (int)(power.recover / Simulation.FRAME_TIME);
				state = State.Recovering;
			}
		}

		internal bool Interrupt ()
		{
			// Any power in progress is dropped, depth goes back to 0, a pending death is carried
			// out, and true is returned. A unit that is not attacking returns false untouched.
			if (Attacking) {
				// Cancel power charge and restore the mana. Only the first power of an active cast
				// drained any (an automatic or chained power costs none), and the invoker's own
				// power drained super charge, which it takes only when idle and off cooldown.
				if (state == State.Charging && currentPowerup == PowerType.Active && depth == 0) {
					var power = GetPowerup (currentPowerup, depth);
					// Clearing the cooldown lets the refunded active be cast again at once.
					nextCooldownFrame = 0;
					state = State.Idle;
					if (gameObject == invoker)
						invoker.ManaComponent.IncreaseSuperCharge (power.cost);
					else
						invoker.ManaComponent.IncreaseMana (power.cost);
				}
				depth = 0;
				state = State.Idle;
				if (mustDieAfterPowerup) {
					Die ();
				}
				return true;
			}
			return false;
		}

		public override void Update (float deltaTime)
		{
			switch (state) {
			case State.Idle:
			// Deploying does not advance here; it lasts until OnProjectileRiddenDeath reports the
			// ridden projectile gone.
			case State.Deploying:
				break;
			case State.Charging:
				if (simulation.GetFrame () >= nextStateFrame) {
					var power = GetPowerup (currentPowerup, depth);
					// The recover frame is set now even if the returned state is Deploying. In
					// that state Update ignores it, and OnProjectileRiddenDeath sets it again.
					state = InternalDeploy (power);
					nextStateFrame = simulation.GetFrame () + (int)(power.recover / Simulation.FRAME_TIME);
				}
				break;
			case State.Recovering:
				if (simulation.GetFrame () >= nextStateFrame) {
					if (mustDieAfterPowerup) {
						Die ();
						break;
					}
					// Check Active Casting Chain
					var power = currentPowerup == PowerType.Active ? GetPowerup (currentPowerup, depth + 1) : null;
					if (power != null) {
						depth++;
						nextStateFrame = simulation.GetFrame () + (int)(power.charge / Simulation.FRAME_TIME);
						var affected = InternalCharge (power);
						DispatchChargeEvent (power, affected, PowerType.Active, depth);
					} else {
						depth = 0;
						state = State.Idle;
						gameObject.DispatchEvent ("OnViewAttackIdle");
					}
				}
				break;
			}
		}

		void Die ()
		{
			// The death runs through the unit-death path with no attacker, after the component is
			// reset to Idle and the flag is cleared.
			var hitParams = new HitParams ();
			var context = new AttackContext (null, gameObject, simulation, hitParams);
			depth = 0;
			state = State.Idle;
			mustDieAfterPowerup = false;
			GameUtils.OnUnitDied (context);
		}

		public void Charge (PowerType powerupType)
		{
			if (gameObject.stunCooldown > 0)
				return;
			
			// Charging an automatic power requires no checking
			if (state == State.Idle && powerupType == PowerType.Automatic) {
				Messages.UnitPower automatic = GetPowerup (powerupType);
				if (automatic == null)
					return;
				
				currentPowerup = powerupType;
				var affected = InternalCharge (GetPowerup (currentPowerup, depth));
				nextStateFrame = simulation.GetFrame () + (int)(automatic.charge / Simulation.FRAME_TIME);
				DispatchChargeEvent (automatic, affected, powerupType);
			}

			// CanDeployActive also lets an active power replace an automatic one still in
			// progress.
			if (powerupType == PowerType.Active && CanDeployActive ()) {
				Messages.UnitPower active = GetPowerup (powerupType);
				bool isSuperPowered = gameObject == invoker;
				ManaComponent invokerMana = invoker != null ? invoker.ManaComponent : null;
				if (active == null)
					return;
				var manaBefore = invokerMana != null ? (!isSuperPowered ? invokerMana.Mana : invokerMana.SuperCharge) : 0;
				// If powerup is more expensive than the current mana, mana will be used and if not possible the powerup won't activate.
				if (invokerMana != null && !(!isSuperPowered ? invokerMana.DrainMana (active.cost) : invokerMana.DrainSuperCharge (active.cost))) {
					Logger.Log (string.Format ("[#{0}] {5}({6}).{7} ({1}) Failed - {8} {2}/{3}", simulation.GetFrame (), 
						active.action, active.cost, manaBefore, invokerMana != null ? (!isSuperPowered ? invokerMana.Mana : invokerMana.SuperCharge) : 0, 
						gameObject.Stats.name, gameObject.gameObjectId, active.type, !isSuperPowered ? "mana" : "super charge"), Logger.Level.Medium);
					return;
				} else {
					currentPowerup = powerupType;
					var affected = InternalCharge (GetPowerup (currentPowerup, depth));
					nextStateFrame = simulation.GetFrame () + (int)(active.charge / Simulation.FRAME_TIME);
					// The cooldown runs from the cast, not the deploy: with a 0.25 s frame, a 3 s
					// cooldown cast on frame 100 ends at frame 112.
					nextCooldownFrame = simulation.GetFrame () + (int)(active.cooldown / Simulation.FRAME_TIME);
					DispatchChargeEvent (active, affected, powerupType);
					Logger.Log (string.Format ("[#{0}] {5}({6}).{7} ({1}) - {8} {2}/{3} -> {4}", simulation.GetFrame (), active.action,
						active.cost, manaBefore, invokerMana != null ? (!isSuperPowered ? invokerMana.Mana : invokerMana.SuperCharge) : 0, 
						gameObject.Stats.name, gameObject.gameObjectId, active.type, !isSuperPowered ? "mana" : "super charge"), Logger.Level.Medium);
				}
			}
		}

		public IEnumerable<GameObject> GetDeployTargets ()
		{
			return simulation.GetObjectByIds (targets);
		}

		public IEnumerable<GameObject> PredictDeployTargets (PowerType powerType, float posx, int lane, float speed, bool useProjectile = false)
		{
			Messages.UnitPower power = GetPowerup (powerType);

			if (power == null)
				return null;

			// The projectile influence is used only when requested and present; otherwise the
			// power's own influence is used.
			return InfluenceHelper.Affected (simulation, gameObject, gameObject.team, posx, lane, speed,
				!useProjectile || power.projectile_influence == null ? power.influence : power.projectile_influence);
		}

		void DispatchChargeEvent (Messages.UnitPower powerup, IEnumerable<GameObject> affected, PowerType powerType, int depth = 0)
		{
			var args = new ViewEventArgs ();
			args.type = "OnViewCharge";

			args.target = null;
			args.position = gameObject.posx;
			args.lane = gameObject.lane;

			args.parameters = new Dictionary<string, float> ();
			args.powerId = powerup.id;
			bool isElasticTarget = (powerup.influence.flags & InfluenceFlags.ElasticTarget) != 0;

			// Spawn and PlaceTrap aim the view at their computed destination. Other actions aim at
			// the first affected object and list every affected id as target0, target1 and so on.
			// With nothing affected, they aim influence.distance ahead, scaled by SpeedFactor.
			switch (powerup.action) {
			case ActionType.Spawn:
			case ActionType.PlaceTrap:
				var destination = DestinationUtils.CalculateDestination (simulation.globals,
					                  ContentParser.ParseDestinationParameters (powerup.parameters), gameObject);
				args.position = destination.posx;
				args.lane = destination.lane;
				break;
			default:
				if (affected.Any ()) {
					int affectedCount = affected.Count ();
					if (affectedCount > 0) {
						args.target = affected.FirstOrDefault ();
						args.position = args.target.posx;
						args.lane = args.target.lane;

						int i = 0;
						foreach (var target in affected) {
							args.parameters.Add ("target" + (i++), target.gameObjectId);
						}
					}
				} else {
					args.position = gameObject.posx + powerup.influence.distance * GameUtils.SpeedFactor (gameObject);
					args.lane = gameObject.lane;
				}
				break;
			}
			args.powerType = powerType;
			args.parameters.Add ("depth", depth);
			args.parameters.Add ("elasticTarget", (isElasticTarget ? 1 : 0));
			gameObject.DispatchEvent (args);
		}

		public bool CanDeployActive ()
		{
			// The active is ready once off cooldown, and only if the unit is idle or busy with an
			// automatic power.
			return simulation.GetFrame () >= nextCooldownFrame && (state == State.Idle || currentPowerup == PowerType.Automatic);
		}

		public float GetCooldown ()
		{
			// Remaining frames times frame length, never below 0: cooldown frame 120 at frame 100
			// with a 0.25 s frame gives 5 s.
			float cooldown = (nextCooldownFrame - simulation.GetFrame ()) * Simulation.FRAME_TIME;
			cooldown = Math.Max (0, cooldown);
			return cooldown;
		}

		public float GetCost ()
		{
			var power = GetPowerup (PowerType.Active);
			return power.cost;
		}
		#endregion

		IEnumerable<GameObject> InternalCharge (Messages.UnitPower powerup)
		{
			// Targets from any previous charge are dropped before the new ones are chosen.
			targets.Clear ();
			state = State.Charging;

			IEnumerable<GameObject> affected;
			switch (powerup.action) {
			case ActionType.GenericPowerup:
				affected = GenericPowerup.Charge (simulation, gameObject, powerup);
				break;
			case ActionType.Projectile:
				affected = ProjectilePowerup.Charge (simulation, gameObject, powerup);
				break;
			case ActionType.ModifyStats:
				affected = ModifyStatsPowerup.Charge (simulation, gameObject, powerup);
				break;
			case ActionType.Teleport:
				affected = TeleportPowerup.Charge (simulation, gameObject, powerup);
				break;
			case ActionType.Spawn:
				affected = SpawnPowerup.Charge (simulation, gameObject, powerup);
				break;
			case ActionType.PlaceTrap:
				affected = PlaceTrapPowerup.Charge (simulation, gameObject, powerup);
				break;
			// Unknown actions are charged as GenericPowerup, with a warning.
			default:
				Logger.LogWarning ("Powerup" + powerup.action + " charge not implemented - charging a GenericPowerup");
				affected = GenericPowerup.Charge (simulation, gameObject, powerup);
				break;
			}

			// Only ids are kept, so targets are looked up again at deploy time and can be saved by
			// GetState.
			targets.AddRange (affected.Select (o => o.gameObjectId));
			return affected;
		}

		State InternalDeploy (Messages.UnitPower powerup)
		{
			// This local shadows the targets field. Spawn and PlaceTrap deploys do not receive it.
			var targets = GetDeployTargets ();

			var nextState = state;

			switch (powerup.action) {
			case ActionType.GenericPowerup:
				nextState = GenericPowerup.Deploy (simulation, gameObject, powerup, targets, depth);
				break;
			case ActionType.Projectile:
				nextState = ProjectilePowerup.Deploy (simulation, gameObject, powerup, targets, depth);
				break;
			case ActionType.ModifyStats:
				nextState = ModifyStatsPowerup.Deploy (simulation, gameObject, powerup, targets, depth);
				break;
			case ActionType.Teleport:
				nextState = TeleportPowerup.Deploy (simulation, gameObject, powerup, targets, playerId, depth);
				break;
			case ActionType.Spawn:
				nextState = SpawnPowerup.Deploy (simulation, gameObject, powerup, playerId, depth);
				break;
			case ActionType.PlaceTrap:
				nextState = PlaceTrapPowerup.Deploy (simulation, gameObject, powerup, depth);
				break;
			default:
				Logger.LogWarning ("Powerup" + powerup.action + " deploy not implemented - deploying a GenericPowerup");
				nextState = GenericPowerup.Deploy (simulation, gameObject, powerup, targets, depth);
				break;
			}

			this.targets.Clear ();
			return nextState;
		}

		#region StateMachine

		public override void SetState (GameObjectState s)
		{
			currentPowerup = s.powerupState.currentPowerup;
			state = s.powerupState.state;
			depth = s.powerupState.depth;
			nextStateFrame = s.powerupState.nextStateFrame;
			nextCooldownFrame = s.powerupState.nextCooldownFrame;
			mustDieAfterPowerup = s.powerupState.mustDieAfterPowerup;
			// The list is copied, so the saved state keeps the targets it had.
			targets = new List<int> (s.powerupState.targets);
			playerId = s.powerupState.playerId;
		}

		public override void GetState (GameObjectState s)
		{
			s.powerupState = new PowerupComponentState ();
			s.powerupState.currentPowerup = currentPowerup;
			s.powerupState.state = state;
			s.powerupState.playerId = playerId;
			s.powerupState.depth = depth;
			s.powerupState.nextCooldownFrame = nextCooldownFrame;
			s.powerupState.nextStateFrame = nextStateFrame;
			s.powerupState.mustDieAfterPowerup = mustDieAfterPowerup;
			s.powerupState.targets = new List<int> (targets);
		}

		#endregion

		Messages.UnitPower GetPowerup (PowerType powerupType, int seekDepth = 0)
		{
			switch (powerupType) {
			case PowerType.Active:
				Messages.UnitPower current = unitDescription.active;
				// Follows chainPower seekDepth times, so depth 2 gives
				// active.chainPower.chainPower, or null when the chain is shorter. The automatic
				// power ignores seekDepth.
				for (; seekDepth > 0 && current != null; current = current.chainPower, seekDepth--)
					;
				return current;
			case PowerType.Automatic:
				return unitDescription.automatic;
			}
			return null;
		}

		public Messages.UnitPower GetActivePowerup ()
		{
			return GetPowerup (PowerType.Active);
		}

		public PowerType CurrentPowerup {
			get {
				return currentPowerup;
			}
		}

		internal void OnAttacked (AttackContext context)
		{
			// A deploying unit cannot be shoved or stunned, while the damage in the hit is left
			// alone.
			if (state == State.Deploying) {
				context.hitParams.shove_speed = 0;
				context.hitParams.shove_amount = 0;
				context.hitParams.shove_to_distance = false;
				context.hitParams.stun_time = 0;
			}
		}

		#region InvokerAI helpers

		internal bool HasTargets ()
		{
			var active = GetActivePowerup ();
			// PlaceTrap predicts targets at its destination; every other action predicts at the
			// unit's own position, lane and speed.
			return active.action != ActionType.PlaceTrap ? PredictDeployTargets (PowerType.Active, gameObject.posx, gameObject.lane, gameObject.Stats.speed).Any ()
				: PredictDeployTargetsDestination (active);
		}

		bool PredictDeployTargetsDestination (Messages.UnitPower power) 
		{
			var destination = DestinationUtils.CalculateDestination (simulation.globals,
				ContentParser.ParseDestinationParameters (power.parameters), gameObject);

			return PredictDeployTargets (PowerType.Active, destination.posx, 
				destination.lane, gameObject.Stats.speed).Any ();
		}

		#endregion
	}
}
