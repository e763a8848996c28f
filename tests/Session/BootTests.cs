using System;
using System.IO;
using GameServer;
using InGame.Utils;
using Lanes;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Lanes.Tests.Session
{
	/// <summary>
	/// The boot from Splash through GameFlow, against the lobby stand-in on a free port of 127.0.0.1.
	/// </summary>
	public class BootTests : IDisposable
	{
		private LobbyServer server;
		private Hud_ErrorPanel errorPanel;

		public BootTests()
		{
			UnityHost.Reset();
			string dir = Path.Combine(Path.GetTempPath(), "lanes-session-tests", Guid.NewGuid().ToString("N"));
			UnityHost.PlayerPrefsPath = Path.Combine(dir, "prefs.json");
			UnityHost.PersistentDataPath = Path.Combine(dir, "data");
			UnityHost.DeviceId = Guid.NewGuid().ToString("N");
			UnityHost.RealTimeSleepMs = 2;
			Time.fixedDeltaTime = 0.04f;
		}

		public void Dispose()
		{
			UnityHost.Quit();
			UnityHost.Reset();
			if (server != null)
				server.Stop();
		}

		private int StartServer()
		{
			server = new LobbyServer(0) { Log = line => { } };
			new Lobby(server, Path.Combine(AppContext.BaseDirectory, "Content"), "127.0.0.1:5055");
			server.Start();
			return server.Port;
		}

		private void Boot(int port)
		{
			UnityHost.RegisterScene("Splash", () => new UnityEngine.GameObject("Splash").AddComponent<Splash>().delay = 0.2f);
			UnityHost.RegisterScene("GameFlow", () => {
				var session = new UnityEngine.GameObject("Session");
				var client = session.AddComponent<ClientSession>();
				client.localhost = true;
				client.tcpPort = port;
				session.AddComponent<PlayerProfile>();
				session.AddComponent<CurrentServerTime>();
				session.AddComponent<Tutorial>();
				session.AddComponent<GameFlow>();
				UnityEngine.Object.DontDestroyOnLoad(session);
				var hud = new UnityEngine.GameObject("Hud_ErrorPanel");
				errorPanel = hud.AddComponent<Hud_ErrorPanel>();
				errorPanel.errorTitle = NGUITools.AddChild(hud).AddComponent<UILabel>();
				errorPanel.errorLabel = NGUITools.AddChild(hud).AddComponent<UILabel>();
				errorPanel.labelButton = NGUITools.AddChild(hud).AddComponent<UILabel>();
				UnityEngine.Object.DontDestroyOnLoad(hud);
			});
			UnityHost.RegisterScene("Main_Menu", () => new UnityEngine.GameObject("Main_Menu"));
			UnityHost.LoadFirstScene("Splash");
		}

		[Fact]
		public void BootReachesMainMenuWithProfileAndContent()
		{
			Boot(StartServer());

			Assert.True(UnityHost.RunUntil(() => SceneManager.GetActiveScene().name == "Main_Menu", 1500));
			Assert.True(ClientSession.IsConnected);
			Assert.True(Downloader.AllDownloaded);
			Assert.Equal(server.Port, ClientSession.instance.tcpPort);
			Assert.Equal(PlayerProfile.Instance.data.pub.id, ClientSession.instance.UserId);
			Assert.NotEqual("TID_YOU", LocUtils.Localize("TID_YOU"));
			// The content is kept with its checksums for the next login.
			Assert.Equal(3, Downloader.LoadContentChecksum().Count);
		}

		[Fact]
		public void WithNoServerTheErrorPanelShowsConnectionErrorText()
		{
			int port = StartServer();
			server.Stop();
			server = null;
			Boot(port);

			Assert.True(UnityHost.RunUntil(() => errorPanel != null && !string.IsNullOrEmpty(errorPanel.errorLabel.text), 1500));
			Assert.True(errorPanel.gameObject.activeSelf);
			string title, body, button;
			ConnectionError.GetErrorText(out title, out body, out button);
			Assert.Equal(body, errorPanel.errorLabel.text);
			Assert.Equal(title, errorPanel.errorTitle.text);
			Assert.NotEqual("Main_Menu", SceneManager.GetActiveScene().name);
		}

		[Fact]
		public void CurrentServerTimeFollowsTheServerClock()
		{
			Boot(StartServer());
			server.ClockOffset = TimeSpan.FromHours(5);

			Assert.True(UnityHost.RunUntil(() => CurrentServerTime.Instance != null && CurrentServerTime.Instance.now() != DateTime.MinValue, 1500));
			UnityHost.RunFrames(2);
			Assert.InRange((CurrentServerTime.Instance.now() - server.Now).TotalSeconds, -3, 3);
		}
	}
}
