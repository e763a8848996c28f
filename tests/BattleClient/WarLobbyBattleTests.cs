using System;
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
	public class WarLobbyBattleTests : IDisposable
	{
		private readonly LobbyServer lobbyServer = new LobbyServer(0) { Log = line => { } };
		private readonly BattleServer battles;
		private readonly Lobby lobby;
		private Hud_ErrorPanel errorPanel;

		public WarLobbyBattleTests()
		{
			UnityHost.Reset();
			string dir = Path.Combine(Path.GetTempPath(), "lanes-battleclient-tests", Guid.NewGuid().ToString("N"));
			UnityHost.PlayerPrefsPath = Path.Combine(dir, "prefs.json");
			UnityHost.PersistentDataPath = Path.Combine(dir, "data");
			UnityHost.DeviceId = Guid.NewGuid().ToString("N");
			UnityHost.RealTimeSleepMs = 2;
			UnityHost.LogToConsole = false;
			Time.fixedDeltaTime = 0.04f;

			LobbyServer battleNet = new LobbyServer(0);
			battleNet.Start();
			lobby = new Lobby(lobbyServer, Path.Combine(AppContext.BaseDirectory, "Content"), "127.0.0.1:" + battleNet.Port);
			battles = new BattleServer(battleNet, lobby);
			battleNet.Log = line => { };
			lobbyServer.Start();

			UnityHost.RegisterScene("Splash", () => new GameObject("Splash").AddComponent<Splash>().delay = 0.2f);
			UnityHost.RegisterScene("GameFlow", () => {
				GameObject session = new GameObject("Session");
				ClientSession client = session.AddComponent<ClientSession>();
				client.localhost = true;
				client.tcpPort = lobbyServer.Port;
				session.AddComponent<PlayerProfile>();
				session.AddComponent<CurrentServerTime>();
				session.AddComponent<Tutorial>();
				session.AddComponent<GameFlow>();
				UnityEngine.Object.DontDestroyOnLoad(session);
			});
			UnityHost.RegisterScene("Main_Menu", () => WarLobbyScene.Build());
			UnityHost.RegisterScene("Battle_castles", () => { BattleScene.Build(); ErrorPanel(); });
			UnityHost.LoadFirstScene("Splash");
			Assert.True(Run(() => SceneManager.GetActiveScene().name == "Main_Menu", 1500));
		}

		public void Dispose()
		{
			UnityHost.Quit();
			UnityHost.Reset();
			lobbyServer.Stop();
			battles.Server.Stop();
		}

		private void ErrorPanel()
		{
			GameObject hud = new GameObject("Hud_ErrorPanel");
			errorPanel = hud.AddComponent<Hud_ErrorPanel>();
			errorPanel.errorTitle = NGUITools.AddChild(hud).AddComponent<UILabel>();
			errorPanel.errorLabel = NGUITools.AddChild(hud).AddComponent<UILabel>();
			errorPanel.labelButton = NGUITools.AddChild(hud).AddComponent<UILabel>();
		}

		private bool Run(Func<bool> condition, int maxFrames)
		{
			for (int i = 0; i < maxFrames && !condition(); i++)
			{
				UnityHost.Frame();
				battles.Step();
			}
			return condition();
		}

		/// <summary>
		/// The player presses Casual in the war lobby; true once the battle has run a second.
		/// </summary>
		private bool LaunchCasual()
		{
			UICamera.Click(GameObject.Find("Button_Casual"));
			return Run(() => GameManager.Instance != null && GameManager.Instance.GetSimulation() != null
				&& GameManager.Instance.GetSimulation().GetFrame() >= 25, 1000);
		}

		[Fact]
		public void CasualFromTheWarLobbyIsMatchedIntoABattleAgainstTheServersBot()
		{
			Assert.True(LaunchCasual());

			GameManager game = GameManager.Instance;
			BattleRoom room = battles.Rooms.Single();
			Assert.Equal("Battle_castles", SceneManager.GetActiveScene().name);
			Assert.Equal(EGameMode.Casual, room.Mode.Mode);
			Assert.Equal(room.Id, UnityEngine.Object.FindObjectOfType<PhotonGameClient>().ConnectedRoomId);
			LanePlayer bot = room.Players.Single(p => p.IsBot());
			Assert.Equal(PlayerProfile.Instance.data.pub.id, room.Players.Single(p => !p.IsBot()).GetProfile().pub.id);
			Assert.Equal(bot.GetTeam(), game.GetEnemyTeam());
			Assert.Equal(bot.GetProfile().pub.id, game.GetEnemyInvoker().SummonerComponent.player_public_id);
			// Both sides step the same battle in step.
			Assert.InRange(room.Simulation.GetFrame() - game.GetSimulation().GetFrame(), -10, 10);
			Assert.Equal(room.Simulation.GetObjectsByType(GameObjectType.Tower).Count(), game.GetSimulation().GetObjectsByType(GameObjectType.Tower).Count());
		}

		[Fact]
		public void SurrenderEndsTheBattleWithTheEnemyAsWinnerAndTheProfileBackInTheLobby()
		{
			Assert.True(LaunchCasual());
			GameManager game = GameManager.Instance;

			game.Surrender();

			Assert.True(Run(() => game.GameResult != null, 200));
			Assert.Equal(game.GetEnemyTeam(), game.GameResult.winner);
			Assert.Equal(1, game.GameResult.profile.numBattles);
			Assert.Equal(1, lobby.Profiles[UnityHost.DeviceId].numBattles);
			Assert.Empty(battles.Rooms);
			Assert.True(Run(() => !UnityEngine.Object.FindObjectOfType<PhotonGameClient>().IsConnected, 50));
		}

		[Fact]
		public void ALostBattleConnectionShowsTheErrorPanel()
		{
			Assert.True(LaunchCasual());

			battles.Server.Stop();

			Assert.True(Run(() => errorPanel.gameObject.activeSelf && errorPanel.errorTitle.text != string.Empty, 100));
			Assert.Equal(ConnectionError.ERROR_GAME_DISCONNECT, ConnectionError.lastError);
			Assert.Equal(LocUtils.Localize("TID_START_SESSION_ERROR_TITLE_CONNECTION"), errorPanel.errorTitle.text);
		}

		[Fact]
		public void ARoomWhoseBattleNeverStartsEndsInTheTimeoutError()
		{
			GameManager.NextGameMode = EGameMode.Casual;
			FightLauncher.LaunchFight("no-opponent", string.Empty, new ServiceMessages.BattleConfig { sceneId = "Battle_castles" }, false);

			Assert.True(Run(() => errorPanel != null && errorPanel.gameObject.activeSelf && errorPanel.errorTitle.text != string.Empty, 300));
			Assert.Equal(ConnectionError.ERROR_GAME_TIMEOUT, ConnectionError.lastError);
			Assert.Null(GameManager.Instance.GetSimulation());
			Assert.Single(battles.Rooms.Single().Players);
		}
	}
}
