/*
 * Adds other players straight into the lobby's profiles and friend lists, then checks the social
 * panel against them. It covers the leaderboard's order and profile popups with friend requests,
 * and the rank badges' rewards and claims, including a season turnover at login. It also covers
 * friends shown on their rank's badge, a claim the server never unlocked, and the share sheet.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameServer;
using ServiceMessages;
using Assets.Scripts.Menus.PanelControllers.Ranking;
using UnityEngine;
using Xunit;
using GameObject = UnityEngine.GameObject;

namespace Lanes.Tests.Social
{
	/// <summary>
	/// The social panel of the start's Main_Menu (SocialScene) against the lobby stand-in on a free port of 127.0.0.1:
	/// the season leaderboard and the rank ladder's rewards, as the player clicks.
	/// </summary>
	public class SocialTests : MenuFixture
	{
		/// <summary>
		/// Single throws if no lobby profile, or more than one, has this device id.
		/// </summary>
		private PlayerProfileData Me => lobby.Profiles.Values.Single(p => p.device_id == UnityHost.DeviceId);

		private PlayerProfileData AddPlayer(string name, int rank, int stars)
		{
			PlayerProfileData other = new PlayerProfileData { stars = stars, last_season_rank = rank + 1 };
			other.pub.id = name + "-id";
			other.pub.username = name;
			other.pub.rank = rank;
			// Profiles are stored under the name, so a second AddPlayer with the same name
			// replaces the first.
			return lobby.Profiles[name] = other;
		}

		[Fact]
		public void TheLeaderboardListsThePlayersBestRankFirstAndOpensAnotherPlayersProfile()
		{
			// Ann is a rank better, Bob is at the player's rank with one star more, and Cid is a
			// rank worse. The lower rank number comes first and stars break ties, so the order is
			// Ann, Bob, the player, Cid.
			AddPlayer("Ann", Me.pub.rank - 1, 0);
			AddPlayer("Bob", Me.pub.rank, Me.stars + 1);
			AddPlayer("Cid", Me.pub.rank + 1, 0);
			// Left before its ranking came, then opened again: each player is listed once.
			UICamera.Click(GameObject.Find("Button Social"));
			Click("Button Quests");
			Click("Button Social");
			TopRanking top = GameObject.Find("Panel Season Ranking").GetComponent<TopRanking>();
			Assert.True(UnityHost.RunUntil(() => !top.loading.activeSelf, 200));
			// Cleared rows are left out and the rest are sorted by their position text, so the
			// check does not rely on grid order.
			RankingSlot[] slots = top.grid.GetComponentsInChildren<RankingSlot>().Where(s => !s.Cleared).OrderBy(s => int.Parse(s.position.text)).ToArray();
			Assert.Equal(new[] { "Ann", "Bob", PlayerProfile.Instance.data.pub.username, "Cid" }, slots.Select(s => s.profile.username.text));
			Assert.Equal(new[] { "1", "2", "3", "4" }, slots.Select(s => s.position.text));
			// The third row is the player's own.
			Assert.True(slots[2].highlight.activeSelf);
			Assert.False(top.notRanked.activeSelf);
			// Time left in the season reads as days and hours, e.g. 12d 05h.
			Assert.Matches(@"^\d+d \d+h$", GameObject.Find("Time To End Season").GetComponent<TimeToEndSeason>().label.text);
			SeasonController season = GameObject.Find("Season").GetComponent<SeasonController>();
			// The month uses the invariant culture, so it is the English three-letter name.
			Assert.Equal((DateTime.Now.Year + " " + DateTime.Now.ToString("MMM", System.Globalization.CultureInfo.InvariantCulture)), season.year.text + " " + season.month.text);

			// Bob is a friend, so his add-friend button stays hidden; Ann, opened next, is not a
			// friend, so hers shows.
			lobby.FriendsOf(Me.pub.id).Add("Bob-id");
			UICamera.Click(slots[1].gameObject);
			Assert.True(UnityHost.RunUntil(() => top.panelProfile.activeSelf, 200));
			FriendProfileManager profile = top.panelProfile.GetComponent<FriendProfileManager>();
			Assert.Equal("Bob", profile.profile.username.text);
			Assert.False(profile.addFriend.gameObject.activeSelf);

			UICamera.Click(slots[0].gameObject);
			Assert.True(UnityHost.RunUntil(() => profile.profile.username.text == "Ann", 200));
			UnityHost.RunFrames(2);
			Assert.True(profile.addFriend.content.activeInHierarchy);
			UICamera.Click(profile.addFriend.content);
			// The request is stored under Ann's id and lists the player's id; GetValueOrDefault
			// and ?. keep the poll false until that entry exists.
			Assert.True(UnityHost.RunUntil(() => lobby.FriendRequests.GetValueOrDefault("Ann-id")?.Contains(Me.pub.id) == true, 200));
			Assert.True(profile.addFriend.labelSent.activeSelf);

			// The player's own row reloads the list around it; the row given to another player opens their profile.
			AddPlayer("Dan", Me.pub.rank - 1, 0);
			UICamera.Click(slots[2].gameObject);
			Assert.True(UnityHost.RunUntil(() => !slots[2].Cleared && !slots[2].highlight.activeSelf, 200));
			UICamera.Click(slots[2].gameObject);
			// A click on that other player's row opens a profile instead of reloading, so the row
			// stays filled.
			Assert.False(slots[2].Cleared);
			Assert.True(UnityHost.RunUntil(() => profile.profile.username.text == slots[2].profile.username.text, 200));
		}

		[Fact]
		public void ClickingABadgeShowsItsRewardsAndTheClaimReachesTheServer()
		{
			// Climbed this season from 20 to 18 to 15: both reached ranks' rewards are unlocked.
			OnServer(p => { p.initial_season_rank = 20; p.pub.rank = 15; p.ranking_rewards[18].unlocked = p.ranking_rewards[15].unlocked = true; });
			int boxes = Me.gachas.Count;
			Click("Button Social");
			BadgeLogic badge = GameObject.Find("Badge15").GetComponent<BadgeLogic>();
			// The panel opens on the player's own rank, 15, whose unlocked reward raises the
			// notification; the claim below therefore claims rank 15.
			Assert.True(badge.myRankSelection.activeSelf);
			Assert.True(badge.notification.activeSelf);
			RankingReward rewards = GameObject.Find("Rewards").GetComponent<RankingReward>();
			Click("Button Claim");
			Assert.True(UnityHost.RunUntil(() => Me.ranking_rewards[15].claimed && rewards.claimed_notification.activeSelf, 200));
			// The claim gives one box, on the server and in the client's profile.
			Assert.Equal(boxes + 1, Me.gachas.Count);
			Assert.Equal(Me.gachas.Count, PlayerProfile.Instance.data.gachas.Count);
			Assert.False(badge.notification.activeSelf);

			// Over ranks 1 to 25, instant rewards show only below the starting rank 20, the box
			// icon hides at the claimed rank 15, and only rank 18 can still be claimed.
			foreach (int rank in Enumerable.Range(1, 25))
			{
				Click("Badge" + rank);
				RankStar content = lobby.Meta.rankStars[rank.ToString()];
				Assert.Equal(rank < 20, rewards.instant_reward_panel.activeSelf);
				// The box sprite is set for every rank, even where its panel is hidden.
				Assert.Equal(lobby.Meta.boxes[content.instant_reward.gachas[0].type].image, rewards.box_icon_sprite.spriteName);
				Assert.Equal(rank < 20 && rank != 15, rewards.box_icon_sprite.gameObject.activeInHierarchy);
				Assert.True(rewards.season_reward_panel.activeSelf);
				// The season reward's gem amount shows for every rank.
				Assert.Equal(content.season_reward.gems.ToString(), rewards.item_1.GetChildByName("amount").GetComponent<UILabel>().text);
				Assert.Equal(rank == 18, rewards.claim_button.gameObject.activeInHierarchy && rewards.claim_button.isEnabled);
				Assert.Equal(rank == 15, rewards.claimed_notification.activeInHierarchy);
			}

			// Back a month later: the login turns the season, paying rank 15's season reward and lowering the rank.
			Me.season = Model.Season.Current() - 1;
			int gems = Me.gems;
			// header is cleared so the poll waits for the restarted client's header rather than
			// the old one.
			header = null;
			ClientSession.instance.RestartClient();
			Assert.True(UnityHost.RunUntil(() => header != null && header.bInfoLoaded, 1500));
			PlayerProfileData turned = PlayerProfile.Instance.data;
			// Rank 15 becomes last_season_rank, and the new season's rank and starting rank are
			// both 23.
			Assert.Equal(new[] { 15, 23, 23 }, new[] { turned.last_season_rank, turned.pub.rank, turned.initial_season_rank });
			Assert.Equal(gems + lobby.Meta.seasonRewards["15"].reward.gems, turned.gems);
			// Two boxes more than at the start: the one claimed above and one more from the login.
			Assert.Equal(boxes + 2, turned.gachas.Count);
			// Claims start over in the new season.
			Assert.False(turned.ranking_rewards[15].claimed);
		}

		[Fact]
		public void FriendsShowOnTheBadgeOfTheirRank()
		{
			// Ann, a friend, is one rank above the player; Bob, not a friend, is two above, so
			// only Ann's badge lists a friend.
			PlayerProfileData ann = AddPlayer("Ann", Me.pub.rank - 1, 0);
			ann.pub.avatar = "Knight";
			AddPlayer("Bob", Me.pub.rank - 2, 0);
			lobby.FriendsOf(Me.pub.id).Add(ann.pub.id);
			// The friends list is refreshed and awaited before the panel opens, so the badges are
			// built with Ann in it.
			FriendsManager.Instance.ListRefresh();
			Assert.True(UnityHost.RunUntil(() => FriendsManager.Instance.Friends.Count == 1, 200));
			Click("Button Social");
			BadgeLogic badge = GameObject.Find("Badge" + ann.pub.rank).GetComponent<BadgeLogic>();
			Assert.True(badge.friends_grid.activeSelf);
			Assert.Equal("Ann", badge.friends_grid.GetComponentInChildren<AnimationFriendsController>().friendname.text);
			Assert.False(GameObject.Find("Badge" + (ann.pub.rank - 1)).GetComponent<BadgeLogic>().friends_grid.activeSelf);
		}

		[Fact]
		public void AClaimTheServerHasNotUnlockedPaysNothing()
		{
			// Picks a rank above 0 and below the season's starting rank whose instant reward has
			// at least one box; ?. skips ranks without an instant reward.
			int rank = lobby.Meta.rankStars.Keys.Select(int.Parse).Where(r => r > 0 && r < Me.initial_season_rank)
				.First(r => lobby.Meta.rankStars[r.ToString()].instant_reward?.gachas.Count > 0);
			int boxes = Me.gachas.Count;
			// Only the client's copy is unlocked; the lobby's stays locked, so the server leaves
			// the reward unclaimed and adds no box.
			PlayerProfile.Instance.data.ranking_rewards[rank].unlocked = true;
			Click("Button Social");
			Click("Badge" + rank);
			Click("Button Claim");
			Assert.True(PlayerProfile.Instance.data.ranking_rewards[rank].claimed);
			// A request sent after the claim is answered only once the claim was handled.
			bool answered = false;
			// |= keeps answered true once any REMAINING_SECONDS reply has arrived.
			ClientSession.instance.OnMessage += m => answered |= m.Type == Model.Season.REMAINING_SECONDS;
			ClientSession.instance.Send(Model.Season.REMAINING_SECONDS);
			Assert.True(UnityHost.RunUntil(() => answered, 200));
			Assert.False(Me.ranking_rewards[rank].claimed);
			Assert.Equal(boxes, Me.gachas.Count);
		}

		[Fact]
		public void TheShareButtonOpensTheShareSheetWithoutWhatsAppOrFacebook()
		{
			// The count of sheets shown before the click lets Skip(shown).Single() pick exactly
			// the one this click opens.
			var sharing = VoxelBusters.NativePlugins.NPBinding.Sharing;
			int shown = sharing.Shown.Count;
			Click("Button Social");
			Assert.Null(GameObject.Find("Button WhatsApp"));
			// Facebook sharing stays visible but disabled, while the WhatsApp button does not
			// exist at all.
			Assert.False(GameObject.Find("Button Facebook").GetComponent<UIButton>().isEnabled);
			Click("Button Share");
			var sheet = Assert.IsType<VoxelBusters.NativePlugins.ShareSheet>(sharing.Shown.Skip(shown).Single());
			Assert.Equal(InGame.Utils.LocUtils.Localize("TID_SHARE_INVITE"), sheet.Text);
			// The text must be the localized string, not its raw key.
			Assert.NotEqual("TID_SHARE_INVITE", sheet.Text);
		}
	}
}
