/*
 * Decides when a unit's automatic power fires. The power's trigger string is a formula: named
 * terms are replaced with current values, then evaluated, and a result above zero deploys the
 * power through PowerupComponent.Charge and restarts the cooldown. Triggers that mention
 * "autoattack" are not checked in Update; AttackComponent calls OnAutoAttack when a basic attack
 * is about to start, and the power replaces that attack. OnAttack sets hit flags that the next
 * trigger check reads and clears.
 */
using System;
using System.Globalization;
using System.Linq;
using InGame.Utils;
using Messages;
using UnityEngine;

namespace Common
{
    public class AutomaticComponent : Component
    {
        /// <summary>
        /// attack and attacked record whether this object hit or was hit since the last
        /// TriggerConditionMeet, which clears both.
        /// </summary>
        private bool attack;
        private bool attacked;
        private GameObject gameObject;
        private Simulation simulation;
        private PowerupComponent powerupComponent;
        private AttackComponent attackComponent;
        private UnitPower automatic;
        private float cooldown;
        private bool deployOnAutoAttack;
        /// <summary>
        /// Time since neither the basic attack nor a powerup attack was running.
        /// </summary>
        private float timeSinceLastAttack;
        private MoveComponent moveComponent;
        private bool cooldownActive;
        /// <summary>
        /// Becomes true on the first Deploy; until then the term "once" in a trigger reads as 1.
        /// </summary>
        private bool once;

        public AutomaticComponent(GameObject gameObject, Simulation simulation, UnitPower automatic)
        {
            this.gameObject = gameObject;
            this.simulation = simulation;
            this.automatic = automatic;
            deployOnAutoAttack = automatic.trigger.ToLower().Contains("autoattack");
            // For autoattack triggers, the cooldown does not tick until the first OnAutoAttack
            // call switches it on.
            cooldownActive = !deployOnAutoAttack;
        }

        public override void Start()
        {
            powerupComponent = gameObject.PowerupComponent;
            attackComponent = gameObject.AttackComponent;
            moveComponent = gameObject.MoveComponent;
            cooldown = automatic.cooldown;
        }

        public override void Update(float deltaTime)
        {
            if (cooldownActive)
            {
                cooldown -= deltaTime;
            }
            // Update needs both the AttackComponent and the PowerupComponent, since they are used
            // here without null checks.
            if (!attackComponent.Attacking && !powerupComponent.Attacking)
            {
                timeSinceLastAttack += deltaTime;
            }
            else
            {
                timeSinceLastAttack = 0;
            }

            // The power fires only after the cooldown drops below zero. Example: a cooldown of 5
            // means about five seconds after Start or after the last Deploy.
            if (powerupComponent.Attacking || Retreating || cooldown >= 0 || deployOnAutoAttack)
            {
                return;
            }

            if (!TriggerConditionMeet(automatic.trigger))
            {
                return;
            }
           
            Deploy();
        }

        public void OnAttack(AttackContext context)
        {
            if (context.attacker == gameObject)
            {
                attack = true;
            }
            if (context.enemy == gameObject)
            {
                attacked = true;
            }
        }

        /// <summary>
        /// Returns true when the power was deployed, telling AttackComponent to skip its Charge.
        /// "autoattack" is replaced by 1, so a trigger such as autoattack*(enemyDistance&lt;3)
        /// depends only on the distance.
        /// </summary>
        public bool OnAutoAttack()
        {
            if (!deployOnAutoAttack)
            {
                return false;
            }

            cooldownActive = true;
            if (cooldown < 0 && !Retreating && TriggerConditionMeet(automatic.trigger.Replace("autoattack", "1")))
            {
                Deploy();
                return true;
            }

            return false;
        }

        private void Deploy()
        {
            powerupComponent.Charge(PowerType.Automatic);
            cooldown = automatic.cooldown;
            once = true;
        }

        /// <summary>
        /// Values are written with two decimals in the invariant culture, so the evaluator always
        /// sees '.' as the decimal mark. "onAttacked" is replaced before "onAttack" because the
        /// shorter name is a prefix of the longer one, which would otherwise leave a number
        /// followed by "ed". Each call also clears both hit flags.
        /// </summary>
        public bool TriggerConditionMeet(string trigger)
        {
            if (trigger.Contains("enemyDistance"))
            {
                trigger = trigger.Replace("enemyDistance", NearestEnemyDistance().ToString("0.00", CultureInfo.InvariantCulture));
            }
            if (trigger.Contains("timeSinceLastAttack"))
            {
                trigger = trigger.Replace("timeSinceLastAttack", timeSinceLastAttack.ToString("0.00", CultureInfo.InvariantCulture));
            }
            if (trigger.Contains("notEvading"))
            {
                // Reads 1 only when the object has a LivingComponent and no evasion is running.
                trigger = trigger.Replace("notEvading", gameObject.LivingComponent != null && gameObject.LivingComponent.evasionTime <= 0 ? "1" : "0");
            }
            if (trigger.Contains("once"))
            {
                trigger = trigger.Replace("once", once ? "0" : "1");
            }
            trigger = trigger.Replace("onAttacked", attacked ? "1" : "0");
            trigger = trigger.Replace("onAttack", attack ? "1" : "0");

            attack = false;
            attacked = false;
            return MathEvaluator.Evaluate(trigger) > 0;
        }

        private float NearestEnemyDistance()
        {
            var target = InfluenceHelper.FindClosestEnemy(simulation, automatic.influence, gameObject);
            // With no enemy found, the lane length is used, so distance conditions treat the
            // nearest enemy as being as far away as possible.
            return target == null ? simulation.globals.laneLength : Math.Abs(target.posx - gameObject.posx);
        }

        public override void SetState(Messages.GameObjectState state)
        {
            cooldown = state.automaticState.cooldown;
            timeSinceLastAttack = state.automaticState.timeSinceLastAttack;
            attacked = state.automaticState.attacked;
            attack = state.automaticState.attack;
            cooldownActive = state.automaticState.cooldownActive;
            once = state.automaticState.once;

        }

        public override void GetState(Messages.GameObjectState s)
        {
            s.automaticState = new AutomaticComponentState();
            s.automaticState.cooldown = cooldown;
            s.automaticState.timeSinceLastAttack = timeSinceLastAttack;
            s.automaticState.attacked = attacked;
            s.automaticState.attack = attack;
            s.automaticState.cooldownActive = cooldownActive;
            s.automaticState.once = once;
        }

        private bool Retreating
        {
            get { return moveComponent != null && moveComponent.Retreating; }
        }
    }
}
