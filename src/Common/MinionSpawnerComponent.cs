/*
 * Keeps a per-player pool of minions that refills on a tier-dependent timer and releases the whole
 * pool at once. The pool is released either by the auto timer in Update or by Spawn(lane).
 * AddMinions is the one place the pool grows, capped at the tier's size, and the kill and loss
 * handlers feed it amounts read from simulation globals. The tier is looked up through tierNum on
 * every use, so SetTier changes the cap, step and timers at once.
 */
using Messages;
using System.Collections.Generic;

namespace Common
{
	public class MinionSpawnerComponent : Component
	{
		internal GameObjectFactory factory;

		Simulation simulation;
		List<Tier> tiers;
		int tierNum;
		internal UnitDescription minion;
		int playerId = -1;

		int lane;
		float autoCooldown;

		int poolAmount;
		float poolCooldown = 5;

		public MinionSpawnerComponent (Simulation simulation, UnitDescription minion, List<Tier> tiers, int playerId,
			PlayerTeam team, MinionSpawnInitialize init)
		{
			this.simulation = simulation;
			this.minion = minion;
			this.tiers = tiers;
			this.playerId = playerId;

			tierNum = 0;

			var tier = Tier;
			poolCooldown = tier.spawnMinionPoolCooldown;

			autoCooldown = init.startingAutoCooldown;
			poolAmount = init.startingPoolAmount;
			lane = init.startingLane;
		}

		public Tier Tier
		{
			get
			{
				return tiers [tierNum];
			}
		}

		public int PoolAmount
		{
			get
			{
				return poolAmount;
			}
		}

		public int PoolCap
		{
			get
			{
				return Tier.spawnMinionPoolSize;
			}
		}

		public float PoolCooldown
		{
			get
			{
				return poolCooldown;
			}
		}

		public override void Update (float deltaTime)
		{
			Tier tier = Tier;
			// The refill timer only runs while the pool is under its cap, so it pauses at a full
			// pool and resumes where it stopped. A cooldown of 0 fills the pool in one step, and a
			// negative cooldown never refills it.
			if (tier.spawnMinionPoolCooldown > 0 && poolAmount < tier.spawnMinionPoolSize) {
				poolCooldown -= deltaTime;
				if (poolCooldown <= 0) {
					poolCooldown = tier.spawnMinionPoolCooldown;
					AddMinions (tier.spawnMinionPoolStep);
				}
			} else if (tier.spawnMinionPoolCooldown == 0 && poolAmount < tier.spawnMinionPoolSize) {
				poolAmount = tier.spawnMinionPoolSize;
			}

			if (tier.spawnMinionAutoCooldown > 0) {
				autoCooldown -= deltaTime;
				if (autoCooldown <= 0) {
					// Spawn resets autoCooldown, so the next automatic release waits a full tier
					// auto cooldown.
					Spawn ();
				}
			}
		}

		void AddMinions (int amount)
		{
			// Only the upper bound is enforced: with a cap of 6 and a pool of 5, adding 2 gives 6.
			poolAmount += amount;
			if (poolAmount > Tier.spawnMinionPoolSize) {
				poolAmount = Tier.spawnMinionPoolSize;
			}
		}

		void Spawn ()
		{
			// Each pooled minion gets its index i. An empty pool spawns nothing but still resets
			// the auto timer.
			for (int i = 0; i < poolAmount; i++) {
				simulation.SpawnUnit (minion, factory, lane % 2, GameButton.ServerCreateMinion, playerId, i);
			}

			poolAmount = 0;
			autoCooldown = Tier.spawnMinionAutoCooldown;
		}

		#region StateMachine

		public override void SetState (GameObjectState s)
		{
			var state = s.minionSpawnerState;
			tierNum = state.tierNum;
			lane = state.lane;
			autoCooldown = state.autoCooldown;
			poolCooldown = state.poolCooldown;
			poolAmount = state.poolAmount;
		}

		public override void GetState (GameObjectState s)
		{
			s.minionSpawnerState = new MinionSpawnerState ();
			s.minionSpawnerState.tierNum = tierNum;
			s.minionSpawnerState.lane = lane;
			s.minionSpawnerState.autoCooldown = autoCooldown;
			s.minionSpawnerState.poolCooldown = poolCooldown;
			s.minionSpawnerState.poolAmount = poolAmount;
		}

		#endregion

		#region Public Methods

		public void SetTier (int tierNum)
		{
			// Time already spent on the refill carries over. An old cooldown of 5 with 2 left
			// means 3 elapsed, so a new cooldown of 8 leaves 5. If the new cooldown is shorter
			// than the elapsed time, the result is negative and the next Update refills, provided
			// the pool is under its cap.
			float elapsed = Tier.spawnMinionPoolCooldown - poolCooldown;
			this.tierNum = tierNum;
			var tier = Tier;
			poolCooldown = tier.spawnMinionPoolCooldown - elapsed;
		}

		internal void SetLane (int lane)
		{
			this.lane = lane;
		}

		internal void Spawn (int lane)
		{
			SetLane (lane);
			Spawn ();
		}

		/// <summary>
		/// I've lost a unit. Should I get unhappy about it?
		/// </summary>
		internal void OnDestroyOwnUnit (AttackContext context)
		{
			if (context.enemy.type != GameObjectType.Unit)
				return;

			var globals = context.simulation.globals;

			// The key depends on the current pool size: a pool of 3 looks up
			// MINIONS_ON_UNIT_LOSE_WITH_3 and falls back to the default key. The amount goes
			// through AddMinions, so it is capped.
			string onLoseUnitGlobal = string.Format ("MINIONS_ON_UNIT_LOSE_WITH_{0}", poolAmount);
			if (!globals.Has (onLoseUnitGlobal))
				onLoseUnitGlobal = "MINIONS_ON_UNIT_LOSE_DEFAULT";
			
			AddMinions ((int)globals.Get (onLoseUnitGlobal));
		}

		/// <summary>
		/// I've killed an enemy unit. Should I be happy giving them less minions?
		/// </summary>
		internal void OnDestroyEnemyUnit (AttackContext context)
		{
			if (context.enemy.type != GameObjectType.Unit)
				return;

			var globals = context.simulation.globals;

			string onDestroyUnitGlobal = string.Format ("MINIONS_ON_UNIT_DESTROY_WITH_{0}", poolAmount);
			if (!globals.Has (onDestroyUnitGlobal))
				onDestroyUnitGlobal = "MINIONS_ON_UNIT_DESTROY_DEFAULT";

			AddMinions ((int)globals.Get (onDestroyUnitGlobal));		}

		#endregion
	}
}
