/*
 * Drives one hero deploy button on the HUD, one instance per unit type. A static table of
 * per-unit-type state is refilled once per frame by whichever instance's LateUpdate runs first,
 * using the player's units in the simulation. Each instance then reads its own entry to set
 * animator bools, the health and shield bars, the tier lock timer, the cooldown label and whether
 * its collider takes clicks. A click either selects the hero already on the field or marks the
 * button selected and shows lane selection; a later lane click deploys the unit and selects it
 * once it appears. The selected button and the pause flag are static, so all instances share them.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Linq;
using System.Collections.Generic;
using Common;

public class Hud_HeroDeploy : MonoBehaviour
{
    private HealthBar healthBar;
    private ShieldBar shieldBar;

    /// <summary>
    /// Hashes the animator parameter names once, so every SetBool and GetBool below reuses the
    /// integer ids.
    /// </summary>
    internal static class AnimParameter
    {
        public static int IsLocked = Animator.StringToHash("isLocked");
        public static int IsInvoked = Animator.StringToHash("isInvoked");
        public static int IsSelected = Animator.StringToHash("isSelected");
        public static int HasCooldown = Animator.StringToHash("hasCooldown");
        public static int HasPwCooldown = Animator.StringToHash("hasPwCooldown");
        public static int HasMana = Animator.StringToHash("hasMana");
        public static int IsFrozen = Animator.StringToHash("isFrozen");
        public static int IsStunned = Animator.StringToHash("isStunned");
        public static int IsShoved = Animator.StringToHash("isShoved");
        public static int IsRooted = Animator.StringToHash("isRooted");
        public static int IsBurning = Animator.StringToHash("isBurning");
        public static int IsHealing = Animator.StringToHash("isHealing");
        public static int DpsUp = Animator.StringToHash("DpsUp");
    }

    /// <summary>
    /// Records which of those parameters this button's animator defines; each animator read or
    /// write in the class checks the matching flag first, so an animator without a parameter is
    /// left alone.
    /// </summary>
    internal class AnimHasParameter
    {
        internal bool IsLocked { get; private set; }
        internal bool IsInvoked { get; private set; }
        internal bool IsSelected { get; private set; }
        internal bool HasCooldown { get; private set; }
        internal bool HasPwCooldown { get; private set; }
        internal bool HasMana { get; private set; }

        internal bool IsStunned { get; private set; }
        internal bool IsFrozen { get; private set; }
        internal bool IsRooted { get; private set; }
        internal bool IsShoved { get; private set; }
        internal bool IsBurning { get; private set; }
        internal bool IsHealing { get; private set; }
        internal bool DpsUp { get; private set; }

        /// <summary>
        /// Each flag becomes true when the animator has a parameter with that hash, whatever its
        /// type; Start calls this after Awake has cached the animator.
        /// </summary>
        internal void Set(Animator animator)
        {
            IsLocked = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.IsLocked) != null;
            IsInvoked = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.IsInvoked) != null;
            IsSelected = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.IsSelected) != null;
            HasCooldown = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.HasCooldown) != null;
            HasPwCooldown = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.HasPwCooldown) != null;
            HasMana = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.HasMana) != null;

            IsStunned = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.IsStunned) != null;
            IsFrozen = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.IsFrozen) != null;
            IsRooted = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.IsRooted) != null;
            IsShoved = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.IsShoved) != null;
            IsBurning = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.IsBurning) != null;
            IsHealing = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.IsHealing) != null;
            DpsUp = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.DpsUp) != null;

        }
    }

    AnimHasParameter animHasParams = new AnimHasParameter();


    public I2.Loc.Localize[] readyTexts;

    /// <summary>
    /// Reads back the bool that setStunEffect writes, and reads false when the animator has no such
    /// parameter.
    /// </summary>
    public bool IsFrozen
    {
        get
        {
            return animHasParams.IsFrozen && animator.GetBool(AnimParameter.IsFrozen);
        }
    }

    public bool IsStunned
    {
        get
        {
            return animHasParams.IsStunned && animator.GetBool(AnimParameter.IsStunned);
        }
    }
    public bool IsShoved
    {
        get
        {
            return animHasParams.IsShoved && animator.GetBool(AnimParameter.IsShoved);
        }
    }

    /// <summary>
    /// Reflects what LateUpdate writes: true while the hero is on the field or its invoked timer is
    /// still running.
    /// </summary>
    public bool IsInvoked
    {
        get
        {
            return animHasParams.IsInvoked && animator.GetBool(AnimParameter.IsInvoked);
        }
    }

    public bool IsRooted
    {
        get
        {
            return animHasParams.IsRooted && animator.GetBool(AnimParameter.IsRooted);
        }
    }

    /// <summary>
    /// Mirrors boxCollider.enabled and starts true, matching a freshly added collider; only
    /// ColliderEnabled changes it.
    /// </summary>
    private bool colliderEnabled = true;


    /// <summary>
    /// Seconds the invoked animation stays on after a deploy; UnitState.Reset counts this down by
    /// Time.deltaTime each unpaused frame.
    /// </summary>
    private const float IS_INVOKED_TIME = 3f;

    /// <summary>
    /// Player tier as of the last CalculateGameData that found a simulation; IsTierActive reads it.
    /// </summary>
    private static int currentTier;
    /// <summary>
    /// At most one hero button is selected across all instances; null means none.
    /// </summary>
    private static Hud_HeroDeploy selected;
    private static bool gamePaused = false;
    public Common.UnitType UnitType;
    public UI2DSprite icon;
    public UISprite tierUnlockGrayOut;
    public UILabel countdown;
    public UILabel tierTimer;
    public UISprite damage;
    public int tier;
    private Animator animator;
    private BoxCollider boxCollider;
    /// <summary>
    /// Holds one entry for every UnitType value and is created by the first Awake, so these static
    /// accessors need at least one instance to have woken up.
    /// </summary>
    private static Dictionary<UnitType, UnitState> States;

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
    /// Frame count of the last CalculateGameData run; -1 makes sure the first call does the work.
    /// </summary>
    private static int frameTime = -1;
    /// <summary>
    /// Health seen on the previous LateUpdate with a simulation, used to detect death and damage.
    /// </summary>
    private float lastHealth;
    /// <summary>
    /// Instances are added in Start and removed in OnDestroy; Get searches this list.
    /// </summary>
    private static List<Hud_HeroDeploy> all = new List<Hud_HeroDeploy>();

    /// <summary>
    /// Returns UnitType.None while no hero button is selected.
    /// </summary>
    public static UnitType UnitSelected
    {
        get
        {
            return selected != null ? selected.UnitType : Common.UnitType.None;
        }
    }



    /// <summary>
    /// NGUITools.AddWidgetCollider runs before GetComponent&lt;BoxCollider&gt; so the collider
    /// exists when it is cached. Inactive children get the unit type as well, because
    /// GetComponentsInChildren is passed true.
    /// </summary>
    void Awake()
    {
        animator = GetComponent<Animator>();
        NGUITools.AddWidgetCollider(gameObject);

        boxCollider = GetComponent<BoxCollider>();

        UtilsAnimateTierColor[] tierColorMarks = this.gameObject.GetComponentsInChildren<UtilsAnimateTierColor>(true);

        foreach (UtilsAnimateTierColor tierColorMark in tierColorMarks)
        {
            tierColorMark.unitType = this.UnitType;
        }

        healthBar = transform.FindChild("HealthBar").GetComponent<HealthBar>();
        shieldBar = healthBar.transform.FindChild("ShieldBar").GetComponent<ShieldBar>();
        Common.PlayerTeam team = GameManager.Instance.GetPlayerTeam();
        healthBar.Initialize(team);
        shieldBar.Initialize(team);

        // Only the first instance builds the shared table; later instances reuse it.
        if (States == null)
        {
            States = new Dictionary<UnitType, UnitState>();
            foreach (UnitType unit in Enum.GetValues(typeof(UnitType)))
            {
                States.Add(unit, new UnitState());
            }
        }

        // Every instance hears every lane click; OnLaneClick checks whether this button is the
        // selected one.
        Messenger<int>.AddListener(MessengerEventsEnum.LANE_CLICK, OnLaneClick);
        Messenger<Parameters>.AddListener(MessengerEventsEnum.UNSELECT_HERO, UnselectHero);
        Messenger<Parameters>.AddListener(MessengerEventsEnum.PAUSE_GAME, OnPauseGame);
        Messenger<Parameters>.AddListener(MessengerEventsEnum.RESUME_GAME, OnResumeGame);
    }

    /// <summary>
    /// Removes the same four listeners Awake added, so a destroyed button no longer gets events.
    /// </summary>
    void OnDestroy()
    {
        Messenger<int>.RemoveListener(MessengerEventsEnum.LANE_CLICK, OnLaneClick);
        Messenger<Parameters>.RemoveListener(MessengerEventsEnum.UNSELECT_HERO, UnselectHero);
        Messenger<Parameters>.RemoveListener(MessengerEventsEnum.PAUSE_GAME, OnPauseGame);
        Messenger<Parameters>.RemoveListener(MessengerEventsEnum.RESUME_GAME, OnResumeGame);

        all.Remove(this);
    }

    /// <summary>
    /// The unit may not exist yet on the frame DeployUnit is called, so this polls FindUnit once
    /// per frame until it does and then selects it.
    /// </summary>
    private IEnumerator SelectWhenReady(bool follow)
    {
        Common.GameObject unit = FindUnit();
        while (unit == null)
        {
            yield return null;
            unit = FindUnit();
        }
        UnityEngine.GameObject unityObject = CoreGame.GameUtils.FindUnityGameObject(unit.gameObjectId);
        VisualManager.Instance.SelectUnit(unityObject, follow);
    }

    /// <summary>
    /// Deploys only when this button is selected and its hero is not already on the field.
    /// UnitDeployed starts the invoked timer, so the button shows as invoked before the unit shows
    /// up in the simulation.
    /// </summary>
    void OnLaneClick(int laneId)
    {
        if (selected == this && FindUnit() == null)
        {
            GameManager.Instance.DeployUnit(UnitType, laneId);
            VisualManager.Instance.laneSelectionController.SelectLane(laneId, true);
            UnitDeployed(UnitType);
            StartCoroutine(SelectWhenReady(false));
        }
    }

    Common.GameObject FindUnit()
    {
        return GameManager.Instance.FindGameObject(UnitType);
    }

    /// <summary>
    /// A hero already on the field is selected with camera follow and lane selection is hidden.
    /// Otherwise Unselect first clears any earlier selection and hides the lanes, and only then
    /// does this button become selected and the lanes show; in the opposite order Unselect would
    /// set selected back to null. Minion selection is cleared either way.
    /// </summary>
    public void OnClick()
    {
        if (GameManager.Instance)
        {
            GameManager.Instance.ClosePopups();
        }

        RetreatButtonController.Instance.StopRetreat();
        Common.GameObject unit = FindUnit();
        if (unit != null)
        {
            UnityEngine.GameObject unityObject = CoreGame.GameUtils.FindUnityGameObject(unit.gameObjectId);
            VisualManager.Instance.SelectUnit(unityObject, true);
            VisualManager.Instance.laneSelectionController.Hide();
            selected = this;
        }
        else
        {
            Unselect();
            selected = this;
            VisualManager.Instance.laneSelectionController.Show();
        }
        UnselectOthers();
    }

    private static void UnselectOthers()
    {
        Hud_MinionDeploy.selected = false;
    }

    /// <summary>
    /// Besides clearing the selection, this hides lane selection, stops the camera follow and hides
    /// any hint.
    /// </summary>
    static internal void Unselect()
    {
        selected = null;
        VisualManager.Instance.laneSelectionController.Hide();
        VisualManager.Instance.camc.EndFollow(false);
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
    /// Sets the parameter flags before the first LateUpdate reads them.
    /// </summary>
    void Start()
    {
        animHasParams.Set(animator);
        SetIcon();
        all.Add(this);
    }

    /// <summary>
    /// UnitType's integer value indexes config.units. A slot beyond the list has no unit, so its
    /// collider is turned off. When the matching unit data has a deploy text, that term is set on
    /// each ready label that is not null.
    /// </summary>
    private void SetIcon()
    {
        int unitIndex = (int)UnitType;
        Messages.PlayerConfig config = GameManager.Instance.GetPlayerConfig();
        if (unitIndex < config.units.Count)
        {
            Messages.UnitDescription unit = config.units[unitIndex];
            icon.sprite2D = Lanes.UnitExtensions.GetAvatarS(unit, Lanes.Avatar.Button);

            var deployText = Lanes.Content.Parser.unitsData.Where(u => u.Value.id == unit.name).FirstOrDefault().Value.deployText;

            if (!string.IsNullOrEmpty(deployText))
            {
                foreach (var t in readyTexts.Where(t => t != null))
                    t.SetTerm(deployText);
            }
        }
        else
        {
            ColliderEnabled = false;
        }
    }

    /// <summary>
    /// The setter writes to the collider only when the value changes, so LateUpdate can assign it
    /// every frame.
    /// </summary>
    bool ColliderEnabled
    {
        get
        {
            return colliderEnabled;
        }
        set
        {
            if (value != colliderEnabled)
            {
                colliderEnabled = value;
                if (boxCollider)
                {
                    boxCollider.enabled = value;
                }
            }
        }
    }

    /// <summary>
    /// Shared state is refreshed first, so the entry read below reflects this frame's simulation.
    /// </summary>
    void LateUpdate()
    {
        GameManager gm = GameManager.Instance;
        if (!gm)
        {
            return;
        }
        CalculateGameData();
        UnitState state = States[UnitType];

        // The shield bar shows only while the shield is partly used up: with a shield of 50 and a
        // maximum of 100 it shows; at 100 of 100, or at 0, it hides.
        shieldBar.gameObject.SetActive(state.shield > 0 && state.shield != state.maxShield);

        // Reset sets health to 0 for any unit not found, so a drop from positive to 0 counts as a
        // death, but only once the invoked timer has run out.
        bool justDied = lastHealth > 0 && state.health == 0f && state.invoked <= 0;
        if (justDied && selected == this)
        {
            Unselect();
        }
        // With no simulation nothing is updated, lastHealth included.
        if (gm.GetSimulation() != null)
        {
            bool tierReady = IsTierActive();
            if (animHasParams.IsLocked)
            {
                animator.SetBool(AnimParameter.IsLocked, !tierReady);
            }

            // While the tier is locked, the label shows the whole seconds left and is blank when
            // the time is negative. The gray-out fill is the share of the respawn time still to
            // go: with 6 s left of 20 it is 0.3. A respawn time of 0 gives 0 and avoids dividing
            // by zero.
            if (tierTimer)
            {
                if (!tierReady)
                {
                    var invoker = gm.GetPlayerInvoker();
                    var invokerTier = invoker.TierComponent;
                    if (invokerTier != null)
                    {
                        int tierRespawnTime;
                        TimeSpan timeLeft = invokerTier.GetTierTimeLeft(tier, out tierRespawnTime);

                        if (timeLeft.Ticks < 0)
                        {
                            tierTimer.text = string.Empty;
                        }
                        else
                        {
                            // The cast truncates, so 5.8 seconds left shows "5".
                            int seconds = (int)timeLeft.TotalSeconds;
                            tierTimer.text = seconds.ToString();
                        }

                        if (tierUnlockGrayOut != null)
                        {
                            tierUnlockGrayOut.gameObject.SetActive(true);
                            tierUnlockGrayOut.fillAmount = tierRespawnTime != 0 ? (float)timeLeft.TotalSeconds / tierRespawnTime : 0f;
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

            // Invoked also stays on while the hero is on the field, not just during the timer.
            if (animHasParams.IsInvoked)
            {
                animator.SetBool(AnimParameter.IsInvoked, state.active || state.invoked > 0);
            }

            if (animHasParams.IsSelected)
            {
                animator.SetBool(AnimParameter.IsSelected, selected == this);
            }

            // The status bools that follow are forced off whenever the hero is not on the field.
            if (animHasParams.IsRooted)
            {
                animator.SetBool(AnimParameter.IsRooted, state.active && state.rooted);
            }

            if (animHasParams.IsHealing)
            {
                animator.SetBool(AnimParameter.IsHealing, state.active && state.hp_regen > 0);
            }

            if (animHasParams.IsBurning)
            {
                animator.SetBool(AnimParameter.IsBurning, state.active && state.hp_regen < 0);
            }

            if (animHasParams.DpsUp)
            {
                animator.SetBool(AnimParameter.DpsUp, state.active && state.dpsUp);
            }

            float mana = gm.GetPlayerMana();
            float manaRequired = gm.GetPowerupMana(UnitType);
            if (animHasParams.HasMana)
            {
                // The comparison is strict, so mana exactly equal to the cost does not count as
                // enough.
                animator.SetBool(AnimParameter.HasMana, state.active && mana > manaRequired);
            }

            float cooldown = gm.GetCooldown(UnitType);
            if (animHasParams.HasCooldown)
            {
                animator.SetBool(AnimParameter.HasCooldown, cooldown > 0);
            }

            if (countdown != null)
            {
                // Adds 0.9 and formats with no decimals: a cooldown of 2.3 gives 3.2, shown as
                // "3", and 2.7 gives 3.6, shown as "4". The label, and the tutorial broadcast,
                // change only when the text changes.
                string second = (cooldown + .9f).ToString("N0");
                if (second != countdown.text)
                {
                    countdown.text = second;
                    if (Tutorial.Running)
                    {
                        Parameters parameters = new Common.Parameters();
                        parameters.Add("second", second);
                        Messenger<Common.Parameters>.Broadcast(MessengerEventsEnum.TUTORIAL_UNIT_COUNTDOWN, parameters);
                    }
                }
            }

            float powerupCooldown = gm.GetPowerupCooldown(UnitType);
            if (animHasParams.HasPwCooldown)
            {
                animator.SetBool(AnimParameter.HasPwCooldown, state.active && powerupCooldown > 0);
            }

            // The button takes clicks only once the tier is unlocked and the deploy cooldown is
            // over, and never for a slot without a unit.
            ColliderEnabled = tierReady && cooldown <= 0 && (int)UnitType < gm.GetPlayerConfig().units.Count;

            // The damage flash plays only when no TweenAlpha on the button is running, or there is
            // none. A drop of more than 0.1 health since last frame sets the overlay alpha to the
            // share of health missing, 0.7 at 30 of 100, and fades it to 0 over one second.
            if (state.active)
            {
                TweenAlpha alpha = GetComponent<TweenAlpha>();

                if (!alpha || !alpha.enabled)
                {


                    float healthDifference = lastHealth - state.health;
                    if (healthDifference > .1f)
                    {
                        float currentAlpha = 1 - state.health / state.maxHealth;
                        damage.alpha = currentAlpha;
                        TweenAlpha.Begin(damage.gameObject, 1f, 0);
                    }
                }

                float health = state.health;
                float maxHealth = state.maxHealth;

                float shield = state.shield;
                // The stats shield is used as the maximum when it is positive and above the
                // current shield. Otherwise the larger of max health and shield is used, which
                // keeps the ratio at 1 or below: with no stats shield, a shield of 40 and 200 max
                // health, the bar reads 0.2.
                float maxShield = state.maxShield > 0 && shield < state.maxShield ? state.maxShield : Mathf.Max(maxHealth, shield);
                float hpPercent = health / maxHealth;
                float shieldPercent = shield / maxShield;
                healthBar.AdjustCurrentValue(hpPercent);
                // A shield and maximum of 0 give 0/0, which is NaN, so the bar gets 0 instead.
                shieldBar.AdjustCurrentValue(float.IsNaN(shieldPercent) ? 0 : shieldPercent);
                healthBar.AdjustDivisionBars(maxHealth);
                shieldBar.AdjustDivisionBars(maxShield);
            }

            // A unit that is not on the field reads as 0 here, which is what arms the death check
            // on its next appearance.
            lastHealth = state.health;
        }
    }

    /// <summary>
    /// Uses the tier stored by the last CalculateGameData, not a fresh query.
    /// </summary>
    private bool IsTierActive()
    {
        return Common.SummonerComponent.CanSummon(currentTier, UnitType);
    }

    /// <summary>
    /// A per-frame snapshot of the player's unit of one type. Reset clears active, health,
    /// maxHealth, shield and stunCooldown. It leaves maxShield, rooted, hp_regen, dpsUp and stunMax
    /// as they were, and in LateUpdate those are read only together with active or a shield above
    /// zero.
    /// </summary>
    internal class UnitState
    {
        public bool active;
        public float invoked;
        public bool rooted;
        public float health;
        public float maxHealth;
        public float maxShield;
        public float shield;
        public float stunCooldown;
        public float stunMax;
        public float hp_regen;
        public bool dpsUp;

        public void Reset(bool gamePaused)
        {
            active = false;
            // The timer does not count down while paused, and it can go below zero; readers only
            // compare it with zero.
            invoked -= gamePaused ? 0 : Time.deltaTime;
            health = 0;
            maxHealth = 0;
            shield = 0;
            stunCooldown = 0;
        }
    }

    /// <summary>
    /// An empty or null effect clears both bools and sets stunMax to 0. "freeze" shows frozen; any
    /// other string shows stunned. Frozen and stunned are never both set by this method, and time
    /// is kept as stunMax for this unit type.
    /// </summary>
    internal void setStunEffect(string stunHUDEffect, float time = 0)
    {
        switch (stunHUDEffect)
        {
            case null:
            case "":
                if (animHasParams.IsFrozen)
                {
                    animator.SetBool(AnimParameter.IsFrozen, false);
                }
                if (animHasParams.IsStunned)
                {
                    animator.SetBool(AnimParameter.IsStunned, false);
                }
                States[UnitType].stunMax = 0;
                break;
            case "freeze":
                if (animHasParams.IsFrozen)
                {
                    animator.SetBool(AnimParameter.IsFrozen, true);
                }
                if (animHasParams.IsStunned)
                {
                    animator.SetBool(AnimParameter.IsStunned, false);
                }
                States[UnitType].stunMax = time;
                break;
            default:
                if (animHasParams.IsStunned)
                {
                    animator.SetBool(AnimParameter.IsStunned, true);
                }
                if (animHasParams.IsFrozen)
                {
                    animator.SetBool(AnimParameter.IsFrozen, false);
                }
                States[UnitType].stunMax = time;
                break;
        }
    }

    /// <summary>
    /// Any non-empty effect name turns shoved on; null or empty turns it off.
    /// </summary>
    internal void setShoveEffect(string shoveHUDEffect, float time = 0)
    {
        switch (shoveHUDEffect)
        {
            case null:
            case "":
                if (animHasParams.IsShoved)
                {
                    animator.SetBool(AnimParameter.IsShoved, false);
                }
                break;
            default:
                if (animHasParams.IsShoved)
                {
                    animator.SetBool(AnimParameter.IsShoved, true);
                }
                break;
        }
    }


    /// <summary>
    /// Because of the frame guard, only the first instance to call this in a frame does the work,
    /// for all unit types. States are reset before the simulation check, so with no simulation
    /// every type reads as inactive and invoked timers still run down. If two owned objects share a
    /// unit type, the one iterated last wins.
    /// </summary>
    private void CalculateGameData()
    {

        if (frameTime == Time.frameCount)
        {
            return;
        }

        GameManager gameManager = GameManager.Instance;

        frameTime = Time.frameCount;

        foreach (UnitType unitType in Enum.GetValues(typeof(UnitType)))
        {
            States[unitType].Reset(gamePaused);
        }

        Simulation sim = gameManager.GetSimulation();
        if (sim == null)
        {
            return;
        }

        var units = sim.GetObjects().Where(o => o.type == GameObjectType.Unit && o.unitType != UnitType.None && o.owner == gameManager.GetPlayerConfig().profile.id);

        foreach (Common.GameObject unit in units)
        {
            UnitState state = States[unit.unitType];
            state.active = true;
            state.health = unit.health;
            Messages.UnitStats stats = unit.Stats;
            state.maxHealth = stats.hp;
            state.maxShield = stats.shield;
            state.shield = unit.ShieldComponent == null ? 0 : unit.ShieldComponent.shield;
            state.stunCooldown = unit.stunCooldown;

            var originalStats = unit.StatsComponent.Original;
            // Rooted means current speed is zero. DpsUp compares physical plus magic dps against
            // the original stats.
            state.rooted = stats.speed == 0;
            state.dpsUp = stats.dps + stats.magic_dps > originalStats.dps + originalStats.magic_dps;
            // Kept as a difference from the original regeneration: original 2 and current -3 give
            // -5, which LateUpdate shows as burning, while a positive value shows as healing.
            state.hp_regen = stats.hp_regen - originalStats.hp_regen;
        }

        // Updated only when a simulation exists, so the previous tier is kept otherwise.
        currentTier = gameManager.GetPlayerTier();
    }

    /// <summary>
    /// The pause flag is static, so one event pauses or resumes the invoked timers of all buttons.
    /// </summary>
    void OnResumeGame(Parameters parameters)
    {
        gamePaused = false;
    }

    void OnPauseGame(Parameters parameters)
    {
        gamePaused = true;
    }

    /// <summary>
    /// Restarts the invoked timer for that unit type; it needs the table built by Awake.
    /// </summary>
    public static void UnitDeployed(UnitType unit)
    {
        States[unit].invoked = IS_INVOKED_TIME;
    }

    /// <summary>
    /// Returns the first registered button of that type, or null when none has run Start.
    /// </summary>
    internal static Hud_HeroDeploy Get(UnitType unitType)
    {
        return all.Find(o => o.UnitType == unitType);
    }
}
