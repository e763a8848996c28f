using System;
using System.Linq;
using Common;
using GameServer;
using Messages;
using ServiceMessages;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using GameObject = UnityEngine.GameObject;

namespace Lanes.Tests.Friends
{
	/// <summary>
	/// Friend challenges between the start's Main_Menu (the whole menu) and another player's client on the same lobby and
	/// battle server stand-ins.
	/// </summary>
	public class ChallengeTests : BattleFixture
	{
		protected override void MainMenu()
		{
			MenuScene.Build(WarLobbyScene.Build());
		}

		[Fact]
		public void AChallengeAcceptedIsOneChallengeBattleOfBothAndADeclinedOneIsToldToTheChallenger()
		{
			string me = PlayerProfile.Instance.data.pub.id;
			using Peer ann = new Peer(lobbyServer.Port);
			ann.Login("Ann");
			Assert.True(Run(() => lobby.Profiles.ContainsKey("Ann"), 200));
			PlayerProfileData annProfile = lobby.Profiles["Ann"], myProfile = lobby.Profiles[UnityHost.DeviceId];
			double annElo = annProfile.pub.elo, myElo = myProfile.pub.elo;
			lobby.FriendsOf(me).Add(annProfile.pub.id);
			lobby.FriendsOf(annProfile.pub.id).Add(me);
			ann.Send(Model.Friends.LIST_REQUESTS);
			Assert.True(Run(() => FriendsManager.Instance.IsFriendOnline(annProfile.pub.id), 200));

			// Ann challenges her friends: the player sees her notice and accepts; both get one room.
			ann.Send("ChallengeBroadcast");
			NotificationController notices = UnityEngine.Object.FindObjectOfType<NotificationController>();
			Assert.True(Run(() => notices.PanelFriendChallenge.activeSelf, 200));
			Assert.Equal("Ann", notices.LabelChallengeUser.text);
			UICamera.Click(notices.PanelFriendChallenge.transform.Find("Button Accept").gameObject);
			Assert.True(Run(() => ann.Last("ChallengeAssignRoom") != null && battles.Rooms.Count == 1, 300));
			MatchMakingResponse assigned = new MatchMakingResponse();
			assigned.ParseFromMessage(ann.Last("ChallengeAssignRoom"));
			BattleRoom room = battles.Rooms.Single();
			Assert.Equal(assigned.roomId, room.Id);

			// Ann joins the room from her client; both play the Challenge battle, no bot, until Ann surrenders.
			using Peer annBattle = new Peer(battles.Server.Port);
			annBattle.Send("CreateJoinRoom", annProfile.pub.id, assigned.roomId, 2, 0, 0);
			Assert.True(Run(() => annBattle.Last("GameStartInfo") != null, 200));
			annBattle.Send("GameDataAck");
			Assert.True(Run(() => GameManager.Instance?.GetSimulation()?.GetFrame() >= 25, 500));
			Assert.Equal(EGameMode.Challenge, room.Mode.Mode);
			Assert.Equal(new[] { me, annProfile.pub.id }, room.Players.Select(p => p.GetProfile().pub.id).OrderBy(id => id != me));
			Assert.DoesNotContain(room.Players, p => p.IsBot());
			annBattle.Send("Surrender");
			ResultScreen result = null;
			Assert.True(Run(() => (result = UnityEngine.Object.FindObjectOfType<ResultScreen>()) != null && result.resultContainer.activeSelf && annBattle.Last("GameFinished") != null, 300));
			Assert.True(result.matchResult.victory.activeSelf);
			// The profiles by the Challenge rules: a battle more, no Elo change.
			Assert.Equal(new[] { 1, 1 }, new[] { lobby.Profiles[UnityHost.DeviceId].numBattles, lobby.Profiles["Ann"].numBattles });
			Assert.Equal(new[] { myElo, annElo }, new[] { lobby.Profiles[UnityHost.DeviceId].pub.elo, lobby.Profiles["Ann"].pub.elo });

			// Back in the menu the player challenges from the war lobby; Ann declines and the player is told.
			UICamera.Click(GameObject.Find("Button_Continue"));
			Assert.True(Run(() => SceneManager.GetActiveScene().name == "Main_Menu" && GameObject.Find("Button_FriendsChallenge") != null && FriendsManager.Instance.FriendsLoaded, 300));
			UICamera.Click(GameObject.Find("Button_FriendsChallenge"));
			Assert.True(Run(() => ChallengeClient.IsPlaying && ann.Last("ChallengeRequestNotification")?.GetString(0) == me, 200));
			Assert.Equal(myProfile.pub.username, ann.Last("ChallengeRequestNotification").GetString(1));
			ann.Send("ChallengeRequestRejected", me);
			Assert.True(Run(() => !ChallengeClient.IsPlaying, 200));
			Assert.Empty(lobby.Challenges[me]);
		}
	}
}
