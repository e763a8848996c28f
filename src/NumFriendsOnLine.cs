/*
 * Shows the number of friends online in the label on this object. It reads 0 until the friends
 * list has loaded, and refreshes on FRIENDS_REFRESH and OnlineChanged.
 */
using UnityEngine;

public class NumFriendsOnLine : MonoBehaviour {
	
	UILabel label;

	void Start()
	{
		label = GetComponent<UILabel>();
		UpdateValue();

		Messenger.AddListener (MessengerEventsEnum.FRIENDS_REFRESH, UpdateValue);
		FriendsManager.Instance.OnlineChanged += UpdateValue;
	}

	void OnDestroy () {
		Messenger.RemoveListener(MessengerEventsEnum.FRIENDS_REFRESH, UpdateValue);
		FriendsManager.Instance.OnlineChanged -= UpdateValue;
	}

	void UpdateValue () {
		int friendsOnline = 0;
		if ( FriendsManager.Instance.FriendsLoaded )
		{
			friendsOnline = FriendsManager.Instance.FriendsOnline;
		}
		label.text = friendsOnline.ToString();
	}
}
