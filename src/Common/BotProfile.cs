using System.Collections.Generic;
using System.Linq;
using Lanes;
using ServiceMessages;

namespace Common
{
    public partial class Bot
    {
        /// <summary>
        /// Gives a bot's profile a level 1 unit for each hero of its armies, and for the tower and
        /// minion of each army's invoker totem, so that its battle config finds levels for them.
        /// </summary>
        public static void FillProfileUnitsWithArmy(MetaContentParser metaContent, PlayerProfileData profile)
        {
            foreach (Army army in profile.armies.Where(a => a != null))
            {
                army.heroes.ForEach(hero => AddUnit(profile.units, hero));
                if (army.heroes.Count > 0 && metaContent.totems.ContainsKey(army.heroes[0]))
                {
                    AddUnit(profile.totem_units, metaContent.totems[army.heroes[0]].tower);
                    AddUnit(profile.totem_units, metaContent.totems[army.heroes[0]].minion);
                }
            }
        }

        private static void AddUnit(List<Unit> units, string name)
        {
            if (!units.Any(u => u.name == name))
            {
                units.Add(new Unit { name = name, level = 1, power_level = 1, auto_level = 1 });
            }
        }
    }
}
