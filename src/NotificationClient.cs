using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Local notifications the device shows when the game is away: one per id, due after a delay; a new
/// schedule for an id replaces the one it had.
/// </summary>
public static class NotificationClient
{
	public enum NotificationID
	{
		HeroLevelUp,
		NewMissionReady
	}

	static readonly Dictionary<NotificationID, DateTime> scheduled = new Dictionary<NotificationID, DateTime>();

	public static void ScheduleNotification(NotificationID id, TimeSpan delay)
	{
		scheduled[id] = DateTime.UtcNow + delay;
		Debug.Log("Notification " + id + " scheduled at " + scheduled[id]);
	}

	public static void CancelNotification(NotificationID id)
	{
		scheduled.Remove(id);
	}
}
