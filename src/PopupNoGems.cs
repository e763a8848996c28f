using UnityEngine;

/// <summary>
/// Tells the player the gems are too few (SHOW_POPUP_NO_GEMS, from a hero speed-up or a paid mission skip): shows its
/// popup. Registered in Awake, so the message arrives while the popup is hidden.
/// </summary>
public class PopupNoGems : MonoBehaviour
{
	public Popup popup;

	void Awake()
	{
		Messenger.AddListener(MessengerEventsEnum.SHOW_POPUP_NO_GEMS, Show);
	}

	void OnDestroy()
	{
		Messenger.RemoveListener(MessengerEventsEnum.SHOW_POPUP_NO_GEMS, Show);
	}

	void Show()
	{
		popup.gameObject.SetActive(true);
	}
}
