// Stands in for the OneSignal push plug-in: the init chain keeps the opened-notification handler.
// No notification ever arrives by itself; a test or the host may call OneSignal.TestOpenNotification to deliver
// one as if the player had opened it (held until EndInit when it comes earlier).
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

    /// <summary>Test/host hook: a push notification with this text and data that the player opened.</summary>
    public static void TestOpenNotification(string body, Dictionary<string, object> additionalData)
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
