using System;
using System.Collections;
using System.Linq;
using ServiceMessages;
using Lanes;
using Model;
using UnityEngine;
using InGame.Utils;

/// <summary>
/// Drives the three-mission panel: the selected mission's stages, claim and skip buttons,
/// countdown, and a 0.1 second refresh loop.
/// </summary>
public class PanelQuestsController : MonoBehaviour
{
	internal enum QuestOrder
	{
		Quest1 = 0,
		Quest2,
		Quest3
	}
	
	public QuestStageController[] tasks;
	
	public QuestButtonController button1;
	public QuestButtonController button2;
	public QuestButtonController button3;
	
	public UILabel timeForNextLbl;
	public UIButton claimButton;
	public SkipButtonController paidSkipButton;
	public SkipButtonController skipButton;
	public UILabel costToSkipLabel;
	
	[Tooltip("(if true, it only shows when you can use it)")]
	public bool disableClaimIfNotCompleted = false;
	[Tooltip("(if false, the button doesn't disappear after using it")]
	public bool disableClaimIfLocked = false;
	public GameObject countdown;
	public GameObject nextMissionWhenPanel;
	public GameObject nextMissionReadyPanel;
	
	public UIPlayTween playOnClaimSkip;
	public UIPlayTween playOnClaimNoSkip;

	public GameObject label_Completed;
	
	[Tooltip("(otherwise, paying skips just makes the mission ready and can be skipped)")]
	public bool payingSkipAutoSkips = true;
	
	[Tooltip("(if possible)")]
	public bool claimingAutoSkips = true;

	/// <summary>
	/// Both arrays have one slot per QuestOrder value, so their length is 3.
	/// </summary>
	bool[] newSeenNext = new bool[(int)QuestOrder.Quest3+1];
	bool[] newQuest = new bool[(int)QuestOrder.Quest3+1];
	ServiceMessages.PlayerProfileData playerProfileData;

	QuestOrder currentQuest;

	/// <summary>
	/// Remembers which mission index the pending profile request concerns, for ProfileLoaded to
	/// read.
	/// </summary>
	int replacedQuest;

	public GameObject new_notification;
	public GameObject icon_progression;
	public GameObject this_panel;
	public GameObject popup_confirmation_skip;

	QuestStageController GetStageController(int i)
	{
		return i < tasks.Length ? tasks[i] : null;
	}
	
	// Use this for initialization
	void OnEnable()
	{
		Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);
		Messenger.AddListener(MessengerEventsEnum.CLOSE_THIS_PANEL, closeThisPanel);

		// The profile must be assigned before UpdateData, which reads quests through it.
		playerProfileData = PlayerProfile.Instance.data;
		// Reset new and marked states
		UpdateData();
		UpdateBodyButton(playerProfileData.quests[(int)currentQuest]);

		for (int i = 0; i < newSeenNext.Length; i++) newSeenNext[i] = false;
		// Bounded by newSeenNext.Length; correct only while both arrays keep the same length.
		for (int i = 0; i < newSeenNext.Length; i++) newQuest[i] = false;
		UpdateNewSeen();
		
		// The coroutine restarts itself forever; Unity stops it when this object is disabled, and
		// OnEnable starts a fresh one.
		StartCoroutine(mainThread());
	}
	
	void OnDisable()
	{
		Messenger.RemoveListener(MessengerEventsEnum.CLOSE_THIS_PANEL, closeThisPanel);
		Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);
	}

	void closeThisPanel(){
		this_panel.SetActive (false);
	}
	
	QuestButtonController CurrentQuestButton
	{
		get {
			switch (currentQuest)
			{
				case QuestOrder.Quest1: return button1;
				case QuestOrder.Quest2: return button2;
				case QuestOrder.Quest3: return button3;
				default: return null; // note to self is to crash
			}
		}
	}
	
	QuestButtonController[] OtherQuestButtons
	{
		get {
			switch (currentQuest)
			{
				case QuestOrder.Quest1: return new[] { button2, button3 };
				case QuestOrder.Quest2: return new[] { button1, button3 };
				case QuestOrder.Quest3: return new[] { button1, button2 };
				default: return null; // note to self is to crash
			}
		}
	}
	
	void SetupQuestInfo(QuestOrder which)
	{
		currentQuest = which;
		
		var progress = playerProfileData.quests[(int)which];
		for (int i = 0; i < tasks.Length; i++)
		{
			var task = tasks[i];
			if (task)
				task.Setup(progress, i);
		}
		
		// Both properties return null for a value outside the enum, which makes these lines throw.
		CurrentQuestButton.Selected = true;
		foreach (var button in OtherQuestButtons)
			button.Selected = false;

		UpdateOnTime();
	}
	
	public void SetupQuest1()
	{
		SetupQuestInfo(QuestOrder.Quest1);
	}
	public void SetupQuest2()
	{
		SetupQuestInfo(QuestOrder.Quest2);
	}
	
	public void SetupQuest3()
	{
		SetupQuestInfo(QuestOrder.Quest3);
	}
	
	void UpdateData()
	{
		SetupQuestInfo(currentQuest);
		var now = CurrentServerTime.Instance.now();
		button1.Setup(playerProfileData, now, newSeenNext[0]);
		button2.Setup(playerProfileData, now, newSeenNext[1]);
		button3.Setup(playerProfileData, now, newSeenNext[2]);
	}
	
	void ReloadDataFromServer(int replacedQuest)
	{
		newSeenNext[replacedQuest] = false;
		newQuest[replacedQuest] = true;
		this.replacedQuest = replacedQuest;
		Lanes.ClientSession.instance.Send("ProfileRequest");
	}
	void ProfileLoaded()
	{
		// Uses the index saved by the last ReloadDataFromServer; until one is sent it holds 0.
		var id = playerProfileData.quests[replacedQuest].id;
		if(Content.Quests.Keys.Contains(id)){
			var quest = Content.Quests[id];
			// Schedules the local notification for when the replaced mission's next one becomes
			// ready, timeNext hours from now.
			NotificationClient.ScheduleNotification(NotificationClient.NotificationID.NewMissionReady, TimeSpan.FromHours (quest.timeNext) );
		}
		UpdateData();
	}
	
	/// <summary>
	/// Refreshes every 0.1 seconds so countdowns and button states follow server time.
	/// </summary>
	IEnumerator mainThread()
	{
		yield return new WaitForSeconds(0.1f);
		UpdateOnTime();
		StartCoroutine(mainThread());
	}
	
	void UpdateOnTime()
	{
		UpdateNewSeen();
		
		var progress = playerProfileData.quests[(int)currentQuest];
		var info = Content.Quests[progress.id];
		bool canGetNextNow;
		string remainingTimeStr;
		// The locked timer counts timeNext from the timestamp, the unlocked one timePass; a
		// negative timePass on an unlocked mission shows no timer and disallows skipping.
		if (progress.locked || info.timePass >= 0)
			remainingTimeStr = QuestUtils.GetRemainingTimeString(progress.locked ? info.timeNext : info.timePass, progress.timestamp, CurrentServerTime.Instance.now(), out canGetNextNow);
		else
		{
			remainingTimeStr = string.Empty;
			canGetNextNow = false;
		}
		if (timeForNextLbl)
			timeForNextLbl.text = remainingTimeStr;
		
		// Marks the ready mission as seen both locally and on the server while it is on screen.
		if (newSeenNext[(int)currentQuest])
		{
			Model.Quests.MarkAsSeenNextReady(playerProfileData, (int)currentQuest, true);
			Lanes.ClientSession.instance.Send("QuestsMarkSeenNextReady", (int)currentQuest, true);
		}
		if(new_notification){
			new_notification.SetActive( newQuest[(int)currentQuest] );
		}

		// Fetches the next mission automatically as soon as it is available, without the
		// confirmation popup.
		if (Model.Quests.CanGetNext(playerProfileData, Content.Parser, (int)currentQuest, CurrentServerTime.Instance.now()))
			ProceedSkip();
		
		UpdateBodyButton(progress, canGetNextNow);
		UpdateQuestButtons();
	}
	
	void UpdateNewSeen()
	{
		for (int i = 0; i < newSeenNext.Length; i++)
		{
			var q = playerProfileData.quests[i];
			// Flags are OR-ed in and so only ever turn on here; they are cleared in OnEnable and
			// when a mission is replaced.
			newSeenNext[i] |= !q.seenNextReady && Model.Quests.CanGetNext(playerProfileData, Content.Parser, i, CurrentServerTime.Instance.now());
		}
	}
	
	void UpdateQuestButtons()
	{
		var buttons = new []{ button1, button2, button3 };
		// Bounded by the configured mission count as well as both arrays, whichever is smallest.
		for (int i = 0; i < Content.Globals.GetInt("NUM_QUESTS") && i < buttons.Length && i < newSeenNext.Length; i++)
			buttons[i].SetNewLabel(newSeenNext[i]);
	}
	
	void UpdateBodyButton(QuestProgress progress, bool skippable = false)
	{
		var canClaim = Model.Quests.CanClaim(playerProfileData, Content.Parser, (int)currentQuest);
		
		var costToSkip = Model.Quests.CostToGetNext(Content.Parser, (int)currentQuest, playerProfileData, CurrentServerTime.Instance.now());
		if (skipButton)
		{
			skipButton.gameObject.SetActive(skippable && !canClaim);
			skipButton.SetState(canClaim, true);
		}
		if (claimButton)
		{
			// Shown only for unlocked missions, and hidden when not claimable if
			// disableClaimIfNotCompleted is set.
			claimButton.gameObject.SetActive(!(progress.locked && disableClaimIfLocked) && !progress.locked && !(!canClaim && disableClaimIfNotCompleted));
			claimButton.isEnabled = canClaim;
			var col = claimButton.GetComponent<UIButtonColor>().defaultColor;
			col.a = 1;
		}
		
		if (paidSkipButton)
		{
			paidSkipButton.gameObject.SetActive(!skippable && progress.locked);
			// The second argument is whether the player has enough gems for the current cost.
			paidSkipButton.SetState(canClaim, playerProfileData.gems >= costToSkip);
		}

		if (nextMissionWhenPanel)
			nextMissionWhenPanel.SetActive(!skippable);
		
		if (nextMissionReadyPanel)
			nextMissionReadyPanel.SetActive(skippable);
		
		if (countdown)
			countdown.SetActive(!skippable && progress.locked);

		if (icon_progression)
			icon_progression.SetActive (!progress.locked);

		label_Completed.SetActive (!skippable && progress.locked);
		if (costToSkipLabel)
			costToSkipLabel.text = costToSkip.ToString();
	}
	
	/// <summary>
	/// The local model is updated alongside each server message so the screen changes without
	/// waiting for the reply; ReloadDataFromServer then pulls the server's state.
	/// </summary>
	public void PayToSkip()
	{
		TrackPayToSkip();
		
		var now = CurrentServerTime.Instance.now();
		
		Model.Quests.PayToGetNext(Content.Parser, (int)currentQuest, playerProfileData, now);
		Lanes.ClientSession.instance.Send("QuestsPayToGetNext", (int)currentQuest);
		
		if (payingSkipAutoSkips)
		{
			TrackSkip(playerProfileData.quests[(int)currentQuest]);

			// Reuses the same now, so pay and fetch carry one timestamp.
			Model.Quests.GetNext(playerProfileData, Content.Parser, (int)currentQuest, Common.StringDate.String(now));
			Lanes.ClientSession.instance.Send("QuestsGetNext", (int)currentQuest);
		}
		UpdateData();
		ReloadDataFromServer((int)currentQuest);
		skipButton.GetComponent<SkipButtonController>().playTweensSkipping();
	}

	public void Skip() {
		popup_confirmation_skip.SetActive (true);
	}

	public void closePopupSkip(){
		popup_confirmation_skip.SetActive (false);
	}

	public void ProceedSkip()
	{
		closePopupSkip ();
		
		// A locked mission fetches its replacement; an unlocked one is passed over.
		var progress = playerProfileData.quests[(int)currentQuest];
		TrackSkip(progress);
		
		if (progress.locked)
		{
			Lanes.ClientSession.instance.Send("QuestsGetNext", (int)currentQuest);
			Model.Quests.GetNext(playerProfileData, Content.Parser, (int)currentQuest, Common.StringDate.String(CurrentServerTime.Instance.now()));
		}
		else
		{
			Lanes.ClientSession.instance.Send("QuestsPass", (int)currentQuest);
			Model.Quests.Pass(playerProfileData, Content.Parser, (int)currentQuest, Common.StringDate.String(CurrentServerTime.Instance.now()));
		}
		UpdateData();
		ReloadDataFromServer((int)currentQuest);

		skipButton.GetComponent<SkipButtonController>().playTweensSkipping();
	}
	
	void TrackPayToSkip()
	{
		var now = CurrentServerTime.Instance.now();
		var progress = playerProfileData.quests[(int)currentQuest];
		
		TrackingClient.trackSkipTimer(QuestUtils.GetRemainingTime(Content.Quests[progress.id].timeNext, progress.timestamp, now), "quest_skip", progress.id, Model.Quests.CostToGetNext(Content.Parser, (int)currentQuest, playerProfileData, now));
		TrackingClient.trackSpendCurrency("gems", Model.Quests.CostToGetNext(Content.Parser, (int)currentQuest, playerProfileData, now), "quest_skip", progress.id, string.Empty);
	}
	
	void TrackSkip(ServiceMessages.QuestProgress progress)
	{
		var eventName = "load_mission";
		var dict = new System.Collections.Generic.Dictionary<string, string> (2);
		dict.Add("mission_id", progress.id);
		dict.Add("mission_type", QuestType(progress));
		TrackingClient.trackCustomEvent(eventName, dict);
	}
	
	public void Claim()
	{
		var progress = playerProfileData.quests[(int)currentQuest];
		var now = CurrentServerTime.Instance.now();
		TrackClaim(progress);
		
		Lanes.ClientSession.instance.Send("QuestsClaim", (int)currentQuest);
		Model.Quests.Claim(playerProfileData, Content.Parser, (int)currentQuest, Common.StringDate.String(now));
		// Reads progress after the model Claim has run on it; stages flagged completed play their
		// reward animation.
		for (int i = 0; i < progress.stages.Count; i++)
		{
			if (progress.stages[i].completed)
			{
				var taskCtrl = GetStageController(i);
				if (taskCtrl && taskCtrl.reward)
				taskCtrl.reward.Claim();
			}
		}
		
		if (claimingAutoSkips && Model.Quests.CanGetNext(playerProfileData, Content.Parser, (int)currentQuest, now))
		{
			TrackSkip(progress);
			Model.Quests.GetNext(playerProfileData, Content.Parser, (int)currentQuest, Common.StringDate.String(now));
			Lanes.ClientSession.instance.Send("QuestsGetNext", (int)currentQuest);
			if (playOnClaimSkip)

			{
				playOnClaimSkip.enabled = true;
				playOnClaimSkip.Play(true);
			}
		}
		else if (playOnClaimNoSkip)
		{
			playOnClaimNoSkip.enabled = true;
			playOnClaimNoSkip.Play(true);
		}
		UpdateData();
		ReloadDataFromServer((int)currentQuest);
	}
	
	void TrackClaim(ServiceMessages.QuestProgress progress)
	{
		var allCompleted = true;
		foreach (var stage in progress.stages)
			allCompleted &= stage.completed;
		
		var completeQuest = Lanes.Content.Quests[progress.id];
		
		var timeToComplete = QuestUtils.GetRemainingTime(completeQuest.timePass, progress.timestamp, CurrentServerTime.Instance.now());
		var eventName = "claim_mission";
		var dict = new System.Collections.Generic.Dictionary<string, string>(5);
		dict.Add("mission_id", completeQuest.id);
		dict.Add("mission_type", QuestType(progress));
		dict.Add("mission_timer", ((int)timeToComplete.TotalSeconds).ToString());
		dict.Add("user_level", Profile.GetLevel(playerProfileData, Content.Parser).ToString());
		TrackingClient.trackCustomEvent(eventName, dict);
		
		// The id lists each completed stage index after the mission id, e.g. stages 0 and 2 give
		// id + "_02", with their rewards summed.
		var rewardForTracking = new ServiceMessages.Bundle { id = completeQuest.id + "_" };
		for (int i = 0; i < progress.stages.Count; i++)
		{
			if (progress.stages.Count > i && progress.stages[i].completed)
			{
				rewardForTracking.id += i;
				ServiceUtils.AddAssign(rewardForTracking, completeQuest.stages[i].reward);
			}
		}
		TrackingClient.trackReward(rewardForTracking, "quest_claim", completeQuest.id);
	}
	
	/// <summary>
	/// Reports the mission's timeNext value as its type.
	/// </summary>
	static string QuestType(ServiceMessages.QuestProgress progress)
	{
		return Lanes.Content.Quests[progress.id].timeNext.ToString();
	}
	
	public void OnNotAffordableSkip()
	{
		Messenger.Broadcast(MessengerEventsEnum.SHOW_POPUP_NO_GEMS);
	}
}
