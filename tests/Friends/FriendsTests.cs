/*
 * Drives the friends panel of Main_Menu by clicks and by other players' clients (Peer) on the same
 * lobby server, then checks both the panel's rows and the lobby's tables of profiles, friends,
 * requests, blocks and gifts. Setup either goes through a Peer's messages or writes the lobby's
 * dictionaries directly and then calls FriendsManager.Instance.ListRefresh so the client picks up
 * the change. Each wait uses UnityHost.RunUntil with a frame budget, and the assertions after it
 * read the state that the wait produced. Row and Me look up afresh on every call rather than
 * keeping a reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceMessages;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using GameObject = UnityEngine.GameObject;

namespace Lanes.Tests.Friends
{
	/// <summary>
	/// The friends panel of the start's Main_Menu (FriendsScene) against the lobby stand-in: friend requests and gifts,
	/// as the player clicks.
	/// </summary>
	public class FriendsTests : MenuFixture
	{
		/// <summary>
		/// Single fails if no profile, or more than one, carries this device id. The property is
		/// read again on each use, so token counts reflect the server's latest state.
		/// </summary>
		private PlayerProfileData Me => lobby.Profiles.Values.Single(p => p.device_id == UnityHost.DeviceId);

		private PlayerProfileData AddPlayer(string name)
		{
			PlayerProfileData other = new PlayerProfileData();
			other.pub.id = name + "-id";
			other.pub.username = name;
			// The profile is stored under the bare name with id name + "-id", e.g. "Ann" gives
			// "Ann-id", which the tests then use as literal ids.
			return lobby.Profiles[name] = other;
		}

		/// <summary>
		/// Returns null when no row has the id. GetComponentsInChildren skips inactive objects by
		/// default, so a hidden row counts as absent.
		/// </summary>
		private static FriendSlot Row(string id) => GameObject.Find("Panel Friends").GetComponentsInChildren<FriendSlot>().SingleOrDefault(s => s.profile.id == id);

		/// <summary>
		/// Requests answered on their notice; the friend online shows again once Main_Menu loads again.
		/// </summary>
		[Fact]
		public void ARequestFromAnotherClientIsAnsweredOnItsNoticeAndTheAcceptedFriendCountsOnlineUntilTheyLeave()
		{
			Click("Button Social");
			// The label is kept here and looked up again after the scene reload below, since the
			// old one goes with the old scene.
			UILabel online = GameObject.Find("Friends Online").GetComponent<UILabel>();
			NotificationController notices = UnityEngine.Object.FindObjectOfType<NotificationController>();
			using (Peer ann = new Peer(server.Port))
			using (Peer bob = new Peer(server.Port))
			{
				ann.Login("Ann");
				bob.Login("Bob");
				Assert.True(UnityHost.RunUntil(() => lobby.Profiles.ContainsKey("Ann") && lobby.Profiles.ContainsKey("Bob"), 200));
				ann.Send(Model.Friends.REQUEST, Me.pub.id);
				Assert.True(UnityHost.RunUntil(() => FriendsManager.Instance.Requests.Count == 1, 200));
				Assert.True(notices.PanelFriendRequest.activeSelf && notices.LabelRequestUser.text == "Ann");
				string id = lobby.Profiles["Ann"].pub.id, bobId = lobby.Profiles["Bob"].pub.id;
				Assert.True(UnityHost.RunUntil(() => Row(id) != null, 200));
				UICamera.Click(notices.PanelFriendRequest.transform.Find("Button Accept").gameObject);
				// Accepting hides the notice in the same frame, with no wait.
				Assert.False(notices.PanelFriendRequest.activeSelf);
				Assert.True(UnityHost.RunUntil(() => Row(id)?.CurrentMode == FriendSlot.PanelMode.Friend, 200));
				Assert.Contains(id, lobby.FriendsOf(Me.pub.id));
				Assert.Contains(Me.pub.id, lobby.FriendsOf(id));
				// Only Ann is both connected and a friend at this point, so the count is 1.
				Assert.Equal("1", online.text);

				bob.Send(Model.Friends.REQUEST, Me.pub.id);
				Assert.True(UnityHost.RunUntil(() => notices.PanelFriendRequest.activeSelf && Row(bobId) != null, 200));
				UICamera.Click(notices.PanelFriendRequest.transform.Find("Button Decline").gameObject);
				Assert.False(notices.PanelFriendRequest.activeSelf);
				Assert.True(UnityHost.RunUntil(() => Row(bobId) == null, 200));
				Assert.Empty(lobby.FriendRequests[Me.pub.id]);
				Assert.DoesNotContain(bobId, lobby.FriendsOf(Me.pub.id));

				// The old header is kept so that the wait can tell the reloaded scene's header
				// from it.
				PanelHeaderManager before = header;
				SceneManager.LoadScene("Main_Menu");
				Assert.True(UnityHost.RunUntil(() => header != before && header.bInfoLoaded, 200));
				// Unity's == treats a destroyed object as null, so this checks that no handler
				// left on the session belongs to an object destroyed with the old scene.
				Assert.DoesNotContain(ClientSession.instance.OnMessage.GetInvocationList(), d => d.Target is UnityEngine.Object o && o == null);
				Click("Button Social");
				online = GameObject.Find("Friends Online").GetComponent<UILabel>();
				Assert.True(UnityHost.RunUntil(() => online.text == "1", 200));
				Assert.True(FriendsManager.Instance.IsFriendOnline(id));
			}
			// Disposing both peers closes their connections, so the reloaded label falls to 0.
			Assert.True(UnityHost.RunUntil(() => online.text == "0", 200));
		}

		[Fact]
		public void AChallengeTakenBackWhileItsNoticeWaitsDoesNotComeBack()
		{
			NotificationController notices = UnityEngine.Object.FindObjectOfType<NotificationController>();
			using (Peer ann = new Peer(server.Port))
			using (Peer bob = new Peer(server.Port))
			{
				ann.Login("Ann");
				bob.Login("Bob");
				Assert.True(UnityHost.RunUntil(() => lobby.Profiles.ContainsKey("Ann") && lobby.Profiles.ContainsKey("Bob"), 200));
				string annId = lobby.Profiles["Ann"].pub.id, bobId = lobby.Profiles["Bob"].pub.id;
				foreach (string id in new[] { annId, bobId })
				{
					lobby.FriendsOf(Me.pub.id).Add(id);
					lobby.FriendsOf(id).Add(Me.pub.id);
				}
				// Bob's list request, sent after the friendships were written, is followed by the
				// client seeing Bob online.
				bob.Send(Model.Friends.LIST_REQUESTS);
				Assert.True(UnityHost.RunUntil(() => FriendsManager.Instance.IsFriendOnline(bobId), 200));
				ann.Send("ChallengeBroadcast");
				Assert.True(UnityHost.RunUntil(() => notices.PanelFriendChallenge.activeSelf, 200));
				// Ann takes hers back while the player's own challenge to both holds the notice; then both decline his.
				for (int round = 0; round < 2; round++)
				{
					Click("Button_FriendsChallenge");
					// While the player's own challenge plays, Ann's notice is hidden.
					Assert.True(UnityHost.RunUntil(() => ChallengeClient.IsPlaying && !notices.PanelFriendChallenge.activeSelf, 200));
					// Ann withdraws only in the first round. The second round checks that a later
					// challenge also leaves the notice gone.
					if (round == 0)
						ann.Send("ChallengeBroadcastCancel");
					Assert.True(UnityHost.RunUntil(() => !lobby.Challenges.ContainsKey(annId), 200));
					// The extra frames give a withdrawn notice time to reappear before the check
					// below.
					UnityHost.RunFrames(20);
					Assert.True(ChallengeClient.IsPlaying);
					foreach (Peer friend in new[] { ann, bob })
						friend.Send("ChallengeRequestRejected", Me.pub.id);
					Assert.True(UnityHost.RunUntil(() => !ChallengeClient.IsPlaying, 200));
					// Once the player's challenge has ended, the notice must stay hidden.
					UnityHost.RunFrames(5);
					Assert.False(notices.PanelFriendChallenge.activeSelf);
				}
			}
		}

		[Fact]
		public void ADeclinedRequestAndAnUnfriendedFriendLeaveTheList()
		{
			AddPlayer("Ann");
			AddPlayer("Bob");
			// This replaces any pending request list of the player with a single request from Ann.
			lobby.FriendRequests[Me.pub.id] = new List<string> { "Ann-id" };
			lobby.FriendsOf(Me.pub.id).Add("Bob-id");
			lobby.FriendsOf("Bob-id").Add(Me.pub.id);
			// The lobby tables were written directly, so the client is told to reload its list.
			FriendsManager.Instance.ListRefresh();
			Click("Button Social");
			Assert.True(UnityHost.RunUntil(() => Row("Ann-id") != null && Row("Bob-id") != null, 200));

			UICamera.Click(Row("Ann-id").requestButtons.transform.Find("Button Decline").gameObject);
			Assert.True(UnityHost.RunUntil(() => Row("Ann-id") == null, 200));
			UICamera.Click(Row("Bob-id").friendButtons.transform.Find("Button Unfriend").gameObject);
			Assert.True(UnityHost.RunUntil(() => Row("Bob-id") == null, 200));
			Assert.Empty(lobby.FriendRequests[Me.pub.id]);
			Assert.Empty(lobby.FriendsOf(Me.pub.id));
			// Unfriending removes the link on both sides.
			Assert.Empty(lobby.FriendsOf("Bob-id"));
			Assert.Empty(FriendsManager.Instance.Friends);
		}

		[Fact]
		public void BlockingAFriendEndsTheFriendshipAndUnblockingMakesThemFriendsAgain()
		{
			AddPlayer("Ann");
			lobby.FriendsOf(Me.pub.id).Add("Ann-id");
			lobby.FriendsOf("Ann-id").Add(Me.pub.id);
			FriendsManager.Instance.ListRefresh();
			Click("Button Social");
			Assert.True(UnityHost.RunUntil(() => Row("Ann-id")?.CurrentMode == FriendSlot.PanelMode.Friend, 200));

			UICamera.Click(Row("Ann-id").friendButtons.transform.Find("Button Block").gameObject);
			Assert.True(UnityHost.RunUntil(() => Row("Ann-id")?.CurrentMode == FriendSlot.PanelMode.Blocked, 200));
			// Blocking removes the player from Ann's friends while keeping Ann's row, now in
			// blocked mode.
			Assert.DoesNotContain(Me.pub.id, lobby.FriendsOf("Ann-id"));
			Assert.True(FriendsManager.Instance.IsBlocked("Ann-id"));

			UICamera.Click(Row("Ann-id").blockedButtons.transform.Find("Button Unblock").gameObject);
			Assert.True(UnityHost.RunUntil(() => Row("Ann-id")?.CurrentMode == FriendSlot.PanelMode.Friend, 200));
			Assert.Contains(Me.pub.id, lobby.FriendsOf("Ann-id"));
			Assert.Empty(lobby.Blocked[Me.pub.id]);
		}

		[Fact]
		public void AGiftSentToAFriendTakesTheTokenAndFillsTheirRequestUpToItsTotal()
		{
			// The token belongs to the first unit the player has unlocked (level above 0).
			string token = lobby.Meta.unitsData[Me.units.First(u => u.level > 0).name].token_name;
			OnServer(p => Model.Gifts.AddGiftToProfile(p, token, 5));
			AddPlayer("Ann");
			lobby.FriendsOf(Me.pub.id).Add("Ann-id");
			lobby.FriendsOf("Ann-id").Add(Me.pub.id);
			// Ann asked for 3 and has 2, so one gift completes the request: 2 + 1 = 3, checked
			// below.
			lobby.GiftStatuses["Ann-id"] = new GiftStatus { user_id = "Ann-id", gift_request = token, gift_request_total = 3, gift_request_received = 2 };
			// held is read after the 5 tokens were added.
			int held = Me.tokens.First(t => t.id == token).quantity;
			FriendsManager.Instance.ListRefresh();
			Click("Button Social");
			// The comparison with true turns the null of a missing row into false.
			Assert.True(UnityHost.RunUntil(() => Row("Ann-id")?.buttonSendGift.activeSelf == true, 200));

			UICamera.Click(Row("Ann-id").buttonSendGift);
			Assert.True(UnityHost.RunUntil(() => lobby.GiftsWaiting.ContainsKey("Ann-id"), 200));
			// The client's profile is awaited first, and then the server's copy is checked.
			Assert.True(UnityHost.RunUntil(() => PlayerProfile.Instance.data.tokens.First(t => t.id == token).quantity == held - 1, 200));
			Assert.Equal(held - 1, Me.tokens.First(t => t.id == token).quantity);
			Assert.Equal(3, lobby.GiftStatuses["Ann-id"].gift_request_received);
			Assert.Equal(Me.pub.id, lobby.GiftsWaiting["Ann-id"].Single().profile.id);
			// The send button hides once the gift has been sent.
			Assert.False(Row("Ann-id").buttonSendGift.activeSelf);
		}

		[Fact]
		public void ARequestToAPlayerFoundByFriendCodeReachesTheirRequests()
		{
			AddPlayer("Bob");
			Click("Button Social");
			Transform help = UnityEngine.Object.FindObjectOfType<FriendsListHelpPanel>().transform;
			// With no friends, the help panel shows its no-friends child.
			Assert.True(help.Find("show_nofriends").gameObject.activeInHierarchy);
			PanelSearchFriendsManager search = GameObject.Find("Panel Search Friends").GetComponent<PanelSearchFriendsManager>();
			search.labelFriendCode.text = "Bob-id";
			// The text is set in code, so the change handler is called by hand.
			search.OnInputSearchChange();
			Click("Button Search");
			Assert.True(UnityHost.RunUntil(() => search.grid.GetComponentInChildren<FriendSlot>() != null, 200));
			FriendSlot row = search.grid.GetComponentInChildren<FriendSlot>();
			Assert.Equal("Bob", row.username.text);

			UICamera.Click(row.searchButtons.transform.Find("Button Add").gameObject);
			// GetValueOrDefault gives null while Bob has no request list, which the comparison
			// with true treats as false.
			Assert.True(UnityHost.RunUntil(() => lobby.FriendRequests.GetValueOrDefault("Bob-id")?.Contains(Me.pub.id) == true, 200));
			Assert.True(row.FriendRequestSent);

			search.labelFriendCode.text = "nobody";
			Click("Button Search");
			Assert.True(UnityHost.RunUntil(() => search.grid.GetComponentInChildren<FriendSlot>() == null, 200));
			Assert.True(UnityHost.RunUntil(() => help.Find("no_players_found").gameObject.activeInHierarchy, 200));
			// Only one help child is active, the one telling that no player was found.
			Assert.Equal(1, help.Cast<Transform>().Count(t => t.gameObject.activeSelf));
		}

		[Fact]
		public void AGiftWaitingIsClaimedIntoTheProfileAndATokenRequestReachesTheServer()
		{
			string token = lobby.Meta.unitsData[Me.units.First(u => u.level > 0).name].token_name;
			// A sum over matching entries gives 0 when the player holds none of the token.
			int held = Me.tokens.Where(t => t.id == token).Sum(t => t.quantity);
			ServiceMessages.GiftReceived gift = new ServiceMessages.GiftReceived { profile = AddPlayer("Ann").pub, token = new ServiceMessages.Token { id = token, quantity = 2 } };
			lobby.GiftsWaiting[Me.pub.id] = new List<ServiceMessages.GiftReceived> { gift };
			Click("Button Social");
			// Opening the panel claims the waiting gift of 2 into the profile, so the total
			// becomes held + 2.
			Assert.True(UnityHost.RunUntil(() => PlayerProfile.Instance.data.tokens.Where(t => t.id == token).Sum(t => t.quantity) == held + 2, 200));
			Assert.NotNull(GameObject.Find("Panel Gifts Received").GetComponentInChildren<global::GiftReceived>());
			// The fallback list covers the key being removed after the claim.
			Assert.Empty(lobby.GiftsWaiting.GetValueOrDefault(Me.pub.id) ?? new List<ServiceMessages.GiftReceived>());

			Click("Button Gift Request");
			GiftToken row = GameObject.Find("Panel Gifts Request").GetComponentsInChildren<GiftToken>().First(t => t.name == token);
			UICamera.Click(row.gameObject);
			Assert.True(UnityHost.RunUntil(() => lobby.GiftStatuses.ContainsKey(Me.pub.id) && lobby.GiftStatuses[Me.pub.id].gift_request == token, 200));
			Assert.True(lobby.GiftStatuses[Me.pub.id].gift_request_total > 0);
			// The gift request button hides once a request stands.
			Assert.False(GameObject.Find("Panel Friends").GetComponent<PanelFriendsManager>().buttonGiftRequest.gameObject.activeSelf);

			// Two gifts the next time the panel opens: each row in its own place.
			lobby.GiftsWaiting[Me.pub.id] = new List<ServiceMessages.GiftReceived> { gift, gift };
			// Leaving and reopening the panel makes it load the two gifts now waiting.
			Click("Button Quests");
			Click("Button Social");
			Transform grid = GameObject.Find("Panel Gifts Received").GetComponent<PanelGiftsReceived>().grid.transform;
			Assert.True(UnityHost.RunUntil(() => grid.childCount == 2, 200));
			// Different positions show that the grid laid out both rows.
			Assert.NotEqual(grid.GetChild(0).localPosition, grid.GetChild(1).localPosition);
		}
	}
}
