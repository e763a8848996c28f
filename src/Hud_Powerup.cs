/*
 * Drives the powerup button for the currently selected hero. Awake gathers the colliders and
 * button scalers on this object and its children, and each Update enables them only while a hero
 * is selected and active. While active, Update pushes mana, cooldown, alive and crowd-control
 * state into whichever animator parameters exist, fills the cooldown textures and shows the hero's
 * icon. Otherwise it drops those flags to false. A click deploys the selected hero's powerup
 * through GameManager.
 */
using UnityEngine;
using System.Linq;
using Common;
using InGame.Utils;

public class Hud_Powerup : MonoBehaviour
{
	internal static class AnimParameter
	{
		internal static readonly int IsHeroSelected = Animator.StringToHash ("isHeroSelected");
		internal static readonly int IsIngame = Animator.StringToHash ("isIngame");
		internal static readonly int IsInvoked = Animator.StringToHash ("isInvoked");
		internal static readonly int HasMana = Animator.StringToHash ("hasMana");
		internal static readonly int HasCoolDown = Animator.StringToHash ("hasCoolDown");
		internal static readonly int NewSelected = Animator.StringToHash ("newSelected");
		internal static readonly int ButtonClicked = Animator.StringToHash ("buttonClicked");
		internal static readonly int IsStunned = Animator.StringToHash ("isStunned");
		internal static readonly int IsFrozen = Animator.StringToHash ("isFrozen");
		internal static readonly int IsRooted = Animator.StringToHash ("isRooted");
		internal static readonly int IsShoved = Animator.StringToHash ("isShoved");
		internal static readonly int NoTargets = Animator.StringToHash ("noTargets");
	}

	/// <summary>
	/// Flags for which parameters the animator defines, matched by hash, so Update never sets a
	/// parameter the controller lacks.
	/// </summary>
	internal class AnimHasParameter
	{
		internal bool IsHeroSelected { get; private set; }
		internal bool IsIngame { get; private set; }
		internal bool IsInvoked { get; private set; }
		internal bool HasMana { get; private set; }
		internal bool HasCoolDown { get; private set; }
		internal bool NewSelected { get; private set; }
		internal bool IsStunned { get; private set; }
		internal bool IsFrozen { get; private set; }
		internal bool IsRooted { get; private set; }
		internal bool IsShoved { get; private set; }
		internal bool ButtonClicked { get; private set; }
		internal bool NoTargets { get; private set; }

		internal void Set(Animator animator)
		{
            IsHeroSelected = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.IsHeroSelected) != null;
            IsIngame = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.IsIngame) != null;
            IsInvoked = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.IsInvoked) != null;
            HasMana = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.HasMana) != null;
            HasCoolDown = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.HasCoolDown) != null;
            NewSelected = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.NewSelected) != null;
            IsStunned = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.IsStunned) != null;
            IsFrozen = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.IsFrozen) != null;
            IsRooted = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.IsRooted) != null;
            IsShoved = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.IsShoved) != null;
            ButtonClicked = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.ButtonClicked) != null;
            NoTargets = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.NoTargets) != null;
		}
	}

	public UITexture spriteCountDown;
	public UITexture stunCooldown;
	public UITexture freezeCooldown;
	public UITexture rootCooldown;
	UnityEngine.Collider[] colliders;
	UIButtonScale[] buttonScalers;
	Animator animator;
	BoxCollider boxCollider;
	UITexture icon;
	/// <summary>
	/// Powerup icons indexed by UnitType value. LoadIcons fills them in the order of the player's
	/// config units, so that order must match the enum for the right icon to show.
	/// </summary>
	Texture2D[] icons = new Texture2D[4];
	UnitType oldSelectedUnitType = UnitType.None;
	AnimHasParameter animHasParams = new AnimHasParameter();

	void Awake()
	{
		animator = GetComponent<Animator>();
		icon = GetComponentInChildren<UITexture>();
		// Union with this object's own collider removes duplicates, Where drops the null entry
		// when the object has none, and passing true includes inactive children.
		colliders = GetComponentsInChildren<UnityEngine.Collider>(true).Union(GetComponent<UnityEngine.Collider>().AsSingleElement()).Where(o => o != null).ToArray();
        buttonScalers = GetComponentsInChildren<UIButtonScale>(true).Union(GetComponent<UIButtonScale>().AsSingleElement()).Where(o => o != null).ToArray();
	}

	// Use this for initialization
	void Start() 
	{
		// NGUI adds a BoxCollider sized to the widget; OnClick checks this collider.
		NGUITools.AddWidgetCollider (gameObject);
		boxCollider = GetComponent<BoxCollider> ();

		LoadIcons();

		if (animator)
		{
			animHasParams.Set(animator);
		}

		// The button starts outside the in-game state until Update sees an active, living hero.
		if (animHasParams.IsIngame)
		{
			animator.SetBool(AnimParameter.IsIngame, false);
		}

		// The option check runs after setup, so even a hidden button has its icons and parameter
		// flags ready.
		if (!SROptions.Current.Powerup)
		{
			gameObject.SetActive(false);
		}
	}

	void LoadIcons()
	{
		var units = GameManager.Instance.GetPlayerConfig().units;
		int i = 0;

		foreach (var unit in units)
		{
			// The path is built from the unit's prefab name in the content table; for example, a
			// prefab named Knight loads Powerups/Knight_powerup_icon.
			string path = "Powerups/"+Lanes.Content.UnitsData[unit.name].prefab+"_powerup_icon";
			icons[i] = Resources.Load(path) as Texture2D;
			++i;
		}
	}
	
	// Update is called once per frame
	void Update()
	{
		UnitType selectedType = Hud_HeroDeploy.UnitSelected;
		// A selected hero counts only if Hud_HeroDeploy also reports it active; with no hero, the
		// button can be neither clicked nor scaled.
		bool active = selectedType != UnitType.None && Hud_HeroDeploy.IsActive(selectedType);

		foreach (var c in colliders)
		{
			c.enabled = active;
		}
		foreach (var b in buttonScalers)
		{
			b.enabled = active;
		}

		if (active)
		{
			Common.GameObject unit = GameManager.Instance.GetPlayerUnit (selectedType);
			float playerMana = GameManager.Instance.GetPlayerMana();
			float cooldown = GameManager.GetPowerupCooldown(unit);
			float maxCooldown = GameManager.GetActivePowerup(unit).cooldown;
			float powerupCost = GameManager.GetPowerupCost(unit);
			bool alive = GameManager.IsUnitAlive(unit);

			if (animHasParams.IsIngame)
			{
				animator.SetBool(AnimParameter.IsIngame, alive);
			}
			if (animHasParams.IsHeroSelected)
			{
				animator.SetBool(AnimParameter.IsHeroSelected, true);
			}
			if (animHasParams.HasMana)
			{
				animator.SetBool(AnimParameter.HasMana, playerMana >= powerupCost);
			}
			if (animHasParams.HasCoolDown)
			{
				animator.SetBool(AnimParameter.HasCoolDown, cooldown > 0);
			}

			Hud_HeroDeploy heroDeploy = Hud_HeroDeploy.Get(selectedType);
			if (animHasParams.IsFrozen)
			{
				animator.SetBool(AnimParameter.IsFrozen, heroDeploy.IsFrozen);
			}
			if (animHasParams.IsStunned)
			{
				animator.SetBool(AnimParameter.IsStunned, heroDeploy.IsStunned);
			}
			if (animHasParams.IsRooted)
			{
				animator.SetBool(AnimParameter.IsRooted, heroDeploy.IsRooted);
			}
			if (animHasParams.IsShoved)
			{
				animator.SetBool(AnimParameter.IsShoved, heroDeploy.IsShoved);
			}

			if (animHasParams.IsInvoked)
			{
				animator.SetBool(AnimParameter.IsInvoked, heroDeploy.IsInvoked);
			}
			if (animHasParams.NoTargets)
			{
				// Short-circuits on a dead unit, so HasTargets is only asked of a living one and a
				// dead hero never shows noTargets.
				animator.SetBool(AnimParameter.NoTargets, alive && !unit.PowerupComponent.HasTargets());
			}
			if (spriteCountDown != null)
			{
				// Cooldown left over the powerup's full cooldown; a maxCooldown of 0 is not guarded here.
				spriteCountDown.fillAmount = cooldown / maxCooldown;
			}
			float maxStun = Hud_HeroDeploy.StunMax(selectedType);
			// One normalised stun value drives both the stun and freeze fills. A StunMax of 0
			// gives 0; 1.5 left of 3 gives 0.5.
			float maxStunNorm = maxStun != 0f ? Hud_HeroDeploy.StunCooldown(selectedType) / maxStun : 0f;
			if (stunCooldown != null)
			{
				stunCooldown.fillAmount = maxStunNorm;
			}
			if (freezeCooldown != null)
			{
				freezeCooldown.fillAmount = maxStunNorm;
			}

			// Fires only when switching straight from one hero to another, not on the first
			// selection after none.
			if (oldSelectedUnitType != UnitType.None && oldSelectedUnitType != selectedType && animHasParams.NewSelected)
			{
				animator.SetTrigger(AnimParameter.NewSelected);
			}
			oldSelectedUnitType = selectedType;

			// An icon that failed to load leaves the texture null for that hero.
			icon.mainTexture = icons[(int)selectedType];
		}
		else
		{
			// Resetting to None means that selecting again after a gap does not fire newSelected.
			oldSelectedUnitType = UnitType.None;

			if (animHasParams.IsHeroSelected)
			{
				animator.SetBool(AnimParameter.IsHeroSelected, false);
			}
			if (animHasParams.IsIngame)
			{
				animator.SetBool(AnimParameter.IsIngame, false);
			}
			if (animHasParams.HasMana)
			{
				animator.SetBool(AnimParameter.HasMana, false);
			}
			if (animHasParams.HasCoolDown)
			{
				animator.SetBool(AnimParameter.HasCoolDown, false);
			}
			if (animHasParams.IsFrozen)
			{
				animator.SetBool(AnimParameter.IsFrozen, false);
			}
			if (animHasParams.IsStunned)
			{
				animator.SetBool(AnimParameter.IsStunned, false);
			}
			if (animHasParams.IsRooted)
			{
				animator.SetBool(AnimParameter.IsRooted, false);
			}
			if (animHasParams.IsShoved)
			{
				animator.SetBool(AnimParameter.IsShoved, false);
			}
		}
	}

	void OnClick() 
	{
		// Acts only while the component and its collider are enabled, and ignores NGUI touch ID
		// -2, the right mouse button.
		if (enabled && boxCollider.enabled && UICamera.currentTouchID != -2)
		{
			if (animHasParams.ButtonClicked)
			{
				animator.SetTrigger("buttonClicked");
			}

			GameManager.Instance.DeployPowerup(Hud_HeroDeploy.UnitSelected);
		}
	}
}
