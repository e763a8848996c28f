using System;
using UnityEngine;

/// <summary>
/// The id this device logs in with: made once, then kept in the player preferences.
/// </summary>
public static class AndroidDeviceId
{
	private const string KEY = "device_unique_identifier";

	public static string generateDeviceUniqueIdentifier()
	{
		string id = PlayerPrefs.GetString(KEY, string.Empty);
		if (string.IsNullOrEmpty(id))
		{
			id = Guid.NewGuid().ToString("N");
			PlayerPrefs.SetString(KEY, id);
			PlayerPrefs.Save();
		}
		return id;
	}
}
