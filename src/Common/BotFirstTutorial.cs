/*
 * Supplies a tutorial opponent with a fixed three-unit army and a profile named "Vortigern" with
 * the "FireDragon" avatar. GetProfile builds a fresh profile on every call and fills its units
 * from that army, and GetName reads the username from it.
 */
using System.Collections.Generic;
using Lanes;
using ServiceMessages;

namespace Common
{
    public class BotFirstTutorial : DummyBot
    {
        public BotFirstTutorial(MetaContentParser metaContent, int id, PlayerTeam team) : 
            base(metaContent, id, team)
        {
        }

        public override string GetName()
        {
            return GetProfile().pub.username;
        }

        public override Army GetArmy()
        {
            return Bot.CreateArmy(new List<string> { "Tuto1BotInvoker", "Tuto1BotUnit1", "Tuto1BotUnit2" });
        }

        public override PlayerProfileData GetProfile()
        {
            var ret = BotTutorial.TutorialBotProfile("FireDragon", "Vortigern");
			ret.armies = new List<Army>();
			ret.armies.Add(GetArmy());
            Bot.FillProfileUnitsWithArmy(metaContent, ret);
			return ret;
		}
	}
}
