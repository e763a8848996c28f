using UnityEngine;
using System.Collections;
using InGame.Utils;
using ServiceMessages;
using Lanes;
using System;

public class SponsoredPopUp : MonoBehaviour {	

	public GameObject popUp;
	public UI2DSprite sprite_avatar;
	public UILabel levelValue;
	public UILabel timeValue;
	public GameObject buttonViewAd;
	public UILabel labelMessage;
	public UILabel labelTimer;

	private PlayerProfile playerProfile;
	private String heroName;
	private CurrentServerTime serverTime;

	void Awake() {
		playerProfile = PlayerProfile.Instance;	
		serverTime = CurrentServerTime.Instance;
		popUp.SetActive(false);
	}

	void OnEnable(){
		Messenger<string>.AddListener(MessengerEventsEnum.SHOW_SPONSORED_POPUP, ShowPopUp );
		Messenger.AddListener(MessengerEventsEnum.VIDEO_AD_WATCHED, VideoAdFinished );
		Messenger.AddListener(MessengerEventsEnum.SERVER_ANSWER_TIME_OUT, ServerAnswerTimeOut );
		setupSponsoredFeature();
	}

	void OnDisable() {
		Messenger<string>.RemoveListener(MessengerEventsEnum.SHOW_SPONSORED_POPUP, ShowPopUp );
		Messenger.RemoveListener(MessengerEventsEnum.VIDEO_AD_WATCHED, VideoAdFinished );
		Messenger.RemoveListener(MessengerEventsEnum.SERVER_ANSWER_TIME_OUT, ServerAnswerTimeOut );
	}

	IEnumerator UpdateTimer() {
		yield return new WaitForSeconds(0.5f);
		int timer = Lanes.Content.Globals.GetInt("SPONSORED_DURATION");
		double elapsedTime = timer - (serverTime.now() - playerProfile.data.sponsored.started).TotalSeconds;	
		labelTimer.text = DateTimeTools.countDownDHMS(elapsedTime);
		if (elapsedTime > 0) {
			StartCoroutine(UpdateTimer ());
		}
		else {
			popUp.SetActive(false);
			Model.Sponsored.SpnosoredHardReset(PlayerProfile.Instance.data);
			ClientSession.instance.Send ("GetNewSponsored");
			ClientSession.instance.OnMessage += ProfileLoaded;
			ClientSession.instance.Send ("ProfileRequest");			
		}
	}

	void ProfileLoaded(Message m) {
		if (m.Type == "ProfileLoaded") {
			ClientSession.instance.OnMessage -= ProfileLoaded;
			Messenger.Broadcast(MessengerEventsEnum.CHANGE_SPONSORED_UNIT);
			setupSponsoredFeature();
		}
	}

	void setupSponsoredFeature() {
		SetPopUpStatus();

		if(playerProfile.data.sponsored != null && 
		   Lanes.Content.Globals.GetInt("SPONSORED_FEATURE") == 1 && 
		   PlayerProfile.Instance.data.numBattles >= 4){
			StartCoroutine(UpdateTimer());
		}
	}

	void SetPopUpStatus() {		
		bool isAvailable = Model.Sponsored.isAvailable(playerProfile.data, Lanes.Content.Parser);
		labelMessage.text = LocUtils.Localize(isAvailable ? "TID_SPONSORED_CONFIRM_VIDEO" : "TID_SPONSORED_NO_VIDEO");
		buttonViewAd.GetComponent<UIButton>().isEnabled = isAvailable;
	}

	void ShowPopUp(string heroName){
		this.heroName = heroName;
		var unit = playerProfile.data.units.Find(o => { return o.name == heroName;});
		
		sprite_avatar.sprite2D = Lanes.UnitExtensions.GetAvatarS(unit, Lanes.Avatar.Button);
		int levelToShow = Model.Sponsored.GetLevel(playerProfile.data, heroName);
		levelValue.text = LocUtils.Localize("TID_LEVEL_CHAR") +" "+levelToShow.ToString();	
#if !UNITY_EDITOR
		if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
		{
			if (AdsController.instance != null)
			{
				buttonViewAd.SetActive(AdsController.instance.isAdvertAvailable());				
			}
		}
#endif				
		popUp.SetActive(true);
	}
	
	public void OnWatchVideoButtonClicked () {
#if !UNITY_EDITOR
		if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
		{
			if (AdsController.instance != null)
			{
				labelMessage.text = LocUtils.Localize("TID_SPONSORED_WAITING_SERVER");
				AdsController.instance.PlayAd(playerProfile.data.pub.id, heroName);
			}
		}
#endif
	}	

	void ServerAnswerTimeOut() {
		labelMessage.text = LocUtils.Localize("TID_SPONSORED_TIMEOUT");
	}

	void VideoAdFinished(){
		popUp.SetActive(false);
	}
}
