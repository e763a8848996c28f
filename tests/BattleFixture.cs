using System;
using System.IO;
using GameServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using GameObject = UnityEngine.GameObject;

namespace Lanes.Tests
{
	/// <summary>
	/// The start's war lobby and battle scene against the lobby and battle server stand-ins on free ports of 127.0.0.1;
	/// each client frame is followed by one of the battle server, as the start runs them. Ready in Main_Menu.
	/// </summary>
	public class BattleFixture : IDisposable
	{
		protected readonly LobbyServer lobbyServer = new LobbyServer(0) { Log = line => { } };
		protected readonly BattleServer battles;
		protected readonly Lobby lobby;
		protected Hud_ErrorPanel errorPanel;

		public BattleFixture()
		{
			UnityHost.Reset();
			string dir = Path.Combine(Path.GetTempPath(), "lanes-battle-tests", Guid.NewGuid().ToString("N"));
			UnityHost.PlayerPrefsPath = Path.Combine(dir, "prefs.json");
			UnityHost.PersistentDataPath = Path.Combine(dir, "data");
			UnityHost.DeviceId = Guid.NewGuid().ToString("N");
			UnityHost.RealTimeSleepMs = 1;
			UnityHost.LogToConsole = false;
			Time.fixedDeltaTime = 0.04f;

			LobbyServer battleNet = new LobbyServer(0);
			battleNet.Start();
			lobby = new Lobby(lobbyServer, Path.Combine(AppContext.BaseDirectory, "Content"), "127.0.0.1:" + battleNet.Port);
			battles = new BattleServer(battleNet, lobby);
			battleNet.Log = line => { };
			lobbyServer.Start();

			UnityHost.RegisterScene("Splash", () => new GameObject("Splash").AddComponent<Splash>().delay = 0.1f);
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
			UnityHost.RegisterScene("Main_Menu", MainMenu);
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

		/// <summary>
		/// The root objects of Main_Menu: the war lobby (the whole menu of the start where a test needs it).
		/// </summary>
		protected virtual void MainMenu()
		{
			WarLobbyScene.Build();
		}

		private void ErrorPanel()
		{
			GameObject hud = new GameObject("Hud_ErrorPanel");
			errorPanel = hud.AddComponent<Hud_ErrorPanel>();
			errorPanel.errorTitle = NGUITools.AddChild(hud).AddComponent<UILabel>();
			errorPanel.errorLabel = NGUITools.AddChild(hud).AddComponent<UILabel>();
			errorPanel.labelButton = NGUITools.AddChild(hud).AddComponent<UILabel>();
		}

		/// <summary>
		/// Frames of the client, each followed by a frame of the battle server, until the condition holds.
		/// </summary>
		protected bool Run(Func<bool> condition, int maxFrames)
		{
			for (int i = 0; i < maxFrames && !condition(); i++)
			{
				UnityHost.Frame();
				battles.Step();
			}
			return condition();
		}
	}
}
