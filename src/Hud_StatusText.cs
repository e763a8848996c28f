/*
 * Shows each GAME_STATUS_UPDATED text on this object's UILabel. It listens from Awake, so it can
 * catch messages before Start, and fetches the label on first use.
 */
using UnityEngine;

public class Hud_StatusText : MonoBehaviour
{
	UILabel label;
    void Awake()
	{
		Messenger<string>.AddListener(MessengerEventsEnum.GAME_STATUS_UPDATED, StatusUpdatedEventCallback);  
	}

	// use this for initialization
	void Start()
	{
	}

	void StatusUpdatedEventCallback(string newText)
	{
		if (label == null)
		{
			label = GetComponent<UILabel>();
		}

		label.text = newText;
	}

	void OnDestroy()
	{
		Messenger<string>.RemoveListener(MessengerEventsEnum.GAME_STATUS_UPDATED, StatusUpdatedEventCallback); 
	}
}
