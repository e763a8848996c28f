/*
 * Once Content and the profile are available, decides whether the sponsored team is active. If the
 * feature is off or the player has under 4 battles, it asks the server to restore. If the
 * sponsored team is empty or expired, it resets it locally, requests a new one and reloads the
 * profile. Otherwise it checks again every second.
 */
using System.Collections;
using Common;
using ExitGames.Client.Photon;
using InGame.Utils;
using Lanes;
using ServiceMessages;

using UnityEngine;
using System;

public class SponsoredCheck : MonoBehaviour
{

    public SponsoredCheck()
    {
    }

	void OnEnable()
	{
		StartCoroutine(CheckSponsored());
	}

	IEnumerator CheckSponsored()
	{
		while (!Content.Downloaded)
			yield return null;
		
		while(PlayerProfile.Instance.data == null)
			yield return null;
		
		if(Content.Globals.GetInt("SPONSORED_FEATURE") == 0 || PlayerProfile.Instance.data.numBattles < 4)
		{
			Debug.Log("Check Sponsored deactivated!");
			// We reset only the settings local to the server
			ClientSession.instance.Send("SponsoredRestore");
		}
		else
		{
			int timer = Content.Globals.GetInt("SPONSORED_DURATION");
			DateTime start = PlayerProfile.Instance.data.sponsored.started;
			// SPONSORED_DURATION is read as seconds; for example, 3600 with a start of 10:00
			// expires after 11:00 server time.
			TimeSpan duration = new TimeSpan(0, 0, timer);

			if (PlayerProfile.Instance.data.sponsored.units.Count == 0 || (start + duration) < CurrentServerTime.Instance.now())
			{
				Debug.Log ("Check Sponsored hard reset team");
				Model.Sponsored.SpnosoredHardReset(PlayerProfile.Instance.data);
				ClientSession.instance.Send("GetNewSponsored");
				// The handler is subscribed before ProfileRequest is sent, so it is in place for
				// the answer.
				ClientSession.instance.OnMessage += ProfileLoaded;
				ClientSession.instance.Send("ProfileRequest");
			}
			else
			{
				yield return new WaitForSeconds(1.0f);
				// The recheck runs as a new coroutine, which re-waits the loading loops and then
				// re-evaluates.
				StartCoroutine(CheckSponsored());
			}
		}
	}

	void ProfileLoaded(Message m)
	{
		if(m.Type == "ProfileLoaded")
		{
			// The handler removes itself on the first ProfileLoaded, so the broadcast runs once
			// per request.
			ClientSession.instance.OnMessage -= this.ProfileLoaded;
			Messenger.Broadcast(MessengerEventsEnum.CHANGE_SPONSORED_UNIT);
		}
	}
}
