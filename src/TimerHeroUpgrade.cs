/*
 * Counts down the player's current unit upgrade on this object's UILabel. It refreshes every 0.1
 * seconds until time runs out, then shows zero and broadcasts the upgrade-finished event. The
 * countdown starts only when an upgrade with a unit is present at enable.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using ServiceMessages;
using Model;

public class TimerHeroUpgrade : MonoBehaviour {

	public TimeSpan remainingTime;

	void OnEnable()
	{
		
		if(PlayerProfile.Instance.data.unit_upgrade!= null && PlayerProfile.Instance.data.unit_upgrade.unit != null)
		{
			StartCoroutine(UpdateRemainingTime(0.1f));
		}

	}

	IEnumerator UpdateRemainingTime(float delay) {

		if(PlayerProfile.Instance.data.unit_upgrade == null)
			yield break;

		remainingUpgradeTime();

		if (remainingTime.TotalSeconds > 0) 
		{
			gameObject.GetComponent<UILabel>().text = DateTimeTools.countDownDHMS(remainingTime);
			
			yield return new WaitForSeconds(delay);
			// Each tick starts a new coroutine instead of looping, so one chain runs per enable.
			StartCoroutine(UpdateRemainingTime(delay));
		} 
		else
		{
			gameObject.GetComponent<UILabel>().text = DateTimeTools.countDownDHMS(new TimeSpan(0, 0, 0, 0));
			
			Messenger.Broadcast(MessengerEventsEnum.TIMER_HERO_UPGRADE_FINISHED);
		}
		
	}



	void remainingUpgradeTime()
	{
		if(PlayerProfile.Instance.data.unit_upgrade == null)
			return;
		
		Upgrade upgrade = Model.Unit.FindUpgrade(PlayerProfile.Instance.data.unit_upgrade.unit, PlayerProfile.Instance.data, Lanes.Content.Parser);
		// upgrade.time is used as seconds.
		TimeSpan upgradeTimeSpan = new TimeSpan(0, 0, upgrade.time);
		DateTime hero_time_end = PlayerProfile.Instance.data.unit_upgrade.started + upgradeTimeSpan;
		// One second is added to the remaining time. For example, an upgrade ending at 10:00:00
		// with the server at 09:59:58.5 gives 1.5 + 1 = 2.5 seconds.
		remainingTime = (hero_time_end - CurrentServerTime.Instance.now()) + TimeSpan.FromSeconds(1);
	}


}
