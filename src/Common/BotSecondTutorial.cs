/*
 * Keeps the decision logic of Bot but reports a fixed four-unit tutorial army and a profile with
 * the name and avatar "Vee".
 */
using System.Collections.Generic;
using Lanes;
using ServiceMessages;

namespace Common
{
    public class BotSecondTutorial : Bot
    {
        public BotSecondTutorial(MetaContentParser metaContent, int id, int rseed, PlayerTeam team, int skill) : 
            base(metaContent, id, rseed, team, skill, false)
        {
        }

        public override Army GetArmy()
        {
            return Bot.CreateArmy(new List<string> { "Tuto2BotInvoker", "Tuto2BotUnit1", "Tuto2BotUnit2", "Tuto2BotUnit3"});
        }

        public override PlayerProfileData GetProfile()
        {
            return BotTutorial.TutorialBotProfile("Vee", "Vee");
        }
	}
}
