/*
 * Builds, for each test, a client that starts from its splash scene and talks over TCP to an
 * in-process LobbyServer, then waits until the menu's header has loaded the player's info. Scenes
 * are registered as builders with UnityHost and load in turn from Splash; the Main_Menu builder
 * stores the header the tests use. Tests alter the server's profile through ServerProfile and
 * OnServer, and Dispose stops the host before the server.
 */
using System;
using System.IO;
using System.Linq;
using GameServer;
using ServiceMessages;
using UnityEngine;
using Xunit;
using GameObject = UnityEngine.GameObject;

namespace Lanes.Tests
{
	/// <summary>
	/// The start's Main_Menu against the lobby stand-in on a free port of 127.0.0.1, for the menu tests:
	/// what a click there reaches the server's rule (Model.*) and comes back in the reloaded profile.
	/// </summary>
	public class MenuFixture : IDisposable
	{
		/// <summary>
		/// Port 0 leaves the choice of port to the system; the client reads the actual one from
		/// server.Port, and log lines are dropped.
		/// </summary>
		protected readonly LobbyServer server = new LobbyServer(0) { Log = line => { } };
		protected readonly Lobby lobby;
		protected PanelHeaderManager header;

		public MenuFixture()
		{
			UnityHost.Reset();
			// A new folder and device id for each fixture keep one test's prefs and saved data
			// from reaching the next.
			string dir = Path.Combine(Path.GetTempPath(), "lanes-menu-tests", Guid.NewGuid().ToString("N"));
			UnityHost.PlayerPrefsPath = Path.Combine(dir, "prefs.json");
			UnityHost.PersistentDataPath = Path.Combine(dir, "data");
			UnityHost.DeviceId = Guid.NewGuid().ToString("N");
			UnityHost.RealTimeSleepMs = 2;
			UnityHost.LogToConsole = false;
			Time.fixedDeltaTime = 0.04f;
			lobby = new Lobby(server, Path.Combine(AppContext.BaseDirectory, "Content"), "127.0.0.1:5055");
			// The server is listening before any scene loads, and so before the session built in
			// GameFlow connects.
			server.Start();
			UnityHost.RegisterScene("Splash", () => new GameObject("Splash").AddComponent<Splash>().delay = 0.2f);
			UnityHost.RegisterScene("GameFlow", () => {
				GameObject session = new GameObject("Session");
				ClientSession client = session.AddComponent<ClientSession>();
				client.localhost = true;
				client.tcpPort = server.Port;
				session.AddComponent<PlayerProfile>();
				session.AddComponent<CurrentServerTime>();
				session.AddComponent<Tutorial>();
				session.AddComponent<GameFlow>();
				// The session object survives scene loads, so PlayerProfile, ClientSession and the
				// server time stay the same across menus.
				UnityEngine.Object.DontDestroyOnLoad(session);
				new GameObject("TrackingClient").AddComponent<TrackingClient>();
				new GameObject("IAPManager").AddComponent<IAPManager>();
				new GameObject("HelpShiftManager").AddComponent<HelpShiftManager>();
				new GameObject("SocialManager").AddComponent<SocialManager>();
			});
			// Each load of Main_Menu overwrites header, which tests compare to tell a reloaded
			// menu from the old one.
			UnityHost.RegisterScene("Main_Menu", () => header = MenuScene.Build(WarLobbyScene.Build()));
			UnityHost.LoadFirstScene("Splash");
			// The limit of 1500 covers the splash delay and the first load of the menu.
			Assert.True(UnityHost.RunUntil(() => header != null && header.bInfoLoaded, 1500));
		}

		public void Dispose()
		{
			UnityHost.Quit();
			UnityHost.Reset();
			server.Stop();
		}

		/// <summary>
		/// Single requires the lobby to hold exactly one profile, the fixture's player.
		/// </summary>
		protected PlayerProfileData ServerProfile => lobby.Profiles.Values.Single();

		protected static void Click(string name)
		{
			UICamera.Click(GameObject.Find(name));
			UnityHost.RunFrames(10);
		}

		/// <summary>
		/// The server's profile changed by change (as a battle would), then reloaded by the client.
		/// </summary>
		protected void OnServer(Action<PlayerProfileData> change)
		{
			change(ServerProfile);
			bool loaded = false;
			Action onLoaded = () => loaded = true;
			Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, onLoaded);
			// The client asks for its profile as it would after a battle; the listener registered
			// before the request catches the reply.
			ClientSession.instance.Send("ProfileRequest");
			Assert.True(UnityHost.RunUntil(() => loaded, 200));
			Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, onLoaded);
		}
	}
}
