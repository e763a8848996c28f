/*
 * Keeps a team resource in two pools. Mana refills every Update from the summed mana_reload_rate
 * of the team's objects, times a multiplier, and is capped at MAX_MANA. Super charge grows from
 * kills, up to the cost of the active power, and only while that power can be deployed. Damage to
 * an invoker, and kills, add fixed amounts looked up by name in the simulation's globals. The
 * Drain methods either take the whole amount or change nothing and return false.
 */
using System;
using System.Linq;
using Messages;

namespace Common
{
    public class ManaComponent : Component
    {
        private const float MAX_MANA = 4f;
        private Simulation simulation;
        private GameObject gameObject;
        private float mana;
        private float manaReloadMultiplier = 1;
        private float maxSuperCharge;
        private float superCharge;

        public ManaComponent(Simulation simulation, GameObject gameObject, UnitDescription description)
        {
            this.simulation = simulation;
            this.gameObject = gameObject;
            // Without an active power, the cap is 0, so super charge can never grow.
            maxSuperCharge = description.active != null ? description.active.cost : 0;
        }

        public override void Update(float deltaTime)
        {
            if (mana >= MAX_MANA)
            {
                return;
            }

            // Sums over every team object that has stats. Example: three units with 0.1 each, a
            // multiplier of 1 and a deltaTime of 0.5 add 0.15 mana.
            float manaReloadRate =
                simulation.GetObjectsOfTeam(gameObject.team)
                  .Where(u => u.Stats != null)
                  .Sum(u => u.Stats.mana_reload_rate);

            IncreaseMana(manaReloadRate * manaReloadMultiplier * deltaTime);
        }

        public override void SetState(GameObjectState s)
        {
            mana = s.manaState.mana;
            superCharge = s.manaState.superCharge;
            manaReloadMultiplier = s.manaState.manaReloadMultiplier;
        }

        public override void GetState(GameObjectState s)
        {
            s.manaState = new ManaComponentState();
            s.manaState.mana = mana;
            s.manaState.superCharge = superCharge;
            s.manaState.manaReloadMultiplier = manaReloadMultiplier;
        }

        public float Mana
        {
            get { return mana; }
        }

        public float SuperCharge
        {
            get { return superCharge; }
        }

        internal bool DrainMana(float amount)
        {
            if (amount > mana)
            {
                return false;
            }

            mana = Math.Max(0, mana - amount);
            return true;
        }

        internal bool DrainSuperCharge(float amount)
        {
            if (amount > superCharge)
            {
                return false;
            }

            superCharge = Math.Max(0, superCharge - amount);
            return true;
        }

        public void IncreaseMana(float amount)
        {
            mana = Math.Min(MAX_MANA, mana + amount);
        }

        internal void IncreaseSuperCharge(float amount)
        {
            if (!SuperChargeEnabled)
            {
                return;
            }
            superCharge = Math.Min(maxSuperCharge, superCharge + amount);
            Logger.LogInfo(string.Format("[#{3,0000}] Team {2} got {0} supercharge -> {1}", amount, superCharge, gameObject.team, simulation.GetFrame()));
        }

        internal void SetReloadMultiplier(float manaReloadMultiplier)
        {
            this.manaReloadMultiplier = manaReloadMultiplier;
        }

        /// <summary>
        /// Gives mana for each tenth of the invoker's max hp that the hit crossed. Example: with hp
        /// 1000, going from 350 to 180 moves from tenth 3 to tenth 1, so 2 times
        /// MANA_ON_INVOKER_TENTH_FRACTION_DESTROY is added.
        /// </summary>
        internal void OnDamagedEnemyUnit(AttackContext context, float prevHP)
        {
            var livingComponent = context.enemy.LivingComponent;
            if (context.enemy.type == GameObjectType.Invoker && livingComponent != null)
            {
                var invokerTenthHp = context.enemy.Stats.hp / 10;
                var prevTenth = (int)(prevHP / invokerTenthHp);
                var newTenth = (int)(livingComponent.health / invokerTenthHp);
                if (prevTenth > newTenth)
                {
                    IncreaseMana((prevTenth - newTenth) * context.simulation.globals.Get("MANA_ON_INVOKER_TENTH_FRACTION_DESTROY"));
                }
            }
        }

        internal void OnDestroyEnemyUnit(AttackContext context)
        {
            switch (context.enemy.type)
            {
                case GameObjectType.Tower:
                    IncreaseMana(context.simulation.globals.Get("MANA_ON_TOWER_DESTROY"));
                    IncreaseSuperCharge(context.simulation.globals.Get("SUPERCHARGE_ON_KILL_TOWER"));
                    break;
                case GameObjectType.Minion:
                    IncreaseMana(context.simulation.globals.Get("MANA_ON_MINION_DESTROY"));
                    IncreaseSuperCharge(context.simulation.globals.Get("SUPERCHARGE_ON_KILL_MINION"));
                    break;
                case GameObjectType.Unit:
                    // Units of type Unit4 use the titan amounts; all other units use the unit
                    // amounts.
                    IncreaseMana(context.simulation.globals.Get(context.enemy.unitType == UnitType.Unit4
                        ? "MANA_ON_TITAN_DESTROY"
                        : "MANA_ON_UNIT_DESTROY"));
                    IncreaseSuperCharge(context.simulation.globals.Get(context.enemy.unitType == UnitType.Unit4
                        ? "SUPERCHARGE_ON_KILL_TITAN"
                        : "SUPERCHARGE_ON_KILL_UNIT"));
                    // The extra super charge is added only while the pool is not full and super
                    // charge is enabled.
                    if (superCharge >= maxSuperCharge || !SuperChargeEnabled)
                    {
                        break;
                    }
                    
                    var deadCount = 0;
                    // For each invoker of this team that has a SummonerComponent, every unit type
                    // with a running cooldown adds one to deadCount. Example: two types on
                    // cooldown add 2 times SUPERCHARGE_EXTRA_PER_DEAD, still capped by
                    // IncreaseSuperCharge.
                    foreach (var summonerComponent in simulation.GetObjects().Where(o => o.unitType == UnitType.Invoker && o.team == gameObject.team && o.SummonerComponent != null).Select(i => i.SummonerComponent))
                    {
                        foreach (var unitType in Enum.GetValues(typeof (UnitType)))
                        {
                            if (summonerComponent.HasCooldown((UnitType)unitType))
                            {
                                deadCount++;
                            }
                        }
                    }
                    IncreaseSuperCharge(deadCount * context.simulation.globals.Get("SUPERCHARGE_EXTRA_PER_DEAD"));
                    break;
            }
        }

        public bool SuperChargeEnabled
        {
            // False when the object has no PowerupComponent, which also stops IncreaseSuperCharge.
            get { return gameObject.PowerupComponent != null && gameObject.PowerupComponent.CanDeployActive(); }
        }
    }
}
