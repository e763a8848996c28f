/*
 * Shows one of three panels inside a single popup (waiting, success or failure) in response to
 * SHOW_IAP_POPUP broadcasts, and hides the popup on HIDE_IAP_POPUP; IAPManager sends both during a
 * purchase.
 */
using UnityEngine;

public class IAPpopups : MonoBehaviour {
	public GameObject popup;
	private GameObject waiting;
	private GameObject succed;
	private GameObject fail;

	UILabel label_error;

	public enum states
	{
		WAITING,
		SUCCED,
		FAIL
	}

	private void Awake()
	{
		// Child names must match the prefab exactly, including the capitalized Fail.
		waiting = popup.transform.FindChild("in progress").gameObject;
		succed = popup.transform.FindChild("succed").gameObject;
		fail = popup.transform.FindChild("Fail").gameObject;
		label_error = popup.transform.FindChild("Fail/label_error").GetComponent<UILabel>();
		Messenger<states, string>.AddListener(MessengerEventsEnum.SHOW_IAP_POPUP, ShowPopUp);
		Messenger.AddListener(MessengerEventsEnum.HIDE_IAP_POPUP, HidePopUp);
	}

	private void OnDestroy()
	{
		Messenger<states, string>.RemoveListener(MessengerEventsEnum.SHOW_IAP_POPUP, ShowPopUp);
		Messenger.RemoveListener(MessengerEventsEnum.HIDE_IAP_POPUP, HidePopUp);
	}

	public void ShowPopUp(states state, string error)
	{
		popup.SetActive(true);
		// Exactly one panel is left active; the error text is updated only for FAIL, so older text
		// stays until the next failure.
		waiting.SetActive(state == states.WAITING);
		succed.SetActive(state == states.SUCCED);
		fail.SetActive(state == states.FAIL);
		if (state == states.FAIL)
		{
			label_error.text = error;
		}
	}

	public void HidePopUp()
	{
		popup.SetActive(false);
	}

}
