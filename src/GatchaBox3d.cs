using UnityEngine;

/// <summary>
/// The gatcha panel's 3d box, whose Animator is the panel's gatcha3d: the event at the end of its opening animation
/// tells the panel that the box is open, so the rewards can show.
/// </summary>
public class GatchaBox3d : MonoBehaviour
{
	public void OnBoxOpened()
	{
		Messenger.Broadcast(MessengerEventsEnum.GATCHA_BOX_READY);
	}
}
