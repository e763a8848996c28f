/*
 * Holds one battle object's place, side and components, and routes view events to the views
 * attached to it. Update runs the components in the fixed order given by Components and stops once
 * the object is marked removed. GetState first copies the object's own fields into the shared
 * state record and then lets each present component add its part; SetState reads them back in the
 * same order. DispatchEvent looks up the event type in a static table of ViewInterface calls and
 * calls it on a copy of the view list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Messages;

namespace Common
{
    /// <summary>
    /// An object of the battle (invoker, unit, minion, tower or bonus): its place on the lanes, its
    /// side and the components that give it behaviour. View events go at once to the views
    /// attached to it.
    /// </summary>
    public class GameObject
    {
        /// <summary>
        /// Maps each view event type to the ViewInterface method that handles it;
        /// VIEW_STAT_MODIFIER_END is not in the table and is handled by the fallback in
        /// DispatchEvent(ViewEventArgs).
        /// </summary>
        private static readonly Dictionary<string, Action<ViewInterface, ViewEventArgs>> handlers = new Dictionary<string, Action<ViewInterface, ViewEventArgs>>
        {
            { ViewEventArgs.VIEW_START, (v, a) => v.OnViewStart(a) }, { ViewEventArgs.VIEW_IDLE, (v, a) => v.OnViewIdle(a) },
            { ViewEventArgs.VIEW_WALK, (v, a) => v.OnViewWalk(a) }, { ViewEventArgs.VIEW_CHARGE, (v, a) => v.OnViewCharge(a) },
            { ViewEventArgs.VIEW_ATTACK, (v, a) => v.OnViewAttack(a) }, { ViewEventArgs.VIEW_DEPLOY, (v, a) => v.OnViewDeploy(a) },
            { ViewEventArgs.VIEW_ATTACK_IDLE, (v, a) => v.OnViewAttackIdle(a) }, { ViewEventArgs.VIEW_TELEPORT, (v, a) => v.OnViewTeleport(a) },
            { ViewEventArgs.VIEW_DESTROYED, (v, a) => v.OnViewDestroyed(a) }, { ViewEventArgs.VIEW_STUNNED_BEGIN, (v, a) => v.OnViewStunnedBegin(a) },
            { ViewEventArgs.VIEW_STUNNED_END, (v, a) => v.OnViewStunnedEnd(a) }, { ViewEventArgs.VIEW_SHOVED_BEGIN, (v, a) => v.OnViewShovedBegin(a) },
            { ViewEventArgs.VIEW_SHOVED_END, (v, a) => v.OnViewShovedEnd(a) }, { ViewEventArgs.VIEW_PROJECTILE, (v, a) => v.OnViewProjectile(a) },
            { ViewEventArgs.VIEW_RIDE_END, (v, a) => v.OnViewRideEnd(a) }, { ViewEventArgs.VIEW_EVADE_BEGIN, (v, a) => v.OnViewEvadeBegin(a) },
            { ViewEventArgs.VIEW_EVADE_END, (v, a) => v.OnViewEvadeEnd(a) }, { ViewEventArgs.VIEW_BONUS_ACTIVATE, (v, a) => v.OnViewBonusActivate(a) },
        };

        /// <summary>
        /// Views are copied before each notification loop, so a view may detach itself while being
        /// notified.
        /// </summary>
        private readonly List<ViewInterface> views = new List<ViewInterface>();
        internal UnitDescription description;
        internal GameObjectFactory factory;
        /// <summary>
        /// Set by GameObjectContainer.Remove and cleared by Add; Update checks it to stop midway
        /// once the object has been taken out.
        /// </summary>
        internal bool removed;

        /// <summary>
        /// Drawn from the counter shared by all factories of the battle, so ids are unique across
        /// both players and the neutral objects.
        /// </summary>
        public int gameObjectId;
        public GameObjectType type;
        public PlayerTeam team;
        /// <summary>
        /// The public profile id of the player the object belongs to; empty for neutral objects.
        /// </summary>
        public string owner = string.Empty;
        public int lane;
        /// <summary>
        /// Factory-made objects start at plus (Blue) or minus (Red and neutral) half the lane
        /// length minus the invoker offset, and Blue walks towards negative positions.
        /// </summary>
        public float posx;
        public UnitType unitType = UnitType.None;
        /// <summary>
        /// Objects spawned together share a group and do not block each other; -1 for none.
        /// </summary>
        public int groupId = -1;

        /// <summary>
        /// The factory always sets StatsComponent; other components stay null when the object's
        /// type does not need them.
        /// </summary>
        public StatsComponent StatsComponent { get; set; }
        public TierComponent TierComponent { get; set; }
        public LivingComponent LivingComponent { get; set; }
        public ShieldComponent ShieldComponent { get; set; }
        public ManaComponent ManaComponent { get; set; }
        public SummonerComponent SummonerComponent { get; set; }
        public MinionSpawnerComponent MinionSpawnerComponent { get; set; }
        public BonusComponent BonusComponent { get; set; }
        public AutomaticComponent AutomaticComponent { get; set; }
        public PowerupComponent PowerupComponent { get; set; }
        public AttackComponent AttackComponent { get; set; }
        public MoveComponent MoveComponent { get; set; }
        public ProjectileComponent ProjectileComponent { get; set; }
        public ScoreComponent ScoreComponent { get; set; }
        public PassiveComponent PassiveComponent { get; set; }

        /// <summary>
        /// The components in update order.
        /// </summary>
        internal IEnumerable<Component> Components
        {
            get
            {
                // The array order is the update order and also the order in which GetState and
                // SetState visit the components.
                Component[] all = { StatsComponent, TierComponent, LivingComponent, ShieldComponent, ManaComponent, SummonerComponent,
                    MinionSpawnerComponent, BonusComponent, AutomaticComponent, PowerupComponent, AttackComponent, MoveComponent,
                    ProjectileComponent, ScoreComponent, PassiveComponent };
                // The array is built when the getter is called, so a component assigned during an
                // Update loop is first updated on the next call.
                return all.Where(c => c != null);
            }
        }

        public Messages.UnitStats Stats
        {
            // Throws if StatsComponent is null.
            get { return StatsComponent.GetStats(); }
        }

        /// <summary>
        /// Health left; an object without health (a bonus) counts 1 until it is claimed.
        /// </summary>
        public float health
        {
            // For example, an unclaimed Pickup counts 1 and drops to 0 once claimed; an object
            // with neither component counts 0.
            get { return LivingComponent != null ? LivingComponent.health : (BonusComponent != null && !BonusComponent.Claimed ? 1f : 0f); }
        }

        public float stunCooldown
        {
            get { return LivingComponent != null ? LivingComponent.stunCooldown : 0f; }
        }

        public void AddView(ViewInterface view)
        {
            views.Add(view);
        }

        public void RemoveView(ViewInterface view)
        {
            views.Remove(view);
        }

        /// <summary>
        /// Tells the views the object left the battle without dying, and detaches them.
        /// </summary>
        internal void RemoveViews()
        {
            foreach (ViewInterface view in views.ToArray())
            {
                view.OnRemoved();
            }
            views.Clear();
        }

        public void DispatchEvent(ViewEventArgs args)
        {
            Action<ViewInterface, ViewEventArgs> handler;
            if (!handlers.TryGetValue(args.type, out handler))
            {
                // Any event type that is neither in the table nor VIEW_STAT_MODIFIER_END leaves
                // the handler null, so no view is told.
                handler = args.type == ViewEventArgs.VIEW_STAT_MODIFIER_END ? (v, a) => v.OnViewStatModifierEnd(a) : (Action<ViewInterface, ViewEventArgs>)null;
            }
            if (handler == null)
            {
                Logger.LogWarning("Unknown view event " + args.type);
                return;
            }
            foreach (ViewInterface view in views.ToArray())
            {
                handler(view, args);
            }
        }

        public void DispatchEvent(string type)
        {
            DispatchEvent(type, null);
        }

        public void DispatchEvent(string type, GameObject target)
        {
            // Position and lane are taken from the object at dispatch time.
            DispatchEvent(new ViewEventArgs { type = type, target = target, position = posx, lane = lane });
        }

        /// <summary>
        /// Returns false when an evasion blocks the modifiers; force skips the evasion.
        /// </summary>
        public bool AddModifiers(IEnumerable<StatModifier> modifiers, string id, bool force = false)
        {
            return StatsComponent.AddModifiers(modifiers, id, force);
        }

        /// <summary>
        /// Breaks off the attack and the power in progress and ends the interruptible modifiers.
        /// </summary>
        public void Interrupt()
        {
            bool interrupted = AttackComponent != null && AttackComponent.Interrupt();
            // The |= operator always evaluates its right side, so the power is interrupted even
            // when the attack already was; the idle event is sent once if either reports an
            // interruption.
            interrupted |= PowerupComponent != null && PowerupComponent.Interrupt();
            if (StatsComponent != null)
            {
                StatsComponent.Interrupt();
            }
            if (interrupted)
            {
                DispatchEvent(new ViewEventArgs
                {
                    type = ViewEventArgs.VIEW_ATTACK_IDLE,
                    position = posx,
                    lane = lane,
                    parameters = new Dictionary<string, float> { { "interrupt", 1 } },
                });
            }
        }

        internal void Update(float deltaTime)
        {
            foreach (Component component in Components)
            {
                // Checked before each component, so if one component's update removes the object,
                // the later ones are skipped in this frame.
                if (removed)
                {
                    return;
                }
                component.Update(deltaTime);
            }
        }

        internal void GetState(GameObjectState state)
        {
            state.id = gameObjectId;
            state.name = description.name;
            // PlayerId is -1 for objects of the neutral factory.
            state.playerId = factory.PlayerId;
            state.type = type;
            state.team = team;
            state.owner = owner;
            state.lane = lane;
            state.posx = posx;
            state.unitType = unitType;
            state.groupId = groupId;
            foreach (Component component in Components)
            {
                component.GetState(state);
            }
        }

        internal void SetState(GameObjectState state)
        {
            // Id, name and player id are not read back; only the components the object already has
            // restore their parts, since SetState creates none.
            type = state.type;
            team = state.team;
            owner = state.owner;
            lane = state.lane;
            posx = state.posx;
            unitType = state.unitType;
            groupId = state.groupId;
            foreach (Component component in Components)
            {
                component.SetState(state);
            }
        }
    }
}
