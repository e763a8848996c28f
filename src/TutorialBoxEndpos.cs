using UnityEngine;

/// <summary>
/// Marks the gatcha panel's end position: a box dropped on the object that holds it starts unlocking, and a tap on it
/// while the rewards show goes on to the next one.
/// </summary>
public class TutorialBoxEndpos : MonoBehaviour
{
	void OnClick()
	{
		Messenger.Broadcast(MessengerEventsEnum.GATCHA_BOX_TAP);
	}
}
