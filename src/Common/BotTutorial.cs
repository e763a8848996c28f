/*
 * Provides a Bot whose reported profile is always a freshly built tutorial profile.
 * TutorialBotProfile replaces the random username from CreateProfile with the given name and sets
 * the given avatar id.
 */
using Lanes;
using ServiceMessages;

namespace Common
{
    public class BotTutorial : Bot
    {
        public BotTutorial(MetaContentParser metaContent, int id, int rseed, PlayerTeam team, int skill) : 
            base(metaContent, id, rseed, team, skill, false)
        {
        }


        public static PlayerProfileData TutorialBotProfile(string avatar = "Vee", string name = "Vee")
        {
            var ret = CreateProfile(new System.Random().Next());
            ret.pub.username = name;
            ret.pub.avatar = avatar;
            return ret;
        }

        public override PlayerProfileData GetProfile()
        {
            return TutorialBotProfile("Vee","Vee");
        }
	}
}
