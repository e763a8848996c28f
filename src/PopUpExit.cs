/*
 * Shows the first child as an exit prompt when the back button message arrives; accepting hides it
 * and quits the application.
 */
using UnityEngine;

public class PopUpExit : MonoBehaviour
{
	private GameObject content;

	private void Awake ()
	{
		content = this.transform.GetChild (0).gameObject;
		Messenger.AddListener(MessengerEventsEnum.BACK_BUTTON_CLICKED, BackButtonClicked);
	}

	private void OnDestroy()
	{
		Messenger.RemoveListener(MessengerEventsEnum.BACK_BUTTON_CLICKED, BackButtonClicked);
	}

	private void BackButtonClicked()
	{
		content.SetActive(true);
	}

	public void OnButtonAcceptPressed()
	{
		content.SetActive (false);
		Application.Quit ();
	}
}
