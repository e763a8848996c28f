/*
 * Keeps the shield points that soak up hits aimed at its own object and regrows them after a quiet
 * spell. OnAttacked lowers the hit's damage in place before it reaches health, Update counts idle
 * time and regenerates, and the idle time is saved with the shield for rewinds.
 */
using System;
using Messages;

namespace Common
{
    /// <summary>
    /// A shield that takes damage before health, unless the hit pierces shields. After
    /// shield_regen_time seconds without a hit it regenerates shield_regen per second up to the
    /// shield stat.
    /// </summary>
    public class ShieldComponent : Component
    {
        private GameObject gameObject;
        public float shield;
        /// <summary>
        /// Seconds since the last damaging hit that reached the shield; regeneration waits for this
        /// to reach shield_regen_time.
        /// </summary>
        private float idle;

        public ShieldComponent(GameObject gameObject, float shield)
        {
            this.gameObject = gameObject;
            this.shield = shield;
        }

        internal void OnAttacked(AttackContext context)
        {
            // Piercing hits return here, so they leave both the shield and the idle timer
            // unchanged.
            if (context.enemy != gameObject || context.hitParams.shield_piercing || shield <= 0)
            {
                return;
            }
            if (context.hitParams.damage > 0 || context.hitParams.magic_damage > 0)
            {
                idle = 0;
            }
            // Physical damage is absorbed before magic damage. For example, shield 30, damage 20
            // and magic 15 leave damage 0 and magic 5, with the shield at 0.
            float absorbed = Math.Min(shield, context.hitParams.damage);
            context.hitParams.damage -= absorbed;
            shield -= absorbed;
            absorbed = Math.Min(shield, context.hitParams.magic_damage);
            context.hitParams.magic_damage -= absorbed;
            shield -= absorbed;
        }

        public override void Update(float deltaTime)
        {
            var stats = gameObject.Stats;
            idle += deltaTime;
            if (shield < stats.shield && idle >= stats.shield_regen_time)
            {
                // For example, shield_regen 5 gives 0.2 per 0.04 s frame, capped at the shield
                // stat. A shield above the stat neither grows nor gets clamped.
                shield = Math.Min(stats.shield, shield + stats.shield_regen * deltaTime);
            }
        }

        public override void SetState(GameObjectState state)
        {
            shield = state.shield;
            idle = state.shieldIdle;
        }

        public override void GetState(GameObjectState state)
        {
            state.shield = shield;
            state.shieldIdle = idle;
        }
    }
}
