using System;
using System.IO;
using System.Linq;
using GameServer;
using ServiceMessages;
using UnityEngine;
using Xunit;
using GameObject = UnityEngine.GameObject;

namespace Lanes.Tests.Heroes
{
	/// <summary>
	/// The hero part of the start's Main_Menu (HeroScene) against the lobby stand-in on a free port of 127.0.0.1: the hero
	/// profile, its timed upgrade with speed-up, ability and minion upgrades, and the player's level-up reward, as the
	/// player clicks, each reaching the server's rule.
	/// </summary>
	public class HeroTests : IDisposable
	{
		private readonly LobbyServer server = new LobbyServer(0) { Log = line => { } };
		private readonly Lobby lobby;
		private PanelHeaderManager header;

		public HeroTests()
		{
			UnityHost.Reset();
			string dir = Path.Combine(Path.GetTempPath(), "lanes-hero-tests", Guid.NewGuid().ToString("N"));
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
			});
			UnityHost.RegisterScene("Main_Menu", () => header = MenuScene.Build(WarLobbyScene.Build()));
			UnityHost.LoadFirstScene("Splash");
			Assert.True(UnityHost.RunUntil(() => header != null && header.bInfoLoaded && CurrentServerTime.Instance.now() > DateTime.MinValue, 1500));
		}

		public void Dispose()
		{
			UnityHost.Quit();
			UnityHost.Reset();
			server.Stop();
		}

		private PlayerProfileData ServerProfile => lobby.Profiles.Values.Single();

		private PanelProfileHeroManager Profile => header.panelProfileHero.GetComponent<PanelProfileHeroManager>();

		private static void Click(GameObject go)
		{
			UICamera.Click(go);
			UnityHost.RunFrames(10);
		}

		/// <summary>
		/// The server gives the player gems, tokens of a hero and iron; the client reloads its profile.
		/// </summary>
		private void Give(int gems, string hero, int tokens, int iron)
		{
			ServerProfile.gems = 0;
			Bundle bundle = new Bundle { gems = gems };
			bundle.tokens.Add(new ServiceMessages.Token { id = lobby.Meta.unitsData[hero].token_name, quantity = tokens });
			bundle.materials.Add(new ServiceMessages.Material { id = "iron", quantity = iron });
			Model.Profile.Reward(bundle, ServerProfile, lobby.Meta);
			PlayerProfile.Instance.Refresh();
			Assert.True(UnityHost.RunUntil(() => PlayerProfile.Instance.data.gems == gems, 200));
		}

		/// <summary>
		/// The army panel, then the hero's slot of the team (0 the leader, 1 the Knight, ...).
		/// </summary>
		private void OpenHero(int slot)
		{
			Click(GameObject.Find("Button Army"));
			Click(GameObject.Find("Slot " + slot));
			Assert.True(header.panelProfileHero.activeSelf);
		}

		private void StartKnightUpgrade()
		{
			OpenHero(1);
			Assert.True(Profile.buttonUpgradeShowPopUp.activeSelf);
			Click(Profile.buttonUpgradeShowPopUp);
			PanelUpgradeUnit upgrade = Profile.UpgradePanel.GetComponent<PanelUpgradeUnit>();
			Assert.Equal("2m", upgrade.upgradeTime.text);
			Click(upgrade.button.gameObject);
			Assert.True(UnityHost.RunUntil(() => ServerProfile.unit_upgrade != null, 200));
			Assert.Equal("Knight", ServerProfile.unit_upgrade.unit);
			Assert.Equal(0, ServerProfile.tokens.Sum(t => t.quantity));
			Assert.False(Profile.UpgradePanel.activeSelf);
			Assert.True(Profile.buttonSpeedUp.activeSelf);
		}

		private ServiceMessages.Unit ServerKnight => ServerProfile.units.Single(u => u.name == "Knight");

		[Fact]
		public void UpgradingAHeroThenSpeedingItUpPaysGemsOnTheServerAndShowsTheNewLevel()
		{
			Give(100, "Knight", 20, 10);
			StartKnightUpgrade();

			Click(Profile.buttonSpeedUp);
			Assert.True(UnityHost.RunUntil(() => Profile.popupUpgradeCompleted.activeSelf, 200));
			Assert.Equal(2, ServerKnight.level);
			Assert.Null(ServerProfile.unit_upgrade);
			// 0.05 × 120^0.8 gems, a little less as the seconds pass.
			Assert.InRange(ServerProfile.gems, 97, 98);
			Assert.Equal(ServerProfile.gems, PlayerProfile.Instance.data.gems);
			Assert.Equal("2", Profile.popupUpgradeCompleted.GetComponent<PopupLevelUpComplete>().newLevel.text);
			Assert.False(Profile.buttonSpeedUp.activeSelf);
		}

		[Fact]
		public void WithoutTheGemsTheSpeedUpAsksForTheNoGemsPopupAndTheUpgradeRunsOn()
		{
			Give(0, "Knight", 20, 10);
			StartKnightUpgrade();
			int noGems = 0;
			Action count = () => noGems++;
			Messenger.AddListener(MessengerEventsEnum.SHOW_POPUP_NO_GEMS, count);

			Click(Profile.buttonSpeedUp);
			UnityHost.RunFrames(20);
			Messenger.RemoveListener(MessengerEventsEnum.SHOW_POPUP_NO_GEMS, count);
			Assert.Equal(1, noGems);
			Assert.NotNull(ServerProfile.unit_upgrade);
			Assert.Equal(1, ServerKnight.level);
			Assert.False(Profile.popupUpgradeCompleted.activeSelf);
		}

		[Fact]
		public void WhenTheTimeIsUpTheHeroCardOffersReadyWhichOpensTheProfileWithTheNewLevel()
		{
			Give(0, "Knight", 20, 10);
			StartKnightUpgrade();
			Click(header.backButton);
			Assert.True(header.panelArmy.activeSelf);
			HeroCardUpgrading card = UnityEngine.Object.FindObjectsOfType<HeroCardUpgrading>().Single(c => c.content.activeSelf);
			Assert.Equal("Knight", card.parent.GetComponent<HeroCardController>().heroName);
			Assert.True(card.button_speed_up.activeSelf);
			Assert.False(card.button_ready.activeSelf);

			// The two minutes pass.
			ServerProfile.unit_upgrade.started -= TimeSpan.FromSeconds(125);
			PlayerProfile.Instance.data.unit_upgrade.started -= TimeSpan.FromSeconds(125);
			Assert.True(UnityHost.RunUntil(() => card.button_ready.activeSelf, 50));
			Assert.Equal(1, ServerKnight.level);

			Click(card.button_ready);
			Assert.True(header.panelProfileHero.activeSelf);
			Assert.True(UnityHost.RunUntil(() => Profile.popupUpgradeCompleted.activeSelf, 200));
			Assert.Equal(2, ServerKnight.level);
			Assert.Null(ServerProfile.unit_upgrade);
			Assert.Equal(0, ServerProfile.gems);
		}
	}
}
