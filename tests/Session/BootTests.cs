/*
 * Runs the client's boot, Splash then GameFlow then Main_Menu, inside UnityHost against an
 * in-process LobbyServer and Lobby. Each instance gets its own temp directory for prefs and data,
 * and a new device id that keys its profile in lobby.Profiles. StartServer and StopServer can be
 * called repeatedly to mimic outages, and a restarted server listens on the port the first one
 * got. Boot registers the scene builders and loads Splash. The tests then advance frames with
 * RunUntil or RunFrames and check the scene, the connection and the profile.
 */
using System;
using System.IO;
using GameServer;
using InGame.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Lanes.Tests.Session
{
	/// <summary>
	/// The boot from Splash through GameFlow to Main_Menu, against the lobby stand-in on a free port of 127.0.0.1.
	/// </summary>
	public class BootTests : IDisposable
	{
		private static readonly string shippedContent = Path.Combine(AppContext.BaseDirectory, "Content");
		/// <summary>
		/// A fresh Guid per instance keeps prefs and kept downloads from leaking between tests.
		/// </summary>
		private readonly string dir = Path.Combine(Path.GetTempPath(), "lanes-session-tests", Guid.NewGuid().ToString("N"));
		private LobbyServer server, battleNet;
		private string battleAddress = "127.0.0.1:5055";
		private Lobby lobby;
		/// <summary>
		/// This is zero for the first StartServer. After that it holds the first server's port, so
		/// every restart listens where the client connects.
		/// </summary>
		private int port;

		public BootTests()
		{
			Reset();
			// Reset leaves DeviceId untouched, so a second Reset within a test still boots as the
			// same device.
			UnityHost.DeviceId = Guid.NewGuid().ToString("N");
		}

		public void Dispose()
		{
			UnityHost.Quit();
			UnityHost.Reset();
			StopServer();
			battleNet?.Stop();
		}

		private void Reset()
		{
			// Clearing the host also clears the paths and timing set next, which is why they are
			// set again on every Reset.
			UnityHost.Reset();
			UnityHost.PlayerPrefsPath = Path.Combine(dir, "prefs.json");
			UnityHost.PersistentDataPath = Path.Combine(dir, "data");
			UnityHost.RealTimeSleepMs = 5;
			Time.fixedDeltaTime = 0.04f;
		}

		private void StartServer(string contentDir = null)
		{
			server = new LobbyServer(port) { Log = line => { } };
			lobby = new Lobby(server, contentDir ?? shippedContent, battleAddress);
			server.Start();
			port = server.Port;
		}

		private void StopServer()
		{
			if (server != null)
				server.Stop();
			// Setting the field to null makes a later call, such as the one in Dispose after a
			// test has already stopped the server, do nothing.
			server = null;
		}

		private void Boot()
		{
			UnityHost.RegisterScene("Splash", () => new UnityEngine.GameObject("Splash").AddComponent<Splash>().delay = 0.2f);
			// The session object reads port when the scene is built and is kept across loads, so
			// Main_Menu and later restarts reuse it.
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
				new UnityEngine.GameObject("TrackingClient").AddComponent<TrackingClient>();
				Program.ErrorPanel();
			});
			UnityHost.RegisterScene("Main_Menu", () => Program.ErrorPanel());
			UnityHost.LoadFirstScene("Splash");
		}

		private static bool InMenu()
		{
			return SceneManager.GetActiveScene().name == "Main_Menu";
		}

		private static string ShownError()
		{
			var panel = UnityEngine.Object.FindObjectOfType<Hud_ErrorPanel>();
			// Returns null both when there is no panel and when its label is empty, so "no error
			// shown" covers both.
			return panel == null || string.IsNullOrEmpty(panel.errorLabel.text) ? null : panel.errorLabel.text;
		}

		[Fact]
		public void BootReachesMainMenuWithProfileAndContent()
		{
			StartServer();
			Boot();

			Assert.True(UnityHost.RunUntil(InMenu, 1500));
			Assert.True(ClientSession.IsConnected);
			Assert.True(Downloader.AllDownloaded);
			// The lobby created this device's profile, and the client took its id and uses it as
			// the session's user id.
			Assert.Equal(lobby.Profiles[UnityHost.DeviceId].pub.id, PlayerProfile.Instance.data.pub.id);
			Assert.Equal(PlayerProfile.Instance.data.pub.id, ClientSession.instance.UserId);
			// The localized text differs from its key, which proves the localization was
			// downloaded before the username was set from it.
			Assert.NotEqual("TID_YOU", LocUtils.Localize("TID_YOU"));
			Assert.Equal(LocUtils.Localize("TID_YOU"), lobby.Profiles[UnityHost.DeviceId].pub.username);
		}

		[Fact]
		public void WithNoServerTheErrorPanelShowsConnectionErrorTextAndItsRestartLogsIn()
		{
			StartServer();
			// Starting and stopping the server fixes the port while leaving nothing listening
			// there, so the boot fails to connect.
			StopServer();
			// The localization kept from an earlier download gives the texts before any login.
			File.WriteAllText(Path.Combine(Application.persistentDataPath, "localization.json.gz"), File.ReadAllText(Path.Combine(shippedContent, "localization.json"))
				.Replace("\"You\"", "\"Kept you\"").Replace("\"Connection error\"", "\"Kept error\""));
			Boot();

			Assert.True(UnityHost.RunUntil(() => !string.IsNullOrEmpty(ShownError()), 1500));
			string title, body, button;
			ConnectionError.GetErrorText(out title, out body, out button);
			Hud_ErrorPanel panel = UnityEngine.Object.FindObjectOfType<Hud_ErrorPanel>();
			Assert.True(panel.gameObject.activeSelf);
			Assert.Equal(title, panel.errorTitle.text);
			Assert.Equal(body, panel.errorLabel.text);
			// "Kept error" can only come from the file written above, so the texts were read from
			// kept localization.
			Assert.Equal("Kept error", title);
			Assert.False(InMenu());

			StartServer();
			UICamera.Click(panel.restartButton.gameObject);
			Assert.True(UnityHost.RunUntil(InMenu, 1500));
			Assert.True(ClientSession.IsConnected);
			// The login after the restart sets the username from the kept localization as well.
			Assert.Equal("Kept you", lobby.Profiles[UnityHost.DeviceId].pub.username);
		}

		[Fact]
		public void ALostConnectionLogsInAgain()
		{
			StartServer();
			Boot();
			Assert.True(UnityHost.RunUntil(InMenu, 1500));

			// The new server's lobby starts with no profiles, so the client must log in again
			// before the first wait can end.
			StopServer();
			StartServer();
			Assert.True(UnityHost.RunUntil(() => lobby.Profiles.ContainsKey(UnityHost.DeviceId) && ClientSession.IsConnected, 1500));
			Assert.True(UnityHost.RunUntil(() => PlayerProfile.Instance.data.pub.id == lobby.Profiles[UnityHost.DeviceId].pub.id, 200));
			Assert.Null(ShownError());
		}

		[Fact]
		public void ALostInternetConnectionIsNoticedLongAfterTheLogin()
		{
			StartServer();
			Boot();
			Assert.True(UnityHost.RunUntil(InMenu, 1500));
			int closed = 0;
			server.Closed += c => closed++;

			// Waits 400 frames after the login before reachability is lost, so the loss is noticed
			// by the running session, not during login.
			UnityHost.RunFrames(400);
			UnityHost.InternetReachability = NetworkReachability.NotReachable;
			Assert.True(UnityHost.RunUntil(() => closed > 0, 200));
		}

		[Fact]
		public void AnErrorWhilePausedRestartsTheSessionOnResume()
		{
			StartServer();
			Boot();
			Assert.True(UnityHost.RunUntil(InMenu, 1500));

			UnityHost.Pause(true);
			StopServer();
			Assert.True(UnityHost.RunUntil(() => !ClientSession.IsConnected, 200));
			StartServer();
			UnityHost.RunFrames(10);
			// While the game is paused the client does not log in again, even though a server is
			// listening.
			Assert.False(lobby.Profiles.ContainsKey(UnityHost.DeviceId));

			UnityHost.Pause(false);
			// The resume first reloads GameFlow, which restarts the session, and only then reaches
			// the menu again.
			Assert.True(UnityHost.RunUntil(() => SceneManager.GetActiveScene().name == "GameFlow", 10));
			Assert.True(UnityHost.RunUntil(() => InMenu() && ClientSession.IsConnected, 1500));
			Assert.Equal(lobby.Profiles[UnityHost.DeviceId].pub.id, PlayerProfile.Instance.data.pub.id);
			Assert.Null(ShownError());
		}

		[Fact]
		public void CurrentServerTimeFollowsTheServerClock()
		{
			StartServer();
			// With the server five hours ahead, agreement within two seconds shows the client
			// follows the server clock rather than the local one.
			server.ClockOffset = TimeSpan.FromHours(5);
			Boot();

			Assert.True(UnityHost.RunUntil(() => CurrentServerTime.Instance != null && CurrentServerTime.Instance.now() != DateTime.MinValue, 1500));
			UnityHost.RunFrames(2);
			Assert.InRange((CurrentServerTime.Instance.now() - server.Now).TotalSeconds, -2, 2);
		}

		[Fact]
		public void ALanguageChangeReachesTheLobby()
		{
			StartServer();
			Boot();
			Assert.True(UnityHost.RunUntil(InMenu, 1500));

			PlayerPrefs.SetString("Language", "es");
			Assert.Equal("es", LocUtils.GetLanguage());
			Assert.True(UnityHost.RunUntil(() => lobby.Languages[UnityHost.DeviceId] == "es", 200));
			// Removes the language key and reads the language again after the check.
			PlayerPrefs.DeleteKey("Language");
			LocUtils.GetLanguage();
		}

		[Fact]
		public void ContentKeptWithItsChecksumIsNotDownloadedAgain()
		{
			// The content is served from a copy so that one of its files can be deleted before the
			// second run.
			string copy = Path.Combine(dir, "served");
			Directory.CreateDirectory(copy);
			foreach (string file in Directory.GetFiles(shippedContent))
				File.Copy(file, Path.Combine(copy, Path.GetFileName(file)));
			StartServer(copy);
			Boot();
			Assert.True(UnityHost.RunUntil(InMenu, 1500));
			// Three content checksums are stored after the first download.
			Assert.Equal(3, Downloader.LoadContentChecksum().Count);

			// The served copies are gone; a second run of the game on this device finds its kept content.
			UnityHost.Quit();
			// Reset points at the same directory, so the second run finds the first run's prefs,
			// checksums and kept content.
			Reset();
			// With content.json gone from the server, the menu can only be reached without errors
			// by using the kept copy.
			File.Delete(Path.Combine(copy, "content.json"));
			string error = null;
			Action<string> onError = e => error = e;
			Messenger<string>.AddListener(MessengerEventsEnum.GAME_ON_ERROR, onError);
			Boot();
			Assert.True(UnityHost.RunUntil(InMenu, 1500));
			UnityHost.RunFrames(50);
			Messenger<string>.RemoveListener(MessengerEventsEnum.GAME_ON_ERROR, onError);
			Assert.Null(error);
		}

		/// <summary>
		/// Against the battle server stand-in too (stepped once per frame, as in the start).
		/// </summary>
		[Fact]
		public void WithTutorialsOnANewPlayerBootsIntoTheFirstTutorialBattleAndItsWinGoesOnToTheMenu()
		{
			PlayerPrefs.SetString("tutorial", bool.TrueString);
			battleNet = new LobbyServer(0);
			battleNet.Start();
			battleAddress = "127.0.0.1:" + battleNet.Port;
			StartServer();
			BattleServer battles = new BattleServer(battleNet, lobby);
			battleNet.Log = line => { };
			UnityHost.RegisterScene("Battle_castles", () => { BattleScene.Build(); Program.ErrorPanel(); });
			Boot();

			Assert.True(UnityHost.RunUntil(() => SceneManager.GetActiveScene().name == "Battle_castles", 1500));
			Assert.Equal("FirstBattle", Tutorial.Instance.tutorialId);
			Assert.Equal(Common.EGameMode.Tutorial0, GameManager.NextGameMode);
			Assert.Equal("Tutorial", PhotonGameClient.BattleConfig.sceneId);

			int exceptions = 0;
			// Counts logged exceptions from here on, so the final check covers the whole battle
			// and its result screen.
			Application.logMessageReceived += (message, stack, type) => exceptions += type == LogType.Exception ? 1 : 0;
			Assert.True(UnityHost.RunUntil(() => { battles.Step(); return UnityEngine.GameObject.Find("HUD_Game") != null; }, 1000));
			// The condition always returns false, so this simply steps 25 more frames before the
			// match is ended.
			UnityHost.RunUntil(() => { battles.Step(); return false; }, 25);
			UnityEngine.Object.FindObjectOfType<PhotonGameClient>().Send("DevelopmentEndMatch", "Win");
			ResultScreen screen = UnityEngine.Object.FindObjectOfType<ResultScreen>();
			Assert.True(UnityHost.RunUntil(() => { battles.Step(); return screen.resultContainer.activeSelf; }, 500));
			UICamera.Click(UnityEngine.GameObject.Find("Button_Continue"));
			// Continuing after the win returns to the menu, with FirstBattle completed and
			// AfterFirstBattle as the next tutorial.
			Assert.True(UnityHost.RunUntil(InMenu, 1500));
			Assert.True(Tutorial.Instance.IsTutorialCompleted("FirstBattle"));
			Assert.Equal("AfterFirstBattle", Tutorial.Instance.tutorialId);
			Assert.Equal(0, exceptions);
		}
	}
}
