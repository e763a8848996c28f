/*
 * Gives a character floating health and shield bars in UI space, plus a retreat icon for
 * player-team units. Each LateUpdate projects the character's anchor from the game camera into the
 * UI camera's viewport and moves the tracked object (currentObj) there. Bars show only while
 * health or shield differ from the baseline captured in SetModel, or while the enemy invoker
 * tooltip is open; otherwise they are hidden and removed from their bar lists. Unit-click messages
 * swap which object is tracked. Game-finished or destruction tears down every spawned UI object
 * once.
 */
using UnityEngine;
using System.Linq;
using Lanes;

public class CharacterUI : MonoBehaviour
{
	public Transform anchorPoint;
	public Vector3 shieldBarOffset = new Vector3(0, 8.5f, 0);

	/// <summary>
	/// Added to the tracked object's local position after it is placed, only while the enemy
	/// invoker tooltip is active, giving 50 units along x and -50 along y.
	/// </summary>
	private readonly Vector3 ENEMY_TOOLTIP_OFFSET = new Vector3(50, -50, 0);

	GameObject healthBarObj;
	GameObject shieldBarObj;
	GameObject tooltipEnemy1Obj;
	GameObject tooltipEnemy2Obj;
	GameObject tooltipEnemyInvoker;
	/// <summary>
	/// The single UI object LateUpdate keeps over the character: the health bar after
	/// initialization, or a tooltip chosen by OnUnitClicked. While it is null, LateUpdate only
	/// hides.
	/// </summary>
	GameObject currentObj;
	GameObject retreatIcon;

	Camera mGameCamera;
	Camera mUICamera;
	Common.GameObject model;
	/// <summary>
	/// Set by InitializeCharacterUI and cleared by Cleanup; gates OnUnitClicked and makes Cleanup
	/// act only once.
	/// </summary>
	bool isInitialized = false;
	Common.MoveComponent moveComponent;
	/// <summary>
	/// Baselines captured in SetModel; LateUpdate compares the live health and shield values
	/// against them to decide whether bars appear.
	/// </summary>
	float initialHealth;
	float initialShield;
	HintViewer hintViewer;

	void Awake()
	{
		Messenger<GameObject, string>.AddListener(MessengerEventsEnum.UNIT_CLICKED, OnUnitClicked);
		Messenger.AddListener(MessengerEventsEnum.GAME_ON_FINISHED, OnGameFinished);

		hintViewer = GetComponent <HintViewer> ();
		mGameCamera = NGUITools.FindCameraForLayer(gameObject.layer);
		mUICamera = NGUITools.FindCameraForLayer(LayerMask.NameToLayer("Ui menus"));
	}

	void Start()
	{
	}


	/// <summary>
	/// Values read at call time become the baseline, so damage taken before this call counts as
	/// undamaged.
	/// </summary>
	public void SetModel(Common.GameObject model)
	{
		this.model = model;
		initialHealth = model.health;
		initialShield = model.Stats.shield;
		moveComponent = model.MoveComponent;

		InitializeCharacterUI();
	}

	void InitializeRetreatIcon()
	{
		// Parented to anchorPoint at zero offset, so it follows the character through the
		// hierarchy rather than through LateUpdate projection; it starts hidden.
		retreatIcon = Instantiate (Resources.Load ("Hints/Retreating")) as GameObject;
		retreatIcon.name = "RetreatIcon_" + name;
		retreatIcon.transform.SetParent (anchorPoint);
		retreatIcon.transform.localPosition = Vector3.zero;
		retreatIcon.SetActive (false);
	}

	/// <summary>
	/// Minions get the "_small" prefab variants without size scaling. Units, invokers and towers
	/// get default prefabs scaled by SetBarsSize. Only player-team units get a retreat icon, and
	/// any other type gets no bars.
	/// </summary>
	void InitializeCharacterUI()
	{
		isInitialized = true;

		switch (model.type)
		{
			case Common.GameObjectType.Minion:
				InitializeHealthBar("_small");
				InitializeShield("_small");
				break;

			case Common.GameObjectType.Unit:
				InitializeHealthBar();
				InitializeShield();
				SetBarsSize();
				if (model.team == GameManager.Instance.GetPlayerTeam()) {
					InitializeRetreatIcon();
				}
				break;

			case Common.GameObjectType.Invoker:
				InitializeHealthBar();
				InitializeShield();
				SetBarsSize();
				break;

			case Common.GameObjectType.Tower:
				InitializeHealthBar();
				InitializeShield();
				SetBarsSize();
				break;
		}
	}

	void InitializeHealthBar(string suffix = "")
	{
		if (healthBarObj == null)
		{
			GameObject original = Resources.Load("Characters_UIs/HealthBar" + suffix) as GameObject;
			// Created once and reused on later calls; it is a child of the UI camera's parent, so
			// it lives in UI space, not under the character.
			healthBarObj = NGUITools.AddChild(mUICamera.transform.parent.gameObject, original);
			healthBarObj.name = "HealthBar_" + name;
		}
		healthBarObj.GetComponent<HealthBar>().Initialize(model);
		currentObj = healthBarObj;
	}

	void InitializeShield(string suffix = "")
	{
		// The shield bar exists only when the model has a ShieldComponent. It is added as a child
		// of the health bar, so InitializeHealthBar must run first, and it is shifted by
		// shieldBarOffset (8.5 up by default).
		Common.ShieldComponent shieldComponent = model.ShieldComponent;
		if (shieldComponent != null)
		{
			if (shieldBarObj == null)
			{
				GameObject original = Resources.Load("Characters_UIs/ShieldBar" + suffix) as GameObject;
				shieldBarObj = NGUITools.AddChild(healthBarObj, original);
				shieldBarObj.name = "ShieldBar_" + name;
				shieldBarObj.transform.localPosition += shieldBarOffset;
			}
			shieldBarObj.GetComponent<ShieldBar>().Initialize(model);
		}
	}

	void SetEnemyInvokerUnits()
	{
		var players = GameManager.Instance.gameInfo.playersConfig;
		// Takes the first player config on the enemy team, or null when there is none.
		var enemyArmy = players.Where(p => p.connection.team == GameManager.Instance.GetEnemyTeam()).FirstOrDefault();

		if (enemyArmy == null) {
			Debug.Log("Error in CharacterUI.SetEnemyInvokerUnits: enemyArmy is null");
			return;
		}

		// Units map in list order onto child objects named "hero1", "hero2" and so on.
		int counter = 1;
		if (tooltipEnemyInvoker) {
			foreach (var unit in enemyArmy.units) {
				var avatar = unit.GetAvatarS (Avatar.Button);

				var sprite = tooltipEnemyInvoker.transform.FindChild("hero" + counter).FindChild("hero_avatar_button/sprite_avatar_button").GetComponent<UI2DSprite>();
				sprite.sprite2D = avatar;

				var label = tooltipEnemyInvoker.transform.FindChild("hero" + counter).FindChild("Panel/value_level").GetComponent<UILabel>();
				label.text = unit.level.ToString();

				var category = tooltipEnemyInvoker.transform.FindChild("hero" + counter).FindChild("Panel/category").GetComponent<UISprite>();
				category.spriteName = UnitCategory.spriteName (unit.name);
				counter++;
			}
		}
	}

	/// <summary>
	/// Scales bar size linearly with max hp between 800 and 2500. For hp 1650, k = 0.5, giving a
	/// 96x9 health bar and a 96x6 shield bar (6.5 truncated). InverseLerp clamps k to 0..1, so hp
	/// of 800 or less gives the minimum sizes.
	/// </summary>
	void SetBarsSize()
	{
		float minHealth = 800;
		float maxHealth = 2500;
		float minWidth = 64, maxWidth = 128, minHeight = 6, maxHeight = 12;
		float minShieldWidth = 64, maxShieldWidth = 128, minShieldHeight = 4, maxShieldHeight = 9;

		float k = Mathf.InverseLerp(minHealth, maxHealth, model.Stats.hp);
		UISprite sprite = healthBarObj.GetComponent<UISprite>();

		sprite.width = (int) Mathf.Min(Mathf.Lerp(minWidth, maxWidth, k), maxWidth);
		sprite.height = (int) Mathf.Min(Mathf.Lerp(minHeight, maxHeight, k), maxHeight);

		if (shieldBarObj)
		{
			sprite = shieldBarObj.GetComponent<UISprite>();
			sprite.width = (int) Mathf.Min(Mathf.Lerp(minShieldWidth, maxShieldWidth, k), maxShieldWidth);
			sprite.height = (int) Mathf.Min(Mathf.Lerp(minShieldHeight, maxShieldHeight, k), maxShieldHeight);
		}
	}

	void OnDestroy()
	{
		Cleanup();
		Messenger.RemoveListener(MessengerEventsEnum.GAME_ON_FINISHED, OnGameFinished);
		Messenger<GameObject, string>.RemoveListener(MessengerEventsEnum.UNIT_CLICKED, OnUnitClicked);
	}

	/// <summary>
	/// Runs from both OnGameFinished and OnDestroy; the isInitialized guard makes the second call
	/// return at once. Bars are removed from their lists before being destroyed. Disabling the
	/// component stops LateUpdate.
	/// </summary>
	void Cleanup()
	{
		if (!isInitialized)
			return;

		isInitialized = false;
		enabled = false;

		RemoveBarsFromList();

		if (healthBarObj != null)
		{
			Destroy(healthBarObj);
			healthBarObj = null;
		}

		if (shieldBarObj != null)
		{
			Destroy(shieldBarObj);
			shieldBarObj = null;
		}

		if (tooltipEnemy1Obj != null)
		{
			Destroy(tooltipEnemy1Obj);
			tooltipEnemy1Obj = null;
		}

		if (tooltipEnemy2Obj != null)
		{
			Destroy(tooltipEnemy2Obj);
			tooltipEnemy2Obj = null;
		}

		if (tooltipEnemyInvoker != null)
		{
			Destroy(tooltipEnemyInvoker);
			tooltipEnemyInvoker = null;
		}

		if (retreatIcon != null)
		{
			Destroy(retreatIcon);
			retreatIcon = null;
		}
	}

	void LateUpdate()
	{
		Vector3 pos = mGameCamera.WorldToViewportPoint (anchorPoint.position);

		// On screen means in front of the camera (z > 0) and strictly inside 0..1 on both axes;
		// for example (0.5, 0.5, 10) is visible, while a negative z is behind the camera.
		bool visible = pos.z > 0f && pos.x > 0f && pos.x < 1f && pos.y > 0f && pos.y < 1f;
		if (visible && currentObj != null)
		{
			// ViewportToWorldPoint reads z as distance from the camera, so using the negated UI
			// camera z puts the bar on world z = 0 when that camera faces +z.
			pos.z = -mUICamera.transform.position.z;
			currentObj.transform.position = mUICamera.ViewportToWorldPoint (pos);

			if (model.type == Common.GameObjectType.Invoker && 
					tooltipEnemyInvoker != null &&
					tooltipEnemyInvoker.activeSelf) {

				// The object is repositioned from scratch first on every frame, so this offset
				// does not build up.
				currentObj.transform.localPosition += ENEMY_TOOLTIP_OFFSET;
			}
		}
		// Counts as retreating only for a live model whose move component reports Retreating;
		// target hints are hidden while it retreats.
		bool isRetreating = model != null && model.health > 0 && moveComponent != null && moveComponent.Retreating;
		if (retreatIcon)
		{
			retreatIcon.SetActive (isRetreating);
		}
		if (hintViewer)
		{
			hintViewer.ShowTargets = !isRetreating;
		}

		if (visible && currentObj != null && model.health > 0 )
		{
			Common.ShieldComponent shieldComponent = model.ShieldComponent;
			float shield = shieldComponent != null ? shieldComponent.shield : 0;
			// Only a positive shield that differs from the baseline counts as damaged, so the
			// shield bar hides once the shield reaches 0.
			bool damagedShield = shield > 0 && shield != initialShield;

			Messages.UnitStats stats = model.Stats;
			// Any drift from the baselines shows the bar. With initial health 1000, health at 950
			// shows it; back at 1000 with an unchanged shield, it hides and is removed from the
			// list.
			bool show = stats.hp != initialHealth ||
						model.health != initialHealth ||
						stats.shield != initialShield ||
						shield < initialShield ||
						(tooltipEnemyInvoker != null && tooltipEnemyInvoker.activeSelf) ||
                        damagedShield;

			if (currentObj != null)
				currentObj.SetActive(show);
			if (shieldBarObj != null)
				shieldBarObj.SetActive(damagedShield);
			if (!show)
				RemoveBarsFromList();
		}
		else
		{
			// Off screen, nothing tracked, or dead: everything hides.
			Hide();
		}
	}

	/// <summary>
	/// LateUpdate may reactivate these objects on a later frame once its show conditions hold
	/// again.
	/// </summary>
	public void Hide()
	{
		RemoveBarsFromList();

		if (currentObj)
			currentObj.SetActive(false);
		if (shieldBarObj)
			shieldBarObj.SetActive(false);
	}

	/// <summary>
	/// Tooltip objects must contain children named "HealthBar" and "ShieldBar", or FindChild
	/// returns null here.
	/// </summary>
	void RemoveBarsFromList()
	{
		if (healthBarObj != null)
		{
			healthBarObj.GetComponent<HealthBar>().RemoveFromList();
		}
		
		if (shieldBarObj != null)
		{
			shieldBarObj.GetComponent<ShieldBar>().RemoveFromList();
		}

		if (tooltipEnemy1Obj != null)
		{
			tooltipEnemy1Obj.transform.FindChild("HealthBar").GetComponent<HealthBar>().RemoveFromList();
			tooltipEnemy1Obj.transform.FindChild("ShieldBar").GetComponent<ShieldBar>().RemoveFromList();
		}

		if (tooltipEnemy2Obj != null)
		{
			tooltipEnemy2Obj.transform.FindChild("HealthBar").GetComponent<HealthBar>().RemoveFromList();
			tooltipEnemy2Obj.transform.FindChild("ShieldBar").GetComponent<ShieldBar>().RemoveFromList();
		}
	}

	/// <summary>
	/// Every CharacterUI receives each click and compares the clicked object with its own. When
	/// someone other than the local player clicks it, the health bar gives way to the enemy
	/// tooltip; any other click makes the health bar current again. Only Unit and Invoker types
	/// respond.
	/// </summary>
	public void OnUnitClicked(GameObject clickedObject, string owner)
	{
		if (!isInitialized)
			return;


		if (model.type == Common.GameObjectType.Unit)
		{
			if (clickedObject == gameObject)
			{
				if (owner != GameManager.Instance.GetPlayerConfig().profile.id)
				{
					if (healthBarObj)
						healthBarObj.SetActive(false);

					if (tooltipEnemy1Obj)
					{
						tooltipEnemy1Obj.SetActive(true);
						currentObj = tooltipEnemy1Obj;
					}
				}
			}
			else
			{
				// For units, the health bar only becomes current here; its active state is left to
				// LateUpdate, which sets currentObj's visibility each frame.
				if (healthBarObj)
					currentObj = healthBarObj;

				if (tooltipEnemy1Obj)
					tooltipEnemy1Obj.SetActive(false);
			}
		}
		else if(model.type == Common.GameObjectType.Invoker)
		{
			if (clickedObject == gameObject)
			{
				if (owner != GameManager.Instance.GetPlayerConfig().profile.id)
				{
					if (healthBarObj)
						healthBarObj.SetActive(false);

					if (tooltipEnemyInvoker)
					{
						tooltipEnemyInvoker.SetActive(true);
						currentObj = tooltipEnemyInvoker;
					}
				}
			}
			else
			{
				if (healthBarObj) {
					healthBarObj.SetActive(true);
					currentObj = healthBarObj;
				}

				if (tooltipEnemyInvoker)
					tooltipEnemyInvoker.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Only tears down the UI; the listeners stay registered until OnDestroy.
	/// </summary>
	private void OnGameFinished()
	{
		Cleanup();
	}
}
