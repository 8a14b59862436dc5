using System;
using UnityEngine;

/// <summary>
/// A reminder on the device: a local notification whose id is notificationTag's idx, showing
/// messageText.
/// </summary>
public class JEDeviceNotification : MonoBehaviour
{
	public JETag.JETagSimple notificationTag = new JETag.JETagSimple();
	public JELocalizeString messageText = new JELocalizeString();

	/// <summary>
	/// Schedules messageText in seconds. cancelPending first drops this notification's pending
	/// one (a device without ids would show both).
	/// </summary>
	public void SendNotification(int seconds, bool cancelPending)
	{
		if (cancelPending)
			Cancel();
		Send(notificationTag, string.Empty, messageText.GetText(), seconds);
	}

	public void Cancel()
	{
		LocalNotification.CancelNotification(notificationTag.idx);
	}

	/// <summary>Schedules a notification with the tag's idx as its id; an empty title shows the game's name.</summary>
	public static void Send(JETag.JETagSimple tag, string title, string message, int seconds)
	{
		LocalNotification.SendNotification(tag.idx, TimeSpan.FromSeconds(seconds), title, message);
	}
}
