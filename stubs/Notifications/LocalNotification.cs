// Stand-in for the device's local notification service (the Android/iOS local notification plugin):
// nothing is shown; what is scheduled and cancelled is recorded for the host.
using System;
using System.Collections.Generic;

public static class LocalNotification
{
    public class Notification
    {
        public int id;
        public TimeSpan delay;
        public string title;
        public string message;
    }

    /// <summary>The pending notifications by id; a new one with the same id replaces the old.</summary>
    public static readonly Dictionary<int, Notification> Scheduled = new Dictionary<int, Notification>();

    /// <summary>The ids cancelled, in order.</summary>
    public static readonly List<int> Cancelled = new List<int>();

    public static void SendNotification(int id, TimeSpan delay, string title, string message)
    {
        Scheduled[id] = new Notification { id = id, delay = delay, title = title, message = message };
    }

    public static void CancelNotification(int id)
    {
        Scheduled.Remove(id);
        Cancelled.Add(id);
    }
}
