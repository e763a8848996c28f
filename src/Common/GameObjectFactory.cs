/*
 * Builds battle objects from unit descriptions for one player, or for the neutral side when the
 * player config is null. Every object gets an id from the shared counter, a stats component from a
 * copy of the description's stats, and a start position; the object's type then decides which
 * further components are attached. Invokers additionally receive mana, score, summoning and, when
 * the player has tiers, tier and minion spawning components. The factory registers itself with the
 * simulation at construction and is stored on each object it creates, which reads its PlayerId
 * back when writing state.
 */
using Messages;

namespace Common
{
    /// <summary>
    /// Creates one player's objects (or, without a player config, the neutral bonuses) with the
    /// components their type needs. Ids come from the battle's shared counter.
    /// </summary>
    public class GameObjectFactory
    {
        private Simulation simulation;
        private PlayerConfig playerConfig;
        /// <summary>
        /// The counter is a class, so this field refers to the caller's counter object and all
        /// factories built with it draw from one sequence.
        /// </summary>
        private GameObjectIdCounter idCounter;

        public GameObjectFactory(Simulation simulation, PlayerConfig playerConfig, ref GameObjectIdCounter idCounter)
        {
            this.simulation = simulation;
            this.playerConfig = playerConfig;
            this.idCounter = idCounter;
            simulation.RegisterFactory(this);
        }

        internal int PlayerId
        {
            // -1 marks the neutral factory.
            get { return playerConfig != null ? playerConfig.connection.id : -1; }
        }

        internal PlayerConfig PlayerConfig
        {
            get { return playerConfig; }
        }

        /// <summary>
        /// A NaN position puts an invoker at its base and anything else just in front of it. Blue
        /// walks towards negative positions, so its speeds are negated.
        /// </summary>
        public GameObject Create(UnitDescription description, int lane, float posx)
        {
            GameObject o = new GameObject();
            // Next returns the current value and then increments: a counter at 0 gives id 0 and
            // leaves 1 for the next object.
            o.gameObjectId = idCounter.Next();
            o.description = description;
            o.factory = this;
            o.type = description.type;
            o.team = playerConfig != null ? playerConfig.connection.team : PlayerTeam.None;
            o.owner = playerConfig != null && playerConfig.profile != null ? playerConfig.profile.id : string.Empty;
            o.lane = lane;
            o.unitType = description.unitType;

            // Copied so negating the speed does not change the description shared by every object
            // of that unit.
            UnitStats stats = description.stats.Copy();
            if (o.team == PlayerTeam.Blue)
            {
                stats.speed = -stats.speed;
            }
            o.StatsComponent = new StatsComponent(o, stats);
            // Worked example: laneLength 20 and invokerOffset 2 give basePos 8, so with a NaN posx
            // a Blue object starts at 8 and a Red or neutral one at -8, whatever its type.
            float basePos = simulation.globals.laneLength / 2 - simulation.globals.invokerOffset;
            o.posx = !float.IsNaN(posx) ? posx : (o.team == PlayerTeam.Blue ? basePos : -basePos);

            // Fighting types get health, shield, attack and projectiles; the three bonus types get
            // only their bonus component.
            switch (description.type)
            {
                case GameObjectType.Invoker:
                case GameObjectType.Unit:
                case GameObjectType.Minion:
                case GameObjectType.Tower:
                    o.LivingComponent = new LivingComponent(o, simulation, stats.hp, description.unitType);
                    o.ShieldComponent = new ShieldComponent(o, stats.shield);
                    o.AttackComponent = new AttackComponent(o, simulation);
                    o.ProjectileComponent = new ProjectileComponent(o, simulation);
                    break;
                case GameObjectType.Pickup:
                    o.BonusComponent = new Pickup(o, simulation, stats.range);
                    break;
                case GameObjectType.ControlBonus:
                    o.BonusComponent = new ControlBonus(o, simulation, stats.range, stats.hp);
                    break;
                case GameObjectType.BreakBonus:
                    o.BonusComponent = new BreakBonus(o, simulation, stats.hp);
                    break;
            }
            // Only units and minions move; invokers and towers stay where they are placed.
            if (description.type == GameObjectType.Unit || description.type == GameObjectType.Minion)
            {
                o.MoveComponent = new MoveComponent(o, simulation);
            }
            if (description.type == GameObjectType.Invoker)
            {
                o.ManaComponent = new ManaComponent(simulation, o, description);
                o.ScoreComponent = new ScoreComponent(simulation);
                // Invoker setup reads playerConfig, so invokers must come from a player's factory.
                o.SummonerComponent = new SummonerComponent(o, simulation, playerConfig.units);
                if (playerConfig.tiers.Count > 0)
                {
                    o.TierComponent = new TierComponent(o, simulation, playerConfig.tiers);
                    // Minion spawning needs tiers, a minion and spawn settings; without tiers the
                    // invoker has neither tier nor spawner.
                    if (playerConfig.minion != null && playerConfig.minionSpawnInit != null)
                    {
                        o.MinionSpawnerComponent = new MinionSpawnerComponent(simulation, playerConfig.minion, playerConfig.tiers,
                            PlayerId, o.team, playerConfig.minionSpawnInit);
                    }
                }
            }
            // Towers never get powers; other objects get a power component when they have an
            // active or automatic power or can move.
            if (description.type != GameObjectType.Tower && (description.active != null || description.automatic != null || o.MoveComponent != null))
            {
                o.PowerupComponent = new PowerupComponent(o, simulation, description, PlayerId);
            }
            // Automatic powers need an attack component, so bonuses never run them even if their
            // description names one.
            if (description.automatic != null && o.AttackComponent != null)
            {
                o.AutomaticComponent = new AutomaticComponent(o, simulation, description.automatic);
            }
            if (description.passive != null)
            {
                o.PassiveComponent = new PassiveComponent(o, description.passive);
            }
            return o;
        }
    }
}
