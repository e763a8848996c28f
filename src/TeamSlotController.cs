/*
 * Drives one team slot that shows a unit's avatar, level, element color, category icon and upgrade
 * progress, and lets the player drag it onto a card or slot of the same tier. Slots listen for
 * card and slot drag messages, and fade their highlight when the dragged item's tier matches their
 * own. Dropping on an unassigned same-tier card makes the slot take that card's unit and release
 * its old card. Dropping on another slot moves the unit into it if that slot is empty, or swaps
 * the two units if it is filled. Release ends with Destroy(gameObject), so lasting changes are
 * written through the static current recorded when the drag started. SetHeroIcon fills any slot
 * and broadcasts TEAM_SLOT_CHANGE with the slot name and the unit name.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ServiceMessages;
using Lanes;
using Common;
using Model;
using GameObject = UnityEngine.GameObject;

/// <summary>
/// Handler for the teams slots (c1, c2, c3).
/// </summary>
public class TeamSlotController : UIDragDropItem
{
	/// <summary>
	/// Visual states for the dragged slot: OutsideSlot restores scale 1 and full alpha, InsideSlot
	/// shrinks it to 0.8 and fades it to 0.6, and InsideContainer grows it to 1.3 and fades it to
	/// 0.6.
	/// </summary>
	private enum Transition
	{
		OutsideSlot,
		InsideSlot,
		InsideContainer
	}

	/// <summary>
	/// Cards and slots exchange units with this slot only when their tier equals this value.
	/// </summary>
	public int tier;
	
	/// <summary>
	/// True when no unit is held; OnClick and RemoveHeroFromSlot then do nothing.
	/// </summary>
	public bool isEmpty;
	public UI2DSprite heroIcon;
	/// <summary>
	/// Card object for the held unit; its HeroCardController is told when the unit is assigned or
	/// released.
	/// </summary>
	public GameObject goHero;
	public int ID;
	public string heroName;
	public GameObject notification;
	public UILabel level_value;
	public UISprite icon_element;	
	public UISprite bar_fill;
	/// <summary>
	/// Element backgrounds: index 0 is water, 1 is nature and 2 is fire. SetElementColor turns all
	/// of them off, then turns on at most one.
	/// </summary>
	public GameObject[] colors;
	public GameObject bg_sponsored;
	public UISprite unit_category_icon;

	/// <summary>
	/// Local position recorded in Awake and restored after each drop.
	/// </summary>
	private Vector3 originalPos;
	private UIButton button;
	private UIPanel[] panels;
	private TweenAlpha tweenAlpha;
	private bool clickEnabled = true;
	private bool dragEnabled = true;

	/// <summary>
	/// Slot that started the latest drag; release writes its changes here because the dragged
	/// object itself is destroyed.
	/// </summary>
	public static TeamSlotController current;
	/// <summary>
	/// Tier of the latest slot drag, read by every slot's SLOT_DRAG handlers.
	/// </summary>
	public static int currentTier;

	protected override void Awake()
	{
		originalPos = transform.localPosition;
		panels = GetComponentsInChildren<UIPanel>();
		tweenAlpha = GetComponent<TweenAlpha>();
		
		if (bar_fill != null)
			bar_fill.fillAmount = 0;
		
		button = GetComponent<UIButton>();
		Messenger.AddListener(MessengerEventsEnum.CARD_DRAG_START, OnCardDragStart);
		Messenger.AddListener(MessengerEventsEnum.CARD_DRAG_END, OnCardDragEnd);
		Messenger.AddListener(MessengerEventsEnum.SLOT_DRAG_START, OnSlotDragStart);
		Messenger.AddListener(MessengerEventsEnum.SLOT_DRAG_END, OnSlotDragEnd);
		base.Awake();
	}

	public override void Update()
	{
		// Clearing tweenTarget every frame keeps UIButton from color-tweening the slot on hover
		// and press.
		if (button.tweenTarget != null)
		{
			button.tweenTarget = null;
		}
		base.Update();
	}

	void OnDestroy()
	{
		Messenger.RemoveListener(MessengerEventsEnum.CARD_DRAG_START, OnCardDragStart);
		Messenger.RemoveListener(MessengerEventsEnum.CARD_DRAG_END, OnCardDragEnd);
		Messenger.RemoveListener(MessengerEventsEnum.SLOT_DRAG_START, OnSlotDragStart);
		Messenger.RemoveListener(MessengerEventsEnum.SLOT_DRAG_END, OnSlotDragEnd);
	}

	void OnCardDragStart()
	{		
		// Card drags compare against HeroCardController.currentTier, while slot drags use this
		// class's own currentTier.
		if (HeroCardController.currentTier == tier)
		{
			tweenAlpha.enabled = true;
			// ResetToBeginning restarts the fade from its start, even if an earlier fade is still
			// playing.
			tweenAlpha.ResetToBeginning();
			tweenAlpha.PlayForward();
		}
	}
	
	void OnCardDragEnd()
	{
		if (HeroCardController.currentTier == tier)
		{
			tweenAlpha.enabled = true;
			tweenAlpha.ResetToBeginning();
			tweenAlpha.PlayReverse();
		}
	}

	void OnSlotDragStart()
	{		
		if (currentTier == tier)
		{
			tweenAlpha.enabled = true;
			tweenAlpha.ResetToBeginning();
			tweenAlpha.PlayForward();
		}
	}
	
	void OnSlotDragEnd()
	{
		if (currentTier == tier)
		{
			tweenAlpha.enabled = true;
			tweenAlpha.ResetToBeginning();
			tweenAlpha.PlayReverse();
		}
	}


	private void ResetValues()
	{
		heroName = string.Empty;
		heroIcon.sprite2D = null;
		heroIcon.gameObject.SetActive(false);

		if (icon_element != null)
		{
			icon_element.spriteName = string.Empty;
		}

		isEmpty = true;
		notification.SetActive(false);
		level_value.text = string.Empty;
	}

	void OnClick()
	{
		// Opens the unit's header panel only when the slot holds a unit and clicks are enabled.
		if (clickEnabled && !isEmpty)
			PanelHeaderManager.instance.HeroButtonClicked(heroName, true, false);
	}

	public void UpdateSlot()
	{
		if (heroName == string.Empty)
			return;

		StartCoroutine(updateSlot());
	}

	IEnumerator updateSlot()
	{
		// Deferred to the end of the frame, so the refresh reads the profile after the rest of
		// this frame's updates.
		yield return new WaitForEndOfFrame();

		//update values
		ServiceMessages.Unit unit = Model.Unit.FindUnit(heroName, PlayerProfile.Instance.data, false);
		heroIcon.sprite2D = Lanes.UnitExtensions.GetAvatarS(unit, getAvatarType());
		heroIcon.gameObject.SetActive(true);

		if (icon_element != null)
		{
			icon_element.spriteName = "material_" + Inventory.CardController.GetElement(heroName);
		}

		notification.SetActive(Model.Unit.CanUpgrade(unit.name, PlayerProfile.Instance.data, Lanes.Content.Parser));
		var isSponsored = Model.Sponsored.IsSponsored(PlayerProfile.Instance.data, Lanes.Content.Parser, heroName);
		// Sponsored units show the level from Sponsored.GetLevel instead of their own unit level.
		var levelToShow = isSponsored ? Model.Sponsored.GetLevel(PlayerProfile.Instance.data, heroName) : unit.level;
		level_value.text = InGame.Utils.LocUtils.Localize("TID_LEVEL_CHAR")+levelToShow;		
		unit_category_icon.spriteName = UnitCategory.spriteName(unit.name);
		SetElementColor(heroName, this);
	}

	private Lanes.Avatar getAvatarType() {
		// Slots taller than 256 use XLarge avatars and other slots use Large; for example, a
		// height of 300 gives XLarge.
		return GetComponent<UIWidget>().localSize.y > 256 ? Lanes.Avatar.XLarge : Lanes.Avatar.Large;
	}

	private void SetElementColor(string hero_name, TeamSlotController slotTarget)
	{
		foreach (GameObject color in slotTarget.colors) {
			color.SetActive(false);
		}

		string element = Inventory.CardController.GetElement(hero_name);
		// Any element other than these three leaves every color off.
		if (element == "water") {
			slotTarget.colors[0].SetActive(true);
		} else if (element == "nature") {
			slotTarget.colors[1].SetActive(true);
		} else if (element == "fire") {
			slotTarget.colors[2].SetActive(true);
		}
	}	
	
    protected override void OnDragStart()
	{
		if (!dragEnabled)
		{
			return;
		}

		current = this;
		// Raises the child panels by 40000 so the dragged slot draws above the other UI; release
		// lowers them by the same amount.
		panels.ToList().ForEach(delegate(UIPanel o) { o.depth += 40000; });
		base.OnDragStart();
    }

    protected override void OnDragDropStart()
	{
		// Set before the broadcast so every listening slot compares against this tier.
		currentTier = tier;
		Messenger.Broadcast(MessengerEventsEnum.SLOT_DRAG_START);
		base.OnDragDropStart();
	}

	protected override void OnDragDropRelease(GameObject surface)
    {
        // Sent before the dragEnabled check, so highlights fade back even when the drop is
        // ignored.
        Messenger.Broadcast(MessengerEventsEnum.SLOT_DRAG_END);
		if (!dragEnabled)
		{
			return;
		}

        // Restores input on the dragged object, trying the button first, then the 3D collider,
        // then the 2D collider.
        if (mButton != null)
        {
            mButton.isEnabled = true;
        }
        else if (mCollider != null)
        {
            mCollider.enabled = true;
        }
        else if (mCollider2D != null)
        {
            mCollider2D.enabled = true;
        }

		ChangeTransitionValues(Transition.OutsideSlot);
        var card = surface != null ? surface.GetComponent<HeroCardController>() : null;
        // A card is taken only if it is unassigned, of the same tier and not at level 0; a
        // sponsored card must also pass CanEquip.
        if (card != null && card.assigned == false && card.tier == tier && card.level != 0)
        {
			if (!Model.Sponsored.IsSponsored(PlayerProfile.Instance.data, Lanes.Content.Parser, card.name) || 
			    Model.Sponsored.CanEquip(PlayerProfile.Instance.data, Lanes.Content.Parser, card.name)) {
        		SwitchWithCard(card);
        	}
        }
        else
        {
			// On a same-tier empty slot, the unit moves over and this slot is cleared; on a filled
			// slot, the two units swap.
			var slot = surface != null ? surface.GetComponent<TeamSlotController>() : null;
			if(slot != null && slot.tier == tier)
			{
				if (slot.isEmpty)
				{
					slot.SetHeroIcon(heroName, goHero);
					ResetValues();
				}
				else
				{
					InterchangeValues(slot);
				}
			}
        }

        // Returns the dragged object to its parent and original position and lowers the panel
        // depth again before it is destroyed.
        mTrans.parent = mParent;
		transform.localPosition = originalPos;
        if (mDragScrollView != null)
            StartCoroutine(EnableDragScrollView());
        NGUITools.MarkParentAsChanged(gameObject);
        panels.ToList().ForEach(delegate(UIPanel o) { o.depth -= 40000; });
		OnDragDropEnd();		
		Destroy(gameObject);
	}

	protected override void OnDragDropMove(Vector2 delta)
	{
		if (!dragEnabled)
		{
			return;
		}

		// Hovering a same-tier slot, or an unassigned same-tier card, shrinks and fades the
		// dragged item; anything else restores it. This hover check does not test card level,
		// although release does.
		if (UICamera.hoveredObject != null)
		{
			var targetSlot = UICamera.hoveredObject.GetComponent<TeamSlotController>();
			if (targetSlot != null && targetSlot.tier == tier)
			{
				ChangeTransitionValues(Transition.InsideSlot);
			}
			else
			{
				var card = UICamera.hoveredObject.GetComponent<HeroCardController>();
				if (card != null && card.tier == tier && card.assigned == false)
				{
					ChangeTransitionValues(Transition.InsideSlot);	
				}
				else {
					ChangeTransitionValues(Transition.OutsideSlot);	
				}
			}	
		}
		else
		{
			ChangeTransitionValues(Transition.OutsideSlot);	
		}
		base.OnDragDropMove(delta);
	}

	private void ChangeTransitionValues(Transition transition)
	{
		switch (transition)
		{
			case Transition.OutsideSlot:
				TweenScale.Begin(gameObject, 0.1f, new Vector3(1, 1, 1));
				TweenAlpha.Begin(gameObject, 0.5f, 1f);				
				break;
			case Transition.InsideSlot:
				TweenScale.Begin(gameObject, 0.1f, new Vector3(0.8f, 0.8f, 1));
				TweenAlpha.Begin(gameObject, 0.5f, 0.6f);
				break;
			case Transition.InsideContainer:
				TweenScale.Begin(gameObject, 0.1f, new Vector3(1.3f, 1.3f, 1));
				TweenAlpha.Begin(gameObject, 0.5f, 0.6f);
				break;
			default:
				break;
		}
	}

	private void SwitchWithCard(HeroCardController heroCard)
	{
		// Releases the old card, writes the new unit into current, and marks the new card as
		// assigned.
		goHero.GetComponent<HeroCardController>().SetAssigned(false, string.Empty);
		SetHeroIcon(heroCard.heroName, heroCard.gameObject, current);
		current.goHero = heroCard.gameObject;
		current.goHero.GetComponent<HeroCardController>().SetAssigned(true, string.Empty);
	}

	private void InterchangeValues(TeamSlotController targetSlot)
	{
		// Both values are captured before the first SetHeroIcon overwrites current. For example,
		// if current holds A and targetSlot holds B, current ends up with B and targetSlot with A.
		var goHero = current.goHero;
		var heroName = this.heroName;
		SetHeroIcon(targetSlot.heroName, targetSlot.goHero, current);
		SetHeroIcon(heroName, goHero, targetSlot);
	}	
	public void RemoveHeroFromSlot()
	{
		if (isEmpty)
		{
			return;
		}

		// The released unit's name is passed to the card; the component then stays disabled until
		// SetHeroIcon enables it again.
		goHero.GetComponent<HeroCardController>().SetAssigned(false, heroName);
		ResetValues();
		enabled = false;
	}
	
	public void SetHeroIcon(string heroName, GameObject goHero, TeamSlotController slotTarget = null)
	{
		// Defaults to this slot; drops pass current or another slot so the writes land there.
		if (slotTarget == null)
			slotTarget = this;

		var profile = PlayerProfile.Instance;
		ServiceMessages.Unit unit = Model.Unit.FindUnit(heroName, profile.data, false);
		// An unknown unit logs a message and leaves the slot unchanged, and no TEAM_SLOT_CHANGE is
		// sent.
		if (unit == null)
		{
			Debug.Log("ERROR: SetHeroIcon: unit '" + heroName + "' not found");
			return;
		}

		// The avatar size comes from this object's height through getAvatarType, not from
		// slotTarget's height.
		slotTarget.heroIcon.sprite2D = Lanes.UnitExtensions.GetAvatarS(unit, getAvatarType());
		slotTarget.heroIcon.gameObject.SetActive(true);
		slotTarget.isEmpty = false;
		slotTarget.goHero = goHero;
		slotTarget.heroName = heroName;

		slotTarget.unit_category_icon.spriteName = UnitCategory.spriteName(unit.name);

		SetElementColor (heroName, slotTarget);

		slotTarget.notification.SetActive(Model.Unit.CanUpgrade(unit.name, profile.data, Lanes.Content.Parser));
		var isSponsored = Model.Sponsored.IsSponsored(profile.data, Lanes.Content.Parser, heroName);
		var levelToShow = isSponsored ? Model.Sponsored.GetLevel(profile.data, heroName) : unit.level;
		slotTarget.level_value.text = InGame.Utils.LocUtils.Localize("TID_LEVEL_CHAR") + levelToShow;
		slotTarget.bg_sponsored.SetActive(isSponsored);
		slotTarget.enabled = true;

		Upgrade upgrade = Model.Unit.FindUpgrade(heroName, profile.data, Lanes.Content.Parser);
		// Progress is owned tokens divided by the first token cost; for example, 15 tokens against
		// a cost of 60 give 0.25. The bar is not updated when there is no upgrade or no bar.
		if (upgrade != null && slotTarget.bar_fill != null)
		{
			int numTokens = Lanes.UnitExtensions.GetNumTokens(profile.data, Lanes.Content.Parser, heroName);
			slotTarget.bar_fill.fillAmount = ((float)numTokens / upgrade.cost.tokens[0].quantity);
		}

		Parameters parameters = new Parameters();
		parameters.Add("slot", slotTarget.name);
		parameters.Add("name", slotTarget.heroName);
		Messenger<Common.Parameters>.Broadcast (MessengerEventsEnum.TEAM_SLOT_CHANGE, parameters);
	}

	public void SetButtonState(bool bState)
	{
		// Only the 3D collider is toggled.
		mCollider.enabled = bState;
	}

	public bool ClickEnabled
    {
        set
        {
            clickEnabled = value;
        }
    }

	public bool DragEnabled
    {
        set
        {
            dragEnabled = value;
        }
    }
}
