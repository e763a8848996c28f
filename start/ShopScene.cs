// The missions, gacha, shop, inventory and achievements part of the "Main_Menu" scene that Unity's scene file and
// prefabs would hold: the missions panel (three mission tabs, the stages with their rewards, claim, skip and paid skip
// with the skip prompt) and the achievements panel (gem and avatar tabs with their badges, the scrolled grid of
// achievement rows), each behind its header button, the gem shop in the gatcha panel (its toggle, the grid the packs
// are laid in, the pack prefab) with the store's popup, the wish on the army panel with its wishlist drop surface, the
// war lobby's missions badge and the game services object.
// MenuScene.Build calls ShopScene.Build(header).
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public static class ShopScene
{
	/// <summary>
	/// Builds the quests panel before its header button, because HeaderButton names the button
	/// after the panel's name set just above.
	/// </summary>
	public static void Build(PanelHeaderManager manager)
	{
		// The rename makes HeaderButton produce "Button Quests"; without it the button's name
		// would come from whatever name the header gave this panel.
		manager.panelQuests.name = "Panel Quests";
		Quests(manager.panelQuests);
		HeaderButton(manager, manager.panelQuests);
		MenuScene.Fill(SceneParts.Child(manager.panelWarLobby, "Missions Notification").AddComponent<WarLobbyNotifications>());
		// The achievements panel sits beside the quests panel under the same parent, and
		// Achievements returns it so it gets its own header button, "Button Achievements".
		HeaderButton(manager, Achievements(manager.panelQuests.transform.parent.gameObject));
		Gems(manager);
		GameObject wish = SceneParts.Child(manager.panelArmy, "Wish");
		MenuScene.Fill(wish.AddComponent<Inventory.WishController>());
		// The "wishlist" surface gets a collider and a widget but no click handler.
		SceneParts.Child(wish, "wishlist", typeof(BoxCollider), typeof(UIWidget));
	}

	static void Gems(PanelHeaderManager manager)
	{
		GameObject gems = SceneParts.Child(manager.panelGatcha, "Panel Gems");
		// The gems panel starts hidden, and only the toggle's change handler below shows or hides
		// it, following toggle.value.
		gems.SetActive(false);
		GemsController shop = gems.AddComponent<GemsController>();
		shop.grid_items = SceneParts.Child(gems, "Grid Gems", typeof(UIGrid)).GetComponent<UIGrid>();
		shop.gem_button_prefab = UnityHost.CreatePrefab("Gem Pack", typeof(BoxCollider), typeof(UIButton), typeof(ShopGemsButton));
		UIToggle toggle = manager.gemsToggle;
		toggle.name = "Button Gems";
		// Moves the header's gems toggle under the gatcha panel, beside the panel it controls.
		toggle.transform.SetParent(manager.panelGatcha.transform, false);
		toggle.gameObject.AddComponent<BoxCollider>();
		toggle.gameObject.AddComponent<UIButton>();
		toggle.onChange.Add(new EventDelegate(() => gems.SetActive(toggle.value)));

		// The popup holder is a new root object, not a child of any menu panel.
		GameObject popups = new GameObject("IAP PopUps");
		GameObject popup = SceneParts.Child(popups, "PopUp IAP");
		SceneParts.Child(popup, "in progress");
		SceneParts.Child(popup, "succed");
		// Nests "label_error" inside "Fail", so the error text lies two levels under the popup.
		SceneParts.Child(SceneParts.Child(popup, "Fail"), "label_error", typeof(UILabel));
		popup.SetActive(false);
		popups.AddComponent<IAPpopups>().popup = popup;
	}

	static GameObject Achievements(GameObject uiRoot)
	{
		new GameObject("GameServicesManager", typeof(GameServicesManager));
		GameObject panel = SceneParts.Child(uiRoot, "Panel Achievements");
		panel.SetActive(false);
		FillAchievements achievements = panel.AddComponent<FillAchievements>();
		achievements.achievementPrefab = UnityHost.CreatePrefab("Achievement", typeof(UIWidget), typeof(UIDragScrollView));
		// With true as the third argument, the row's parts are filled as parts of the prefab.
		// claimButton is read right after this call, so it must hold a value once the call
		// returns.
		AchievementWidgetController row = MenuScene.Fill(achievements.achievementPrefab.AddComponent<AchievementWidgetController>(), achievements.achievementPrefab, true);
		row.claimButton.AddComponent<BoxCollider>();
		// This delegate names Claim by a string, so renaming that method breaks the click without
		// any compile error.
		row.claimButton.AddComponent<UIButton>().onClick.Add(new EventDelegate(row, "Claim"));
		achievements.scrollView = SceneParts.Child(panel, "Scroll View", typeof(UIPanel), typeof(UIScrollView)).GetComponent<UIScrollView>();
		achievements.grid = SceneParts.Child(achievements.scrollView.gameObject, "Grid", typeof(UIGrid)).GetComponent<UIGrid>();
		achievements.ChallengeNotification = SceneParts.Child(panel, "Challenge Notification", typeof(UILabel));
		achievements.AvatarNotification = SceneParts.Child(panel, "Avatar Notification", typeof(UILabel));
		Button(panel, "Button Challenges", achievements.showChallenges);
		Button(panel, "Button Avatars", achievements.showAvatars);
		return panel;
	}

	static void HeaderButton(PanelHeaderManager manager, GameObject panel)
	{
		// The button's name is the panel's name with every "Panel" turned into "Button", e.g.
		// "Panel Achievements" becomes "Button Achievements".
		GameObject button = SceneParts.Child(manager.gridButtons.gameObject, panel.name.Replace("Panel", "Button"), typeof(BoxCollider), typeof(UIButton));
		button.AddComponent<MenuButtonController>().panel = panel;
	}

	static void Quests(GameObject panel)
	{
		PanelQuestsController quests = panel.AddComponent<PanelQuestsController>();
		// Range(0, 2) yields exactly two stages, "Stage 0" and "Stage 1", although there are three
		// mission tabs.
		quests.tasks = Enumerable.Range(0, 2).Select(i => Stage(SceneParts.Child(panel, "Stage " + i))).ToArray();
		// Tab ids run 0 to 2, and the button names add one, giving "Button Mission 1" to "Button
		// Mission 3".
		quests.button1 = Tab(panel, 0, quests.SetupQuest1);
		quests.button2 = Tab(panel, 1, quests.SetupQuest2);
		quests.button3 = Tab(panel, 2, quests.SetupQuest3);
		quests.claimButton = Button(panel, "Button Claim", quests.Claim).GetComponent<UIButton>();
		// The free skip passes no not-affordable action, so its onNotAffordable event stays empty.
		quests.skipButton = Skip(panel, "Button Skip", quests.Skip, null);
		quests.paidSkipButton = Skip(panel, "Button Pay To Skip", quests.PayToSkip, quests.OnNotAffordableSkip);
		quests.popup_confirmation_skip = SceneParts.Child(panel, "PopUp Confirmation Skip");
		Button(quests.popup_confirmation_skip, "Button Confirm Skip", quests.ProceedSkip);
		Button(quests.popup_confirmation_skip, "Button Cancel Skip", quests.closePopupSkip);
		// The confirmation popup is hidden only after its two buttons are added under it.
		quests.popup_confirmation_skip.SetActive(false);
		quests.this_panel = panel;
		// Fill runs last, after the fields set above are already assigned.
		MenuScene.Fill(quests, panel, false);
	}

	static QuestButtonController Tab(GameObject panel, int id, EventDelegate.Callback select)
	{
		QuestButtonController tab = Button(panel, "Button Mission " + (id + 1), select).AddComponent<QuestButtonController>();
		tab.id = id;
		return MenuScene.Fill(tab);
	}

	static QuestStageController Stage(GameObject stage)
	{
		QuestStageController controller = MenuScene.Fill(stage.AddComponent<QuestStageController>());
		// Fills the stage, then its reward, then that reward's gacha, in turn. Each Fill returns
		// its argument, which lets the calls chain.
		MenuScene.Fill(MenuScene.Fill(controller.reward).gacha);
		return controller;
	}

	static SkipButtonController Skip(GameObject panel, string name, UnityAction action, UnityAction notAffordable)
	{
		GameObject button = SceneParts.Child(panel, name, typeof(BoxCollider), typeof(UIButton));
		SkipButtonController skip = button.AddComponent<SkipButtonController>();
		skip.button = button.GetComponent<UIButton>();
		// Each skip button gets new events of its own, so the two buttons never share listeners.
		skip.action = new UnityEvent();
		skip.action.AddListener(action);
		skip.onNotAffordable = new UnityEvent();
		if (notAffordable != null)
			skip.onNotAffordable.AddListener(notAffordable);
		// A click only calls Activate; which of the two events fires is decided there.
		skip.button.onClick.Add(new EventDelegate(skip.Activate));
		return MenuScene.Fill(skip);
	}

	static GameObject Button(GameObject parent, string name, EventDelegate.Callback click)
	{
		// Returns the object, not the UIButton, so callers can add more components to it.
		GameObject button = SceneParts.Child(parent, name, typeof(BoxCollider), typeof(UIButton));
		button.GetComponent<UIButton>().onClick.Add(new EventDelegate(click));
		return button;
	}
}
