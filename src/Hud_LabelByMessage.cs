/*
 * Writes each string broadcast under the inspector-chosen message into this object's UILabel,
 * listening from Awake until OnDestroy.
 */
using UnityEngine;

public class Hud_LabelByMessage : MonoBehaviour
{

	public MessengerEventsEnum message;

	private UILabel label;

	void Awake ()
	{
		Messenger<string>.AddListener (message, SetTextEventCallback);
        label = gameObject.GetComponent<UILabel>();
	}

	void OnDestroy ()
	{
		Messenger<string>.RemoveListener (message, SetTextEventCallback);
	}

	void SetTextEventCallback (string text)
	{
		label.text = text;
	}
}
