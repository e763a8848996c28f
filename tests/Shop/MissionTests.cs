using System;
using System.IO;
using System.Linq;
using GameServer;
using ServiceMessages;
using UnityEngine;
using Xunit;
using GameObject = UnityEngine.GameObject;

namespace Lanes.Tests.Shop
{
	/// <summary>
	/// The start's Main_Menu against the lobby stand-in on a free port of 127.0.0.1, for the menus of ShopScene:
	/// what a click does there reaches the server's rule (Model.*) and comes back in the reloaded profile.
	/// </summary>
	public class MenuFixture : IDisposable
	{
		protected readonly LobbyServer server = new LobbyServer(0) { Log = line => { } };
		protected readonly Lobby lobby;
		protected PanelHeaderManager header;

		public MenuFixture()
		{
			UnityHost.Reset();
			string dir = Path.Combine(Path.GetTempPath(), "lanes-shop-tests", Guid.NewGuid().ToString("N"));
			UnityHost.PlayerPrefsPath = Path.Combine(dir, "prefs.json");
			UnityHost.PersistentDataPath = Path.Combine(dir, "data");
			UnityHost.DeviceId = Guid.NewGuid().ToString("N");
			UnityHost.RealTimeSleepMs = 2;
			UnityHost.LogToConsole = false;
			Time.fixedDeltaTime = 0.04f;
			lobby = new Lobby(server, Path.Combine(AppContext.BaseDirectory, "Content"), "127.0.0.1:5055");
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
				UnityEngine.Object.DontDestroyOnLoad(session);
				new GameObject("TrackingClient").AddComponent<TrackingClient>();
				new GameObject("IAPManager").AddComponent<IAPManager>();
			});
			UnityHost.RegisterScene("Main_Menu", () => header = MenuScene.Build(WarLobbyScene.Build()));
			UnityHost.LoadFirstScene("Splash");
			Assert.True(UnityHost.RunUntil(() => header != null && header.bInfoLoaded, 1500));
		}

		public void Dispose()
		{
			UnityHost.Quit();
			UnityHost.Reset();
			server.Stop();
		}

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
			ClientSession.instance.Send("ProfileRequest");
			Assert.True(UnityHost.RunUntil(() => loaded, 200));
			Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, onLoaded);
		}
	}

	public class MissionTests : MenuFixture
	{
		[Fact]
		public void ClaimingACompletedMissionRewardsItOnTheServerAndPayingSkipsItsWait()
		{
			Click("Button Quests");
			PanelQuestsController quests = header.panelQuests.GetComponent<PanelQuestsController>();
			quests.disableClaimIfNotCompleted = true;
			UnityHost.RunFrames(5);
			Assert.Equal("Panel Quests", header.currentPanel.name);
			Assert.True(header.panelQuests.activeSelf);
			Assert.Equal("q_first_battle", ServerProfile.quests[0].id);
			// Nothing to claim yet: the claim button only shows when the mission can be claimed.
			Assert.False(quests.claimButton.gameObject.activeSelf);

			OnServer(p => { p.quests[0].stages[0].completed = true; p.gems = 100; });
			UnityHost.RunFrames(5);
			Assert.True(quests.claimButton.gameObject.activeSelf);
			int boxes = ServerProfile.gachas.Count;
			Click("Button Claim");
			Assert.True(UnityHost.RunUntil(() => ServerProfile.quests[0].locked, 200));
			Assert.Equal(boxes + 1, ServerProfile.gachas.Count);
			Assert.Equal("box_wood", ServerProfile.gachas.Last().type);
			UnityHost.RunFrames(20);
			Assert.False(quests.claimButton.gameObject.activeSelf);

			// The next mission comes an hour after the claim, or at once for gems.
			Assert.True(quests.paidSkipButton.gameObject.activeSelf);
			int cost = Model.Quests.CostToGetNext(Content.Parser, 0, ServerProfile, server.Now);
			Assert.True(cost > 0 && cost <= 100);
			Click("Button Pay To Skip");
			Assert.True(UnityHost.RunUntil(() => ServerProfile.quests[0].id != "q_first_battle", 200));
			Assert.InRange(ServerProfile.gems, 100 - cost - 1, 100 - cost);
			Assert.False(ServerProfile.quests[0].locked);
			Assert.True(UnityHost.RunUntil(() => PlayerProfile.Instance.data.quests[0].id == ServerProfile.quests[0].id, 200));
			Assert.Equal(ServerProfile.gems, PlayerProfile.Instance.data.gems);
		}
	}
}
