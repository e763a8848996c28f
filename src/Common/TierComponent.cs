using System;
using System.Collections.Generic;
using Messages;

namespace Common
{
    /// <summary>
    /// Moves an invoker through the battle's tiers as time passes: each new tier sets the minion
    /// spawner's tier and the mana reload multiplier.
    /// </summary>
    public class TierComponent : Component
    {
        private GameObject gameObject;
        private Simulation simulation;
        private List<Tier> tiers;
        private int tier;

        public TierComponent(GameObject gameObject, Simulation simulation, List<Tier> tiers)
        {
            this.gameObject = gameObject;
            this.simulation = simulation;
            this.tiers = tiers;
        }

        public int GetCurrentTier()
        {
            return tier;
        }

        /// <summary>
        /// Time until the given tier starts (negative once it has), and in tierRespawnTime the
        /// length of the wait for it since the tier before.
        /// </summary>
        public TimeSpan GetTierTimeLeft(int tierNum, out int tierRespawnTime)
        {
            tierNum = Math.Max(0, Math.Min(tiers.Count - 1, tierNum));
            int previous = tierNum > 0 ? tiers[tierNum - 1].time : 0;
            tierRespawnTime = tiers[tierNum].time - previous;
            return TimeSpan.FromSeconds(tiers[tierNum].time - simulation.GetFrame() * Simulation.FRAME_TIME);
        }

        public override void Start()
        {
            if (gameObject.ManaComponent != null)
            {
                gameObject.ManaComponent.SetReloadMultiplier(tiers[tier].manaReloadMultiplier);
            }
        }

        public override void Update(float deltaTime)
        {
            float elapsed = simulation.GetFrame() * Simulation.FRAME_TIME;
            while (tier + 1 < tiers.Count && elapsed >= tiers[tier + 1].time)
            {
                tier++;
                if (gameObject.MinionSpawnerComponent != null)
                {
                    gameObject.MinionSpawnerComponent.SetTier(tier);
                }
                if (gameObject.ManaComponent != null)
                {
                    gameObject.ManaComponent.SetReloadMultiplier(tiers[tier].manaReloadMultiplier);
                }
            }
        }

        internal Tier Tier
        {
            get { return tiers[tier]; }
        }

        public override void SetState(GameObjectState state)
        {
            tier = state.tier;
        }

        public override void GetState(GameObjectState state)
        {
            state.tier = tier;
        }
    }
}
