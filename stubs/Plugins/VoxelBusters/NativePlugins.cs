// Stand-in for VoxelBusters Native Plugins (NPBinding and VoxelBusters.NativePlugins): local notifications kept in a list; sharing and game services are not available.
using System;
using System.Collections.Generic;
using VoxelBusters.NativePlugins;

public static class NPBinding
{
    public static readonly NotificationService NotificationService = new NotificationService();
    public static readonly Sharing Sharing = new Sharing();
    public static readonly UI UI = new UI();
    public static readonly GameServices GameServices = new GameServices();
}

namespace VoxelBusters.NativePlugins
{
    public enum eNotificationRepeatInterval { NONE, MINUTE, HOUR, DAY, WEEK, MONTH, YEAR }

    public class CrossPlatformNotification
    {
        public class iOSSpecificProperties
        {
            public bool HasAction;
            public string AlertAction;
        }

        public class AndroidSpecificProperties
        {
            public string ContentTitle;
        }

        public string AlertBody;
        public DateTime FireDate;
        public eNotificationRepeatInterval RepeatInterval;
        public IDictionary<string, string> UserInfo;
        public iOSSpecificProperties iOSProperties;
        public AndroidSpecificProperties AndroidProperties;
        public string ID { get; internal set; }
    }

    // Scheduled local notifications are kept here (no device to show them), readable through Scheduled.
    public class NotificationService
    {
        int nextId;
        public readonly List<CrossPlatformNotification> Scheduled = new List<CrossPlatformNotification>();

        public string ScheduleLocalNotification(CrossPlatformNotification notification)
        {
            notification.ID = (++nextId).ToString();
            Scheduled.Add(notification);
            return notification.ID;
        }

        public void CancelAllLocalNotification() { Scheduled.Clear(); }
    }

    public class ShareSheet
    {
        public string Text;
        public string URL;
        public bool ScreenShotAttached;
        public void AttachScreenShot() { ScreenShotAttached = true; }
    }

    public enum eShareResult { CLOSED }

    public class Sharing
    {
        // The last sheet shown (what the player would have shared).
        public ShareSheet Shown;

        // No share view on this device: the view ends closed at once.
        public void ShowView(ShareSheet sheet, Action<eShareResult> onCompletion)
        {
            Shown = sheet;
            if (onCompletion != null) onCompletion(eShareResult.CLOSED);
        }
    }

    public class UI
    {
        public void SetPopoverPointAtLastTouchPosition() { }
    }

    public class LocalUser
    {
        public bool IsAuthenticated { get { return false; } }
        public void Authenticate(Action<bool, string> onCompletion)
        {
            if (onCompletion != null) onCompletion(false, GameServices.NotAvailable);
        }
    }

    // No game service here: not available, nobody signed in, every request fails.
    public class GameServices
    {
        public const string NotAvailable = "Game services are not available";
        public readonly LocalUser LocalUser = new LocalUser();
        public bool IsAvailable() { return false; }

        public void ReportProgressWithGlobalID(string globalID, double progress, Action<bool, string> onCompletion)
        {
            if (onCompletion != null) onCompletion(false, NotAvailable);
        }

        public void ShowAchievementsUI(Action<string> onCompletion)
        {
            if (onCompletion != null) onCompletion(NotAvailable);
        }
    }
}

namespace VoxelBusters.Utility
{
    public static class StringExtensions
    {
        public static string GetPrintableString(this string s) { return s ?? "null"; }
    }
}
