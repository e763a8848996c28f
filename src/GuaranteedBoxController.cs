/*
 * Once the client session is connected and the player profile has loaded, reads the active flag
 * and timer of the first guaranteed shop item. If the profile's guaranteed box has id 0 or its
 * timer has run out, ChangeGuaranteedBox sends GachaGuaranteed and ProfileRequest, but only while
 * that item is active. A CHANGE_GUARANTEED_BOX message triggers the same request at any time.
 */
using System;
using UnityEngine;
using System.Collections;
using Lanes;

public class GuaranteedBoxController : MonoBehaviour
{
	bool isActive;
	int timer;

	private IEnumerator Start ()
	{
		while (!ClientSession.IsConnected)
		{
			yield return null;
		}

		isActive = false;

		StartCoroutine(checkGuaranteedBox());
	}

	private IEnumerator checkGuaranteedBox ()
	{
		while (PlayerProfile.Instance == null || PlayerProfile.Instance.data == null)
		{
			yield return null;
		}
		foreach (var item in Content.Shop)
		{
			if (item.Value.type == ShopItem.Type.guaranteed)
			{
				isActive = item.Value.isActive;
				timer = item.Value.timer;
				break;
			}
		}
		if (PlayerProfile.Instance.data.guaranteed_box != null)
		{
			if (PlayerProfile.Instance.data.guaranteed_box.id == 0)
			{
				ChangeGuaranteedBox();
				yield break;
			}

			DateTime started = PlayerProfile.Instance.data.guaranteed_box.started;
			// timer is in seconds; with timer 3600 and started at 10:00, the box is replaced only
			// after 11:00 server time.
			duration = new TimeSpan(0, 0, timer);
			if (started + duration < CurrentServerTime.Instance.now())
			{
				ChangeGuaranteedBox();
			}
		}
	}	

	private void ChangeGuaranteedBox()
	{
		if (!isActive)
		{
			return;
		}
		ClientSession.instance.Send("GachaGuaranteed");
		ClientSession.instance.Send("ProfileRequest");
	}

	TimeSpan duration;
	private void Awake()
	{
		Messenger.AddListener(MessengerEventsEnum.CHANGE_GUARANTEED_BOX, ChangeGuaranteedBox);
	}

	private void OnDestroy()
	{
		Messenger.RemoveListener(MessengerEventsEnum.CHANGE_GUARANTEED_BOX, ChangeGuaranteedBox);
	}
}
