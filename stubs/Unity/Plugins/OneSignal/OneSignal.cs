// Stands in for the OneSignal push plug-in: the init chain keeps the opened-notification handler.
// There is no push service: the host's `push` command hands one over with OneSignal.OpenNotification, as the
// operator's push service would deliver it and the player open it (held until EndInit when it comes earlier).
using System.Collections.Generic;

public class OneSignal
{
    public enum LOG_LEVEL { NONE, FATAL, ERROR, WARN, INFO, DEBUG, VERBOSE }

    public delegate void NotificationOpened(OSNotificationOpenedResult result);

    private static NotificationOpened opened;
    private static bool initDone;
    private static readonly Queue<OSNotificationOpenedResult> pending = new Queue<OSNotificationOpenedResult>();

    public static UnityBuilder StartInit(string appID, string googleProjectNumber = null)
    {
        return new UnityBuilder();
    }

    public class UnityBuilder
    {
        private NotificationOpened notificationOpened;

        public UnityBuilder HandleNotificationOpened(NotificationOpened inNotificationOpenedDelegate)
        {
            notificationOpened = inNotificationOpenedDelegate;
            return this;
        }

        public void EndInit()
        {
            opened = notificationOpened;
            initDone = true;
            while (pending.Count > 0)
                Deliver(pending.Dequeue());
        }
    }

    /// <summary>Host hook: a push notification with this text and data (null: none), delivered and opened by the player.</summary>
    public static void OpenNotification(string body, Dictionary<string, object> additionalData)
    {
        var result = new OSNotificationOpenedResult
        {
            notification = new OSNotification { payload = new OSNotificationPayload { body = body, additionalData = additionalData } }
        };
        if (initDone)
            Deliver(result);
        else
            pending.Enqueue(result);
    }

    private static void Deliver(OSNotificationOpenedResult result)
    {
        if (opened != null)
            opened(result);
    }
}

public class OSNotificationOpenedResult
{
    public OSNotification notification;
}

public class OSNotification
{
    public OSNotificationPayload payload;
}

public class OSNotificationPayload
{
    public string body;
    public Dictionary<string, object> additionalData;
}
