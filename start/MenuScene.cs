// The navigation part of the "Main_Menu" scene that Unity's scene file and prefabs would hold: the header
// (PanelHeaderManager with LabelsManager, its menu buttons, highlight and back button), the panels it switches (the war
// lobby from WarLobbyScene with the team shown, the army panel with the team slots and the hero card prefab), the menu
// camera with its view markers, MainMenuController, the Android back key and the exit prompt. The heroes the menu camera
// shows are the battle's character prefabs (BattleScene.RegisterPrefabs).
// Program.cs adds it to Main_Menu's root objects: MenuScene.Build(WarLobbyScene.Build()).
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using static SceneParts;

public static class MenuScene
{
	public static PanelHeaderManager Build(PanelWarLobbyManager warLobby)
	{
		new GameObject("MainMenuController", typeof(MainMenuController));
		new GameObject("ButtonBackAndroidCtrl", typeof(ButtonBackAndroidCtrl));
		GameObject exit = new GameObject("PopUpExit");
		Child(exit, "Content").SetActive(false);
		exit.AddComponent<PopUpExit>();
		// The prompt quits, or its cancel closes it.
		GameObject prompt = exit.transform.GetChild(0).gameObject;
		Child(prompt, "Button Accept Exit", typeof(BoxCollider), typeof(UIButton)).GetComponent<UIButton>().onClick.Add(new EventDelegate(exit.GetComponent<PopUpExit>().OnButtonAcceptPressed));
		Child(prompt, "Button Cancel Exit", typeof(BoxCollider), typeof(UIButton)).GetComponent<UIButton>().onClick.Add(new EventDelegate(prompt.AddComponent<Deactivate>().Do));

		BattleScene.RegisterPrefabs();
		MainMenuCamera camera = new GameObject("MainMenuCamera", typeof(Camera)).AddComponent<MainMenuCamera>();
		GameObject stage = new GameObject("Menu Stage");
		camera.dummyHeroProfile = Child(stage, "Dummy Hero Profile").transform;
		camera.dummyWarLobby = Child(stage, "Dummy War Lobby").transform;
		camera.dummyWarLobby.position = new Vector3(60, 6, -30);
		camera.dummyGatcha = Child(stage, "Dummy Gatcha").transform;
		camera.dummyGatcha.position = new Vector3(-60, 6, -30);
		camera.dummyNull = Child(stage, "Dummy Null").transform;
		camera.dummyNull.position = new Vector3(0, 100, -30);
		camera.placeHolderHero = Child(stage, "Hero Place Holder").transform;
		camera.AltarHeroContainer = Child(stage, "Altar Hero Container").transform;
		camera.warLobbyHeroPositions = Enumerable.Range(0, 5).Select(i => Child(stage, "War Lobby Hero " + i).transform).ToArray();
		foreach (Transform position in camera.warLobbyHeroPositions)
			Child(position.gameObject, "neon_char_profile").SetActive(false);

		GameObject uiRoot = new GameObject("UI Root", typeof(UIRoot), typeof(UIDragDropRoot));
		Child(uiRoot, "Camera", typeof(Camera), typeof(UICamera));
		warLobby.name = "Panel War Lobby";
		warLobby.transform.SetParent(uiRoot.transform, false);
		PanelSelectTeamManager team = Child(warLobby.gameObject, "Select Team").AddComponent<PanelSelectTeamManager>();
		team.slots = Enumerable.Range(0, 5).Select(i => Fill(Child(team.gameObject, "War Lobby Slot " + i).AddComponent<WarLobbySlotController>())).ToArray();
		Fill(team);

		GameObject header = Child(uiRoot, "Header");
		LabelsManager labels = Fill(header.AddComponent<LabelsManager>());
		labels.enabled = false;
		PanelHeaderManager manager = header.AddComponent<PanelHeaderManager>();
		manager.gridButtons = Child(header, "Grid Buttons", typeof(UIGrid)).GetComponent<UIGrid>();
		manager.gridButtons.cellWidth = 160;
		labels.grid_buttons = manager.gridButtons.transform;
		manager.selectedSprite = Child(header, "Selected Sprite").AddComponent<SelectedSpriteController>();
		manager.selectedSprite.grid = manager.gridButtons.transform;
		manager.selectedSprite.buttonTweens = new SelectedSpriteController.ButtonTween[0];
		manager.backButton = Child(header, "Button Back", typeof(BoxCollider), typeof(UIButton), typeof(ButtonBackAndroid));
		manager.backButton.GetComponent<UIButton>().onClick.Add(new EventDelegate(manager.OnBackButtonPressed));
		manager.backButton.SetActive(false);
		manager.avatarWidget = Child(header, "Avatar Widget").AddComponent<TweenAlpha>();
		manager.avatarWidget.enabled = false;
		// The support button opens the FAQ of the support SDK, kept by GameFlow's HelpShiftManager.
		Child(header, "Button Help", typeof(BoxCollider), typeof(UIButton)).GetComponent<UIButton>().onClick.Add(new EventDelegate(() => HelpShiftManager.instance.ShowFAQ()));
		manager.panelWarLobby = warLobby.gameObject;
		manager.panelArmy = ArmyPanel(uiRoot);
		manager.panelNewsFeed = Child(uiRoot, "Panel News Feed");
		manager.panelGatcha = Child(uiRoot, "Panel Gatcha");
		manager.panelProfileHero = Child(uiRoot, "Panel Profile Hero");
		Fill(manager, uiRoot, false, "currentPanel", "moreOptions");
		foreach (GameObject panel in new[] { manager.panelNewsFeed, manager.panelArmy, manager.panelWarLobby, manager.panelGatcha })
		{
			GameObject button = Child(manager.gridButtons.gameObject, panel.name.Replace("Panel", "Button"), typeof(BoxCollider), typeof(UIButton));
			button.AddComponent<MenuButtonController>().panel = panel;
		}
		foreach (GameObject panel in new[] { manager.panelNewsFeed, manager.panelArmy, manager.panelGatcha, manager.panelProfileHero,
			manager.panelQuests, manager.panelClans, manager.panelWarningTeamEmpty, manager.panelWaitingMatch })
			panel.SetActive(false);
		SocialScene.Build(manager);
		FriendsScene.Build(manager);
		ShopScene.Build(manager);
		GatchaScene.Build(manager);
		HeroScene.Build(manager);
		ProfileScene.Build(manager);
		return manager;
	}

	/// <summary>
	/// The army panel: the five team slots (leader, three heroes, titan), the hero card grids, the team pager and labels.
	/// </summary>
	static GameObject ArmyPanel(GameObject uiRoot)
	{
		GameObject panel = Child(uiRoot, "Panel Army");
		GameObject grid = Child(panel, "Grid Team", typeof(GridTeamManager));
		for (int i = 0; i < 5; i++)
		{
			TeamSlotController slot = Child(grid, "Slot " + i, typeof(BoxCollider), typeof(UIButton), typeof(UIWidget), typeof(TweenAlpha)).AddComponent<TeamSlotController>();
			slot.GetComponent<TweenAlpha>().enabled = false;
			slot.tier = i == 0 ? 0 : i == 4 ? 2 : 1;
			slot.isEmpty = true;
			slot.heroName = string.Empty;
			slot.cloneOnDrag = true;
			Fill(slot, slot.gameObject, false, "goHero");
		}
		PanelTeamManager cards = panel.AddComponent<PanelTeamManager>();
		cards.HeroCardPrefab = UnityHost.CreatePrefab("Hero Card", typeof(BoxCollider), typeof(UIButton));
		Fill(cards.HeroCardPrefab.AddComponent<HeroCardController>(), cards.HeroCardPrefab, true).cloneOnDrag = true;
		Fill(cards, panel, false);
		Child(panel, "Button Next Team", typeof(BoxCollider), typeof(UIButton)).AddComponent<ChangeTeamButton>().button_type = ChangeTeamButton.button_types.NEXT;
		Child(panel, "Button Prev Team", typeof(BoxCollider), typeof(UIButton)).AddComponent<ChangeTeamButton>().button_type = ChangeTeamButton.button_types.PREV;
		Child(panel, "Label Current Team", typeof(UILabel), typeof(CurrentTeamLabel));
		Child(panel, "Label Num Teams", typeof(UILabel), typeof(NumTeamsLabel));
		return panel;
	}

	/// <summary>
	/// What the scene file would hold in the component's own public object fields still empty (other than skip): a part named
	/// after the field, with the field's component; four parts for an object array. Parts go under parent (default: the
	/// component's object); a prefab's parts belong to the prefab.
	/// </summary>
	internal static T Fill<T>(T component) where T : Component
	{
		return Fill(component, component.gameObject, false);
	}

	internal static T Fill<T>(T component, GameObject parent, bool prefab, params string[] skip) where T : Component
	{
		foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
		{
			if (field.GetValue(component) != null || skip.Contains(field.Name))
				continue;
			if (field.FieldType == typeof(GameObject[]))
				field.SetValue(component, Enumerable.Range(0, 4).Select(i => (GameObject)Part(parent, prefab, field.Name + i, typeof(GameObject))).ToArray());
			else if (field.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(field.FieldType) && !field.FieldType.IsAbstract)
				field.SetValue(component, Part(parent, prefab, field.Name, field.FieldType));
		}
		return component;
	}
}
