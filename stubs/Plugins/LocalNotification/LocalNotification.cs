// Stand-in for the LocalNotification plugin (global class LocalNotification), as the game's scripts
// call it. No device notifications here: each scheduled notification is kept in memory (Scheduled)
// and printed as one Debug.Log line.
using System.Collections.Generic;
using UnityEngine;

public static class LocalNotification
{
    public enum NotificationExecuteMode { Inexact }

    public class Notification
    {
        public int Id;
        public long DelaySeconds;
        public string Title;
        public string Message;
    }

    static readonly List<Notification> scheduled = new List<Notification>();

    /// <summary>The notifications scheduled so far, in order.</summary>
    public static IList<Notification> Scheduled { get { return scheduled.AsReadOnly(); } }

    public static void SendNotification(int id, long delay, string title, string message, Color32 bgColor,
        bool sound, bool vibrate, bool lights, string bigIcon, NotificationExecuteMode executeMode)
    {
        scheduled.RemoveAll(n => n.Id == id);
        scheduled.Add(new Notification { Id = id, DelaySeconds = delay, Title = title, Message = message });
        Debug.Log("LocalNotification: #" + id + " in " + delay + " s: " + title + " - " + message);
    }
}
