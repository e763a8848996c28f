/*
 * Drives one hero card in the collection grid: it shows the unit's level, lock, upgrade progress,
 * element color and sponsored state, and lets the player drag the card onto a team slot of the
 * same tier. During a drag, the static current and currentTier fields hold the dragged card, and
 * the CARD_DRAG and SLOT_DRAG broadcasts make the other cards fade or restore their alpha. A drop
 * on a slot of matching tier places the hero, first evicting any hero already there, and the
 * dragged object is then destroyed. Tier, heroName and level come from InitializeHero, so it has
 * to run before drags and clicks give meaningful results.
 */
using UnityEngine;
using System.Collections;
using System;
using Lanes;
using Model;
using System.Linq;

public class HeroCardController : UIDragDropItem
{
    public UISprite avatar;
    public UIAtlas atlasBW;
    public UIAtlas atlasColor;
    
    public GameObject upgrade_Notification;
    public GameObject readyEffect;
    public GameObject isNew_Notification;
    public GameObject bar_fill_container;
    public UISprite bar_fill_normal;
    public UISprite bar_fill_rare;
    public UISprite bar_fill_legendary;
    public GameObject[] colors;
    public UILabel levelValue;
    public UILabel tks_quantity;
    public UILabel inTeamText;
    public UISprite unit_category_icon;

    public string heroName;

    private ServiceMessages.Unit unit;
    public TweenAlpha tweenAlpha;
    
    public GameObject locked;
    public int tier;
    public int level;
    public bool assigned = false;
    public int ID;
    public bool isFakeCard = false;
    /// <summary>
    /// Set in OnDragStart to the object being dragged. Every card's drag listeners read it to
    /// decide whether to fade.
    /// </summary>
    public static GameObject current;
    /// <summary>
    /// Tier of the dragged card, set in OnDragDropStart before CARD_DRAG_START is broadcast.
    /// </summary>
    public static int currentTier;
    private bool clickEnabled = true;
    private bool dragEnabled = true;
    private PlayerProfile playerProfile;
	// Sponsored
	public GameObject sponsored_watch;
    public GameObject sponsored_watch_disabled;
    public GameObject sponsored_in_team;
    public GameObject sponsored_available;
    public UILabel sponsored_countdown;
    /// <summary>
    /// Sponsored flags are recomputed from the profile on each InitializeHero and read by OnClick
    /// and SetAssigned.
    /// </summary>
    private bool isSponsored;
    private bool isReadyToEquip;
    private bool isEquipped;
    /// <summary>
    /// Effect object added under this card by InitializeHero. It is destroyed on each new setup and
    /// when the card is disabled.
    /// </summary>
    private GameObject fx;

    enum Transition {EnterSlot, ExitSlot}

    protected override void Awake()
    {
        playerProfile = PlayerProfile.Instance;
        Messenger.AddListener(MessengerEventsEnum.CARD_DRAG_START, OnCardDragStart);
        Messenger.AddListener(MessengerEventsEnum.CARD_DRAG_END, OnCardDragEnd);
        Messenger.AddListener(MessengerEventsEnum.SLOT_DRAG_START, OnSlotDragStart);
        Messenger.AddListener(MessengerEventsEnum.SLOT_DRAG_END, OnSlotDragEnd);
        Messenger.AddListener(MessengerEventsEnum.VIDEO_AD_WATCHED,    InitHero);
        Messenger.AddListener(MessengerEventsEnum.CHANGE_SPONSORED_UNIT, sponsoredChanged);

        base.Awake();
    }
    
    void OnDestroy()
    {
        Messenger.RemoveListener(MessengerEventsEnum.CARD_DRAG_START, OnCardDragStart);
        Messenger.RemoveListener(MessengerEventsEnum.CARD_DRAG_END, OnCardDragEnd);
        Messenger.RemoveListener(MessengerEventsEnum.SLOT_DRAG_START, OnSlotDragStart);
        Messenger.RemoveListener(MessengerEventsEnum.SLOT_DRAG_END, OnSlotDragEnd);
        Messenger.RemoveListener(MessengerEventsEnum.VIDEO_AD_WATCHED,   InitHero);
        Messenger.RemoveListener(MessengerEventsEnum.CHANGE_SPONSORED_UNIT, sponsoredChanged);
    }

    private void InitHero()
    {
        // Only the sponsored card whose hero matches AdsController's hero refreshes, and it
        // reloads the unit from the profile. If the profile holds no unit with that name, nothing
        // changes.
        if (isSponsored && heroName == AdsController.instance.heroName)
        {
            Debug.Log("*********** HeroCardController: InitHero  is Sponsored " + isSponsored + " and heroname is: " + AdsController.instance.heroName);
            // Update info
            var unit = PlayerProfile.Instance.data.units.Where(u => u.name == heroName).FirstOrDefault();
			if (unit != null)
			{
				InitializeHero(unit);
			}
        }
    }

    void OnCardDragStart()
    {
        // Every card whose hero differs from the dragged card fades, and so does the dragged card
        // itself; other cards that share the dragged card's hero name keep their alpha. Resetting
        // the tween first makes each drag start from the same alpha.
        if (current.GetComponent<HeroCardController>().heroName != heroName || gameObject == current)
        {
            tweenAlpha.enabled = true;
            tweenAlpha.ResetToBeginning();
            tweenAlpha.PlayForward();
        }
    }

    void OnCardDragEnd()
    {
        if (current.GetComponent<HeroCardController>().heroName != heroName || gameObject == current)
        {
            tweenAlpha.enabled = true;
            tweenAlpha.ResetToBeginning();
            tweenAlpha.PlayReverse();
        }
    }

    void OnSlotDragStart()
    {
        // On a slot drag, only unassigned cards whose tier equals TeamSlotController.currentTier
        // fade; all other cards are untouched.
        if (TeamSlotController.currentTier == tier && !assigned)
        {
            tweenAlpha.enabled = true;
            tweenAlpha.ResetToBeginning();
            tweenAlpha.PlayForward();
        }
    }

    void OnSlotDragEnd()
    {
        if (TeamSlotController.currentTier == tier && !assigned)
        {
            tweenAlpha.enabled = true;
            tweenAlpha.ResetToBeginning();
            tweenAlpha.PlayReverse();
        }
    }

    private void sponsoredChanged()
    {
        // Reruns setup with the unit stored by the last InitializeHero, so the sponsored flags and
        // visuals are read again from the profile.
        InitializeHero(this.unit);
    }

    public void InitializeHero(ServiceMessages.Unit unit)
    {
        this.unit = unit;
        tier = unit.GetTier();
        heroName = unit.name;
	
	isSponsored = Model.Sponsored.IsSponsored(playerProfile.data, Content.Parser, heroName);
	isReadyToEquip = Model.Sponsored.CanEquip(playerProfile.data, Content.Parser, heroName);
	isEquipped = Model.Sponsored.IsEquipped(playerProfile.data, heroName);
	// This level decides the lock, atlas, drag and level label. The progress bar, token label and
	// effect below still use unit.level.
	level = isSponsored ? Model.Sponsored.GetLevel(playerProfile.data, heroName) : unit.level;


        // Avatar
        avatar.spriteName = heroName + "_avatar_long";
        // Level 0 means locked: the BW atlas, the lock overlay, no drag and no level label.
        avatar.atlas = (level == 0 ? atlasBW : atlasColor);

        // Lock
        locked.SetActive(level == 0);

        // Drag ?
        dragEnabled = level != 0;

        // Level value
        levelValue.text = ((level == Content.Globals.GetInt("MAX_UNIT_LEVEL")) ? InGame.Utils.LocUtils.Localize("TID_MAX_LEVEL") : InGame.Utils.LocUtils.Localize("TID_LEVEL_CHAR") + " " + level);
        levelValue.gameObject.SetActive(level != 0);

        // Is new?
        isNew_Notification.SetActive(unit.isNew);

        // New bar
        bar_fill_container.SetActive(unit.level != 0 && unit.level < Content.Globals.GetInt("MAX_UNIT_LEVEL"));
        bar_fill_normal.fillAmount = FillBarRequeriments.fillBar(unit.name, FillBarRequeriments.Type.Unit);

        UISprite bar_fill = bar_fill_normal;
        bar_fill.fillAmount = FillBarRequeriments.fillBar(unit.name, FillBarRequeriments.Type.Unit);

        // A fill of exactly 1 turns on readyEffect and the upgrade notification, and the
        // notification also shows when any upgrade is available; neither shows on a card flagged
        // as new.
        upgrade_Notification.SetActive((bar_fill.fillAmount == 1 || Model.Unit.AnyUpgradeAvailable(unit.name, PlayerProfile.Instance.data, Content.Parser)) && !unit.isNew);
        readyEffect.SetActive(bar_fill.fillAmount == 1 && !unit.isNew);

        // Token quantity
        tks_quantity.text = (unit.level == 0 || unit.level >= Content.Globals.GetInt("MAX_UNIT_LEVEL")) ? string.Empty : setUpgradeCost(unit.name);

        // In Team label
        unit_category_icon.spriteName = UnitCategory.spriteName(unit.name);
        // The in-team labels start hidden and assigned is cleared; SetAssigned turns the label on
        // again when the hero is placed.
        inTeamText.gameObject.SetActive(false);
        sponsored_in_team.gameObject.SetActive(false);

        // Element color
        if (level == 0)
            SetElementColor("locked");
        else
            SetElementColor(heroName);

        // assigned
        assigned = false;

        // Sponsored
        if (isSponsored)
        {
            sponsored_watch.SetActive(!isReadyToEquip);
            sponsored_available.SetActive(isReadyToEquip && !isEquipped);
            sponsored_in_team.SetActive(isEquipped);
			// Interactable only when ready to equip and not yet equipped. The level label is
			// hidden for every sponsored card.
			interactable = (isReadyToEquip && !isEquipped);
            levelValue.gameObject.SetActive(false);

            // Runs after the flags above and can override them: with sponsoring unavailable, it
            // shows the disabled watch icon and the BW atlas and turns interactable off.
            CheckAvailable();

			// Unity cannot start a coroutine on an inactive GameObject, so the countdown starts
			// only while the card is active.
			if (gameObject.activeSelf)
			{
            	StartCoroutine(UpdateSponsoredTimer());
			}
        }
        else
        {
            interactable = true;
            sponsored_watch.SetActive(false);
            sponsored_available.SetActive(false);
            sponsored_in_team.SetActive(false);
        }

        // Special FX
        DeleteFx();
        // The previous effect was just destroyed, so repeated setups do not stack effects. A new
        // one is added only when a prefab exists at this Resources path and unit.level is not 0.
        GameObject prefab = Resources.Load("Avatars/fx/" + unit.name + "_fx") as GameObject;
        if (prefab != null && unit.level != 0)
        {
            fx = NGUITools.AddChild(this.gameObject, prefab);
        }
    }

    private void DeleteFx()
    {
        if (fx != null)
        {
            Destroy(fx);
        }
    }

    private void OnDisable()
    {
        base.OnDisable();
        DeleteFx();
    }

    private string setUpgradeCost(string unitName)
    {
        string str = string.Empty;
        // The text is owned tokens over the required quantity, e.g. 3 owned against 5 required
        // gives "3/5", with one color tag on the owned count when it is short and another when it
        // is enough. When several tokens have a nonzero quantity, the last one in the list sets
        // the text.
        ServiceMessages.Upgrade upgrade = Model.Unit.FindUpgrade(unitName, PlayerProfile.Instance.data, Lanes.Content.Parser);
        int numCards = Lanes.UnitExtensions.GetNumTokens(PlayerProfile.Instance.data, Lanes.Content.Parser, unitName);
        foreach (ServiceMessages.Token t in upgrade.cost.tokens)
        {
            if (t.quantity != 0)
            {
                string color = numCards < t.quantity ? "[D51D1DFF]" : "[B5FF49FF]";
                str = color + numCards.ToString() + "[FFFFFFFF]" + "/" + t.quantity.ToString();
            }
        }
        return str;
    }

    private void CheckAvailable()
    {
        if (!Model.Sponsored.isAvailable(playerProfile.data, Lanes.Content.Parser))
        {
            sponsored_watch_disabled.SetActive(true);
            sponsored_watch.SetActive(false);
            avatar.atlas = atlasBW;
            interactable = false;
        }
    }

    void SetElementColor(string hero_name)
    {
        // "disable" leaves every color hidden and "locked" shows colors[3]. Otherwise the element
        // picks colors[0] for water, colors[1] for nature and colors[2] for fire; any other
        // element leaves all colors hidden.
        foreach (GameObject color in colors)
            color.SetActive(false);

        if (hero_name == "disable")
            return;

        if (hero_name == "locked")
            colors[3].SetActive(true);
        else
        {
            string element = Inventory.CardController.GetElement(hero_name);
            if (element == "water")
                colors[0].SetActive(true);
            else if (element == "nature")
                colors[1].SetActive(true);
            else if (element == "fire")
                colors[2].SetActive(true);
        }
    }

    public void SetAssigned(bool bAssigned, string heroname = "")
    {
        // Assigning turns interactable off and releasing turns it back on. Sponsored cards toggle
        // their in-team badge and write the equipped state into the profile data; other cards
        // toggle the in-team label.
        assigned = bAssigned;
        interactable = !bAssigned;

        if (isSponsored)
        {
            sponsored_in_team.SetActive(assigned);
            sponsored_available.SetActive(!assigned && isReadyToEquip);

            // update in playerProfile
            Model.Sponsored.setEquipped(playerProfile.data, heroName, bAssigned);
        }
        else
        {
            inTeamText.gameObject.SetActive(assigned);
        }
    }

    protected override void OnDragStart()
    {
        // With drag off, the base drag never starts and current keeps its earlier value. Level 0
        // cards are in this state after InitializeHero.
        if (!dragEnabled)
        {
            return;
        }
        current = this.gameObject;
        base.OnDragStart();
    }

    /// <summary>
    /// Records currentTier and broadcasts CARD_DRAG_START first, so listeners see this card's tier.
    /// It then turns off the card's own input and scroll view and moves the card under the drag
    /// root.
    /// </summary>
    protected override void OnDragDropStart()
    {
        currentTier = tier;
        Messenger.Broadcast(MessengerEventsEnum.CARD_DRAG_START);

        if (!draggedItems.Contains(this)) draggedItems.Add(this);

        if (mDragScrollView != null) mDragScrollView.enabled = false;

        // Disable the button
        if (mButton != null) mButton.isEnabled = false;
        else if (mCollider != null) mCollider.enabled = false;
        else if (mCollider2D != null) mCollider2D.enabled = false;

        // Remember the old parent and position
        mParent = mTrans.parent;
        mRoot = NGUITools.FindInParents<UIRoot>(mParent);
        mGrid = NGUITools.FindInParents<UIGrid>(mParent);
        mTable = NGUITools.FindInParents<UITable>(mParent);

        // Re-parent this object to the root so that it's always visible
        if (UIDragDropRoot.root != null) mTrans.parent = UIDragDropRoot.root;

        // Reset the position
        Vector3 pos = mTrans.localPosition; pos.z = 0f;
        mTrans.localPosition = pos;
        TweenPosition tweenposition = GetComponent<TweenPosition>();
        if (tweenposition != null) tweenposition.enabled = false;
        SpringPosition springposition = GetComponent<SpringPosition>();
        if (springposition != null) springposition.enabled = false;

        NGUITools.MarkParentAsChanged(gameObject);
    }

    protected override void OnDragDropMove(Vector2 delta)
    {
        // While the card is dragged, it shrinks and fades over a slot of its own tier. Anywhere
        // else, including over nothing, it returns to full size and alpha.
        if (UICamera.hoveredObject != null)
        {
            var slot = UICamera.hoveredObject.GetComponent<TeamSlotController>();

            if (slot != null && slot.tier == tier)
            {
                ChangeTransitionValues(Transition.EnterSlot);
            }
            else
            {
                ChangeTransitionValues(Transition.ExitSlot);
            }
        }
        else
        {
            ChangeTransitionValues(Transition.ExitSlot);
        }

        base.OnDragDropMove(delta);
    }

    protected override void OnDragDropRelease(GameObject surface)
    {
        // CARD_DRAG_END goes out first, so the other cards reverse their fade while current still
        // names this card.
        Messenger.Broadcast(MessengerEventsEnum.CARD_DRAG_END);
        // Re-enable the button
        if (mButton != null) mButton.isEnabled = true;
        else if (mCollider != null) mCollider.enabled = true;
        else if (mCollider2D != null) mCollider2D.enabled = true;

        if (surface != null)
        {
            TeamSlotController slot = surface.GetComponent<TeamSlotController>();

            // Only a slot of the same tier takes the hero. Any other surface leaves the team
            // unchanged, and the card is still destroyed below.
            if (slot != null && this.tier == slot.tier)
            {
                slot.enabled = true;

                // If the slot has other item in it, deposit it back first and warrant that we don't do that to this card
                if (!slot.isEmpty)
                {
                    slot.RemoveHeroFromSlot();
                    // OnDragStart set current to this card's object, so this call marks the
                    // dropped card itself as assigned.
                    current.GetComponent<HeroCardController>().SetAssigned(true);
                }

                slot.SetHeroIcon(heroName, current);
                assigned = true;
                mPressed = false;
            }
        }
        // Scale and alpha are reset whether or not the drop landed on a slot.
        ChangeTransitionValues(Transition.ExitSlot);

        // Re-parent the item
        mTrans.parent = mParent;
        mParent = mTrans.parent;
        mGrid = NGUITools.FindInParents<UIGrid>(mParent);
        mTable = NGUITools.FindInParents<UITable>(mParent);

        // Re-enable the drag scroll view
        if (mDragScrollView != null) StartCoroutine(EnableDragScrollView());

        // Notify the widget that the parent has changed
        NGUITools.MarkParentAsChanged(gameObject);

        OnDragDropEnd();

        // Destroy the draggable card
        Destroy(gameObject);
    }

    void ChangeTransitionValues(Transition transition)
    {
        if (transition == Transition.EnterSlot)
        {
            // EnterSlot tweens to 60% scale in 0.1 s and to half alpha in 0.5 s. ExitSlot tweens
            // back to full scale and full alpha with the same durations.
            TweenScale.Begin(this.gameObject, 0.1f, new Vector3(0.6f, 0.6f, 1));
            TweenAlpha.Begin(this.gameObject, 0.5f, 0.5f);            
        }
        else if (transition == Transition.ExitSlot)
        {
            TweenScale.Begin(this.gameObject, 0.1f, new Vector3(1, 1, 1));
            TweenAlpha.Begin(this.gameObject, 0.5f, 1);
        }
    }

    public void OnClick()
    {
		// A sponsored hero that is not ready to equip opens the sponsored popup even on a fake
		// card or with clicks off. In every other case, the hero opens in the header panel unless
		// the card is fake or clicks are disabled.
		if (isSponsored && !isReadyToEquip)
		{
			Messenger<string>.Broadcast(MessengerEventsEnum.SHOW_SPONSORED_POPUP, heroName);
		}
        else if (!isFakeCard && clickEnabled)
        {
            PanelHeaderManager.instance.HeroButtonClicked(heroName, true, false);
        }
    }

    public bool ClickEnabled
    {
        set { clickEnabled = value; }
    }

    /// <summary>
    /// Write-only switch. InitializeHero overwrites dragEnabled from the level, so a value set here
    /// lasts only until the next setup.
    /// </summary>
    public bool DragEnabled
    {
        set { dragEnabled = value; }
    }

    private IEnumerator UpdateSponsoredTimer()
    {
		// WARNING: wait for data to be updated
        yield return new WaitForSeconds(0.5f);

		var timer = Content.Globals.GetInt("SPONSORED_DURATION");
        // elapsedTime holds the seconds left: SPONSORED_DURATION minus the seconds since
        // sponsored.started. A 3600 s duration started 3000 s ago gives 600. The coroutine
        // restarts itself every 0.5 s while the value is positive.
        var elapsedTime = timer - (CurrentServerTime.Instance.now() - playerProfile.data.sponsored.started).TotalSeconds;
        sponsored_countdown.text = DateTimeTools.countDownHigherDigit(elapsedTime);

        if (elapsedTime > 0)
        {
            StartCoroutine(UpdateSponsoredTimer());
        }
    }
}
