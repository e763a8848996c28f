/*
 * Supplies the opponent for the third tutorial: an army built from a fixed list of four content
 * names, an invoker entry and three unit entries, plus the shared tutorial bot profile from
 * BotTutorial. The id, seed, team and skill it receives go to Bot unchanged.
 */
using System.Collections.Generic;
using Lanes;
using ServiceMessages;

namespace Common
{
    public class BotThirdTutorial : Bot
    {
        public BotThirdTutorial(MetaContentParser metaContent, int id, int rseed, PlayerTeam team, int skill)
            : base(metaContent, id, rseed, team, skill, false)
        {
        }

        public override Army GetArmy()
        {
            return CreateArmy(new List<string>()
            {
                "Tuto3BotInvoker",
                "Tuto3BotUnit1",
                "Tuto3BotUnit2",
                "Tuto3BotUnit3",
            });
        }

        public override PlayerProfileData GetProfile()
        {
            return BotTutorial.TutorialBotProfile("Vee", "Vee");
        }
    }
}
