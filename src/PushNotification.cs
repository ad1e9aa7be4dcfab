/*
 * Plain data for one local notification, with factories that build it from JSON: a list from an
 * array of objects, each with title, content and secondsToPush fields.
 */
using System.Collections.Generic;
using UnityEngine;

public class PushNotification {

    public string title;
    public string content;
    public long secondsToPush;

    public PushNotification() { }

    public PushNotification(string title, string content, long secondsToPush) {
        this.title = title;
        this.content = content;
        this.secondsToPush = secondsToPush;
    }

    public static List<PushNotification> CreatePushListFromJson(JSONObject json) {
        List<PushNotification> pushNotifications = new List<PushNotification>();

        for(int i = 0; i < json.Count; i++) {
            pushNotifications.Add(CreatePushFromJson(json[i]));
        }

        return pushNotifications;
    }

    public static PushNotification CreatePushFromJson(JSONObject json) {
        PushNotification push = new PushNotification();
        push.title = json["title"].ToStringUnquoted();
        push.content = json["content"].ToStringUnquoted();
        // A plain number such as 3600 parses directly, but a quoted value keeps its quotes through
        // ToString and makes long.Parse throw.
        push.secondsToPush = long.Parse(json["secondsToPush"].ToString());
        return push;
    }
}
