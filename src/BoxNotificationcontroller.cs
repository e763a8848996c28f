/*
 * Shows how many gacha boxes the profile held when enabled. Each finished tween adds one to the
 * displayed count and broadcasts a counter-update event.
 */
using UnityEngine;

public class BoxNotificationcontroller : MonoBehaviour {

	public UILabel notification;
	int gachasinbox;

	void OnEnable()
	{
		gachasinbox = PlayerProfile.Instance.data.gachas.Count;
		notification.text = gachasinbox.ToString();
	}

	public void OnTweensFinished()
	{
		gachasinbox++;
		notification.text = gachasinbox.ToString() ;
		Messenger.Broadcast(MessengerEventsEnum.GATCHA_BOX_UPDATE_COUNTER);
	}
}
