/*
 * Drives one HUD button per unit slot of the local player: it deploys or selects that unit and
 * each frame shows its health, shield, cooldowns, tier lock and stun state through Animator bools
 * and NGUI widgets. State is shared through statics: States holds per-UnitType figures that
 * CalculateGameData refreshes once per frame for all buttons, selected is the chosen button, all
 * lists live buttons, and vm is the VisualManager found by the first Start. Clicking a slot with
 * no unit shows the lane chooser; the next LANE_CLICK deploys it and a coroutine waits for the
 * unit before selecting it.
 */
using Common;
using Lanes;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Messages;
using CoreGame;

public class Hud_Character : MonoBehaviour {
	/// <summary>
	/// Animator parameter ids, hashed once and shared by all buttons.
	/// </summary>
	private class Parameter
	{
		public static readonly int IsLocked = Animator.StringToHash("isLocked");
		public static readonly int IsInvoked = Animator.StringToHash("isInvoked");

		public static readonly int IsSelected = Animator.StringToHash("isSelected");

		public static readonly int HasCooldown = Animator.StringToHash("hasCooldown");
		public static readonly int HasPwCooldown = Animator.StringToHash("hasPwCooldown");
		public static readonly int HasMana = Animator.StringToHash("hasMana");
		
		public static readonly int IsFrozen = Animator.StringToHash("isFrozen");
		public static readonly int IsStunned = Animator.StringToHash("isStunned");
		public static readonly int IsShoved = Animator.StringToHash("isShoved");
	}

    private UnitType unitType;
    public UnitType UnitType
    {
	    get { return unitType; }
    }

    public UI2DSprite icon;
    public UISprite tierUnlockGrayOut;
    public UILabel countdown;
    public UILabel tierTimer;
    public UISprite damage;
    public int tier;

    private HealthBar healthBar;
    private ShieldBar shieldBar;

    private Animator animator;
    private GameManager gameManager;
    private static VisualManager vm;
    private bool colliderEnabled = true;
    private BoxCollider boxCollider;

    private static bool gamePaused;

    /// <summary>
    /// Per-UnitType snapshot rebuilt each frame from the simulation; invoked counts down from the 5
    /// seconds set by UnitDeployed.
    /// </summary>
    internal class UnitState
    {
	    public bool active;
	    public float invoked; // used to avoid delay in the unit appearance after deploying it
	    public float health;
	    public float maxHealth;
        public float maxShield;
        public float shield;
        public float stunCooldown;
        public float stunMax;

	    /// <summary>
	    /// Clears the figures that CalculateGameData refills each frame; maxShield and stunMax are
	    /// kept, so a stunMax set by setStunEffect lasts until that effect is cleared.
	    /// </summary>
	    public void Reset(bool gamePaused)
	    {
		    active = false;

			// run downtimer unless game is paused
            invoked -= gamePaused? 0 : Time.deltaTime; 
			
		    health = 0;
            maxHealth = 0;
            shield = 0;
            stunCooldown = 0;
	    }
    }

    /// <summary>
    /// Shared by all buttons and keyed by every UnitType value; each Awake replaces it with fresh
    /// entries.
    /// </summary>
    private static Dictionary<UnitType, UnitState> States;

    /// <summary>
    /// Health seen on the previous update, compared with the new value to detect a death and a
    /// damage hit.
    /// </summary>
    private float lastHealth;
    [HideInInspector]
    private RetreatButtonController retreatButton;
    /// <summary>
    /// Player tier read in CalculateGameData and used by IsTierActive.
    /// </summary>
    private static int currentTier;

    /// <summary>
    /// At most one button is selected at a time; null when none is.
    /// </summary>
    private static Hud_Character selected;

    public static bool IsActive(UnitType type)
    {
		return States[type].active;
    }

    public static float StunMax(UnitType type)
    {
        return States[type].stunMax;
    }
    public static float StunCooldown(UnitType type)
    {
        return States[type].stunCooldown;
    }

	
	/// <summary>
	/// Live buttons, added in Start and removed in OnDestroy.
	/// </summary>
	private static List<Hud_Character> all = new List<Hud_Character>();
	public static UnitType UnitSelected { get { return selected ==null? UnitType.None : selected.unitType; } }

	void Awake () {
        if (!gameManager)
        {
            gameManager = FindObjectOfType<GameManager>();
        }

		// ugly, but first scene does not allow changes
		for (int i = 1; i <= 4; i++){
            // Takes the unit type from the digit 1 to 4 in the object's name (1 is Unit1). If
            // several digits appear, the highest one wins.
            if (gameObject.name.Contains(i.ToString()))
			{
				// For example, an object whose name contains 3 gets UnitType value 2.
				unitType = (UnitType) (i - 1);
			}
        }

        animator = GetComponent<Animator>();
        // The BoxCollider read next is the one ColliderEnabled turns on and off.
        NGUITools.AddWidgetCollider(gameObject);
        boxCollider = GetComponent<BoxCollider>();

        // Tier colour animators, inactive ones included, get this slot's unit type.
        var tierColorAnimators = gameObject.GetComponentsInChildren<UtilsAnimateTierColor>(true);
        foreach (var tierColorAnimator in tierColorAnimators)
        {
            tierColorAnimator.unitType = this.unitType;
        }


        healthBar = transform.FindChild("HealthBar").GetComponent<HealthBar>();
	    shieldBar = healthBar.transform.FindChild("ShieldBar").GetComponent<ShieldBar>();

	    var playerTeam = FindObjectOfType<GameManager>().GetPlayerTeam(); 
	    healthBar.Initialize(playerTeam);
	    shieldBar.Initialize(playerTeam);

	    States = new Dictionary<UnitType, UnitState>();

	    foreach (UnitType type in Enum.GetValues(typeof(UnitType)))
	    {
		    States.Add(type, new UnitState());
	    }

	    // Every button listens, but OnLaneClick and UnselectHero act only for the selected one;
	    // OnDestroy removes these same four listeners.
	    Messenger<int>.AddListener(MessengerEventsEnum.LANE_CLICK, OnLaneClick);
	    Messenger<Parameters>.AddListener(MessengerEventsEnum.UNSELECT_HERO, UnselectHero);

	    Messenger<Parameters>.AddListener(MessengerEventsEnum.PAUSE_GAME, OnPauseGame);
	    Messenger<Parameters>.AddListener(MessengerEventsEnum.RESUME_GAME, OnResumeGame);
        retreatButton = FindObjectOfType<RetreatButtonController>();
	}

	void OnDestroy()
	{
	    Messenger<int>.RemoveListener(MessengerEventsEnum.LANE_CLICK, OnLaneClick);
	    Messenger<Parameters>.RemoveListener(MessengerEventsEnum.UNSELECT_HERO, UnselectHero);
	    Messenger<Parameters>.RemoveListener(MessengerEventsEnum.PAUSE_GAME, OnPauseGame);
	    Messenger<Parameters>.RemoveListener(MessengerEventsEnum.RESUME_GAME, OnResumeGame);

        all.Remove(this);
	}

	/// <summary>
	/// Polls once per frame until the deployed unit shows up in the simulation, then selects its
	/// scene object without camera follow.
	/// </summary>
	IEnumerator SelectWhenReady(bool follow)
	{
		Common.GameObject unit = FindUnit();
		while (unit == null)
		{
			yield return null;
			unit = FindUnit();
		}

		var unityObject = CoreGame.GameUtils.FindUnityGameObject(unit.gameObjectId);
		vm.SelectUnit(unityObject, follow);
	}

	void OnLaneClick(int laneId)
	{
		// Deploys only from the selected button and only while this slot has no live unit.
		if (selected == this && FindUnit() == null)
		{
			gameManager.DeployUnit(unitType, laneId);
			vm.laneSelectionController.SelectLane(laneId);
			// Starts the 5 second invoked timer so the button shows as invoked before the unit
			// exists.
			Hud_Character.UnitDeployed(unitType);
            StartCoroutine(SelectWhenReady(false));
		}
	}

	/// <summary>
	/// Returns the first simulation object that is a unit of this slot's type owned by the local
	/// player's profile, or null when there is none or no simulation.
	/// </summary>
	Common.GameObject FindUnit()
	{
		var simulation = gameManager.GetSimulation();
		if (simulation == null)
		{
			return null;
		}

		return simulation.GetObjects().Where(o => o.unitType == unitType && o.type == GameObjectType.Unit && o.owner == gameManager.GetPlayerConfig().profile.id).FirstOrDefault();
	}

	/// <summary>
	/// With a live unit the click selects it, follows it with the camera and hides the lane
	/// chooser; otherwise it clears any old selection and shows the lane chooser so the next lane
	/// click deploys.
	/// </summary>
	public void OnClick()
	{
        retreatButton.StopRetreat();
        var unit = FindUnit();
	    if (unit != null)
	    {
            var unityObject = CoreGame.GameUtils.FindUnityGameObject(unit.gameObjectId);
	        vm.SelectUnit(unityObject, true);
            vm.laneSelectionController.Hide();
            selected = this;
	    }
	    else
	    {
            Unselect();
            // Set after Unselect, which clears selected.
            selected = this;
            vm.laneSelectionController.Show();
        }

		UnselectOthers();
	}

	static void UnselectOthers()
	{
		foreach (var hud in all)
		{
			if (hud != selected)
			{
			}
		}
	}

	/// <summary>
	/// Clears the selection, hides the lane chooser, stops camera follow and hides any hint.
	/// </summary>
	static void Unselect()
	{
        selected = null;
        vm.laneSelectionController.Hide();
        vm.camc.EndFollow(false);
       HintViewer.DisableAnyHint();
    }

    void UnselectHero(Parameters parameters)
	{
		if (selected == this)
		{
			Unselect();
		}
	}

	/// <summary>
	/// Frame number of the last CalculateGameData run, shared so only the first button to update in
	/// a frame does the work.
	/// </summary>
	static int frameTime = -1;

	void Start()
	{
		// The first button to start finds the VisualManager for all of them.
		if (vm == null)
			vm = FindObjectOfType<VisualManager>();
		SetIcon();

		all.Add(this);
	}

	void SetIcon()
	{
		// Unit1 is 0, as the unit list starts. If the player has no unit in this slot, the button
		// stays unclickable.
		int index = (int)unitType;
		var playerConfig = gameManager.GetPlayerConfig();
		if (index < playerConfig.units.Count)
		{
			icon.sprite2D = playerConfig.units[index].GetAvatarS(Lanes.Avatar.Button);
		}
		else
		{
			this.ColliderEnabled = false;
		}
	}

	/// <summary>
	/// Touches the collider only when the value changes.
	/// </summary>
	private bool ColliderEnabled
	{
		get
		{
			return colliderEnabled;
		}
		set
		{ 
			if (value != colliderEnabled)
			{
				boxCollider.enabled =  colliderEnabled = (value);
			} 
		}
	}

	void LateUpdate()
	{
        if (!gameManager)
        {
            return;
		}

        CalculateGameData();
		
		var state = States[unitType];

		// The shield bar shows only while some shield is left and it is below its maximum.
		shieldBar.gameObject.SetActive(state.shield > 0 && !(state.shield == state.maxShield));

	    // Health turns 0 both when the unit dies and when it is gone, since Reset zeroes it and
	    // only live units refill it.
	    bool died = (lastHealth > 0f && state.health == 0f);

        if (died && selected == this)
	    {
            Unselect();
	    }

		if (gameManager.GetSimulation() != null)
        {
            var unlocked = IsTierActive();
            animator.SetBool(Parameter.IsLocked, !unlocked);

            if (tierTimer)
            {
                if (!unlocked)
                {
                    var invoker = gameManager.GetPlayerInvoker();
                    var tierComponent = invoker.TierComponent;
                    if (tierComponent != null)
                    {
	                    int tierTime;
                        var timeLeft = tierComponent.GetTierTimeLeft(this.tier, out tierTime);
                        if (timeLeft.Ticks < 0)
                        {
                            tierTimer.text = string.Empty;
                        }
                        else
                        {
                            // Whole seconds, truncated: 12.7 seconds shows 12.
                            var sec = (int)timeLeft.TotalSeconds;
                            tierTimer.text = sec.ToString();
                        }


                        if (tierUnlockGrayOut != null)
                        {
                            tierUnlockGrayOut.gameObject.SetActive(true);
                            // Share of the tier wait still left, so the gray-out shrinks: 15 of 60
                            // seconds gives 0.25; a zero tier time gives 0.
                            float progress = tierTime != 0 ? (float)timeLeft.TotalSeconds / tierTime : 0;
                            tierUnlockGrayOut.fillAmount = progress;
                        }
                    }
                }
                else
                {
                    if (tierUnlockGrayOut != null)
                    {
                        tierUnlockGrayOut.gameObject.SetActive(false);
                    }
                    tierTimer.text = string.Empty;
                    
                }
            }

            animator.SetBool(Parameter.IsInvoked, state.active || state.invoked > 0);
            animator.SetBool(Parameter.IsSelected, selected == this);
            
            var playerMana = gameManager.GetPlayerMana();
	        var powerupMana = gameManager.GetPowerupMana(unitType);
            // Needs strictly more mana than the powerup costs.
            animator.SetBool(Parameter.HasMana, playerMana > powerupMana);

            var cd = gameManager.GetCooldown(unitType);
	        animator.SetBool(Parameter.HasCooldown, cd > 0);

            if (countdown != null)
            {
                // +0.9f to round up when sending to NGUI
                var countdownText = (cd + 0.9f).ToString("N0");
                // A cooldown of 2.2 becomes 3.1 and shows 3; the label and the tutorial message
                // change only when this text changes.
                if (countdownText != countdown.text)
                {
                    countdown.text = countdownText;
                    if (Tutorial.Running)
                    {
                        var parameters = new Parameters();
                        parameters.Add("second", countdownText);
                        Messenger<Parameters>.Broadcast(MessengerEventsEnum.TUTORIAL_UNIT_COUNTDOWN, parameters);
                    }
                }
            }            

            var pwCd = gameManager.GetPowerupCooldown(unitType);
            animator.SetBool(Parameter.HasPwCooldown, pwCd > 0);

            // The button can be clicked only when the tier is unlocked and the cooldown is over,
            // and never for a slot without a unit.
            ColliderEnabled = unlocked && cd <= 0 && (int)unitType < gameManager.GetPlayerConfig().units.Count;

            if (state.active)
			{
                var alphaTween = GetComponent<TweenAlpha>();
		        // A damage flash starts only when no alpha tween is running on this button.
		        if ((alphaTween == null || !alphaTween.enabled))
			    {
                    var deltaHp = this.lastHealth - state.health;
                    if (deltaHp > 0.1f)
                    {
                        // Flash strength is the share of health lost: 30 of 100 hp gives 0.7,
                        // which then fades to 0 over one second.
                        var alpha = 1f - state.health / state.maxHealth;
                        damage.alpha = alpha;
                        TweenAlpha.Begin(damage.gameObject, 1f, 0);
                    }
			    }


				var hp = state.health;
                var maxHp = state.maxHealth;

                var shield = state.shield;
                // Uses the stat maximum while the shield is below it, otherwise the larger of max
                // health and shield; so 40 shield with no stat maximum and 100 max health shows
                // 0.4.
                var maxShield = state.maxShield > 0 && shield < state.maxShield ? state.maxShield : Mathf.Max(maxHp, shield);

				var hpPercentage = hp / maxHp;
                var shieldPercentage = shield / maxShield;

				healthBar.AdjustCurrentValue(hpPercentage);
                // Zero shield over a zero maximum gives NaN, shown as an empty bar.
                shieldBar.AdjustCurrentValue(float.IsNaN(shieldPercentage) ? 0: shieldPercentage);

				healthBar.AdjustDivisionBars(maxHp);
				shieldBar.AdjustDivisionBars(maxShield);
			}

            // Updated only while a simulation exists.
            this.lastHealth = state.health;
		}

	}

	private bool IsTierActive()
    {
        // Uses the tier stored by the last CalculateGameData run.
        return SummonerComponent.CanSummon(currentTier, this.unitType);
    }

    /// <summary>
    /// Runs once per frame for all buttons: resets every state, then fills those of the local
    /// player's units; if two units share a type, the later one in the sequence wins. With no
    /// simulation the states stay reset and the tier is not refreshed.
    /// </summary>
    void CalculateGameData()
	{
	    if (frameTime == Time.frameCount)
	    {
	        return;
	    }

	    frameTime = Time.frameCount;
			
	    foreach (UnitType unit in Enum.GetValues(typeof(UnitType)))
	    {
	        States[unit].Reset(gamePaused);
	    }

        var simulation = gameManager.GetSimulation();
	    if (simulation == null)
	    {
	        return;
	    }

	    var units = simulation.GetObjects()
	        .Where(o => o.type == GameObjectType.Unit && 
                        o.owner == gameManager.GetPlayerConfig().profile.id);

	    foreach (var u in units)
	    {
            var state = States[u.unitType];
            state.active = true;
	        state.health = u.health;

	       	var stats = u.Stats;
	        state.maxHealth = stats.hp;
	        state.maxShield = stats.shield;
            state.shield = u.ShieldComponent == null? 0 : u.ShieldComponent.shield;
            state.stunCooldown = u.stunCooldown;
        }
		
        currentTier = gameManager.GetPlayerTier();
	}

	/// <summary>
	/// The pause flag is static, so these events stop or restart the invoked countdown for every
	/// state.
	/// </summary>
	void OnResumeGame (Parameters parameters)
	{
		gamePaused = false;
	}

	void OnPauseGame (Parameters parameters)
	{
		gamePaused = true;
	}

    public static void UnitDeployed(UnitType unit)
    {
	    // Five seconds of invoked display, counted down in Reset.
	    Hud_Character.States[unit].invoked = 5f;
    }

    /// <summary>
    /// Null or empty clears both stun looks and sets stunMax to 0; freeze shows frozen; any other
    /// text shows stunned. time is stored as stunMax for StunMax to read.
    /// </summary>
    internal void setStunEffect(string stunHUDEffect, float time = 0)
    {
        switch (stunHUDEffect)
        {
            case null:
            case "":
                animator.SetBool(Parameter.IsFrozen, false);
                animator.SetBool(Parameter.IsStunned, false);
                States[unitType].stunMax = 0;
                break;
            case "freeze":
                animator.SetBool(Parameter.IsFrozen, true);
                animator.SetBool(Parameter.IsStunned, false);
                States[unitType].stunMax = time;
                break;
            default:
                animator.SetBool(Parameter.IsStunned, true);
                animator.SetBool(Parameter.IsFrozen, false);
                States[unitType].stunMax = time;
            break;
        }
    }
  
    /// <summary>
    /// Null or empty clears the shove look; any other text shows it.
    /// </summary>
    internal void setShoveEffect(string shoveHUDEffect, float time = 0)
    {
        switch (shoveHUDEffect)
        {
            case null:
            case "":
                animator.SetBool(Parameter.IsShoved, false); 
                break;
        default:
        animator.SetBool(Parameter.IsShoved, true);
            break;
        }
    }

    public bool IsFrozen
    {
        get { return animator.GetBool(Parameter.IsFrozen); }
    }

    public bool IsStunned
    {
        get { return animator.GetBool(Parameter.IsStunned); }
    }

    public bool IsShoved
    {
        get { return animator.GetBool(Parameter.IsShoved); }
    }

    /// <summary>
    /// First live button with this type, or null if none.
    /// </summary>
    internal static Hud_Character Get(UnitType unitType)
    {
        return all.Find(o => o.unitType == unitType);
    }
}
