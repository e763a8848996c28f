/*
 * Describes one game event as a trigger name, target units, accompanying ("with") units and named
 * numeric values, and checks it against a Condition. Satisfies requires an exact trigger match,
 * then checks the named unit filters from MetaContentParser against the target and with lists, and
 * finally checks an optional arithmetic expression over contextValues. Units are built by
 * CreateUnit: static fields come from metadata looked up by the profile unit's name, and levels
 * come from the profile unit itself. A filter first narrows the unit list by its by_* fields. It
 * then rewrites each count expression, replacing names with counts or summed levels, and passes
 * the result to MathEvaluator, where any nonzero result counts as a match.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using InGame.Utils;
using Lanes;
using ServiceMessages;

namespace Model
{
    public class TriggerContext
    {
        /// <summary>
        /// Compared with condition.trigger by plain string equality in Satisfies, so case and
        /// spelling must match exactly.
        /// </summary>
        public string trigger;
        public List<Unit> target = new List<Unit>();
        public List<Unit> with = new List<Unit>();
        /// <summary>
        /// Keys are substituted as raw text into contextExpression by EvalExpression, so a key must
        /// be spelled in the expression exactly as stored here.
        /// </summary>
        public Dictionary<string, float> contextValues = new Dictionary<string, float>();
        public int value;

        /// <summary>
        /// Null profile units are skipped, so the with list only ever holds units that CreateUnit
        /// actually built.
        /// </summary>
        public void AddUnit(ServiceMessages.Unit profileUnit, Team team, MetaContentParser metaContent)
        {
            Unit unit = CreateUnit(profileUnit, team, metaContent);
            if (unit != null)
            {
                with.Add(unit);
            }
        }

        public void AddTarget(ServiceMessages.Unit profileUnit, Team team, MetaContentParser metaContent)
        {
            Unit unit = CreateUnit(profileUnit, team, metaContent);
            if (unit != null)
            {
                target.Add(unit);
            }
        }

        // Creates a unit from the passed unit, its team and metaContent
        public static Unit CreateUnit(ServiceMessages.Unit profileUnit, Team team, MetaContentParser metaContent)
        {
            // Returning null lets AddUnit and AddTarget ignore absent units; UnitsFromProfile does
            // not check, so a null here would land in its list.
            if (profileUnit == null)
                return null;

            // The dictionary indexer throws KeyNotFoundException when the profile unit's name is
            // not present in unitsData.
            UnitData unitData = metaContent.unitsData[profileUnit.name];
            Unit unit = new Unit();
            unit.id = unitData.id;
            unit.team = team;
            unit.category = unitData.category;
            unit.token = unitData.token_name;
            unit.element = unitData.element;
            unit.tags = unitData.tags;
            unit.level = profileUnit.level;
            unit.auto_level = profileUnit.auto_level;
            unit.power_level = profileUnit.power_level;
            return unit;
        }

        public bool Satisfies(Condition condition, MetaContentParser content)
        {
            // Checks run cheapest first and stop at the first failure.
            if (condition.trigger != trigger) return false;
            if (!FilterMatch(condition.target, content, target)) return false;
            if (!FilterMatch(condition.with, content, with)) return false;
            // without is skipped when empty because FilterMatch treats an empty filter id as a
            // match, which would otherwise reject every context.
            if (!string.IsNullOrEmpty(condition.without) && FilterMatch(condition.without, content, with)) return false;
            if (!string.IsNullOrEmpty(condition.contextExpression) && !TestExpression(condition.contextExpression)) return false;
            return true;
        }

        public double EvalExpression(string expression)
        {
            // Make substitution of keys defined in contextValues with their values
            foreach (var c in contextValues.OrderByDescending(k => k.Key.Length))
            {
                // Longer keys are replaced first, so a key that is a substring of another key
                // cannot rewrite part of it. Invariant culture keeps "." as the decimal separator,
                // e.g. 1.5 becomes "1.5" and not "1,5".
                expression = expression.Replace(c.Key, c.Value.ToString(CultureInfo.InvariantCulture));
            }

            return MathEvaluator.Evaluate(expression);
        }

        private bool TestExpression(string expression)
        {
            // Any nonzero result counts as true; exactly 0 is false.
            return EvalExpression(expression) != 0;
        }

        public static bool FilterMatch(string filter_id, MetaContentParser content, List<Unit> list)
        {
            return FilterMatch(filter_id, content, list, new FilterMods());
        }

        public static bool FilterMatch(string filter_id, MetaContentParser content, List<Unit> list, FilterMods filterMod)
        {
            // A missing or unknown filter id passes, so an unset target or with filter never
            // blocks a condition.
            if (string.IsNullOrEmpty(filter_id) || !content.unitFilters.Keys.Contains(filter_id)) return true;

            return FilterMatch(content.unitFilters[filter_id], content, list, filterMod);
        }

        public static bool FilterMatch(UnitFilter filter, MetaContentParser content, List<Unit> list, FilterMods filterMod)
        {
            // The by_* fields narrow the list before any counting, comparing each unit's value by
            // its ToString form, so enum fields must match the member name exactly.
            if (!string.IsNullOrEmpty(filter.by_team))
            {
                list = list.Where(u => u.team.ToString() == filter.by_team).ToList();
            }
            if (!string.IsNullOrEmpty(filter.by_category))
            {
                list = list.Where(u => u.category.ToString() == filter.by_category).ToList();
            }
            if (!string.IsNullOrEmpty(filter.by_token))
            {
                list = list.Where(u => u.token.ToString() == filter.by_token).ToList();
            }
            if (!string.IsNullOrEmpty(filter.by_element))
            {
                list = list.Where(u => u.element.ToString() == filter.by_element).ToList();
            }
            // Keeps units that share at least one tag with by_tags; by_tags must not be null here.
            if (filter.by_tags.Length > 0)
                list = list.Where(u => u.tags.Intersect(filter.by_tags).Any()).ToList();

            // With no count expressions set, the filter only requires that at least one unit
            // survived the narrowing.
            if (string.IsNullOrEmpty(filter.team) &&
                string.IsNullOrEmpty(filter.category) &&
                string.IsNullOrEmpty(filter.token) &&
                string.IsNullOrEmpty(filter.element) &&
                string.IsNullOrEmpty(filter.name) &&
                string.IsNullOrEmpty(filter.level) &&
                string.IsNullOrEmpty(filter.auto_level) &&
                string.IsNullOrEmpty(filter.power_level))
                return list.Count > 0;

            // Each expression first goes through its FilterMods delegate, and an expression that
            // is empty after that passes; && stops at the first failing expression.
            return EvaluateEnum(filterMod.team(filter.team), list.Select(u => u.team)) &&
                EvaluateEnum(filterMod.category(filter.category), list.Select(u => u.category)) &&
                Evaluate(filterMod.token(filter.token), list.Select(u => u.token), content.tokens.Values.Select(t => t.id)) &&
                EvaluateEnum(filterMod.element(filter.element), list.Select(u => u.element)) &&
                Evaluate(filterMod.name(filter.name), list.Select(u => u.id), content.unitsData.Values.Select(u => u.id)) &&
                Evaluate(filterMod.level(filter.level), list.Select(u => new KeyValuePair<string, int>(u.id, u.level)), content.unitsData.Values.Select(u => u.id), kv => kv.Key, kv => kv.Value) &&
                Evaluate(filterMod.auto_level(filter.auto_level), list.Select(u => new KeyValuePair<string, int>(u.id, u.auto_level)), content.unitsData.Values.Select(u => u.id), kv => kv.Key, kv => kv.Value) &&
                Evaluate(filterMod.power_level(filter.power_level), list.Select(u => new KeyValuePair<string, int>(u.id, u.power_level)), content.unitsData.Values.Select(u => u.id), kv => kv.Key, kv => kv.Value);
        }

        /// <summary>
        /// Every member of the enum becomes a placeholder, so members with no unit in the list are
        /// substituted as 0 rather than left as text.
        /// </summary>
        private static bool EvaluateEnum<T>(string expression, IEnumerable<T> list)
        {
            return Evaluate(expression, list, Enum.GetValues(typeof(T)).Cast<T>());
        }

        private static bool Evaluate<T>(string expression, IEnumerable<T> list, IEnumerable<T> names)
        {
            // Each item adds 1, so names become counts: for tokens [fire, fire, water], "fire" in
            // the expression becomes "2".
            return Evaluate<T, T>(expression, list, names, o => o, o => 1);
        }

        private static bool Evaluate<V, K>(string expression, IEnumerable<V> list, IEnumerable<K> names, Func<V, K> nameOf, Func<V, int> valueOf)
        {
            if (string.IsNullOrEmpty(expression))
                return true;

            // dict.Add throws ArgumentException if names contains the same value twice.
            Dictionary<K, int> dict = new Dictionary<K, int>();
            foreach (K name in names)
            {
                dict.Add(name, 0);
            }
            foreach (V item in list)
            {
                var key = nameOf(item);
                // Items whose key is not among the known names are ignored rather than added.
                if (dict.ContainsKey(key))
                    dict[key] += valueOf(item);
            }
            // Longest names are replaced first, so with names "Orc" and "OrcChief" the longer one
            // is rewritten before "Orc" can alter its prefix.
            foreach (K name in names.OrderByDescending(value => value.ToString().Length))
            {
                expression = expression.Replace(name.ToString(), dict[name].ToString());
            }
            if (MathEvaluator.Evaluate(expression) == 0)
                return false;
            return true;
        }

        public enum Team
        {
            Player,
            Enemy
        }

        public static List<Unit> UnitsFromProfile(PlayerProfileData profile, MetaContentParser content, Team team = Team.Player)
        {
            // Only units with level 1 or higher are taken from both units and totem_units; Union
            // also drops duplicates using the element type's default equality.
            return profile.units.Where(unit => unit.level >= 1).Union(profile.totem_units.Where(unit => unit.level >= 1))
                .Select(unit => CreateUnit(unit, team, content)).ToList();
        }

        public class Unit
        {
            public string id;
            public Team team;
            public Common.Category category;
            public string token;
            public Common.Element element;
            public string[] tags;
            public int level;
            public int auto_level;
            public int power_level;
        }

        // Filter function gets a string and returns a modified version of it to filter units from it based on a mod.
        public delegate string FilterMod(string s);

        public class FilterMods
        {
            /// <summary>
            /// Each field defaults to TextUtils.Identity; replacing one delegate rewrites only that
            /// expression before it is evaluated.
            /// </summary>
            public FilterMod team = InGame.Utils.TextUtils.Identity;
            public FilterMod category = InGame.Utils.TextUtils.Identity;
            public FilterMod token = InGame.Utils.TextUtils.Identity;
            public FilterMod element = InGame.Utils.TextUtils.Identity;
            public FilterMod name = InGame.Utils.TextUtils.Identity;
            public FilterMod level = InGame.Utils.TextUtils.Identity;
            public FilterMod auto_level = InGame.Utils.TextUtils.Identity;
            public FilterMod power_level = InGame.Utils.TextUtils.Identity;
        }

        /// <summary>
        /// Returns the unit data for every unit id that appears as a word in the named filter's
        /// name expression; other filter fields are not consulted.
        /// </summary>
        internal static IEnumerable<UnitData> FindUnits(string filter, MetaContentParser content)
        {
            // An empty or unknown filter id yields an empty array instead of null.
            if (string.IsNullOrEmpty(filter) || !content.unitFilters.Keys.Contains(filter))
                return new UnitData[0];

            List<UnitData> units = new List<UnitData>();
            UnitFilter unitFilter = content.unitFilters[filter];
            // Words are runs that start with letters and may continue with digits or underscores;
            // words that are not unit ids (for example numbers or operators) are dropped, and a
            // repeated id is added again.
            foreach (Match match in Regex.Matches(unitFilter.name, @"[A-Za-z]+[A-Za-z_0-9]*"))
            {
                if (content.unitsData.Keys.Contains(match.Value))
                    units.Add(content.unitsData[match.Value]);
            }

            return units;
        }
    }
}
