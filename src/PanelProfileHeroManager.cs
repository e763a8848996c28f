/*
 * Runs the hero profile screen for CurrentHero.id. On enable it hides the header, subscribes to
 * messenger events and shows the locked, new-hero or normal view; on disable it restores the
 * header and removes the same listeners. Button visibility follows the profile's single
 * unit_upgrade slot. Starting an upgrade sends it to the server and applies it to the local
 * profile at once. Completion is a chain: the upgrade timer asks the server UnitIsUpgradeReady, a
 * true reply requests the profile and broadcasts HERO_LEVELUP, a false reply retries after two
 * seconds, and PROFILE_LOADED shows the completion popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Model;
using Common;
using ServiceMessages;
using Lanes;
using InGame.Utils;
using GameObject = UnityEngine.GameObject;

public class PanelProfileHeroManager : MonoBehaviour {
	public GameObject buttonSpeedUp;
	public GameObject buttonUpgradeShowPopUp;
	public GameObject content_bar_hero;
	public ServiceMessages.Unit hero;
	public GameObject UpgradePanel;
	public UILabel remaining_time_upgrade;
	
	/// <summary>
	/// Panel last shown by ChangePanel, hidden when the next one is shown; it starts null.
	/// </summary>
	private GameObject currentPanel;

	public GameObject panelLocked;
	public GameObject panelProfileHero;
	
	public GameObject containerOptNavigations;	
	public GameObject popupUpgradeCompleted;
	
	public GameObject popupTrainingBusy;
	
	public GameObject back_button;
	public GameObject panelHeader;
	
	
	
	private void Awake()
	{
		// Subscribed in Awake and removed in OnDestroy, so server replies still reach
		// UpgradeConfirmation while the panel is inactive; that handler checks isActiveAndEnabled
		// before starting a coroutine, which Unity refuses on an inactive object.
		ClientSession.instance.OnMessage += UpgradeConfirmation;
	}
	
	private void OnDestroy()
    {
        ClientSession.instance.OnMessage -= UpgradeConfirmation;
    }

	private void OnEnable ()
	{
		panelHeader.SetActive(false);
		
		// Each listener added here has a matching removal in OnDisable; keeping the pairs in step
		// avoids duplicate handlers when the panel is enabled again.
		Messenger.AddListener(MessengerEventsEnum.TIMER_HERO_UPGRADE_FINISHED, TimerHeroUpgradeFinished);
		
		Messenger<Parameters>.AddListener(MessengerEventsEnum.HERO_PROFILE_NAVIGATION, loadAnotherHero);
		Messenger.AddListener(MessengerEventsEnum.UPGRADE_HERO_FROM_TRAINING_POPUP, OnButtonUpgradePressed);
		Messenger<Parameters>.AddListener(MessengerEventsEnum.UPGRADE_NEXT_HERO , delayUpgradeNextHero);
		Messenger.AddListener(MessengerEventsEnum.IS_UPGRADE_READY, upgradeIsReady);
		Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);
		showHero();
	}
	
	private void showHero()
	{
		hero = Model.Unit.FindUnit(CurrentHero.id, PlayerProfile.Instance.data,false);
		var isSponsored =  Sponsored.IsSponsored(PlayerProfile.Instance.data, Content.Parser, hero.name);
		
		// Level 0 without sponsorship shows the locked panel with its tweens replayed. A new hero
		// hides navigation, profile and back button while HERO_IS_NEW is broadcast at the end of
		// the frame. Any other hero gets the normal profile with its upgrade buttons refreshed.
		if(hero.level == 0 && !isSponsored)
		{
			panelLocked.SetActive(true);
			panelProfileHero.SetActive(false);
			panelLocked.GetComponent<PanelHeroLocked>().createPanel();
			PlayTweens.ResetAndPlay(panelLocked,0);
		}
		else
		{
			if(hero.isNew)
			{
				containerOptNavigations.SetActive(false);
				panelProfileHero.SetActive(false);
				back_button.SetActive(false);
				StartCoroutine(heroIsNew());
			}
			else
			{
				if(containerOptNavigations)
				{
					containerOptNavigations.SetActive(true);
				}
				panelLocked.SetActive(false);
				panelProfileHero.SetActive(true);
				buttonUpgradeLogic();
			}
		}
		
		popupUpgradeCompleted.SetActive(false);
	}
	
	private IEnumerator heroIsNew()
	{
		yield return new WaitForEndOfFrame();
		Messenger.Broadcast(MessengerEventsEnum.HERO_IS_NEW);
	}
	
	
	private void OnDisable ()
	{
		panelHeader.SetActive(true);
		
		Messenger.RemoveListener(MessengerEventsEnum.TIMER_HERO_UPGRADE_FINISHED, TimerHeroUpgradeFinished);
		Messenger.RemoveListener(MessengerEventsEnum.UPGRADE_HERO_FROM_TRAINING_POPUP, OnButtonUpgradePressed);
		
		Messenger<Parameters>.RemoveListener(MessengerEventsEnum.HERO_PROFILE_NAVIGATION, loadAnotherHero);		
		Messenger<Parameters>.RemoveListener(MessengerEventsEnum.UPGRADE_NEXT_HERO , delayUpgradeNextHero);
		Messenger.RemoveListener(MessengerEventsEnum.IS_UPGRADE_READY, upgradeIsReady);
		Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);

	}
	
	/// <summary>
	/// The parameters are ignored; only the buttons are refreshed, with CurrentHero.id read afresh.
	/// </summary>
	private void loadAnotherHero(Parameters param)
	{
		buttonUpgradeLogic();
	}

    /// <summary>
    /// Restarts every UITweener under go from its beginning, including tweeners on inactive
    /// children.
    /// </summary>
    void ShowPanelAndTweens(GameObject go)
    {
        go.SetActive(true);
        UITweener[] tweens = go.GetComponentsInChildren<UITweener>(true);
        foreach (UITweener tween in tweens)
        {
            tween.ResetToBeginning();
            tween.PlayForward();
        }

    }

    void DisableAnchors(GameObject target)
    {
        UIRect[] rects = target.GetComponentsInChildren<UIRect>(true);
        foreach (UIRect rect in rects)
        {
            rect.SetAnchor((Transform)null);
        }


    }
	
	/// <summary>
	/// Example: with the slot empty and the hero below MAX_UNIT_LEVEL, the upgrade button and bar
	/// show and speed-up hides. With the slot holding this hero, only speed-up shows. With the slot
	/// holding another hero, upgrade and bar show if this hero is below max.
	/// </summary>
	public void buttonUpgradeLogic()
	{
		if(PlayerProfile.Instance.data.unit_upgrade == null)
		{
			hero = Model.Unit.FindUnit(CurrentHero.id, PlayerProfile.Instance.data,false);
			buttonUpgradeShowPopUp.SetActive(hero.level!=Content.Globals.GetInt("MAX_UNIT_LEVEL"));
			content_bar_hero.SetActive(hero.level!=Content.Globals.GetInt("MAX_UNIT_LEVEL"));
			buttonSpeedUp.SetActive(false);
		}
		else
		{
			var unit = Model.Unit.FindUnit(CurrentHero.id, PlayerProfile.Instance.data,false);
			buttonUpgradeShowPopUp.SetActive((PlayerProfile.Instance.data.unit_upgrade.unit!=CurrentHero.id)&&unit.level!=Content.Globals.GetInt("MAX_UNIT_LEVEL"));
			content_bar_hero.SetActive((PlayerProfile.Instance.data.unit_upgrade.unit!=CurrentHero.id)&&unit.level!=Content.Globals.GetInt("MAX_UNIT_LEVEL"));
			buttonSpeedUp.SetActive(PlayerProfile.Instance.data.unit_upgrade.unit==CurrentHero.id);
		}

		var isSponsored = Sponsored.IsSponsored(PlayerProfile.Instance.data, Content.Parser, CurrentHero.id);
		// Runs after either branch: a sponsored hero keeps the upgrade button visible but not
		// clickable.
		buttonUpgradeShowPopUp.GetComponent<UIButton>().isEnabled = !isSponsored;
	}

   
	
	public void OnButtonUnlockPressed()
	{
	}
	
	public void OnButtonOpenPopupUpgrade()
	{
		UpgradePanel.SetActive(true);
	}
	
	/// <summary>
	/// Only one unit can upgrade at a time. With the slot empty the current hero starts; otherwise
	/// the busy popup opens.
	/// </summary>
	public void OnButtonUpgradePressed()
	{
		if(PlayerProfile.Instance.data.unit_upgrade == null)
		{
			startUpgradingHero(CurrentHero.id);
		}
		else
		{
			popupTrainingBusy.SetActive(true);
		}
		
	}
	
	private void startUpgradingHero(string unit)
	{
		 // Request upgrade for the unit in the server
        var message = Message.Create("UnitUpgrade", unit);
		ClientSession.instance.Send(message);
		
		// Upgrade in PlayerProfile
        Model.Unit.Upgrade(unit, PlayerProfile.Instance.data, Content.Parser, CurrentServerTime.Instance.now());
		UpgradePanel.SetActive(false);

		// unit can differ from CurrentHero.id when upgradeNextHero starts it; this hero then stays
		// upgradable and speed-up stays hidden.
		if(unit == CurrentHero.id)
		{
			buttonUpgradeShowPopUp.SetActive(false);
			content_bar_hero.SetActive(false);
		}
		else
		{
			buttonUpgradeShowPopUp.SetActive(true);
			content_bar_hero.SetActive(true);
		}
		buttonSpeedUp.SetActive(unit == CurrentHero.id);
		
		Messenger.Broadcast(MessengerEventsEnum.UNIT_UPGRADING);
        var upgrade = Model.Unit.FindUpgrade(unit, PlayerProfile.Instance.data, Content.Parser);
        // The notification fires upgrade.time seconds from now; upgradeIsReady cancels it.
        NotificationClient.ScheduleNotification(NotificationClient.NotificationID.HeroLevelUp, TimeSpan.FromSeconds(upgrade.time));
		TrackingClient.trackCost(upgrade.cost, "hero_level_up", unit, upgrade.level.ToString());
		TrackingClient.trackLevelUp(upgrade.level.ToString(), "hero");
	}
	
	/// <summary>
	/// A missing next_hero_to_upgrade key yields an empty string as the hero id.
	/// </summary>
	public void delayUpgradeNextHero(Parameters param)
	{
		StartCoroutine(upgradeNextHero(param.ParseString("next_hero_to_upgrade", string.Empty)));
	}
	
	private IEnumerator upgradeNextHero(string hero)
	{
		// After five seconds the upgrade starts only if the slot is still empty; otherwise the
		// request is dropped, not retried.
		yield return new WaitForSeconds(5);
		if(PlayerProfile.Instance.data.unit_upgrade == null)
		{
			startUpgradingHero(hero);
		}
	}
	
	public void OnButtonSpeedUpPressed()
	{
		if(PlayerProfile.Instance.data.unit_upgrade == null){
			return;
		}
		
		// The UIButton component stays disabled until ProfileLoaded turns it back on.
		buttonSpeedUp.GetComponent<UIButton>().enabled = false;
		TimeSpan remaining_time = remaining_time_upgrade.GetComponent<TimerHeroUpgrade>().remainingTime;
		Parameters param = new Parameters();
		// Sent as total milliseconds in text form; for example, 90 seconds left gives "90000".
		param.Add("remainingTime",remaining_time.TotalMilliseconds.ToString());
		Messenger<Parameters>.Broadcast(MessengerEventsEnum.PAY_GEMS_TO_UPGRADE,param);
		Messenger<Parameters>.Broadcast(MessengerEventsEnum.HERO_LEVELUP, new Parameters());
	}
	

	

	private void TimerHeroUpgradeFinished() {
		if (!popupTrainingBusy.activeSelf)
			ClientSession.instance.Send("UnitIsUpgradeReady");
		
        
    }

    /// <summary>
    /// Acts only on UnitIsUpgradeReady replies, whose first value says whether the upgrade has
    /// finished.
    /// </summary>
    private void UpgradeConfirmation(Message m) {
        if (m.Type == "UnitIsUpgradeReady") {
            var is_ready = m.GetBoolean(0);
            if (is_ready) {
                ClientSession.instance.Send("ProfileRequest");
                // The fresh profile is requested here; ProfileLoaded does the refresh when
                // PROFILE_LOADED is broadcast.
                Messenger<Parameters>.Broadcast(MessengerEventsEnum.HERO_LEVELUP, new Parameters());
            } else if (isActiveAndEnabled) {
                StartCoroutine(RepeatUpgradeConfirmation());
			}
        }
    }
	
	/// <summary>
	/// UNIT_UPGRADED also makes PanelUpgradeUnit close its popup.
	/// </summary>
	public void upgradeIsReady() 
	{
		LabelsManager.instance.UpdateHeader();
		ShowPanelAndTweens(popupUpgradeCompleted);		
		Messenger.Broadcast(MessengerEventsEnum.UNIT_UPGRADED);
        NotificationClient.CancelNotification(NotificationClient.NotificationID.HeroLevelUp);
		buttonUpgradeLogic();
	}
	private void ProfileLoaded()
	{
		buttonSpeedUp.GetComponent<UIButton>().enabled = true;
		buttonUpgradeLogic();
		upgradeIsReady();
	}

    /// <summary>
    /// Each further not-ready reply schedules another two-second poll while the panel stays active.
    /// </summary>
    private IEnumerator RepeatUpgradeConfirmation() {
        yield return new WaitForSeconds(2.0f);
        ClientSession.instance.Send("UnitIsUpgradeReady");
    }
	
	/// <summary>
	/// Shows panel and replays the TweenPosition on its parent from the start, then hides the panel
	/// from the previous call and records this one.
	/// </summary>
	private void ChangePanel(GameObject panel)
	{
		NGUITools.SetActive(panel, true);
		
		TweenPosition tween = panel.transform.parent.GetComponent<TweenPosition>();
		
		tween.ResetToBeginning();
		tween.PlayForward();

		NGUITools.SetActive(currentPanel, false);
		
		currentPanel = panel;
	}
}
