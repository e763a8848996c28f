/*
 * Drives the hero screens of the menu by simulated clicks and checks each result twice, on the
 * server's profile and in the client's UI. Test data is put straight into the server profile,
 * mostly through Give or Model.Profile.Reward, and Reload then waits for the client to fetch it.
 * Click runs ten frames after each click so the UI has answered before the next assertion.
 * StartKnightUpgrade is the shared setup for the three timed-upgrade tests and expects Give to
 * have supplied the Knight's tokens and iron first.
 */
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
	public class HeroTests : MenuFixture
	{
		/// <summary>
		/// Waits until CurrentServerTime reports a time past DateTime.MinValue, so no test reads
		/// the server time before it has arrived; the base constructor has already loaded the menu.
		/// </summary>
		public HeroTests()
		{
			Assert.True(UnityHost.RunUntil(() => CurrentServerTime.Instance.now() > DateTime.MinValue, 1500), "server time");
		}

		/// <summary>
		/// Looked up anew on each use, so it follows whatever the header's hero profile panel holds
		/// at that moment.
		/// </summary>
		private PanelProfileHeroManager Profile => header.panelProfileHero.GetComponent<PanelProfileHeroManager>();

		/// <summary>
		/// Ten frames after the click let the UI settle; checks that need a server answer wait
		/// longer with RunUntil.
		/// </summary>
		private static void Click(GameObject go)
		{
			UICamera.Click(go);
			UnityHost.RunFrames(10);
		}

		/// <summary>
		/// The server gives the player gems, tokens of a hero and a material; the client reloads its profile.
		/// </summary>
		private void Give(int gems, string hero, int tokens, int quantity, string material = "iron")
		{
			// Zeroing the server's gems first makes the gems argument the balance after the
			// reward, which the gem counts asserted in the tests depend on.
			ServerProfile.gems = 0;
			Bundle bundle = new Bundle { gems = gems };
			// Tokens are keyed by the unit's token_name from the meta content, not by the hero's
			// name.
			bundle.tokens.Add(new ServiceMessages.Token { id = lobby.Meta.unitsData[hero].token_name, quantity = tokens });
			bundle.materials.Add(new ServiceMessages.Material { id = material, quantity = quantity });
			// The reward goes into the server's profile directly, with no client request, so
			// Reload must follow for the client to see it.
			Model.Profile.Reward(bundle, ServerProfile, lobby.Meta);
			Reload();
		}

		private void Reload()
		{
			bool loaded = false;
			Action onLoaded = () => loaded = true;
			// The listener is added before Refresh so a PROFILE_LOADED raised during the refresh
			// is not missed, and removed afterwards so later loads no longer set this local.
			Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, onLoaded);
			PlayerProfile.Instance.Refresh();
			Assert.True(UnityHost.RunUntil(() => loaded, 200));
			Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, onLoaded);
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
			// Two minutes, 120 seconds, is the Knight's level-1 upgrade time; the speed-up and
			// timer tests below are built on it.
			Assert.Equal("2m", upgrade.upgradeTime.text);
			Click(upgrade.button.gameObject);
			// Waits for the server to record the upgrade; the 20 tokens Give supplied are then
			// expected all spent, the dialog closed and the speed-up button in its place.
			Assert.True(UnityHost.RunUntil(() => ServerProfile.unit_upgrade != null, 200));
			Assert.Equal("Knight", ServerProfile.unit_upgrade.unit);
			Assert.Equal(0, ServerProfile.tokens.Sum(t => t.quantity));
			Assert.False(Profile.UpgradePanel.activeSelf);
			Assert.True(Profile.buttonSpeedUp.activeSelf);
		}

		/// <summary>
		/// Single throws unless the server profile holds exactly one Knight.
		/// </summary>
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
			// The client's balance must equal the server's, which shows the profile came back
			// after the payment.
			Assert.Equal(ServerProfile.gems, PlayerProfile.Instance.data.gems);
			Assert.Equal("2", Profile.popupUpgradeCompleted.GetComponent<PopupLevelUpComplete>().newLevel.text);
			Assert.False(Profile.buttonSpeedUp.activeSelf);
		}

		[Fact]
		public void WithoutTheGemsTheSpeedUpAsksForTheNoGemsPopupAndTheUpgradeRunsOn()
		{
			// The same upgrade is started with no gems, so only the speed-up payment is missing.
			Give(0, "Knight", 20, 10);
			StartKnightUpgrade();
			Popup noGems = UnityEngine.Object.FindObjectOfType<PopupNoGems>().popup;
			Assert.False(noGems.gameObject.activeSelf);

			Click(Profile.buttonSpeedUp);
			// Extra frames after the click's own ten give the no-gems popup time to open.
			UnityHost.RunFrames(10);
			Assert.True(noGems.gameObject.activeSelf);
			Assert.Equal("Not enough gems", noGems.header.text);
			// The refused speed-up leaves the server as it was: the upgrade is still pending and
			// the Knight still at level 1.
			Assert.NotNull(ServerProfile.unit_upgrade);
			Assert.Equal(1, ServerKnight.level);
			Assert.False(Profile.popupUpgradeCompleted.activeSelf);

			// Its accept leads to the gem shop.
			Click(noGems.accept.gameObject);
			Assert.False(noGems.gameObject.activeSelf);
			Assert.Same(header.panelGatcha, header.currentPanel);
			Assert.True(header.gemsToggle.value);
		}

		[Fact]
		public void WhenTheTimeIsUpTheHeroCardOffersReadyWhichOpensTheProfileWithTheNewLevel()
		{
			Give(0, "Knight", 20, 10);
			StartKnightUpgrade();
			Click(header.backButton);
			Assert.True(header.panelArmy.activeSelf);
			// Single demands exactly one HeroCardUpgrading whose content is showing, and the next
			// line checks it belongs to the Knight.
			HeroCardUpgrading card = UnityEngine.Object.FindObjectsOfType<HeroCardUpgrading>().Single(c => c.content.activeSelf);
			Assert.Equal("Knight", card.parent.GetComponent<HeroCardController>().heroName);
			Assert.True(card.button_speed_up.activeSelf);
			Assert.False(card.button_ready.activeSelf);

			// The two minutes pass.
			ServerProfile.unit_upgrade.started -= TimeSpan.FromSeconds(125);
			PlayerProfile.Instance.data.unit_upgrade.started -= TimeSpan.FromSeconds(125);
			Assert.True(UnityHost.RunUntil(() => card.button_ready.activeSelf, 50));
			// Only time has passed so far; the server keeps level 1 until the ready button is
			// used.
			Assert.Equal(1, ServerKnight.level);

			Click(card.button_ready);
			Assert.True(header.panelProfileHero.activeSelf);
			Assert.True(UnityHost.RunUntil(() => Profile.popupUpgradeCompleted.activeSelf, 200));
			Assert.Equal(2, ServerKnight.level);
			Assert.Null(ServerProfile.unit_upgrade);
			// Nothing is paid when the timer has run out; Give left the balance at 0.
			Assert.Equal(0, ServerProfile.gems);
		}

		/// <summary>
		/// totem selects the list of totem minions instead of the heroes; Single throws unless
		/// exactly one unit has the name.
		/// </summary>
		private ServiceMessages.Unit ServerUnit(string name, bool totem = false) => (totem ? ServerProfile.totem_units : ServerProfile.units).Single(u => u.name == name);

		private void ClickCard(string hero)
		{
			Click(GameObject.Find("Button Army"));
			// A hero may have more than one card in the scene; First takes one that is visible
			// with the army panel open.
			Click(UnityEngine.Object.FindObjectsOfType<HeroCardController>().First(c => c.heroName == hero && c.gameObject.activeInHierarchy).gameObject);
			Assert.True(header.panelProfileHero.activeSelf);
		}

		[Fact]
		public void ANewHeroOpensWithTheUnlockPopupAndIsMarkedSeenOnTheServerALockedOneShowsItsToken()
		{
			// The unlock is applied on the server, and Reload brings Rogue to the client.
			Model.Profile.Reward(new Bundle { heroUnlock = "Rogue" }, ServerProfile, lobby.Meta);
			Reload();
			ClickCard("Rogue");
			// While the unlock popup is pending, both the hero profile and the back button stay
			// hidden.
			Assert.False(Profile.panelProfileHero.activeSelf);
			Assert.False(header.backButton.activeSelf);
			// The server's isNew flag is cleared first, and only then does the popup show, within
			// its own wait.
			Assert.True(UnityHost.RunUntil(() => !ServerUnit("Rogue").isNew, 50));
			GameObject popup = header.panelProfileHero.GetComponent<HeroIsNew>().popup_hero_unlocked;
			Assert.False(popup.activeSelf);
			Assert.True(UnityHost.RunUntil(() => popup.activeSelf, 100));
			Assert.Equal("Rogue", popup.GetComponent<PopupHeroUnlocked>().heroName.text);

			// Closing the popup brings back the back button and the profile, with Rogue at level 1
			// in the Dps category.
			Click(popup.transform.Find("Button Close Unlocked").gameObject);
			Assert.False(popup.activeSelf);
			Assert.True(header.backButton.activeSelf);
			ProfileHero profile = Profile.panelProfileHero.GetComponent<ProfileHero>();
			Assert.True(profile.gameObject.activeSelf);
			Assert.Equal("1", profile.unit_current_level.text);
			Assert.Equal("icon_Dps", profile.unit_category_icon.spriteName);
			// The info button swaps the profile view for the info panel of the same hero.
			Click(GameObject.Find("Button Info"));
			Assert.False(profile.gameObject.activeSelf);
			PanelInfo info = header.panelProfileHero.GetComponent<NavigationController>().panelHeroInfo.GetComponent<PanelInfo>();
			Assert.True(info.gameObject.activeSelf);
			Assert.Equal("Rogue", info.unit_name.text);

			Click(header.backButton);
			// The Necromancer's card opens the locked panel, which shows the hero's token sprite.
			ClickCard("Necromancer");
			Assert.True(Profile.panelLocked.activeSelf);
			Assert.False(Profile.panelProfileHero.activeSelf);
			Assert.Equal("Necromancer_token2d", Profile.panelLocked.GetComponent<PanelHeroLocked>().token_icon.spriteName);
		}

		[Fact]
		public void AHeroAboveItsSpellLevelUpgradesTheSpellOnTheServerAndTheCompletePopupShowsIt()
		{
			// The Knight is raised to level 2 on the server before Give, whose Reload carries that
			// level to the client with the 10 tokens and 2 crystal.
			ServerUnit("Knight").level = 2;
			Give(0, "Knight", 10, 2, "crystal");
			OpenHero(1);
			Click(Profile.panelProfileHero.GetComponent<ProfileHero>().button_powerup);
			PanelAbility ability = UnityEngine.Object.FindObjectOfType<PanelAbility>();
			Assert.True(ability.gameObject.activeSelf);
			// The spell panel shows level 2 and enables upgrade, the 10 tokens and 2 crystal being
			// enough.
			Assert.Equal("2", ability.level_value.text);
			Assert.True(ability.button_upgrade.isEnabled);
			// Shown for the minions, the panel weighs their cost (a hero has none) and level, not the spell's.
			ability.Initialize(AbilityButton.button_types.MINIONS);
			Assert.False(ability.button_upgrade.isEnabled);
			// Back to SPELLS so the upgrade button clicked next is the spell's.
			ability.Initialize(AbilityButton.button_types.SPELLS);

			Click(ability.button_upgrade.gameObject);
			Assert.True(UnityHost.RunUntil(() => ServerUnit("Knight").power_level == 2, 200));
			// All 10 tokens and 2 crystal given are spent on the one spell level.
			Assert.Equal(0, ServerProfile.tokens.Sum(t => t.quantity) + ServerProfile.materials.Sum(m => m.quantity));
			Assert.False(ability.gameObject.activeSelf);
			PopupUpgradeAbilityComplete popup = UnityEngine.Object.FindObjectOfType<PopupUpgradeAbilityComplete>();
			Assert.Equal("2", popup.level_value.text);
			Assert.True(popup.grid_stats.transform.childCount > 0);

			// At the spell's last level the button opens the max-level panel.
			popup.gameObject.SetActive(false);
			// Set on the server and reloaded, so the client's profile and the powerup button both
			// see the last spell level.
			ServerUnit("Knight").power_level = 5;
			Reload();
			Click(Profile.panelProfileHero.GetComponent<ProfileHero>().button_powerup);
			Assert.True(Profile.panelProfileHero.GetComponent<ProfileHero>().button_powerup.GetComponent<AbilityButton>().panelAbilityMaxLevel.gameObject.activeSelf);
			Assert.False(ability.gameObject.activeSelf);
		}

		[Fact]
		public void ALeaderAboveItsMinionsLevelsThemUpOnTheServer()
		{
			// 9 FireInvoker tokens and 2 herb with the leader at its starting level, where the
			// minions button stays disabled.
			Give(0, "FireInvoker", 9, 2, "herb");
			OpenHero(0);
			Click(Profile.panelProfileHero.GetComponent<ProfileHero>().button_powerup);
			PanelTotemUnitsUpgrade minions = UnityEngine.Object.FindObjectOfType<PanelTotemUnitsUpgrade>();
			Assert.Equal("2", minions.level_value.text);
			// The leader is not above its minions yet.
			Assert.False(minions.button_upgrade.isEnabled);
			Assert.True(minions.label_requeriment.gameObject.activeSelf);

			// Level 2 on the server and 10 more tokens, 19 in all, are enough; Initialize makes
			// the still-open panel read the reloaded profile.
			ServerUnit("FireInvoker").level = 2;
			Give(0, "FireInvoker", 10, 2, "herb");
			minions.Initialize(AbilityButton.button_types.MINIONS);
			Assert.True(minions.button_upgrade.isEnabled);
			Click(minions.button_upgrade.gameObject);
			Assert.True(UnityHost.RunUntil(() => ServerUnit("Footman", true).level == 2, 200));
			// 9 left of 19 means the minion level cost 10 tokens.
			Assert.Equal(9, ServerProfile.tokens.Sum(t => t.quantity));
			PopupUpgradeTotemUnitsComplete popup = UnityEngine.Object.FindObjectOfType<PopupUpgradeTotemUnitsComplete>();
			Assert.True(popup.gameObject.activeSelf);
			Assert.Equal("2", popup.level_value.text);
		}

		[Fact]
		public void EachLevelReachedShowsItsPopupInTurnAndClaimsItsRewardOnTheServer()
		{
			// A fresh profile's level label reads 1.
			Assert.Equal("1", GameObject.Find("XP").GetComponent<XPcontroller>().xp_level.text);
			// 160 xp lifts the player two levels, from 1 to 3, which the test then sees as two
			// popups in turn.
			Model.Profile.Reward(new Bundle { xp = 160 }, ServerProfile, lobby.Meta);
			Reload();
			LevelUpXP levelUp = UnityEngine.Object.FindObjectOfType<LevelUpXP>();
			Click(GameObject.Find("Button Army"));
			// The level-up popup appears on the return to the war lobby, reached here through the
			// army panel.
			Click(GameObject.Find("Button War Lobby"));
			Assert.True(levelUp.panel_level_up.activeSelf);
			Assert.Equal("1", levelUp.value_old.text);
			Assert.Equal("2", levelUp.value_new.text);
			Assert.False(levelUp.panel_level_up.GetComponent<GachaNotificationPanelLevelUp>().boxHUD.activeSelf);
			// Showing the first popup claims its level on the server: the client then counts one
			// level left, the server still flags a level-up and holds one box.
			Assert.True(UnityHost.RunUntil(() => PlayerProfile.Instance.data.xp_level_up_nlevels == 1, 200));
			Assert.True(ServerProfile.xp_level_up);
			Assert.Single(ServerProfile.gachas);

			GameObject tap = levelUp.panel_level_up.GetComponent<GachaNotificationPanelLevelUp>().tap2continue;
			Assert.True(UnityHost.RunUntil(() => tap.activeSelf, 50));
			// Tapping moves on to the next level in the same panel; claiming it clears the
			// server's flag and count and adds a second box.
			Click(tap);
			Assert.True(levelUp.panel_level_up.activeSelf);
			Assert.Equal("3", levelUp.value_new.text);
			Assert.True(UnityHost.RunUntil(() => !ServerProfile.xp_level_up, 200));
			Assert.Equal(0, ServerProfile.xp_level_up_nlevels);
			Assert.Equal(2, ServerProfile.gachas.Count);
		}

		[Fact]
		public void AtTheTopLevelTheXPBarIsFull()
		{
			// Sets the server's xp to the highest value in the xp table and reloads the client's
			// profile through OnServer.
			OnServer(p => p.pub.xp = lobby.Meta.xp.Values.Max(e => e.xp));
			PanelHeaderManager before = header;
			// The menu scene is loaded again so the XP bar is built from the new profile;
			// comparing headers makes the wait end on the new scene's header.
			UnityEngine.SceneManagement.SceneManager.LoadScene("Main_Menu");
			Assert.True(UnityHost.RunUntil(() => header != before && header.bInfoLoaded, 200));
			XPcontroller xp = GameObject.Find("XP").GetComponent<XPcontroller>();
			Assert.Equal(ServerProfile.pub.xp.ToString(), xp.xp_points_max.text);
			Assert.Equal(1f, xp.bar_fill.fillAmount);
		}
	}
}
