// Part of the game server stand-in (the game's real server is not rebuilt here): the lobby requests (login,
// content, profile, clock), each handed to the project's own rules where it holds them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common;
using InGame.Utils;
using Lanes;
using ServiceMessages;

namespace GameServer
{
	/// <summary>
	/// The lobby's session and profile requests: login (answered with the content files' addresses and
	/// checksums, then the device's profile), profile reload, save, flush and language, ping, and the server
	/// clock. Profiles are kept by device id while the server runs; a new device gets a profile set up by the
	/// project's own first-time rules.
	/// </summary>
	public partial class Lobby
	{
		public static readonly string[] CONTENT_FILES = { "content.json.gz", "metagamecontent.json.gz", "localization.json.gz" };

		/// <summary>
		/// The leader, heroes and titan a new player starts with (the leader first).
		/// </summary>
		public static readonly string[] STARTING_ARMY = { "FireInvoker", "Knight", "Archer", "Priest", "Golem" };

		public readonly LobbyServer Server;
		public readonly Dictionary<string, PlayerProfileData> Profiles = new Dictionary<string, PlayerProfileData>();
		public readonly Dictionary<string, string> Languages = new Dictionary<string, string>();
		public readonly Dictionary<string, HashSet<string>> Friends = new Dictionary<string, HashSet<string>>();
		public readonly MetaContentParser Meta;

		private readonly string battleAddress;
		private readonly Dictionary<string, object> contentURLs = new Dictionary<string, object>();
		private readonly Dictionary<string, object> checksums = new Dictionary<string, object>();

		/// <param name="contentDir">The folder of the shipped content (metagamecontent.json, content.json,
		/// localization.json).</param>
		/// <param name="battleAddress">The battle server's address (host:port) the clients are sent to.</param>
		public Lobby(LobbyServer server, string contentDir, string battleAddress)
		{
			Server = server;
			this.battleAddress = battleAddress;
			foreach (string name in CONTENT_FILES)
			{
				string path = Path.GetFullPath(Path.Combine(contentDir, name.Replace(".gz", string.Empty)));
				contentURLs[name] = new Uri(path).AbsoluteUri;
				checksums[name] = File.ReadAllText(path).getMd5Hash();
			}
			Meta = new MetaContentParser(File.ReadAllText(Path.Combine(contentDir, "metagamecontent.json")));

			server.Handle("LoginExtended", LoginExtended);
			server.Handle("ProfileRequest", (c, m) => c.Send(ProfileLoaded(c)));
			server.Handle("ProfileSave", ProfileSave);
			server.Handle("ProfileFlush", (c, m) => c.Send("Received"));
			server.Handle("ProfileSetLanguage", (c, m) => { Languages[c.DeviceId] = m.GetString(0); c.Send("Received"); });
			server.Handle("Ping", (c, m) => c.Send("Received"));
			server.Handle("QuestsNow", (c, m) => c.Send("QuestsNow", StringDate.String(server.Now)));
			server.Handle("ArmyUpdate", (c, m) => { Model.Army.OnArmyUpdate(m, ProfileOf(c), Meta); c.Send("Received"); });
			server.Handle("ArmySelect", (c, m) => { ProfileOf(c).currentArmy = m.GetInt(0); c.Send("Received"); });
			server.Handle(Model.Season.REMAINING_SECONDS, (c, m) => c.Send(Model.Season.REMAINING_SECONDS, Model.Season.RemainingSeconds()));
			server.Handle(Model.Season.RANK_POSITION, (c, m) => c.Send(Model.Season.RANK_POSITION, (long)(SeasonRanking().FindIndex(p => p.pub.id == m.GetString(0)) + 1)));
			server.Handle(Model.Season.RANKING, SeasonRankingPage);
			server.Handle(Model.Rank.CLAIM, (c, m) => { Model.Rank.ClaimReward(ProfileOf(c), Meta, m.GetInt(0)); c.Send("Received"); });
			server.Handle(Model.Friends.LIST, FriendsList);
			server.Handle(Model.Friends.IS_FRIEND, (c, m) => c.Send(Model.Friends.IS_FRIEND, FriendsOf(ProfileOf(c).pub.id).Contains(m.GetString(0))));
			FriendsAndGifts(server);
			FriendChallenges(server);
			server.Handle("UnitUpgrade", (c, m) => { Model.Unit.Upgrade(m.GetString(0), ProfileOf(c), Meta, server.Now); c.Send("Received"); });
			server.Handle("UnitIsUpgradeReady", (c, m) => c.Send("UnitIsUpgradeReady", Model.Unit.IsUpgradeReady(ProfileOf(c), Meta, server.Now)));
			server.Handle(Model.Unit.PAY_GEMS_TO_UPGRADE, (c, m) => { Model.Unit.PayGemsToUpgrade(ProfileOf(c), Meta, server.Now); c.Send("Received"); });
			server.Handle("UnitLevelUpPowerup", (c, m) => { Model.Unit.LevelUpPowerup(m.GetString(0), ProfileOf(c), Meta); c.Send("Received"); });
			server.Handle("LevelUpMinions", (c, m) => { Model.Unit.LevelUpMinions(m.GetString(0), ProfileOf(c), Meta); c.Send("Received"); });
			server.Handle("UnitIsNotNew", (c, m) => { Model.Unit.UnitIsNotNew(m.GetString(0), ProfileOf(c)); c.Send("Received"); });
			server.Handle("ProfileClaimLevelUpReward", (c, m) => { ClaimLevelUpReward(ProfileOf(c)); c.Send("Received"); });
			server.Handle(Model.Gacha.THROW, (c, m) => { Message answer = Message.Create(Model.Gacha.ANSWER); Model.Gacha.OnGachaThrow(m.GetInt(0), Meta, ProfileOf(c), new Random()).Serialize(answer); c.Send(answer); });
			server.Handle(Model.Gacha.GUARANTEED, (c, m) => { Model.Gacha.changeGuaranteedBox(ProfileOf(c), Meta); c.Send("Received"); });
			server.Handle("QuestsClaim", (c, m) => { Model.Quests.Claim(ProfileOf(c), Meta, m.GetInt(0), StringDate.String(server.Now)); c.Send("Received"); });
			server.Handle("QuestsPass", (c, m) => { Model.Quests.Pass(ProfileOf(c), Meta, m.GetInt(0), StringDate.String(server.Now)); c.Send("Received"); });
			server.Handle("QuestsGetNext", (c, m) => { Model.Quests.GetNext(ProfileOf(c), Meta, m.GetInt(0), StringDate.String(server.Now)); c.Send("Received"); });
			server.Handle("QuestsPayToGetNext", (c, m) => { Model.Quests.PayToGetNext(Meta, m.GetInt(0), ProfileOf(c), server.Now); c.Send("Received"); });
			server.Handle("ProfileSetWish", (c, m) => { ProfileOf(c).pub.wish = m.GetString(0); c.Send("Received"); });
			server.Handle("ProfileSetAvatar", (c, m) => { ProfileOf(c).pub.avatar = m.GetString(0); c.Send("Received"); });
			server.Handle("AchievementsClaim", (c, m) => { Model.Achievements.Claim(ProfileOf(c), Meta, m.GetInt(0)); c.Send("Received"); });
			server.Handle("AchievementsMarkSeen", (c, m) => { Model.Achievements.MarkAsSeen(ProfileOf(c), m.GetInt(0), m.GetBoolean(1)); c.Send("Received"); });
			server.Handle("QuestsMarkSeenNextReady", (c, m) => { Model.Quests.MarkAsSeenNextReady(ProfileOf(c), m.GetInt(0), m.GetBoolean(1)); c.Send("Received"); });
			server.Handle(Model.Sponsored.GET_NEW_SPONSORED, (c, m) => { Model.Sponsored.GetNewSponsoredHeroes(ProfileOf(c), Meta); c.Send("Received"); });
			server.Handle(Model.Sponsored.SPONSORED_RESTORE, (c, m) => { Model.Sponsored.SpnosoredHardReset(ProfileOf(c)); c.Send("Received"); });
			// The advert network's word that the sponsored hero's video was watched (AdsController.PlayAd).
			server.Handle(Model.Sponsored.IS_READY_TO_EQUIP, (c, m) => { Model.Sponsored.SetReadytoEquip(ProfileOf(c), Meta, m.GetString(0)); c.Send("Received"); });
		}

		public PlayerProfileData ProfileOf(LobbyConnection c)
		{
			return Profiles[c.DeviceId];
		}

		private void LoginExtended(LobbyConnection c, Message m)
		{
			var login = Lanes.MiniJSON.Json.Deserialize(m.GetString(0)) as Dictionary<string, object>;
			c.DeviceId = login["deviceId"].ToString();
			Languages[c.DeviceId] = login["language"].ToString();
			if (!Profiles.ContainsKey(c.DeviceId))
			{
				Profiles[c.DeviceId] = NewProfile(c.DeviceId, login["username"].ToString());
				Server.Log("new profile " + Profiles[c.DeviceId].pub.id + " for device " + c.DeviceId);
			}
			else
				Model.Season.CheckSeason(Profiles[c.DeviceId], Meta);

			var response = new Dictionary<string, object> {
				{ "version", "0.7" },
				{ "gameURLs", new List<object> { battleAddress } },
				{ "contentURLs", contentURLs },
				{ "chk", checksums }
			};
			c.Send("LoginResponse", Lanes.MiniJSON.Json.Serialize(response));
			c.Send(ProfileLoaded(c));
		}

		/// <summary>
		/// The season's ranking: every player, the best rank first, then the most stars, then the highest elo.
		/// </summary>
		public List<PlayerProfileData> SeasonRanking()
		{
			return Profiles.Values.OrderBy(p => p.pub.rank).ThenByDescending(p => p.stars).ThenByDescending(p => p.pub.elo).ToList();
		}

		/// <summary>
		/// The ranking's entries from one position to another (counted from 1); none past the last player.
		/// </summary>
		private void SeasonRankingPage(LobbyConnection c, Message m)
		{
			List<PlayerProfileData> ranking = SeasonRanking();
			RankingList page = new RankingList();
			for (long i = Math.Max(1, m.GetLong(0)); i <= Math.Min(m.GetLong(1), ranking.Count); i++)
				page.entries.Add(new RankingEntry { ranking = i, last_season_ranking = ranking[(int)i - 1].last_season_rank, pub = ranking[(int)i - 1].pub });
			Message answer = Message.Create(Model.Season.RANKING);
			page.Serialize(answer);
			c.Send(answer);
		}

		/// <summary>
		/// The public ids of a player's friends.
		/// </summary>
		public HashSet<string> FriendsOf(string id)
		{
			if (!Friends.ContainsKey(id))
				Friends[id] = new HashSet<string>();
			return Friends[id];
		}

		/// <summary>
		/// The public profiles of the player's friends, then which of them are online, each time the list is asked for
		/// (a menu loaded again starts with nobody online).
		/// </summary>
		private void FriendsList(LobbyConnection c, Message m)
		{
			HashSet<string> friends = FriendsOf(IdOf(c));
			PublicProfileList list = new PublicProfileList { profiles = Profiles.Values.Where(p => friends.Contains(p.pub.id)).Select(p => p.pub).ToList() };
			Message answer = Message.Create(Model.Friends.LIST_ANSWER);
			list.Serialize(answer);
			c.Send(answer);
			foreach (string friend in friends.Where(online.ContainsKey))
				c.Send(Model.Friends.ONLINE_STATUS, friend, true, false);
		}

		private void ProfileSave(LobbyConnection c, Message m)
		{
			PlayerProfileData profile = new PlayerProfileData();
			profile.ParseFromMessage(m);
			Profiles[c.DeviceId] = profile;
			c.Send("Received");
		}

		/// <summary>
		/// The reward of the first level the player reached and has not claimed (the xp table's bundle of that level); the
		/// last one claimed ends the level-up.
		/// </summary>
		private void ClaimLevelUpReward(PlayerProfileData profile)
		{
			if (!profile.xp_level_up)
				return;
			int level = Model.Profile.GetLevel(profile, Meta) - profile.xp_level_up_nlevels + 1;
			profile.xp_level_up = --profile.xp_level_up_nlevels > 0;
			Model.Profile.Reward(Meta.xp[level.ToString()].reward, profile, Meta);
		}

		private Message ProfileLoaded(LobbyConnection c)
		{
			Message m = Message.Create("ProfileLoaded");
			ProfileOf(c).Serialize(m);
			return m;
		}

		/// <summary>
		/// A new player's profile: the project's fresh profile (Bot.CreateProfile: elo, rank) under the player's
		/// name, every playable unit with the starting army's at level 1, the leader's totem units, three armies,
		/// an entry per achievement, the current season, then the project's first-time rules.
		/// </summary>
		private PlayerProfileData NewProfile(string deviceId, string username)
		{
			PlayerProfileData profile = Common.Bot.CreateProfile(new Random().Next());
			profile.device_id = deviceId;
			profile.pub.id = Guid.NewGuid().ToString("N");
			profile.pub.username = username;
			foreach (UnitData unit in Meta.unitsData.Values.Where(u => !string.IsNullOrEmpty(u.token_name)))
				profile.units.Add(new Unit { name = unit.id, level = STARTING_ARMY.Contains(unit.id) ? 1 : 0, power_level = STARTING_ARMY.Contains(unit.id) ? 1 : 0, auto_level = STARTING_ARMY.Contains(unit.id) ? 1 : 0 });
			MetaContentParser.TotemData totem = Meta.totems[STARTING_ARMY[0]];
			profile.totem_units.Add(new Unit { name = totem.tower, level = 1 });
			profile.totem_units.Add(new Unit { name = totem.minion, level = 1 });
			for (int i = 0; i < 3; i++)
				profile.armies.Add(new Army { heroes = new List<string>(STARTING_ARMY) });
			foreach (Lanes.Achievement achievement in Meta.achievements.Values)
				profile.achievements.Add(new ServiceMessages.Achievement { id = achievement.id });
			profile.season = Model.Season.Current();
			Model.Quests.FillFirstTime(profile, Meta);
			Model.Rank.FillFirstTime(profile, Meta);
			Model.Sponsored.Validate(profile);
			return profile;
		}
	}
}
