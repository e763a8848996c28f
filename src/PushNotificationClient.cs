using UnityEngine;

/// <summary>
/// Push notifications: how the game was launched ("default", or the kind of notification opened).
/// </summary>
public class PushNotificationClient : MonoBehaviour
{
	public static PushNotificationClient Instance { get; private set; }

	public string LaunchType = "default";

	void Awake()
	{
		Instance = this;
	}
}
