/*
 * Schedules and cancels local device notifications keyed by integer IDs. NotificationMessage turns
 * a target time into a delay in seconds from TGUtil.CurTime and sends either a one-shot,
 * daily-repeating or weekly-repeating notification, while the cleanup methods cancel by ID or all
 * at once.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;

public class LocalPushManager : MonoBehaviour
{
    /// <summary>
    /// IDs are grouped in blocks by feature, and unassigned members count up by one, so
    /// RegisterPushBPRemainTime is 10000001.
    /// </summary>
    public enum LocalPushID
    {
        RegisterPushAPRemainTime = 10000000,
        RegisterPushBPRemainTime,
        RegisterPushHolyTownBDUpgrade = 20000000,
        RegisterPushHolyTownBDConstruct,
        RegisterPushHolyTownMining,
        RegisterPushHolyTownHolyTower,
        RegisterPushHolyTownTraining,
        RegisterPushHolyTownForge,
        RegisterPushHolyTownGacha,
        RegisterPushRaidSchedule = 30000000,
    }

    public static void NotificationMessage(int ID, string title, string message, DateTime newDate, bool isRepeatDay = false, bool isRepeatWeek = false, string smallIcon = "app_icon_common")
    {
        // Past or current times are dropped, so the delay passed on is always positive.
        if (newDate <= TGUtil.CurTime()) return;

        TimeSpan time = newDate - TGUtil.CurTime();
        if ((newDate > TGUtil.CurTime()) && !isRepeatDay && !isRepeatWeek)
        {
            string icon = smallIcon;
            // The cast truncates fractional seconds, so 90.7 seconds ahead becomes 90.
            LocalNotification.SendNotification(ID, (long)time.TotalSeconds, title, message, "app_icon", icon);
        }
        else if (isRepeatDay)
        {
            string icon = smallIcon;
            // The interval is 86400 seconds; a target 90 minutes ahead fires after 5400 seconds,
            // then daily.
            LocalNotification.SendRepeatingNotification(ID, (long)time.TotalSeconds, 60 * 60 * 24, title, message, "app_icon", icon);
        }
        else if (isRepeatWeek)
        {
            string icon = smallIcon;
            LocalNotification.SendRepeatingNotification(ID, (long)time.TotalSeconds, 60 * 60 * 24 * 7, title, message, "app_icon", icon);
        }
    }

    void Awake()
    {
    }
    void OnApplicationPause(bool paused)
    {
        if (paused)
        {
        }
    }

    /// <summary>
    /// Without an argument this cancels ID 0.
    /// </summary>
    public static void CleanNotification(int ID = 0)
    {
        LocalNotification.CancelNotification(ID);
    }

    public static void CleanAllLocalNotifications()
    {
        LocalNotification.CancelAllNotifications();
    }
}
