// The hero part of the "Main_Menu" scene that Unity's scene file and prefabs would hold: the hero profile panel the
// header opens for a hero (PanelProfileHeroManager with the profile, the locked hero panel, the info and unlock popups,
// the upgrade panel with its timer and speed-up, the ability and minion panels and their popups), the speed-up's gem
// payment and the no-gems popup, the hero cards' upgrade overlay, the player's XP in the header and the player level-up popup.
// MenuScene.Build calls HeroScene.Build(header) once the header and its panels are there.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using static SceneParts;

public static class HeroScene
{
	public static void Build(PanelHeaderManager header)
	{
		new GameObject("PayGemsToUpgrade", typeof(PayGemsToUpgradeController));
		// Too few gems for a speed-up or a paid skip: the popup's accept opens the gem shop; either button closes it.
		Popup noGems = MenuScene.Fill(Child(new GameObject("PopUp No Gems"), "PopUp").AddComponent<Popup>());
		noGems.header.text = "Not enough gems";
		noGems.body.text = "You need more gems for this. Get them in the shop.";
		Deactivate closeNoGems = noGems.gameObject.AddComponent<Deactivate>();
		Button(noGems.accept.gameObject, header.openShopGems);
		noGems.accept.onClick.Add(new EventDelegate(closeNoGems.Do));
		Button(noGems.cancel.gameObject, closeNoGems.Do);
		noGems.gameObject.SetActive(false);
		noGems.transform.parent.gameObject.AddComponent<PopupNoGems>().popup = noGems;
		// The profile shows the hero's model, framed by its mesh.
		foreach (string name in Lanes.Content.UnitsData.Values.Select(u => u.prefab).Distinct())
			UnityHost.CreatePrefab("Mesh", typeof(SkinnedMeshRenderer)).transform.SetParent(((GameObject)Resources.Load("Characters/" + name)).transform, false);
		GameObject panel = header.panelProfileHero;
		PanelProfileHeroManager manager = panel.AddComponent<PanelProfileHeroManager>();
		manager.panelHeader = header.gridButtons.gameObject;
		manager.back_button = header.backButton;
		Fill(manager);
		Button(manager.buttonUpgradeShowPopUp, manager.OnButtonOpenPopupUpgrade);
		Button(manager.buttonSpeedUp, manager.OnButtonSpeedUpPressed);
		manager.remaining_time_upgrade.transform.SetParent(manager.buttonSpeedUp.transform, false);
		manager.remaining_time_upgrade.gameObject.AddComponent<TimerHeroUpgrade>();

		PanelUpgradeUnit upgrade = Fill(manager.UpgradePanel.AddComponent<PanelUpgradeUnit>());
		Requirements(upgrade.grid_requeriments);
		upgrade.unit_dps_mod_next.gameObject.AddComponent<Tooltip>();
		Button(upgrade.button.gameObject, manager.OnButtonUpgradePressed);
		Fill(manager.popupUpgradeCompleted.AddComponent<PopupLevelUpComplete>()).unit_new_dps.gameObject.AddComponent<Tooltip>();

		ProfileHero profile = Fill(manager.panelProfileHero.AddComponent<ProfileHero>());
		foreach (GameObject tip in new[] { profile.unit_element_tooltip, profile.unit_category_tooltip, profile.unit_dps_object })
			tip.AddComponent<Tooltip>();

		NavigationController navigation = panel.AddComponent<NavigationController>();
		navigation.panelHeroLocked = manager.panelLocked;
		navigation.panelProfileHero = manager.panelProfileHero;
		navigation.containerOptNavigations = manager.containerOptNavigations;
		navigation.backButton = header.backButton;
		Fill(navigation);
		PanelHeroLocked locked = manager.panelLocked.AddComponent<PanelHeroLocked>();
		// The info button asks the navigation for the hero's info panel.
		locked.navigationInfoButton = Child(manager.containerOptNavigations, "Button Info");
		Button(locked.navigationInfoButton, () => {
			Common.Parameters info = new Common.Parameters();
			info.Add("action", "info");
			Messenger<Common.Parameters>.Broadcast(MessengerEventsEnum.HERO_PROFILE_NAVIGATION, info);
		});
		Fill(locked).body_req_parent.AddComponent<UILabel>();
		FillGridIconsDescHero icons = locked.scrollViewIcons.AddComponent<FillGridIconsDescHero>();
		icons.grid = Child(locked.scrollViewIcons, "grid", typeof(UIGrid)).GetComponent<UIGrid>();
		icons.iconPrefab = UnityHost.CreatePrefab("Skill Icon", typeof(UISprite));
		Fill(navigation.panelHeroInfo.AddComponent<PanelInfo>());
		PopupHeroUnlocked unlocked = navigation.panelHeroUnlocked.AddComponent<PopupHeroUnlocked>();
		unlocked.navigation_options = manager.containerOptNavigations;
		unlocked.back_button = header.backButton;
		Fill(unlocked);
		Button(Child(unlocked.gameObject, "Button Close Unlocked"), unlocked.gameObject.AddComponent<Deactivate>().Do);
		panel.AddComponent<HeroIsNew>().popup_hero_unlocked = navigation.panelHeroUnlocked;

		// The ability button opens the spell's or the minions' upgrade panel, or its max-level panel.
		AbilityButton ability = profile.button_powerup.AddComponent<AbilityButton>();
		profile.button_powerup.AddComponent<BoxCollider>();
		Fill(ability, panel, false);
		GameObject stat = Prefab("Stat", "icon", typeof(UISprite), "stat_value", typeof(UILabel));
		stat.transform.GetChild(1).gameObject.AddComponent<Tooltip>();
		ability.panelAbility.popupUpgradeComplete = Child(panel, "Popup Upgrade Ability Complete");
		ability.panelAbility.stat_prefab = stat;
		Fill(ability.panelAbility);
		Requirements(ability.panelAbility.grid_requeriments);
		Button(ability.panelAbility.button_upgrade.gameObject, ability.panelAbility.OnClick);
		Fill(ability.panelAbility.popupUpgradeComplete.AddComponent<PopupUpgradeAbilityComplete>()).stat_prefab = stat;
		ability.panelAbilityMaxLevel.stat_prefab = stat;
		Fill(ability.panelAbilityMaxLevel);
		ability.panelTotemUnitsUpgrade.popupUpgradeComplete = Child(panel, "Popup Upgrade Totem Units Complete");
		ability.panelTotemUnitsUpgrade.stat_prefab = stat;
		Fill(ability.panelTotemUnitsUpgrade);
		Requirements(ability.panelTotemUnitsUpgrade.grid_requeriments);
		Button(ability.panelTotemUnitsUpgrade.button_upgrade.gameObject, ability.panelTotemUnitsUpgrade.OnClick);
		Fill(ability.panelTotemUnitsUpgrade.popupUpgradeComplete.AddComponent<PopupUpgradeTotemUnitsComplete>()).stat_prefab = stat;
		ability.panelTotemUnitsMaxLevel.stat_prefab = stat;
		Fill(ability.panelTotemUnitsMaxLevel);

		foreach (GameObject go in new[] { ability.panelAbility.gameObject, ability.panelAbility.popupUpgradeComplete, ability.panelAbilityMaxLevel.gameObject,
			ability.panelTotemUnitsUpgrade.gameObject, ability.panelTotemUnitsUpgrade.popupUpgradeComplete, ability.panelTotemUnitsMaxLevel.gameObject,
			manager.UpgradePanel, manager.popupUpgradeCompleted, manager.popupTrainingBusy, manager.panelLocked,
			manager.buttonSpeedUp, navigation.panelHeroInfo, navigation.panelHeroUnlocked })
			go.SetActive(false);

		// The player's level and XP in the header, and the level-up popup with its reward box: once its tween has played,
		// tap to continue closes it, ready to play again.
		Fill(Child(header.gameObject, "XP").AddComponent<XPcontroller>());
		LevelUpXP levelUp = new GameObject("Level Up XP").AddComponent<LevelUpXP>();
		levelUp.gameObject.AddComponent<PlayAnimHeroLevelUp>();
		levelUp.panel_level_up = Child(levelUp.gameObject, "Panel Level Up");
		Fill(levelUp);
		GachaNotificationPanelLevelUp boxes = Fill(levelUp.panel_level_up.AddComponent<GachaNotificationPanelLevelUp>());
		TweenScale tween = levelUp.panel_level_up.AddComponent<TweenScale>();
		tween.duration = 0.5f;
		tween.onFinished.Add(new EventDelegate(boxes.OnTweensFinished));
		tween.onFinished.Add(new EventDelegate(boxes.showTap2continue));
		Button(boxes.tap2continue, () => { levelUp.panel_level_up.SetActive(false); tween.ResetToBeginning(); tween.enabled = true; });
		levelUp.panel_level_up.SetActive(false);

		// The hero cards of the army panel show the running upgrade with its speed-up and ready buttons.
		GameObject card = header.panelArmy.GetComponent<PanelTeamManager>().HeroCardPrefab;
		HeroCardUpgrading upgrading = card.AddComponent<HeroCardUpgrading>();
		upgrading.parent = card;
		Fill(upgrading, card, true);
		upgrading.time_value.gameObject.AddComponent<TimerHeroUpgrade>();
		Button(upgrading.button_speed_up, upgrading.OnButtonSpeedUpPressed);
		Button(upgrading.button_ready, upgrading.OnButtonReadyPressed);
	}

	static void Requirements(GridBundles grid)
	{
		grid.gameObject.AddComponent<UIGrid>();
		grid.prefab = Prefab("Requirement", "current_value", typeof(UILabel), "icon", typeof(UISprite));
	}

	static void Button(GameObject go, EventDelegate.Callback onClick)
	{
		if (go.GetComponent<UIButton>() == null)
			go.AddComponent<UIButton>();
		go.AddComponent<BoxCollider>();
		go.GetComponent<UIButton>().onClick.Add(new EventDelegate(onClick));
	}

	/// <summary>
	/// A prefab with a part per (name, component type) pair.
	/// </summary>
	static GameObject Prefab(string name, params object[] parts)
	{
		GameObject prefab = UnityHost.CreatePrefab(name);
		for (int i = 0; i < parts.Length; i += 2)
			UnityHost.CreatePrefab((string)parts[i], (Type)parts[i + 1]).transform.SetParent(prefab.transform, false);
		return prefab;
	}

	/// <summary>
	/// What the scene file would hold in the component's own public object fields still empty: a part named after the
	/// field, with the field's component, under parent (default: the component's object); a prefab's parts belong to it.
	/// </summary>
	static T Fill<T>(T component) where T : Component
	{
		return Fill(component, component.gameObject, false);
	}

	static T Fill<T>(T component, GameObject parent, bool prefab) where T : Component
	{
		foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
		{
			if (field.GetValue(component) != null || !(field.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(field.FieldType)))
				continue;
			GameObject part = prefab ? UnityHost.CreatePrefab(field.Name) : Child(parent, field.Name);
			part.transform.SetParent(parent.transform, false);
			field.SetValue(component, field.FieldType == typeof(GameObject) ? part : field.FieldType == typeof(Transform) ? part.transform : part.AddComponent(field.FieldType));
		}
		return component;
	}
}
