/*
 * Runs a unit's basic attack as a timed state machine. Each Update first keeps or picks a target,
 * then counts down one cooldown whose meaning depends on the state: the charge time in Charging or
 * Continuous, the recover time in Recovering, and the rest of the attack_speed cycle in Idle. A
 * stun or a running powerup attack drops the attack back to Idle. When a charge ends, the hit goes
 * out as a projectile, a single melee hit or an area hit, and the unit recovers before idling
 * again. GetState, SetState and PostLoad save the timer, state and target id, and resolve that id
 * back to an object after loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InGame.Utils;
using UnityEngine;


namespace Common
{
    public class AttackComponent : Component
    {
        /// <summary>
        /// Idle waits out the gap left in the cycle, Charging winds up to one hit, Recovering waits
        /// after it, and Continuous deals a small hit every Update for the charge time.
        /// </summary>
        public enum State
        {
            Idle,
            Charging,
            Recovering,
            Continuous
        }

        /// <summary>
        /// Set in Start and true only when the stats carry an areaAttack with a radius above zero;
        /// it makes MeleeAttack hit an area instead of one target.
        /// </summary>
        private bool haveAreaAttack;
        private GameObject gameObject;
        private Simulation simulation;
        private GameObject enemy;
        /// <summary>
        /// Time left in the current phase, lowered by deltaTime each Update. It can go well below
        /// zero: in Idle with no enemy it keeps counting down, so the next Charge starts on the
        /// first Update that has an enemy.
        /// </summary>
        private float cooldown;
        private State state = State.Idle;
        /// <summary>
        /// -1 means no target. FindEnemy keeps it in step with enemy, and SetState fills it so that
        /// PostLoad can turn it back into an object.
        /// </summary>
        private int enemyID = -1;
        private PowerupComponent powerup;
        private MoveComponent move;
        private AutomaticComponent automatic;

        /// <summary>
        /// The attack_speed in force when the current phase's cooldown was set;
        /// OnChangedAttackSpeed compares against it to rescale the time left.
        /// </summary>
        private float previousAttackSpeed;

        public AttackComponent(GameObject gameObject, Simulation world)
        {
            this.gameObject = gameObject;
            this.simulation = world;
        }

        /// <summary>
        /// True in Charging, Recovering and Continuous, so the recovery after a hit also counts as
        /// attacking; AutomaticComponent uses this to reset its idle timer.
        /// </summary>
        public bool Attacking
        {
            get
            {
                return state != State.Idle;
            }
        }

        public GameObject Enemy
        {
            get { return enemy; }
        }

        public bool HasEnemy
        {
            get { return Enemy != null; }
        }

        /// <summary>
        /// Caches the sibling components once, so it has to run before Update; powerup, move and
        /// automatic stay null on objects without them, and the code below checks for that.
        /// </summary>
        public override void Start()
        {
            var stats = gameObject.Stats;
            haveAreaAttack = stats.areaAttack != null && stats.areaAttack.radius > 0f;
            previousAttackSpeed = stats.attack_speed;
            powerup = gameObject.PowerupComponent;
            move = gameObject.MoveComponent;
            automatic = gameObject.AutomaticComponent;
        }

        public override void GetState(Messages.GameObjectState s)
        {
            s.attackState = new Messages.AttackComponentState();
            s.attackState.cooldown = cooldown;
            s.attackState.previousAttackSpeed = previousAttackSpeed;
            s.attackState.state = state;
            // A dead target (health at or below zero) is saved as -1, so a restored unit starts
            // without it.
            s.attackState.enemyID = enemy == null || enemy.health <= 0 ? -1 : enemy.gameObjectId;
        }

        public override void SetState(Messages.GameObjectState s)
        {
            cooldown = s.attackState.cooldown;
            state = s.attackState.state;
            enemyID = s.attackState.enemyID;
            previousAttackSpeed = s.attackState.previousAttackSpeed;
        }

        /// <summary>
        /// Runs after SetState. Turns the saved id into an object through the simulation, and
        /// resets the id to -1 when no object is found.
        /// </summary>
        public override void PostLoad()
        {
            enemy = simulation.GetObjectById(enemyID);
            if (enemy == null)
            {
                enemyID = -1;
            }
        }

        /// <summary>
        /// Keeps the same share of the current phase left after attack_speed changes. Example in
        /// Charging with charge 0.5: if the factor drops from 1 to 0.5, the totals are 0.5 and
        /// 0.25, and 0.2 seconds left becomes 0.2*0.25/0.5 = 0.1.
        /// </summary>
        public void OnChangedAttackSpeed()
        {
            var oldFactor = GameUtils.GetAttackSpeedFactor(gameObject, previousAttackSpeed);
            var newFactor = GameUtils.GetAttackSpeedFactor(gameObject);
            float oldTotal, newTotal;

            Messages.UnitStats stats = gameObject.Stats;
            switch (state)
            {
                case State.Charging:
                    oldTotal = stats.charge*oldFactor;
                    newTotal = stats.charge*newFactor;
                    break;
                case State.Recovering:
                    oldTotal = stats.recover*oldFactor;
                    newTotal = stats.recover*newFactor;
                    break;
                // Idle and Continuous both scale by the idle gap, attack_speed minus charge minus
                // recover. Example: with charge 0.5 and recover 0.5, a change from 2 to 1.5 turns
                // a gap of 1 into 0.5, so 0.6 seconds left becomes 0.3.
                default: // State.Idle etc.
                    oldTotal = previousAttackSpeed - stats.charge - stats.recover;
                    newTotal = stats.attack_speed - stats.charge - stats.recover;
                    break;
            }
            // If oldTotal is zero, for example when charge plus recover equals the old
            // attack_speed while idle, the old phase had no length and the cooldown is kept.
            if (oldTotal != 0)
            {
                cooldown = (cooldown*newTotal)/oldTotal;
            }
        }

        public override void Update(float deltaTime)
        {
            // Runs before the stun check, so the target is still tracked while the unit cannot
            // attack.
            FindEnemy();

            // While stunned or while a powerup attack runs, the attack is aborted and the return
            // skips the cooldown decrement, so the idle wait is paused rather than used up.
            if (gameObject.stunCooldown > 0 || (powerup != null && powerup.Attacking))
            {
                AbortAttack();
                return;
            }

            var stats = gameObject.Stats;

            // Each transition below assigns a fresh cooldown rather than adding to it, so any time
            // that overshoots below zero in this frame is dropped.
            cooldown -= deltaTime;
            switch (state)
            {
                case State.Idle:
                    if (enemy != null && cooldown <= 0)
                    {
                        // When OnAutoAttack returns true, the automatic power is used in place of
                        // this basic attack and Charge is skipped.
                        if (automatic == null || !automatic.OnAutoAttack())
                        {
                            Charge();
                        }
                    }
                    break;
                // AbortAttack sets Idle, yet if the time is also up in the same Update, the block
                // below still moves the state to Recovering.
                case State.Continuous:
                    if (enemy != null)
                    {
                        ContinuousDamage();
                    }
                    else
                    {
                        AbortAttack();
                    }
                    // When its time is up, a continuous attack moves to Recovering for the recover
                    // time.
                    if (cooldown <= 0)
                    {
                        state = State.Recovering;
                        previousAttackSpeed = stats.attack_speed;
                        cooldown = stats.recover * GameUtils.GetAttackSpeedFactor(gameObject);
                    }
                    break;
                case State.Charging:
                    // The recover time is set before the attack is made. If the enemy is gone,
                    // AbortAttack goes to Idle, and the Idle wait is then that recover time rather
                    // than the usual gap.
                    if (cooldown <= 0)
                    {
                        previousAttackSpeed = stats.attack_speed;
                        cooldown = stats.recover * GameUtils.GetAttackSpeedFactor(gameObject);
                        if (enemy != null)
                        {
                            PerformAttack();
                        }
                        else
                        {
                            AbortAttack();
                        }
                    }
                    break;
                case State.Recovering:
                    if (cooldown <= 0)
                    {
                        // The idle gap makes charge, recover and gap add up to attack_speed when
                        // the speed factor is 1. Example: attack_speed 1.5, charge 0.3 and recover
                        // 0.4 leave a gap of 0.8.
                        state = State.Idle;
                        previousAttackSpeed = stats.attack_speed;
                        cooldown = stats.attack_speed - stats.charge - stats.recover;
                        gameObject.DispatchEvent("OnViewAttackIdle");
                    }
                    break;
            }
        }

        /// <summary>
        /// Leaves the cooldown as it is. The view event fires only when leaving a non-idle state,
        /// so aborting on every stunned Update sends it once.
        /// </summary>
        public void AbortAttack()
        {
            var oldState = state;
            state = State.Idle;
            if (oldState != State.Idle)
            {
                gameObject.DispatchEvent("OnViewAttackIdle");
            }
        }

        /// <summary>
        /// While walking, the reach shrinks by hysteresis. Example: with range 5 and hysteresis
        /// 0.5, a walking unit takes targets within 4.5, and once it stops it keeps them up to 5.
        /// </summary>
        private float MoveRange(Messages.UnitStats stats)
        {
            return move == null || !move.Walking ? stats.range : stats.range - stats.hysteresis;
        }

        /// <summary>
        /// Called only when enemy is not null. Either branch leaves the state as Recovering, with
        /// the cooldown already set by the caller.
        /// </summary>
        private void PerformAttack()
        {
            var stats = gameObject.Stats;
            if (stats.projectile_params != null)
            {
                ProjectileAttack();
            }
            else
            {
                MeleeAttack();
            }

            state = State.Recovering;
        }

        private void MeleeAttack()
        {
            var stats = gameObject.Stats;
            if (haveAreaAttack)
            {
                AreaAttack(enemy.posx);
            }
            else
            {
                // The hit parameters are copied so that writing damage does not change the shared
                // stats.
                var hitParams = stats.hitParams.Copy();
                // Damage per hit is attack_speed times dps, so the damage per second stays the
                // same at any speed. Example: dps 10 and attack_speed 1.5 give 15 per hit.
                var factor = stats.attack_speed;
                hitParams.damage = factor*stats.dps;
                hitParams.magic_damage = factor*stats.magic_dps;

                var attackContext = new AttackContext(gameObject, enemy, simulation, hitParams);

                GameUtils.AttackUnit(attackContext, true);
            }

            // Dispatched for both the area and the single-target case, using the main enemy's
            // position and lane.
            gameObject.DispatchEvent(new ViewEventArgs()
            {
                type = "OnViewAttack",
                target = enemy,
                position = enemy.posx,
                lane = enemy.lane
            });

            var deployArgs = new ViewEventArgs()
            {
                type = "OnViewDeploy",
                position = gameObject.posx,
                target = gameObject,
                lane = gameObject.lane
            };
            deployArgs.parameters = new Dictionary<string, float>()
            {
                { "elasticTarget", 0 },
            };
            gameObject.DispatchEvent(deployArgs);
        }

	
        /// <summary>
        /// Builds a fresh projectile config from copies of the stats, with damage per hit worked
        /// out as in MeleeAttack, and hands it to the object's ProjectileComponent, which has to
        /// exist when projectile_params is set.
        /// </summary>
        private void ProjectileAttack()
        {
            var stats = gameObject.Stats;
            var projectileConfig = new ProjectileConfig();
            projectileConfig.parameters = stats.projectile_params.Copy();
            projectileConfig.hitParams = stats.hitParams.Copy();
            var factor = stats.attack_speed;
            projectileConfig.hitParams.damage = factor * stats.dps;
            projectileConfig.hitParams.magic_damage = factor * stats.magic_dps;
            projectileConfig.powerId = stats.name;

            projectileConfig.statModifiers = stats.statModifiers;
            projectileConfig.influence = new Messages.Influence() 
            { 
                id = stats.name + "Proj", 
                side = InfluenceSide.Enemy, 
                type = stats.areaAttack == null ? InfluenceType.Single : InfluenceType.Area, 
                units = GameObjectType.All 
            };


            // With shove_to_distance, the shove goes to a fixed point: the attacker's posx plus
            // shove_amount scaled by GameUtils.SpeedFactor for this object.
            if (projectileConfig.hitParams.shove_to_distance)
            {
                projectileConfig.shoveToTarget = true;
                projectileConfig.shoveTarget = gameObject.posx + GameUtils.SpeedFactor(gameObject) * projectileConfig.hitParams.shove_amount;
            }
            else
            {
                projectileConfig.shoveToTarget = false;
            }

            // This block sets the influence type and radius that the projectile actually uses: the
            // area radius for area attacks, and 1 for single targets.
            if (stats.areaAttack != null)
            {
                projectileConfig.influence.type = InfluenceType.Area;
                projectileConfig.influence.radius = stats.areaAttack.radius;
            }
            else
            {
                projectileConfig.influence.type = InfluenceType.Single;
                projectileConfig.influence.radius = 1;
            }
            
            gameObject.ProjectileComponent.Attack(enemy, PowerType.None, projectileConfig, 0, true);
        }

        /// <summary>
        /// Victims are sorted by distance from the attacker, not from center. The nearest takes
        /// `first` percent and each of the others takes `others` percent of the damage, which is
        /// truncated to int before the percentage is applied. Example: attack_speed 1, dps 40,
        /// first 100 and others 50 give 40 to the nearest and 20 to each other victim.
        /// </summary>
        public void AreaAttack(float center)
        {
            var stats = gameObject.Stats;
            var victims = FindAreaEnemies(center).OrderBy(o => Math.Abs(o.posx - gameObject.posx)).ToList();

            int damage = (int) (stats.attack_speed * stats.dps);
            int damageMagic = (int) (stats.attack_speed * stats.magic_dps);

            // The victims are listed once, so a hit that kills a unit does not shift the others.
            for (int i = 0; i < victims.Count(); i++)
            {
                float hitDamage = i == 0 ? damage * (stats.areaAttack.first / 100f) : damage * (stats.areaAttack.others / 100f);
                float hitMagicDamage = i == 0 ? damageMagic * (stats.areaAttack.first / 100f) : damageMagic * (stats.areaAttack.others / 100f);

                var hitParams = stats.hitParams.Copy();
                hitParams.damage = hitDamage;
                hitParams.magic_damage = hitMagicDamage;
                var attackContext = new AttackContext(gameObject, victims.ElementAt(i), simulation, hitParams);
    
                GameUtils.AttackUnit(attackContext, true);
            }
        }

        /// <summary>
        /// Runs once per Update, not scaled by deltaTime, so the total damage depends on how many
        /// frames the continuous phase lasts. Example: dps 50 gives 2 damage per frame.
        /// </summary>
        private void ContinuousDamage()
        {
            var stats = gameObject.Stats;
            var hitParams = stats.hitParams.Copy();
            hitParams.damage = stats.dps*0.04f;
            hitParams.magic_damage = stats.magic_dps*0.04f;
            var attackContext = new AttackContext(gameObject, enemy, simulation, hitParams);
            GameUtils.AttackUnit(attackContext, true);
        }

        /// <summary>
        /// Continuous stats skip Charging, and the same charge-times-factor time serves as the
        /// wind-up or as the length of the continuous damage.
        /// </summary>
        private void Charge()
        {
            var stats = gameObject.Stats;
            previousAttackSpeed = stats.attack_speed;
            state = stats.continuous ? State.Continuous : State.Charging;
            cooldown = stats.charge * GameUtils.GetAttackSpeedFactor(gameObject);
            gameObject.DispatchEvent("OnViewCharge", enemy);
        }

        /// <summary>
        /// Keeps the current enemy while it can be targeted and is in range. If that enemy is a
        /// tower, an invoker, or farther away than RETARGETTING_DISTANCE, it switches to the
        /// closest enemy within that distance, and keeps the old one if none is found. Otherwise it
        /// takes the closest enemy within MoveRange, which may be null.
        /// </summary>
        private void FindEnemy()
        {
            var range = MoveRange(gameObject.Stats);
            if (enemy != null && InfluenceHelper.CanTarget(gameObject, enemy) && GameUtils.IsEnemyInRange(simulation.globals, enemy, gameObject, range))
            {
                var retargettingRange = simulation.globals.Get("RETARGETTING_DISTANCE");
                if (enemy.type == GameObjectType.Tower || enemy.type == GameObjectType.Invoker || Math.Abs(enemy.posx - gameObject.posx) > retargettingRange)
                {
                    enemy = GameUtils
                        .FindEnemiesInRange(simulation.globals, simulation.GetObjects(), gameObject, retargettingRange)
                        .FirstInOrder(o => InfluenceHelper.ClosestRule(o, gameObject.posx))
                                ?? enemy;
                }
            }
            else
            {
                enemy = GameUtils.FindEnemiesInRange(simulation.globals, simulation.GetObjects(), gameObject, range)
                                 .FirstInOrder(o => InfluenceHelper.ClosestRule(o, gameObject.posx));
            }
            
            enemyID = enemy == null ? -1 : enemy.gameObjectId;
        }

        /// <summary>
        /// Every living object of another team within the area radius of center, edge included;
        /// unlike FindEnemy, it does not check CanTarget or range.
        /// </summary>
        private IEnumerable<GameObject> FindAreaEnemies(float center)
        {
            return PotentialTargets().Where(o => Math.Abs(center - o.posx) <= gameObject.Stats.areaAttack.radius);
        }

        private IEnumerable<GameObject> PotentialTargets()
        {
            return simulation.GetObjects().Where(o => o.team != gameObject.team && o.health > 0);
        }

        /// <summary>
        /// Unlike AbortAttack, this dispatches no view event. It returns whether an attack was in
        /// progress.
        /// </summary>
        internal bool Interrupt()
        {
            if (Attacking)
            {
                state = State.Idle;
                return true;
            }

            return false;
        }
    }
}
