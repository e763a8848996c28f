/*
 * View for a control-point bonus. On start it picks a projector material and a hit effect from the
 * bonus stat name and moves itself to its lane position. Each frame it drives a floating
 * domination bar in UI space and tints the ground projector by which team holds the bonus. View
 * callbacks set a small State: Waiting and Charged show the bar, while Deployed and Dead hide it.
 * OnViewDestroyed deactivates the object after timeToDestroy seconds. Update depends on
 * OnViewStart having set bonus and gameManager first.
 */
using System.Collections;
using CoreGame;
using UnityEngine;
using Lanes;

public class ControlBonusView : MonoBehaviour, Common.ViewInterface
{
	public float timeToDestroy;
	public GameObject barPrefab;
	public Transform anchor;
	public Projector projector;
	public Material[] projectorMaterials;
	public string[] hitEffects;
	public Color neutral, playerControlled, enemyControlled;

	Common.GameObject model;
	Common.ControlBonus bonus;
	GameManager gameManager;
	Camera cameraUI, cameraGame;
	ControlBonusUI bar;
	State state;
	bool touched = false;
    string hitEffect;

	Common.Globals Globals { get { return gameManager.Globals; } }

	void Awake()
	{
		cameraUI = NGUITools.FindCameraForLayer(LayerMask.NameToLayer("Ui menus"));
		cameraGame = NGUITools.FindCameraForLayer(gameObject.layer);
		// Created under the UI camera's parent, so the bar lives in UI space, one per view.
		bar = NGUITools.AddChild(cameraUI.transform.parent.gameObject, barPrefab).GetComponent<ControlBonusUI>();
		anchor = anchor ?? transform;
	}

	public void OnViewStart(Common.ViewEventArgs args)
	{
		if (gameManager == null)
		{
			gameManager = FindObjectOfType<GameManager>();
		}
		model = args.target;
		bonus = model.BonusComponent as Common.ControlBonus;

		// DMG maps to 0, MANA to 1, INVINCIBLE to 2, and anything else to 0. Indexes are clamped
		// to each array's length, so with two materials INVINCIBLE uses material 1.
		var index = 0;
		switch (model.Stats.name) {
		case "PICKUP_DMG":
			index = 0;
			break;
		case "PICKUP_MANA":
			index = 1;
			break;
		case "PICKUP_INVINCIBLE":
			index = 2;
			break;
		default:
			index = 0;
			break;
		}
		
		if (projectorMaterials.Length > 0)
			projector.material = projectorMaterials[Mathf.Min(projectorMaterials.Length - 1, index)];

        if (hitEffects.Length > 0)
            hitEffect = hitEffects[Mathf.Min(hitEffects.Length - 1, index)];


		bar.SetIcon(model.Stats.name);
		
		transform.position = GameUtils.GetPosition(Globals, model.posx, model.lane);
		state = State.Waiting;
	}

	/// <summary>
	/// Waits timeToDestroy seconds, then deactivates the object rather than destroying it.
	/// </summary>
	IEnumerator RemoveFromScene()
	{
		yield return new WaitForSeconds(timeToDestroy);
		gameObject.SetActive(false);
	}
	
	public void OnViewDestroyed(Common.ViewEventArgs args)
	{
		state = State.Dead;
		StartCoroutine(RemoveFromScene());
	}
	
	public void OnViewBonusActivate(Common.ViewEventArgs args)
	{
		state = State.Charged;
	}

	public void OnViewDeploy(Common.ViewEventArgs args)
	{
		state = State.Deployed;
	}

	public void OnViewCharge(Common.ViewEventArgs args)
	{
	}

	public void OnViewIdle(Common.ViewEventArgs args)
	{
	}

	/// <summary>
	/// Adds the chosen hit effect to the target only when it has live CharacterEffects and
	/// OnViewStart picked an effect.
	/// </summary>
	public void OnViewAttack(Common.ViewEventArgs args)
	{
		var target = GameUtils.FindUnityGameObject (args.target.gameObjectId);
		var effects = target.GetComponent<CharacterEffects> ();
		if (effects && !effects.isDestroyed && !string.IsNullOrEmpty (hitEffect))
			effects.AddHitEffect (hitEffect, args.powerId);
	}

	public void OnViewWalk (Common.ViewEventArgs args) {}
	public void OnViewStunnedBegin (Common.ViewEventArgs args) {}
	public void OnViewStunnedEnd (Common.ViewEventArgs args) {}
	public void OnViewTeleport (Common.ViewEventArgs args) {}
	public void OnViewShovedBegin (Common.ViewEventArgs args) {}
	public void OnViewShovedEnd (Common.ViewEventArgs args) {}
	public void OnViewProjectile (Common.ViewEventArgs args) {}
	public void OnViewAttackIdle (Common.ViewEventArgs args) {}
	public void OnViewRideEnd (Common.ViewEventArgs args) {}
	public void OnViewEvadeBegin (Common.ViewEventArgs args) {}
	public void OnViewEvadeEnd (Common.ViewEventArgs args) {}
	public void OnViewStatModifierEnd (Common.ViewEventArgs args) {}

	public void OnRemoved ()
	{
	}

	void Update()
	{
		bool visible = false;
		float percentageDominated = 0.5f;
		// When ControlTime is 0, the bar stays hidden and domination stays at 0.5.
		if (bonus.ControlTime != 0.0f)
		{
			// Maps CurrentControl from -ControlTime..ControlTime onto 0..1. With ControlTime 10,
			// CurrentControl 5 gives 15/20 = 0.75, and -10 gives 0. touched latches true once the
			// value leaves 0.5.
			percentageDominated = (bonus.CurrentControl + bonus.ControlTime)/(2 * bonus.ControlTime);
			if (!touched)
			{
				touched = percentageDominated != 0.5f;
			}
			switch (state)
			{
				case State.Waiting:
				case State.Charged:
					visible = true;
					// Inverted for any team other than Red, so 0.75 shows as 0.25 to those
					// players.
					bar.SetDomination( gameManager.GetPlayerTeam() != Common.PlayerTeam.Red ? 1f - percentageDominated : percentageDominated );
					break;
				case State.Deployed:
				case State.Dead:
					visible = false;
					projector.material.color = neutral;
					break;
			}
		}


		Vector3 pos = cameraGame.WorldToViewportPoint(anchor.position);

		if (visible && gameObject.activeSelf && InViewport(pos))
        {
			bar.transform.position = cameraUI.ViewportToWorldPoint(pos);
			bar.gameObject.SetActive(visible);
        }
		else
		{
			bar.gameObject.SetActive(false);
		}

		SetProjectorColor ();
	}
	void SetProjectorColor()
	{
		// Uses the enemy color when the custodian is on another team, neutral when there is no
		// custodian, and the player color otherwise.
		var custodian = bonus.Custodian;
		var heldByEnemy = custodian != null && custodian.team != gameManager.GetPlayerTeam ();
		var heldByNone = custodian == null;
		projector.material.color = heldByEnemy ? enemyControlled : (heldByNone ? neutral : playerControlled);
	}
	void LateUpdate()
	{
		// Re-projects after Update, setting z to the negated UI camera z so the bar sits at the
		// correct depth.
		if (bar.gameObject.activeInHierarchy)
        {
            Vector3 pos = cameraGame.WorldToViewportPoint(anchor.position);
			if (InViewport(pos))
			{
				pos.z = -cameraUI.transform.position.z;
				bar.transform.position = cameraUI.ViewportToWorldPoint(pos);
			}
        }
	}

	bool InViewport(Vector3 pos)
	{
		// Strictly inside the viewport on both axes and in front of the camera.
		return pos.z > 0f && pos.x > 0f && pos.x < 1f && pos.y > 0f && pos.y < 1f;
	}

	enum State { Waiting, Charged, Deployed, Dead } 
}
