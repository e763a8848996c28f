using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using InGame.Utils;
using Messages;

namespace Common
{
    /// <summary>
    /// Finds the objects a power reaches. The influence is centred distance ahead of posx in the
    /// direction of speed; Area takes everything within radius of the centre, Single the nearest one
    /// there, Own the caster itself, BothLanesArea the area on both lanes.
    /// </summary>
    public static class InfluenceHelper
    {
        public static IEnumerable<GameObject> Affected(Simulation simulation, GameObject source, PlayerTeam team, float posx, int lane, float speed,
            Influence influence, ICollection<GameObject> exclude = null)
        {
            if (influence == null || influence.type == InfluenceType.None)
            {
                return Enumerable.Empty<GameObject>();
            }
            if (influence.type == InfluenceType.Own)
            {
                return source != null && source.health > 0 ? new[] { source } : Enumerable.Empty<GameObject>();
            }

            // Objects that never walk (invokers, towers, bonuses) face the enemy side of their team.
            int sign = Math.Sign(speed);
            if (sign == 0 && source != null)
            {
                sign = GameUtils.SpeedFactor(source);
            }
            if (sign == 0)
            {
                sign = team == PlayerTeam.Blue ? -1 : 1;
            }
            float center = posx + sign * influence.distance;
            bool anyLane = influence.type == InfluenceType.BothLanesArea;
            bool sameLane = (influence.flags & InfluenceFlags.ForceSameLane) != 0;

            IEnumerable<GameObject> found = simulation.GetObjects().Where(o =>
                (o.type & influence.units) != GameObjectType.None &&
                OnSide(influence.side, source, team, o) &&
                o.health > 0 &&
                (influence.side != InfluenceSide.Enemy || (influence.flags & InfluenceFlags.All) != 0 || CanTarget(source, o)) &&
                (anyLane || o.lane == lane || (!sameLane && GameUtils.CommonZone(simulation.globals, o.posx, center))) &&
                Math.Abs(o.posx - center) <= influence.radius &&
                (exclude == null || !exclude.Contains(o)));

            if (influence.block != GameObjectType.None)
            {
                // Nothing is reached beyond the first blocking object, counted from the caster.
                List<GameObject> ordered = found.OrderBy(o => Math.Abs(o.posx - posx)).ToList();
                int blocker = ordered.FindIndex(o => (o.type & influence.block) != GameObjectType.None);
                found = blocker < 0 ? ordered : ordered.Take(blocker + 1);
            }

            if ((influence.flags & InfluenceFlags.Sort) != 0 && !string.IsNullOrEmpty(influence.sortFormula))
            {
                found = found.OrderBy(o => SortValue(influence.sortFormula, o, center));
            }
            else
            {
                found = found.OrderBy(o => Math.Abs(o.posx - center));
            }

            int count = influence.type == InfluenceType.Single ? 1 : influence.count;
            return (count > 0 ? found.Take(count) : found).ToList();
        }

        private static bool OnSide(InfluenceSide side, GameObject source, PlayerTeam team, GameObject o)
        {
            switch (side)
            {
                case InfluenceSide.Friendly: return o.team == team;
                case InfluenceSide.OtherFriendly: return o.team == team && o != source;
                case InfluenceSide.Enemy: return o.team != team;
                default: return true;
            }
        }

        /// <summary>
        /// The formula may use hp (health left), maxhp and distance (to the centre); lower values
        /// come first.
        /// </summary>
        private static double SortValue(string formula, GameObject o, float center)
        {
            return MathEvaluator.Evaluate(formula
                .Replace("maxhp", o.Stats.hp.ToString(CultureInfo.InvariantCulture))
                .Replace("hp", o.health.ToString(CultureInfo.InvariantCulture))
                .Replace("distance", Math.Abs(o.posx - center).ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Only live fighting objects (invokers, units, minions, towers, unclaimed break bonuses)
        /// other than the attacker can be attacked.
        /// </summary>
        public static bool CanTarget(GameObject from, GameObject o)
        {
            return o != from && o.health > 0 && (o.type & GameObjectType.All) != GameObjectType.None;
        }

        /// <summary>
        /// Ordering key for picking a target: the distance, with towers and invokers after every
        /// unit, so defenders are fought before buildings.
        /// </summary>
        public static float ClosestRule(GameObject o, float posx)
        {
            return Math.Abs(o.posx - posx) + ((o.type & (GameObjectType.Tower | GameObjectType.Invoker)) != GameObjectType.None ? 10000f : 0f);
        }

        /// <summary>
        /// The nearest live enemy of the influence's unit types on the object's lane or in a shared
        /// zone, at any distance; null when there is none.
        /// </summary>
        public static GameObject FindClosestEnemy(Simulation simulation, Influence influence, GameObject gameObject)
        {
            return simulation.GetObjects()
                .Where(o => o.team != gameObject.team && (o.type & influence.units) != GameObjectType.None && CanTarget(gameObject, o) &&
                    (o.lane == gameObject.lane || GameUtils.CommonZone(simulation.globals, o.posx, gameObject.posx)))
                .FirstInOrder(o => Math.Abs(o.posx - gameObject.posx));
        }
    }
}
