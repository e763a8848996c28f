using System;
using System.Collections.Generic;

/// <summary>
/// The device's local notifications: one pending notification per kind, shown at its time (a new schedule of a kind
/// replaces the pending one).
/// </summary>
public static class NotificationClient
{
	public enum NotificationID
	{
		NewMissionReady
	}

	static readonly Dictionary<NotificationID, DateTime> pending = new Dictionary<NotificationID, DateTime>();

	public static void ScheduleNotification(NotificationID id, TimeSpan delay)
	{
		pending[id] = DateTime.Now + delay;
	}
}
