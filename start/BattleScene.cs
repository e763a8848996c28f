// The battle scene's part that Unity's scene file and prefabs would hold: the root objects the battle scripts find
// (GameManager with its Photon client, LevelData, DataProvider, the cameras, VisualManager and the HUD) and the view
// prefabs GameManager takes from Resources (Characters/, Towers/, Bonuses/, Characters_UIs/).
// Program.cs registers it under the battle scenes' names: UnityHost.RegisterScene(name, BattleScene.Build).
using System;
using System.Collections.Generic;
using Common;
using InGame.View;
using UnityEngine;
using static SceneParts;
using GameObject = UnityEngine.GameObject;

/// <summary>
/// Build assembles the whole battle scene in one call: the prefabs in Resources first, then the
/// root objects, then the HUD, which BuildPlayerButtons and BuildResultScreen extend.
/// </summary>
public static class BattleScene
{
	/// <summary>
	/// The game camera's culling mask leaves this layer out and the UI camera's mask holds only it,
	/// so each camera draws its own side of the split.
	/// </summary>
	const string UI_LAYER = "Ui menus";

	public static void Build()
	{
		// Registering first means every Resources path the battle views use is filled before
		// GameManager or any other battle component is added below.
		RegisterPrefabs();

		// AudioSource, TimeOut and PhotonGameClient are passed to the constructor, so they are
		// already on the object when GameManager is added on the next line.
		GameObject manager = new GameObject("GameManager", typeof(AudioSource), typeof(TimeOut), typeof(PhotonGameClient));
		GameManager gameManager = manager.AddComponent<GameManager>();
		gameManager.pickupAnticipation = UnityHost.CreatePrefab("PickupAnticipation", typeof(PickupAnticipation));

		LevelData level = new GameObject("LevelData").AddComponent<LevelData>();
		// Both leader points are children of LevelData, mirrored on the x axis: blue at -130 and
		// red at +130, both at y = 0 and z = 0.
		level.blueLeaderPosition = Child(level.gameObject, "BlueLeader").transform;
		level.blueLeaderPosition.position = new Vector3(-130, 0, 0);
		level.redLeaderPosition = Child(level.gameObject, "RedLeader").transform;
		level.redLeaderPosition.position = new Vector3(130, 0, 0);
		// No field keeps DataProvider; the battle scripts reach it by looking it up in the scene.
		new GameObject("DataProvider", typeof(DataProvider));

		GameObject gameCamera = new GameObject("GameCamera", typeof(Camera), typeof(CameraController));
		// The MainCamera tag is what makes Camera.main return this camera rather than the UI one.
		gameCamera.tag = "MainCamera";
		gameCamera.transform.position = new Vector3(0, 60, -90);
		// ~(1 << layer) keeps every layer bit but the UI one: if "Ui menus" were layer 5, the mask
		// would be all ones except 0x20.
		gameCamera.GetComponent<Camera>().cullingMask = ~(1 << LayerMask.NameToLayer(UI_LAYER));

		GameObject uiRoot = new GameObject("UI Root", typeof(UIRoot));
		uiRoot.layer = LayerMask.NameToLayer(UI_LAYER);
		GameObject uiCamera = Child(uiRoot, "Camera", typeof(Camera), typeof(UICamera));
		// The UI camera takes the UI root's layer as its only bit, the complement of the game
		// camera's mask.
		uiCamera.GetComponent<Camera>().cullingMask = 1 << uiRoot.layer;
		uiCamera.transform.position = new Vector3(0, 0, -10);

		VisualManager visual = new GameObject("VisualManager").AddComponent<VisualManager>();
		visual.camc = gameCamera.GetComponent<CameraController>();
		// LaneSelection and its two lanes sit under the UI root; lanes[0] is Lane0 and lanes[1] is
		// Lane1, each with a BoxCollider.
		visual.laneSelectionController = Child(uiRoot, "LaneSelection").AddComponent<LaneSelectionController>();
		visual.laneSelectionController.lanes = new[] { Child(uiRoot, "Lane0", typeof(BoxCollider)), Child(uiRoot, "Lane1", typeof(BoxCollider)) };
		visual.spotlight = new GameObject("Spotlight", typeof(Projector), typeof(SpotlightController)).GetComponent<Projector>();
		// SpotlightController.EnableSpotlight writes projector.material.color, so the projector
		// needs a material object before any hint lights a unit.
		visual.spotlight.material = new Material((Shader)null);

		Child(uiRoot, "Hud_StatusText", typeof(UILabel), typeof(Hud_StatusText));
		Child(uiRoot, "Hud_WaitingPlayer", typeof(Hud_WaitingPlayer));
		// Each of these three widgets is given the message id it is tied to: the player's name,
		// the enemy's name and the enemy's avatar.
		Child(uiRoot, "Label_PlayerName", typeof(UILabel)).AddComponent<Hud_LabelByMessage>().message = MessengerEventsEnum.SET_NAME_PLAYER;
		Child(uiRoot, "Label_EnemyName", typeof(UILabel)).AddComponent<Hud_LabelByMessage>().message = MessengerEventsEnum.SET_NAME_ENEMY;
		Child(uiRoot, "EnemyAvatar", typeof(UITexture)).AddComponent<Hud_SetUITextureOnMessage>().message = MessengerEventsEnum.SET_ENEMY_AVATAR;
		// The surrender notice starts hidden.
		Child(uiRoot, "Label_EnemySurrendered", typeof(UILabel)).SetActive(false);

		// The HUD is built first because the next two steps take it: the buttons go under it and
		// ResultScreen keeps it as HUD_Game.
		GameObject hud = BuildHud(uiRoot);
		BuildPlayerButtons(hud, gameManager);
		BuildResultScreen(uiRoot, hud);
	}

	/// <summary>
	/// The in-battle HUD; it wakes once the match's start info is in (the countdown), as its scripts read it.
	/// </summary>
	static GameObject BuildHud(GameObject uiRoot)
	{
		GameObject hud = Child(uiRoot, "HUD_Game");
		// Inactive from the start, so scripts added under it below get no Awake or Start until
		// GAME_START_COUNTDOWN switches it on.
		hud.SetActive(false);
		// show is declared before it is assigned so the lambda can name itself and remove its own
		// listener, which makes the HUD switch on at the first countdown only; the null test
		// covers a HUD already destroyed.
		Action show = null;
		show = () => { Messenger.RemoveListener(MessengerEventsEnum.GAME_START_COUNTDOWN, show); if (hud != null) hud.SetActive(true); };
		Messenger.AddListener(MessengerEventsEnum.GAME_START_COUNTDOWN, show);

		for (int i = 0; i < 4; i++)
		{
			GameObject button = Child(hud, "Hud_HeroDeploy" + (i + 1), typeof(Animator));
			Bars(button);
			// Button names count from 1 while UnitType and tier count from 0: the first pass makes
			// Hud_HeroDeploy1 with UnitType 0 and tier 0, the last Hud_HeroDeploy4 with 3 and 3.
			Hud_HeroDeploy deploy = button.AddComponent<Hud_HeroDeploy>();
			deploy.UnitType = (UnitType)i;
			deploy.tier = i;
			deploy.icon = Child(button, "Icon", typeof(UI2DSprite)).GetComponent<UI2DSprite>();
			deploy.damage = Child(button, "Damage", typeof(UISprite)).GetComponent<UISprite>();
			deploy.countdown = Child(button, "Countdown", typeof(UILabel)).GetComponent<UILabel>();
			deploy.tierTimer = Child(button, "TierTimer", typeof(UILabel)).GetComponent<UILabel>();
			deploy.readyTexts = new I2.Loc.Localize[0];
		}

		GameObject minions = Child(hud, "Hud_MinionDeploy", typeof(Animator));
		Hud_MinionDeploy minionDeploy = minions.AddComponent<Hud_MinionDeploy>();
		minionDeploy.icon = Child(minions, "Icon", typeof(UI2DSprite)).GetComponent<UI2DSprite>();
		minionDeploy.label = Child(minions, "Label", typeof(UILabel)).GetComponent<UILabel>();
		// The first tutorial battle's leaders have no minion spawner (Tutorial0): that battle holds no active minion button.
		minions.SetActive(GameManager.NextGameMode != EGameMode.Tutorial0);

		GameObject powerup = Child(hud, "Hud_Powerup", typeof(Animator));
		Child(powerup, "Icon", typeof(UITexture));
		powerup.AddComponent<Hud_Powerup>();

		GameObject superpower = Child(hud, "Hud_SuperpowerButton");
		Hud_SuperpowerButton superpowerButton = superpower.AddComponent<Hud_SuperpowerButton>();
		superpowerButton.readyGameObject = Child(superpower, "Ready");
		superpowerButton.hitEffects = new[] { "mana", "shield", "damage" };

		for (int i = 1; i <= 5; i++)
		{
			// Mana bars count from 1: manaID runs 1 to 5, matching each object's name suffix,
			// unlike the 0-based hero types above.
			GameObject mana = Child(hud, "Hud_ManaBar" + i, typeof(Animator));
			Hud_ManaBar manaBar = mana.AddComponent<Hud_ManaBar>();
			manaBar.manaID = i;
			manaBar.manaBar = Child(mana, "Bar", typeof(UISprite)).GetComponent<UISprite>();
		}

		GameObject charBar = Child(hud, "Hud_CharBar", typeof(Animator));
		Child(charBar, "Icon", typeof(UI2DSprite));
		charBar.AddComponent<Hud_CharBar>();

		Child(hud, "Hud_GameTime", typeof(UILabel), typeof(Hud_GameTime));
		// The same loop builds the player's panel (isPlayer true, Hud_InvokerHealth) and the
		// enemy's (Hud_EnemyInvokerHealth).
		foreach (bool isPlayer in new[] { true, false })
		{
			GameObject invoker = Child(hud, isPlayer ? "Hud_InvokerHealth" : "Hud_EnemyInvokerHealth");
			GameObject healthBar = Bars(invoker);
			Hud_InvokerHealth invokerHealth = invoker.AddComponent<Hud_InvokerHealth>();
			invokerHealth.isPlayer = isPlayer;
			invokerHealth.healthBar = healthBar.GetComponent<HealthBar>();
			// The true argument also searches inactive children, so the ShieldBar that Bars put
			// under the health bar is found even while switched off.
			invokerHealth.shieldBar = healthBar.GetComponentInChildren<ShieldBar>(true);
		}

		BloodInHud blood = Child(hud, "BloodInHud").AddComponent<BloodInHud>();
		blood.blood = Child(blood.gameObject, "Blood", typeof(UISprite));
		// The curve falls linearly from 1 at time 0 to 0 at time 1, so at time 0.5 it reads 0.5.
		blood.curve = AnimationCurve.Linear(0, 1, 1, 0);

		AudioTier audioTier = Child(hud, "AudioTier", typeof(AudioSource)).AddComponent<AudioTier>();
		audioTier.audioTiers = new AudioClip[5];
		// Clips load by index from Music/tier0 to Music/tier4; Resources.Load leaves a null entry
		// for any path holding no clip.
		for (int i = 0; i < audioTier.audioTiers.Length; i++)
			audioTier.audioTiers[i] = Resources.Load<AudioClip>("Music/tier" + i);

		Child(hud, "Button_Retreat", typeof(BoxCollider), typeof(RetreatButtonController));
		return hud;
	}

	/// <summary>
	/// The HUD's surrender button and its chat buttons, one per chat message id (showing its text), wired to the
	/// GameManager; a chat received shows its text on the side of the player who sent it.
	/// </summary>
	static void BuildPlayerButtons(GameObject hud, GameManager gameManager)
	{
		// A text's index is its chat message id: button i sends id i through OnChat, and both
		// Hud_Chat panels get this same array to turn the id back into text.
		string[] chatTexts = { "Hello!", "Well played!", "Wow!", "Oops!" };
		Child(hud, "Button_Surrender", typeof(BoxCollider), typeof(UIButton)).GetComponent<UIButton>().onClick.Add(new EventDelegate(gameManager.Surrender));
		for (int i = 0; i < chatTexts.Length; i++)
		{
			// A fresh copy per pass: a lambda capturing i itself would share the loop variable and
			// see 4 for every button after the loop, past the last text.
			int msgId = i;
			GameObject button = Child(hud, "Button_Chat" + i, typeof(BoxCollider), typeof(UIButton));
			button.GetComponent<UIButton>().onClick.Add(new EventDelegate(() => gameManager.OnChat(msgId)));
			Child(button, "Label", typeof(UILabel)).GetComponent<UILabel>().text = chatTexts[i];
		}
		foreach (bool isPlayer in new[] { true, false })
		{
			Hud_Chat chat = Child(hud, isPlayer ? "Hud_PlayerChat" : "Hud_EnemyChat").AddComponent<Hud_Chat>();
			chat.isPlayer = isPlayer;
			chat.texts = chatTexts;
			chat.label = Child(chat.gameObject, "Label", typeof(UILabel)).GetComponent<UILabel>();
			// Each side's chat label starts hidden.
			chat.label.gameObject.SetActive(false);
		}
	}

	static void BuildResultScreen(GameObject uiRoot, GameObject hud)
	{
		GameObject root = Child(uiRoot, "ResultScreen");
		ResultScreen result = root.AddComponent<ResultScreen>();
		result.HUD_Game = hud;
		result.tap_to_continue = Child(root, "TapToContinue");
		result.messages_parent = Child(root, "Messages", typeof(TweenScale));
		result.panel_reward = Child(root, "PanelReward");
		// Tutorial.NextStepAfterResult waits for this container to turn active and then inactive
		// again before it loads GameFlow.
		result.resultContainer = Child(root, "ResultContainer");
		// Victory, Defeat and Draw sit inside the result container, so they can show only while it
		// is active.
		result.matchResult = new ResultScreen.MatchResult { victory = Child(result.resultContainer, "Victory"), defeat = Child(result.resultContainer, "Defeat"), draw = Child(result.resultContainer, "Draw") };
		result.rankContainer = Child(root, "RankContainer");
		result.badgesContainer = Child(result.rankContainer, "Badges");
		result.eliteContainer = Child(result.rankContainer, "Elite");
		result.eliteWelcome = Child(result.eliteContainer, "Welcome");
		result.eliteWin = Child(result.eliteContainer, "Win");
		result.eliteLose = Child(result.eliteContainer, "Lose");
		result.eliteDraw = Child(result.eliteContainer, "Draw");
		// One-element arrays: a single current-rating label and a single rating-difference label.
		result.eloCurrent = new[] { Child(result.eliteContainer, "EloCurrent", typeof(UILabel)).GetComponent<UILabel>() };
		result.eloDifference = new[] { Child(result.eliteContainer, "EloDifference", typeof(UILabel)).GetComponent<UILabel>() };
		result.gridBadges = Child(result.badgesContainer, "Grid", typeof(UIGrid)).GetComponent<UIGrid>();
		result.gridWaitingBadges = Child(result.badgesContainer, "Waiting", typeof(UIGrid)).GetComponent<UIGrid>();
		result.rankFlagsCtrl = Child(result.badgesContainer, "RankFlags").AddComponent<RankFlagsCtrl>();
		result.rankFlagsCtrl.rankLabel = Child(result.rankFlagsCtrl.gameObject, "Rank", typeof(UILabel)).GetComponent<UILabel>();
		// The badge prefabs come from CreatePrefab rather than Child, so they stay outside the UI
		// hierarchy; the flying badge's Glow is attached with Part.
		result.badgePrefab = UnityHost.CreatePrefab("Badge", typeof(UISprite), typeof(BadgeRanking));
		result.badgePrefabFlying = UnityHost.CreatePrefab("BadgeFlying", typeof(BadgeRankingFlying));
		result.badgePrefabFlying.GetComponent<BadgeRankingFlying>().glow = Part(result.badgePrefabFlying, "Glow");
		GameObject messages = result.messages_parent;
		result.badgePageMessage = new ResultScreen.BadgePageMessages
		{
			rankUp = Child(messages, "RankUp"), rankDown = Child(messages, "RankDown"), winRegular = Child(messages, "WinRegular"),
			winStreak = Child(messages, "WinStreak"), lost = Child(messages, "Lost"), lostNoTrophies = Child(messages, "LostNoTrophies"),
			draw = Child(messages, "Draw"),
		};
		result.badgePageTimes = new ResultScreen.BadgePageTimes();
		result.elitePageTimes = new ResultScreen.ElitePageTimes();
		// The clicked object handed to the listener is ignored; each click goes straight to the
		// result screen's handler.
		UIEventListener.Get(Child(root, "Button_Continue", typeof(BoxCollider))).onClick = go => result.OnContinueClick();
		UIEventListener.Get(Child(root, "Button_Rematch", typeof(BoxCollider))).onClick = go => result.OnRematchClick();
	}

	/// <summary>
	/// A "HealthBar" child holding a "ShieldBar" child, as the HUD buttons look them up.
	/// </summary>
	static GameObject Bars(GameObject parent)
	{
		// Returns the health bar rather than the parent, so callers reach HealthBar directly and
		// its ShieldBar as a child.
		GameObject health = Child(parent, "HealthBar", typeof(UISprite), typeof(HealthBar));
		Child(health, "ShieldBar", typeof(UISprite), typeof(ShieldBar));
		return health;
	}

	/// <summary>
	/// The view prefabs: one character and one tower per unit of the content (by its prefab name), the default
	/// tower and bonuses, the unit bars and the power hint.
	/// </summary>
	public static void RegisterPrefabs()
	{
		// A set, so a prefab name shared by several units is registered once; PerformantCharacter
		// is registered even when no unit names it.
		var names = new HashSet<string> { "PerformantCharacter" };
		foreach (var unit in Lanes.Content.UnitsData.Values)
			names.Add(unit.prefab);
		foreach (string name in names)
		{
			// Every name becomes both a character and a tower; only the one named Priest gets a
			// Heal component.
			UnityHost.RegisterResource("Characters/" + name, Character(name, name == "Priest"));
			UnityHost.RegisterResource("Towers/" + name, Tower(name));
		}
		// PoseidonTower is registered apart from the unit names.
		UnityHost.RegisterResource("Towers/PoseidonTower", Tower("PoseidonTower"));
		UnityHost.RegisterResource("Bonuses/Default Pickup", UnityHost.CreatePrefab("Default Pickup", typeof(ModelConnection)));
		UnityHost.RegisterResource("Bonuses/Default Break", UnityHost.CreatePrefab("Default Break", typeof(ModelConnection)));
		GameObject control = UnityHost.CreatePrefab("Default Control", typeof(ModelConnection));
		ControlBonusView controlView = control.AddComponent<ControlBonusView>();
		// The control bar is its own prefab, with Fill and Icon parts attached outside the scene;
		// the material and effect arrays below are empty rather than null.
		controlView.barPrefab = UnityHost.CreatePrefab("ControlBar", typeof(ControlBonusUI));
		controlView.barPrefab.GetComponent<ControlBonusUI>().domination = Part(controlView.barPrefab, "Fill", typeof(UISprite)).GetComponent<UISprite>();
		controlView.barPrefab.GetComponent<ControlBonusUI>().icon = Part(controlView.barPrefab, "Icon", typeof(UISprite)).GetComponent<UISprite>();
		controlView.projector = Part(control, "Projector", typeof(Projector)).GetComponent<Projector>();
		controlView.projector.material = new Material((Shader)null);
		controlView.projectorMaterials = new Material[0];
		controlView.hitEffects = new string[0];
		UnityHost.RegisterResource("Bonuses/Default Control", control);

		// This loop yields four resources: HealthBar, ShieldBar, HealthBar_small and
		// ShieldBar_small.
		foreach (string suffix in new[] { "", "_small" })
		{
			UnityHost.RegisterResource("Characters_UIs/HealthBar" + suffix, UnityHost.CreatePrefab("HealthBar" + suffix, typeof(UISprite), typeof(HealthBar)));
			UnityHost.RegisterResource("Characters_UIs/ShieldBar" + suffix, UnityHost.CreatePrefab("ShieldBar" + suffix, typeof(UISprite), typeof(ShieldBar)));
		}
		GameObject hint = UnityHost.CreatePrefab("selected", typeof(Projector));
		hint.GetComponent<Projector>().material = new Material((Shader)null);
		// The hint prefab's name, selected, is the imageName Character gives every HintViewer.
		UnityHost.RegisterResource("Hints/new_hints/selected", hint);
	}

	static GameObject Character(string name, bool heals)
	{
		GameObject o = UnityHost.CreatePrefab(name, typeof(ModelConnection), typeof(Animator), typeof(NavMeshAgent), typeof(NavMeshObstacle), typeof(CapsuleCollider));
		MinionView view = o.AddComponent<MinionView>();
		view.materials = new Material[0];
		view.rotationSpeed = 360f;
		Effects(o);
		AnimBridge bridge = o.AddComponent<AnimBridge>();
		bridge.disableOnStart = new string[0];
		bridge.audioClipsEntries = new AnimBridge.AudioClipEntry[0];
		HintViewer hints = o.AddComponent<HintViewer>();
		// One hint, of type Self, named selected.
		hints.hintsTypes = new[] { new HintViewer.HintData { imageName = "selected", type = HintViewer.HintBaseType.Self } };
		if (heals)
		{
			Heal heal = o.AddComponent<Heal>();
			heal.healParticle = UnityHost.CreatePrefab("HealParticle");
			// Heal's particle is a bare prefab with no components.
			heal.speed = 20f;
		}
		return o;
	}

	static GameObject Tower(string name)
	{
		// A tower gets ModelConnection, TowerView and the shared bars and effects, without a
		// character's movement, animation or hint parts.
		GameObject o = UnityHost.CreatePrefab(name, typeof(ModelConnection), typeof(TowerView));
		Effects(o);
		return o;
	}

	/// <summary>
	/// Bars over the unit (CharacterUI at an anchor above it) and its effects.
	/// </summary>
	static void Effects(GameObject o)
	{
		Transform anchor = Part(o, "AnchorHit").transform;
		// The anchor sits 4 units above the unit's origin, and the same transform is both the
		// bars' anchor point and the effects' target-hit anchor.
		anchor.localPosition = new Vector3(0, 4, 0);
		o.AddComponent<CharacterUI>().anchorPoint = anchor;
		CharacterEffects effects = o.AddComponent<CharacterEffects>();
		// Each attack slot gets an empty AttackData, and the chain list starts empty rather than
		// null.
		effects.regular = new AttackData();
		effects.powerup1 = new AttackData();
		effects.automatic = new AttackData();
		effects.chainPowerup1 = new List<AttackData>();
		effects.anchorTargetHit = anchor;
	}

	/// <summary>
	/// A part of a prefab (itself outside the scene).
	/// </summary>
	static GameObject Part(GameObject prefab, string name, params Type[] components)
	{
		GameObject part = UnityHost.CreatePrefab(name, components);
		// With false, the part's local position, rotation and scale stay as created instead of
		// being adjusted to keep its world placement.
		part.transform.SetParent(prefab.transform, false);
		return part;
	}
}
