/*
 * Keeps an object's health, stun timer and evasion timer. Update counts both timers down and
 * applies hp_regen as a heal or a burn through GameUtils.AttackUnit. Stun and Evade extend their
 * timers to the longer of the old and new times. A running evasion cancels one harmful attack in
 * OnAttacked, or one set of modifiers with at least one harmful entry in EvadeModifiers, and then
 * ends.
 */
using System;
using System.Collections.Generic;
using Messages;

namespace Common
{
    public class LivingComponent : Component
    {
        private GameObject gameObject;
        private Simulation simulation;
        public float health;
        public float evasionTime;
        public UnitType unitType;
        public float stunCooldown;

        public LivingComponent(GameObject gameObject, Simulation simulation, float health = 0, UnitType unitType = UnitType.None)
        {
            this.health = health;
            this.unitType = unitType;
            this.gameObject = gameObject;
            this.simulation = simulation;
        }

        public override void SetState(GameObjectState s)
        {
            health = s.livingState.health;
            stunCooldown = s.livingState.stunCooldown;
            evasionTime = s.livingState.evasionTime;
        }

        public override void GetState(GameObjectState s)
        {
            s.livingState = new LivingComponentState();
            s.livingState.health = health;
            s.livingState.stunCooldown = stunCooldown;
            s.livingState.evasionTime = evasionTime;
        }

        public override void Update(float deltaTime)
        {
            bool stunned = stunCooldown > 0;
            evasionTime = Math.Max(0, evasionTime - deltaTime);

            if (stunned)
            {
                stunCooldown = Math.Max(0, stunCooldown - deltaTime);

                // The stun-end view event fires only on the Update in which a running stun reaches
                // zero.
                if (stunCooldown <= 0)
                {
                    gameObject.DispatchEvent("OnViewStunnedEnd", gameObject);
                }
            }

            var stats = gameObject.Stats;
            // A negative hp_regen burns even at full health; a positive one heals only below max
            // hp, and the heal amount is not capped here.
            if (stats.hp_regen < 0 || (health < stats.hp && stats.hp_regen > 0))
            {
                var change = stats.hp_regen*deltaTime;
                
                Logger.Log(string.Format("[#{3}] Unit {0} {2} for {1} HP", gameObject.gameObjectId, change, change > 0 ? "regenerated" : "burns", simulation.GetFrame()));

                var hitParams = new HitParams();
                if (change > 0)
                {
                    hitParams.heal = change;
                }
                else
                {
                    hitParams.shield_piercing = false;
                    hitParams.damage = -change;
                }

                var attackContext = new AttackContext(null, gameObject, simulation, hitParams);

                GameUtils.AttackUnit(attackContext, true);
            }
        }

        /// <summary>
        /// Math.Max keeps a longer stun running. Example: with 2 seconds left, Stun(1) leaves 2,
        /// although the view event still reports time 1.
        /// </summary>
        public void Stun(float time, GameObject byWho, bool shove)
        {
            stunCooldown = Math.Max(stunCooldown, time);
            gameObject.Interrupt();
            gameObject.DispatchEvent(new ViewEventArgs
            {
                type = "OnViewStunnedBegin",
                target = byWho,
                parameters = new Dictionary<string, float>()
                {
                    { "shove", shove ? 1 : 0},
                    { "time", time},
                }
            });
        }

        /// <summary>
        /// Only acts when this object is the target, an evasion is running and the hit is harmful.
        /// It clears the harmful fields on the shared hitParams, so later handling of this context
        /// deals no damage, stun or shove speed; shove_amount is left unchanged.
        /// </summary>
        internal void OnAttacked(AttackContext context)
        {
            if (context.enemy != gameObject || evasionTime <= 0 || !IsHarmful(context))
            {
                return;
            }

            evasionTime = 0;
            DispatchEvasionEnd();

            context.hitParams.damage = 0;
            context.hitParams.magic_damage = 0;
            context.hitParams.stun_time = 0;
            context.hitParams.shove_speed = 0;

            Logger.Log(string.Format("{0}({1}) evaded a harmful attack", gameObject.Stats.name, gameObject.gameObjectId));
        }

        /// <summary>
        /// Returns true as soon as one modifier is harmful, using up the evasion; it is left to the
        /// caller what to do with the modifiers.
        /// </summary>
        internal bool EvadeModifiers(IEnumerable<StatModifier> modifiers)
        {
            if (evasionTime <= 0)
            {
                return false;
            }

            foreach (var p in modifiers)
            {
                if (!IsHarmful(p))
                {
                    continue;
                }
                
                evasionTime = 0;
                DispatchEvasionEnd();
                // The log shows the sum when it is positive, and otherwise the factor as a
                // percent.
                Logger.Log(string.Format("{0}({1}) evaded an attack with bad {2}", gameObject.Stats.name, gameObject.gameObjectId, p.sum > 0 ? "" + p.field + ":" + p.sum : "" + p.field + ":" + p.factor + "%"));
                return true;
            }

            return false;
        }

        private void DispatchEvasionEnd()
        {
            gameObject.DispatchEvent(new ViewEventArgs
            {
                type = "OnViewEvadeEnd"
            });
        }

        private bool IsHarmful(StatModifier mod)
        {
            bool worsened = mod.sum < 0 || mod.factor < 0;
            // For attack_speed, a lower value means faster attacks, so lowering it is a buff and
            // raising it is harmful. For every other field, lowering it is harmful.
            return mod.field == "attack_speed" ? !worsened : worsened;
        }

        /// <summary>
        /// Magic damage counts as harmful only when magic_resistance is below 1.
        /// </summary>
        private bool IsHarmful(AttackContext context)
        {
            return context.hitParams.damage > 0 ||
                   (context.hitParams.magic_damage > 0 && gameObject.Stats.magic_resistance < 1) ||
                   context.hitParams.stun_time > 0 ||
                   context.hitParams.shove_amount != 0 ||
                   (context.hitParams.shove_speed != 0);
        }

        internal void Evade(float time, GameObject byWho)
        {
            // Example: 0.5 seconds left and Evade(2) gives 2; Evade(0.3) keeps 0.5.
            evasionTime = Math.Max(evasionTime, time);
            Logger.Log(string.Format("{0}({1}) applied an evasion on {2}({3}) for {4}s", gameObject.Stats.name, gameObject.gameObjectId, byWho.Stats.name, byWho.gameObjectId, time));
            gameObject.DispatchEvent(new ViewEventArgs
            {
                type = "OnViewEvadeBegin",
                target = byWho,
                parameters = new Dictionary<string, float>()
                {
                    {"time", time},
                }
            });
        }
    }
}
