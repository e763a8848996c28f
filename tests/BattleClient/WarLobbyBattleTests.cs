/*
 * Drives the client from the war lobby into battles through clicks and server messages, then
 * checks the client's state against the battle server's rooms and the lobby's profiles. Each test
 * advances the game with Run, which steps a client frame and then the battle server until a
 * condition holds or the frame budget is spent. The tests assert on the bool that Run returns.
 * LaunchCasual is shared by the casual tests, while the ranked and timeout tests start their
 * battles by other routes.
 */
using System.IO;
using System.Linq;
using Common;
using GameServer;
using InGame.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using GameObject = UnityEngine.GameObject;

namespace Lanes.Tests.BattleClient
{
	/// <summary>
	/// From the war lobby of Main_Menu into a battle, against the lobby and battle server stand-ins on free ports
	/// of 127.0.0.1; the battle server steps once per frame, as in the start.
	/// </summary>
	public class WarLobbyBattleTests : BattleFixture
	{
		/// <summary>
		/// The player presses Casual in the war lobby; true once the battle has run a second.
		/// </summary>
		private bool LaunchCasual()
		{
			// Clicking only starts the launch. The battle scene loads and the battle begins during
			// the frames that Run advances.
			UICamera.Click(GameObject.Find("Button_Casual"));
			// With the fixture's fixed step of 0.04 seconds, frame 25 is one second of battle.
			// Instance and its simulation are checked for null first because both appear only once
			// the battle scene has loaded.
			return Run(() => GameManager.Instance != null && GameManager.Instance.GetSimulation() != null
				&& GameManager.Instance.GetSimulation().GetFrame() >= 25, 1000);
		}

		[Fact]
		public void CasualFromTheWarLobbyIsMatchedIntoABattleAgainstTheServersBot()
		{
			Assert.True(LaunchCasual());

			GameManager game = GameManager.Instance;
			// Single fails unless the one click made exactly one room.
			BattleRoom room = battles.Rooms.Single();
			Assert.Equal("Battle_castles", SceneManager.GetActiveScene().name);
			Assert.Equal(EGameMode.Casual, room.Mode.Mode);
			Assert.Equal(room.Id, UnityEngine.Object.FindObjectOfType<PhotonGameClient>().ConnectedRoomId);
			// Exactly one bot here and, on the next line, exactly one human whose id is the local
			// profile's.
			LanePlayer bot = room.Players.Single(p => p.IsBot());
			Assert.Equal(PlayerProfile.Instance.data.pub.id, room.Players.Single(p => !p.IsBot()).GetProfile().pub.id);
			Assert.Equal(bot.GetTeam(), game.GetEnemyTeam());
			Assert.Equal(bot.GetProfile().pub.id, game.GetEnemyInvoker().SummonerComponent.player_public_id);
			// Both sides step the same battle in step.
			Assert.InRange(room.Simulation.GetFrame() - game.GetSimulation().GetFrame(), -10, 10);
			Assert.Equal(room.Simulation.GetObjectsByType(GameObjectType.Tower).Count(), game.GetSimulation().GetObjectsByType(GameObjectType.Tower).Count());
		}

		[Fact]
		public void ChatShowsOnTheSendersSideAndSurrenderEndsTheBattleInDefeatWithTheProfileBackInTheLobby()
		{
			Assert.True(LaunchCasual());
			GameManager game = GameManager.Instance;
			Assert.True(Run(() => GameObject.Find("HUD_Game") != null, 500));
			// Both labels are kept here because GameObject.Find does not return inactive objects,
			// and the labels are hidden between chats.
			UILabel mine = GameObject.Find("Hud_PlayerChat").GetComponent<Hud_Chat>().label, theirs = GameObject.Find("Hud_EnemyChat").GetComponent<Hud_Chat>().label;
			UICamera.Click(GameObject.Find("Button_Chat2"));
			Assert.True(Run(() => mine.gameObject.activeSelf, 100));
			Assert.Equal(GameObject.Find("Button_Chat2").GetComponentInChildren<UILabel>().text, mine.text);
			Assert.False(theirs.gameObject.activeSelf);
			// The bot's chat, echoed by the battle server as the bot's command.
			ServiceMessages.Message botChat = ServiceMessages.Message.Create("BotButtonClick");
			// Key 1 picks the text of Button_Chat1, which is what the enemy label must show below.
			new Messages.PlayerCommand { buttonId = GameButton.Chat, key = 1 }.Serialize(botChat);
			UnityEngine.Object.FindObjectOfType<PhotonGameClient>().Send(botChat);
			Assert.True(Run(() => theirs.gameObject.activeSelf, 100));
			Assert.Equal(GameObject.Find("Button_Chat1").GetComponentInChildren<UILabel>().text, theirs.text);
			// With no further input, both bubbles must hide on their own within 150 frames.
			Assert.True(Run(() => !mine.gameObject.activeSelf && !theirs.gameObject.activeSelf, 150));

			UICamera.Click(GameObject.Find("Button_Surrender"));

			// This is looked up right after the click, so the result screen must already exist in
			// the battle scene; only its container turns active with the result.
			ResultScreen screen = UnityEngine.Object.FindObjectOfType<ResultScreen>();
			Assert.True(Run(() => screen.resultContainer.activeSelf, 300));
			Assert.True(screen.matchResult.defeat.activeSelf);
			Assert.Equal(game.GetEnemyTeam(), game.GameResult.winner);
			Assert.Equal(1, game.GameResult.profile.numBattles);
			// The lobby keeps the count under this device id, which the fixture makes new for each
			// test, so one battle gives 1.
			Assert.Equal(1, lobby.Profiles[UnityHost.DeviceId].numBattles);
			Assert.Empty(battles.Rooms);
			Assert.True(Run(() => !UnityEngine.Object.FindObjectOfType<PhotonGameClient>().IsConnected, 50));
		}

		/// <summary>
		/// The rank page compares the profile going into the battle with the result's; rematch plays again in the room.
		/// </summary>
		[Fact]
		public void ARankedWinShowsTheStarGainedAndRematchPlaysASecondBattleInTheRoom()
		{
			UICamera.Click(GameObject.Find("Button_Ranked"));
			Assert.True(Run(() => GameManager.Instance != null && GameObject.Find("HUD_Game") != null, 1000));
			GameManager first = GameManager.Instance;
			string roomId = battles.Rooms.Single().Id;
			UnityEngine.Object.FindObjectOfType<PhotonGameClient>().Send("DevelopmentEndMatch", "Win");
			ResultScreen screen = UnityEngine.Object.FindObjectOfType<ResultScreen>();
			Assert.True(Run(() => screen.resultContainer.activeSelf, 500));
			UICamera.Click(GameObject.Find("Button_Continue"));

			Assert.True(Run(() => screen.tap_to_continue.activeSelf, 500));
			Assert.True(screen.badgePageMessage.winRegular.activeSelf);
			// The star won has flown into its slot.
			Assert.Single(screen.gridBadges.GetComponentsInChildren<BadgeRanking>(), b => b.name.EndsWith("_Won") && b.Type == BadgeRanking.TypeEnum.Current);

			UICamera.Click(GameObject.Find("Button_Rematch"));
			// Comparing with the first manager stops the wait from being met by the old battle,
			// whose simulation is already past frame 25.
			Assert.True(Run(() => GameManager.Instance != first && GameManager.Instance != null && GameManager.Instance.GetSimulation() != null
				&& GameManager.Instance.GetSimulation().GetFrame() >= 25, 1500));
			Assert.Equal(roomId, battles.Rooms.Single().Id);
			Assert.Equal(EGameMode.Ranked, battles.Rooms.Single().Mode.Mode);
			Assert.Single(battles.Rooms.Single().Players, p => p.IsBot());
		}

		[Fact]
		public void ALostBattleConnectionShowsTheErrorPanelWhoseReloadLogsInAgainOnANewConnection()
		{
			Assert.True(LaunchCasual());
			int closed = 0;
			// The handler is subscribed after the launch, so only closes that follow the restart
			// are counted.
			lobbyServer.Closed += c => closed++;

			battles.Server.Stop();

			// The title is part of the condition so that the checks below read it once it is
			// filled in.
			Assert.True(Run(() => errorPanel.gameObject.activeSelf && errorPanel.errorTitle.text != string.Empty, 100));
			Assert.Equal(ConnectionError.ERROR_GAME_DISCONNECT, ConnectionError.lastError);
			Assert.Equal(LocUtils.Localize("TID_START_SESSION_ERROR_TITLE_CONNECTION"), errorPanel.errorTitle.text);

			// The session restarts: the lobby connection it had is closed.
			errorPanel.OnRestartClick();
			Assert.True(Run(() => SceneManager.GetActiveScene().name == "Main_Menu" && ClientSession.IsConnected, 1500));
			Assert.True(Run(() => closed == 1, 50));
		}

		[Fact]
		public void ARoomWhoseBattleNeverStartsEndsInTheTimeoutError()
		{
			GameManager.NextGameMode = EGameMode.Casual;
			FightLauncher.LaunchFight("no-opponent", string.Empty, new ServiceMessages.BattleConfig { sceneId = "Battle_castles" }, false);

			// errorPanel is set only when Battle_castles loads, hence the null check.
			Assert.True(Run(() => errorPanel != null && errorPanel.gameObject.activeSelf && errorPanel.errorTitle.text != string.Empty, 300));
			Assert.Equal(ConnectionError.ERROR_GAME_TIMEOUT, ConnectionError.lastError);
			Assert.Null(GameManager.Instance.GetSimulation());
			Assert.Single(battles.Rooms.Single().Players);
		}
	}
}
