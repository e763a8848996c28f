/*
 * Carries a single view event. type holds one of the event-name strings below, and the other
 * fields give the target object, position, lane, power, and optional named parameters.
 */
using System;
using System.Collections.Generic;

namespace Common
{
    public class ViewEventArgs : EventArgs
    {
        public const string VIEW_START = "OnViewStart";
        public const string VIEW_IDLE = "OnViewIdle";
        public const string VIEW_WALK = "OnViewWalk";
        public const string VIEW_CHARGE = "OnViewCharge";
        public const string VIEW_ATTACK = "OnViewAttack";
        public const string VIEW_DEPLOY = "OnViewDeploy";
        public const string VIEW_ATTACK_IDLE = "OnViewAttackIdle";
        public const string VIEW_TELEPORT = "OnViewTeleport";
        public const string VIEW_DESTROYED = "OnViewDestroyed";
        public const string VIEW_STUNNED_BEGIN = "OnViewStunnedBegin";
        public const string VIEW_STUNNED_END = "OnViewStunnedEnd";
        public const string VIEW_SHOVED_BEGIN = "OnViewShovedBegin";
        public const string VIEW_SHOVED_END = "OnViewShovedEnd";
        public const string VIEW_PROJECTILE = "OnViewProjectile";
        public const string VIEW_RIDE_END = "OnViewRideEnd";
        public const string VIEW_EVADE_BEGIN = "OnViewEvadeBegin";
        public const string VIEW_EVADE_END = "OnViewEvadeEnd";
        public const string VIEW_BONUS_ACTIVATE = "OnViewBonusActivate";
        /// <summary>
        /// This one is a static field rather than a const, so it can be reassigned and can't be
        /// used as a switch case label.
        /// </summary>
        public static string VIEW_STAT_MODIFIER_END = "OnViewStatModifierEnd";

        public string type;
        public GameObject target;
        public float position;
        public int lane;
        public string powerId;
        public PowerType powerType;
        public Dictionary<string, float> parameters;
    }
}
