// Stands in for the LocalNotification plug-in (the device's local push notifications), as
// src/LocalPushManager.cs calls it. Nothing is shown: when each id is due, and how often it
// repeats, is kept in a list, one entry per id, until it is cancelled. The texts and icons are
// for the device to show, so they are not kept.
using System.Collections.Generic;

public static class LocalNotification
{
	public class Scheduled
	{
		public int Id;
		public long DelaySeconds;
		public long RepeatSeconds;
	}

	public static readonly List<Scheduled> Notifications = new List<Scheduled>();

	public static void SendNotification(int id, long delaySeconds, string title, string message, string bigIcon, string smallIcon)
	{
		SendRepeatingNotification(id, delaySeconds, 0, title, message, bigIcon, smallIcon);
	}

	/// <summary>
	/// A notification sent again under the same id replaces the one scheduled before.
	/// </summary>
	public static void SendRepeatingNotification(int id, long delaySeconds, long repeatSeconds, string title, string message, string bigIcon, string smallIcon)
	{
		CancelNotification(id);
		Notifications.Add(new Scheduled
		{
			Id = id,
			DelaySeconds = delaySeconds,
			RepeatSeconds = repeatSeconds
		});
	}

	public static void CancelNotification(int id)
	{
		Notifications.RemoveAll(n => n.Id == id);
	}

	public static void CancelAllNotifications()
	{
		Notifications.Clear();
	}
}
