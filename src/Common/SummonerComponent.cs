using System;
using System.Collections.Generic;
using System.Linq;
using Messages;

namespace Common
{
    /// <summary>
    /// An invoker's heroes: Unit1..Unit4 unlock at tiers 0..3, one of each may be on the field, and
    /// a hero that dies can only come back after its respawn cooldown.
    /// </summary>
    public class SummonerComponent : Component
    {
        private GameObject gameObject;
        private Simulation simulation;
        private List<UnitDescription> units;
        private float[] cooldowns = new float[(int)UnitType.Invoker];

        public int playerId;
        public string player_public_id;
        public GameObjectFactory factory;

        public SummonerComponent(GameObject gameObject, Simulation simulation, List<UnitDescription> units)
        {
            this.gameObject = gameObject;
            this.simulation = simulation;
            this.units = units;
        }

        public static bool CanSummon(int tier, UnitType unitType)
        {
            return unitType >= UnitType.Unit1 && unitType < UnitType.Invoker && (int)unitType <= tier;
        }

        public float GetCooldown(UnitType unitType)
        {
            return unitType >= UnitType.Unit1 && unitType < UnitType.Invoker ? cooldowns[(int)unitType] : 0f;
        }

        public bool HasCooldown(UnitType unitType)
        {
            return GetCooldown(unitType) > 0;
        }

        public override void Update(float deltaTime)
        {
            for (int i = 0; i < cooldowns.Length; i++)
            {
                cooldowns[i] = Math.Max(0, cooldowns[i] - deltaTime);
            }
        }

        /// <summary>
        /// Sends the hero of that type down the lane when its tier is open, it is not on cooldown
        /// and not already on the field; null otherwise.
        /// </summary>
        internal List<GameObject> Summon(UnitType unitType, int lane)
        {
            int tier = gameObject.TierComponent != null ? gameObject.TierComponent.GetCurrentTier() : (int)UnitType.Unit4;
            if (!CanSummon(tier, unitType) || HasCooldown(unitType) || (int)unitType >= units.Count ||
                simulation.GetObjectsByType(GameObjectType.Unit, gameObject.team).Any(o => o.unitType == unitType && o.owner == gameObject.owner))
            {
                return null;
            }
            return simulation.SpawnUnit(units[(int)unitType], factory, lane, GameButton.SpawnUnit, playerId, (int)unitType);
        }

        /// <summary>
        /// Starts the respawn cooldown of a dead hero: its tier_cooldowns entry for the current tier
        /// (the last one past the end), or UNIT_RESPAWN_COOLDOWN.
        /// </summary>
        internal void OnUnitDied(GameObject unit)
        {
            if (unit.unitType < UnitType.Unit1 || unit.unitType >= UnitType.Invoker)
            {
                return;
            }
            List<float> tierCooldowns = unit.StatsComponent.Original.tier_cooldowns;
            int tier = gameObject.TierComponent != null ? gameObject.TierComponent.GetCurrentTier() : 0;
            cooldowns[(int)unit.unitType] = tierCooldowns.Count > 0 ? tierCooldowns[Math.Min(tier, tierCooldowns.Count - 1)]
                : simulation.globals.Get("UNIT_RESPAWN_COOLDOWN");
        }

        public override void SetState(GameObjectState state)
        {
            cooldowns = state.summonerCooldowns.ToArray();
        }

        public override void GetState(GameObjectState state)
        {
            state.summonerCooldowns = cooldowns.ToList();
        }
    }
}
