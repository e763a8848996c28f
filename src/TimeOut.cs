using UnityEngine;

/// <summary>
/// Watches one step of a battle server connection: Begin starts the clock and End stops it. If timeoutSeconds
/// pass first, the step is reported failed with the game_timeout error.
/// </summary>
public class TimeOut : MonoBehaviour
{
	public int timeoutSeconds = 10;

	public void Begin()
	{
		CancelInvoke("Expire");
		Invoke("Expire", timeoutSeconds);
	}

	public void End()
	{
		CancelInvoke("Expire");
	}

	void Expire()
	{
		ConnectionError.lastError = ConnectionError.ERROR_GAME_TIMEOUT;
		Messenger<string>.Broadcast(MessengerEventsEnum.GAME_ON_ERROR, "Timeout after " + timeoutSeconds + " seconds");
	}
}
