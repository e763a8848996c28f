/*
 * Keeps a unit's original stats and a list of stat modifiers, and rebuilds the current stats from
 * them each time the list changes. Modifiers are parsed from "field=value" parameter entries, then
 * added under an id, removed by id, dropped by an interruption, or dropped when their timer runs
 * out in Update. Each change calls Recompute, which runs the static Modify over the whole list
 * starting from the original stats, so modifiers never compound on already-modified values. A
 * changed attack speed is reported to the attack component, and expired timers dispatch one view
 * event per ended id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Messages;

namespace Common
{
    /// <summary>
    /// Keeps an object's original stats and the modifiers on them; the current stats are the
    /// original ones with every modifier applied. Timed modifiers run out by themselves.
    /// </summary>
    public class StatsComponent : Component
    {
        /// <summary>
        /// Accepted by ParseModifiers but absent from getters, so Modify skips it in the per-field
        /// pass and applies its factors afterwards as multipliers on speed.
        /// </summary>
        private const string INTERNAL_MVT_SPEED = "INTERNAL_MVT_SPEED";

        /// <summary>
        /// The keys decide which fields ParseModifiers accepts and which groups Modify computes;
        /// "mvt_speed" reads the speed member.
        /// </summary>
        private static readonly Dictionary<string, Func<UnitStats, float>> getters = new Dictionary<string, Func<UnitStats, float>>
        {
            { "hp", s => s.hp }, { "dps", s => s.dps }, { "magic_dps", s => s.magic_dps }, { "hp_regen", s => s.hp_regen },
            { "mvt_speed", s => s.speed }, { "attack_speed", s => s.attack_speed }, { "range", s => s.range },
            { "shield", s => s.shield }, { "shield_regen", s => s.shield_regen }, { "shield_regen_time", s => s.shield_regen_time },
            { "resistance", s => s.resistance }, { "magic_resistance", s => s.magic_resistance },
            { "mana_reload_rate", s => s.mana_reload_rate }, { "size", s => s.size }, { "charge", s => s.charge },
            { "recover", s => s.recover }, { "hysteresis", s => s.hysteresis },
        };

        /// <summary>
        /// Must hold the same keys as getters, since Modify looks up both with one key; integer
        /// stats are rounded with Math.Round's default to-even rule, so 2.5 becomes 2.
        /// </summary>
        private static readonly Dictionary<string, Action<UnitStats, float>> setters = new Dictionary<string, Action<UnitStats, float>>
        {
            { "hp", (s, v) => s.hp = (int)Math.Round(v) }, { "dps", (s, v) => s.dps = (int)Math.Round(v) },
            { "magic_dps", (s, v) => s.magic_dps = (int)Math.Round(v) }, { "hp_regen", (s, v) => s.hp_regen = (int)Math.Round(v) },
            { "mvt_speed", (s, v) => s.speed = v }, { "attack_speed", (s, v) => s.attack_speed = v }, { "range", (s, v) => s.range = v },
            { "shield", (s, v) => s.shield = v }, { "shield_regen", (s, v) => s.shield_regen = v },
            { "shield_regen_time", (s, v) => s.shield_regen_time = v }, { "resistance", (s, v) => s.resistance = v },
            { "magic_resistance", (s, v) => s.magic_resistance = v }, { "mana_reload_rate", (s, v) => s.mana_reload_rate = v },
            { "size", (s, v) => s.size = v }, { "charge", (s, v) => s.charge = v }, { "recover", (s, v) => s.recover = v },
            { "hysteresis", (s, v) => s.hysteresis = v },
        };

        private GameObject gameObject;
        private UnitStats original;
        private UnitStats stats;
        /// <summary>
        /// A time above zero counts down in Update; a time of 0 marks a permanent modifier that
        /// Update never touches.
        /// </summary>
        private List<StatModifier> modifiers = new List<StatModifier>();

        public StatsComponent(GameObject gameObject, UnitStats original)
        {
            this.gameObject = gameObject;
            this.original = original;
            this.stats = original;
        }

        public UnitStats Original
        {
            get { return original; }
        }

        public UnitStats GetStats()
        {
            return stats;
        }

        public void SetStats(UnitStats stats)
        {
            this.stats = stats;
        }

        public override void Update(float deltaTime)
        {
            // Only timed modifiers are ticked: with time 0.5 and deltaTime 0.3 it drops to 0.2,
            // then to -0.1 on the next tick and its id is collected.
            List<string> ended = null;
            foreach (StatModifier modifier in modifiers.Where(m => m.time > 0))
            {
                modifier.time -= deltaTime;
                if (modifier.time <= 0)
                {
                    (ended = ended ?? new List<string>()).Add(modifier.id);
                }
            }
            if (ended == null)
            {
                return;
            }
            modifiers.RemoveAll(m => m.time <= 0 && ended.Contains(m.id));
            Recompute(true);
            // Distinct sends a single end event per id even when several fields under that id
            // expire on the same tick.
            foreach (string id in ended.Distinct())
            {
                gameObject.DispatchEvent(new ViewEventArgs { type = ViewEventArgs.VIEW_STAT_MODIFIER_END, powerId = id, position = gameObject.posx, lane = gameObject.lane });
            }
        }

        /// <summary>
        /// Returns false when an evasion blocks the set (unless forced). A modifier replaces the one
        /// with the same id and field, unless it stacks.
        /// </summary>
        internal bool AddModifiers(IEnumerable<StatModifier> newModifiers, string id, bool force)
        {
            // The sequence is read once, so the evasion check and the loop see the same modifiers.
            List<StatModifier> list = newModifiers.ToList();
            // Evasion is consulted only when not forced and the object has a living component; on
            // evasion nothing is added.
            if (!force && gameObject.LivingComponent != null && gameObject.LivingComponent.EvadeModifiers(list))
            {
                return false;
            }
            foreach (StatModifier modifier in list)
            {
                // Copies are stored, so setting the id and counting down time never touch the
                // caller's objects.
                StatModifier copy = modifier.Copy();
                copy.id = id;
                if ((copy.flags & StatModifierFlags.Stack) == 0)
                {
                    // Without Stack, a second "hp" modifier under the same id replaces the first;
                    // with Stack both stay and their sums add up.
                    modifiers.RemoveAll(m => m.id == id && m.field == copy.field);
                }
                modifiers.Add(copy);
            }
            // An empty list skips the recompute but still counts as success.
            if (list.Count > 0)
            {
                Recompute(true);
            }
            return true;
        }

        public void RemoveModifiers(string id)
        {
            if (modifiers.RemoveAll(m => m.id == id) > 0)
            {
                Recompute(true);
            }
        }

        /// <summary>
        /// An interruption (stun, death) ends the interruptible modifiers.
        /// </summary>
        internal void Interrupt()
        {
            // Removes every interruptible modifier whatever its id.
            if (modifiers.RemoveAll(m => (m.flags & StatModifierFlags.Interruptible) != 0) > 0)
            {
                Recompute(true);
            }
        }

        private void Recompute(bool notify)
        {
            // The old attack speed is kept to detect a change after Modify rebuilds the stats.
            float attackSpeed = stats.attack_speed;
            UnitStats result = stats;
            Modify(modifiers, ref result, original, gameObject);
            SetStats(result);
            // notify is false when restoring state, so a state load does not call the attack
            // component.
            if (notify && attackSpeed != result.attack_speed && gameObject.AttackComponent != null)
            {
                gameObject.AttackComponent.OnChangedAttackSpeed();
            }
        }

        /// <summary>
        /// Reads every stat entry of a parameter list: "hp=50" adds 50, "mvt_speed=-30%" takes 30%
        /// off. "time" gives the duration (ignored when permanent), and the bare flags stack,
        /// override, infect and interruptible set the modifier's flags. Other entries are ignored.
        /// </summary>
        public static List<StatModifier> ParseModifiers(List<string> parameters, bool permanent = false)
        {
            List<StatModifier> ret = new List<StatModifier>();
            // All modifiers from one call share this duration and these flags; permanent forces
            // time 0 so they never expire.
            float time = permanent ? 0 : Parameter.ParseFloat(parameters, "time", 0f);
            StatModifierFlags flags = StatModifierFlags.None;
            if (Parameter.Has(parameters, "stack")) flags |= StatModifierFlags.Stack;
            if (Parameter.Has(parameters, "override")) flags |= StatModifierFlags.Override;
            if (Parameter.Has(parameters, "infect")) flags |= StatModifierFlags.Infect;
            if (Parameter.Has(parameters, "interruptible")) flags |= StatModifierFlags.Interruptible;

            foreach (string entry in parameters)
            {
                int eq = entry.IndexOf('=');
                string field = eq < 0 ? entry : entry.Substring(0, eq).Trim();
                // Bare entries such as flags or names without '=' are skipped, as are fields that
                // Modify would not handle.
                if (eq < 0 || (!getters.ContainsKey(field) && field != INTERNAL_MVT_SPEED))
                {
                    continue;
                }
                string value = entry.Substring(eq + 1).Trim();
                StatModifier modifier = new StatModifier { field = field, time = time, flags = flags };
                // "mvt_speed=-30%" gives factor -0.3; "hp=50" gives sum 50. Parsing uses the
                // invariant culture, so the decimal separator is always a dot.
                if (value.EndsWith("%"))
                {
                    modifier.factor = float.Parse(value.TrimEnd('%'), NumberStyles.Float, CultureInfo.InvariantCulture) / 100f;
                }
                else
                {
                    modifier.sum = float.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
                }
                ret.Add(modifier);
            }
            return ret;
        }

        /// <summary>
        /// Sets stats to a copy of original with the modifiers applied: per field (original + sums)
        /// * (1 + factors), or the override's sum. Speed sums follow the walking direction, and the
        /// internal movement factors multiply the result (-2 turns a unit around).
        /// </summary>
        public static void Modify(List<StatModifier> modifiers, ref UnitStats stats, UnitStats original, GameObject gameObject = null)
        {
            UnitStats result = original.Copy();
            foreach (IGrouping<string, StatModifier> group in modifiers.Where(m => getters.ContainsKey(m.field)).GroupBy(m => m.field))
            {
                float value = getters[group.Key](original);
                // Sums follow the walking direction: with original speed -4 and a sum of +2 the
                // result is -4 + -2 = -6, faster in its own direction; zero speed uses direction
                // 1.
                float direction = group.Key == "mvt_speed" && value != 0 ? Math.Sign(value) : 1;
                // The last override in the group wins and ignores every factor in that group.
                StatModifier over = group.LastOrDefault(m => (m.flags & StatModifierFlags.Override) != 0);
                // Example: hp 100, sums +50, factors -0.3 and +0.1 gives (100 + 50) * 0.8 = 120.
                value = over != null ? over.sum * direction : (value + group.Sum(m => m.sum) * direction) * (1 + group.Sum(m => m.factor));
                setters[group.Key](result, value);
            }
            foreach (StatModifier m in modifiers.Where(m => m.field == INTERNAL_MVT_SPEED))
            {
                // Each internal factor multiplies in turn: factor -2 gives speed * (1 - 2), so 3
                // becomes -3.
                result.speed *= 1 + m.factor;
            }
            // Logged at the Paranoid level, and only when an object is given and some modifier
            // exists.
            if (gameObject != null && modifiers.Count > 0)
            {
                Logger.Log(string.Format("{0}({1}) stats modified by {2}", original.name, gameObject.gameObjectId,
                    string.Join(", ", modifiers.Select(m => m.id).Distinct().ToArray())), Logger.Level.Paranoid);
            }
            stats = result;
        }

        public override void SetState(GameObjectState s)
        {
            // The modifiers are copied so the component and the state object share no instances,
            // then the stats are rebuilt without notification.
            modifiers = s.modifiers.Select(m => m.Copy()).ToList();
            Recompute(false);
        }

        public override void GetState(GameObjectState s)
        {
            // Copied as well, so later countdowns in Update do not change a saved state.
            s.modifiers = modifiers.Select(m => m.Copy()).ToList();
        }
    }
}
