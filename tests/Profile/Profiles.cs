using System.Collections.Generic;
using System.Linq;
using Lanes;
using ServiceMessages;

namespace ProfileTests
{
    /// <summary>
    /// A started profile as the shipped content plays it: a fire leader with its totem, three
    /// heroes and a titan at level 1, the other units locked, three armies, quests, rank reward
    /// slots and one entry per achievement.
    /// </summary>
    static class Profiles
    {
        public static readonly string[] Army = { "FireInvoker", "Knight", "Archer", "Priest", "Golem" };

        public static PlayerProfileData New(MetaContentParser content)
        {
            var p = new PlayerProfileData();
            p.pub.id = "player1";
            p.pub.username = "Player One";
            foreach (var u in content.unitsData.Values.Where(u => !string.IsNullOrEmpty(u.token_name)))
                p.units.Add(new Unit { name = u.id, level = Army.Contains(u.id) ? 1 : 0 });
            p.totem_units.Add(new Unit { name = "StoneTower", level = 1 });
            p.totem_units.Add(new Unit { name = "Footman", level = 1 });
            for (int i = 0; i < 3; i++)
                p.armies.Add(new ServiceMessages.Army { heroes = new List<string>(Army) });
            foreach (var a in content.achievements.Values)
                p.achievements.Add(new ServiceMessages.Achievement { id = a.id });
            Model.Quests.FillFirstTime(p, content);
            Model.Rank.FillFirstTime(p, content);
            return p;
        }

        public static Model.TriggerContext Context(string trigger, int value, params (string key, float value)[] values)
        {
            var context = new Model.TriggerContext { trigger = trigger, value = value };
            foreach (var v in values)
                context.contextValues.Add(v.key, v.value);
            return context;
        }
    }
}
