/*
 * Acts as a lane player that never issues commands and ignores every message sent to it, and it
 * reports itself as a bot. Its name comes from a random number. Its profile is built on the first
 * GetProfile call and then cached. That call picks a random regular hero with a token name as the
 * avatar, stores the GetArmy result as the only army and fills the profile's units from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceMessages;
using Lanes;
using InGame.Utils;

namespace Common
{
    public class DummyBot : LanePlayer
    {
        protected Lanes.MetaContentParser metaContent;

        public DummyBot(Lanes.MetaContentParser metaContent, int id, PlayerTeam team)
        {
            this.id = id;
            this.team = team;
            name = BotNames.GetName(new System.Random().Next());
            this.metaContent = metaContent;
        }

        public int GetId() { return id; }
        public virtual string GetName() { return name; }
        public PlayerTeam GetTeam() { return team; }
        public Messages.PlayerCommand GetCommand(Simulation simulation) { return null; }
        public void Send(object message) { }
        public void Send(string type, params object[] parameters) { }
        public bool IsBot() { return true; }

        /// <summary>
        /// This is virtual, so subclasses can supply their own army. GetProfile calls through this
        /// method, so an override also changes the cached profile.
        /// </summary>
        public virtual Army GetArmy()
        {
            return Bot.GenericArmy(metaContent, 0);
        }

        public virtual PlayerProfileData GetProfile()
        {
            if (profile == null)
            {
                var random = new System.Random();
				profile = Bot.CreateProfile(GetId() + random.Next());
				// Only units whose category is a regular hero and whose token name is non-empty
				// are candidates for the avatar.
				profile.pub.avatar = metaContent.unitsData.Where(u => EnumUtils.IsRegularHero(u.Value.category) && !string.IsNullOrEmpty(u.Value.token_name))
					.Select(u => u.Value.id).ElementAtChecked(random.Next());
                profile.armies = new List<Army>() { GetArmy() };
                Bot.FillProfileUnitsWithArmy(metaContent, profile);
            }
            return profile;
        }

        public EGameMode GameMode() { return EGameMode.Ranked; }

        private int id;
        private PlayerTeam team;
        private string name;
        private PlayerProfileData profile = null;
    }
}
