using UnityEngine;

/// <summary>
/// The id this device logs in with: the engine's unique identifier of the device.
/// </summary>
public static class AndroidDeviceId
{
	public static string generateDeviceUniqueIdentifier()
	{
		return SystemInfo.deviceUniqueIdentifier;
	}
}
