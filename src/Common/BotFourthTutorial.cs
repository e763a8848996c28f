/*
 * Supplies the opponent for the fourth tutorial: an army built from a fixed list of five content
 * names, an invoker entry and four unit entries, plus the shared tutorial bot profile from
 * BotTutorial. The id, seed, team and skill it receives go to Bot unchanged.
 */
using System.Collections.Generic;
using Lanes;
using ServiceMessages;

namespace Common
{
    public class BotFourthTutorial : Bot
    {
        public BotFourthTutorial(MetaContentParser metaContent, int id, int rseed, PlayerTeam team, int skill)
            : base(metaContent, id, rseed, team, skill, false)
        {
        }

        public override Army GetArmy()
        {
            return CreateArmy(new List<string>()
            {
                "Tuto4BotInvoker",
                "Tuto4BotUnit1",
                "Tuto4BotUnit2",
                "Tuto4BotUnit3",
                "Tuto4BotUnit4",
            });
        }

        public override PlayerProfileData GetProfile()
        {
            return BotTutorial.TutorialBotProfile("Vee", "Vee");
        }
    }
}
