// Stand-in for the Microsoft.AppCenter (Analytics, Crashes), OneSignal and Toasts.Forms.Plugin packages.
// AppCenter accepts and does nothing. OneSignal keeps the handlers the app gives, so the platform host can
// deliver a notification to them. Toasts are shown by the IToastNotificator that the host registers.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Com.OneSignal.Abstractions;

namespace Microsoft.AppCenter
{
    public enum LogLevel { Verbose, Debug, Info, Warn, Error, Assert, None }

    public static class AppCenter
    {
        public static LogLevel LogLevel { get; set; }

        /// <summary>
        /// Does nothing here, while the SDK starts the given services under the app secret.
        /// </summary>
        public static void Start(string appSecret, params Type[] services) { }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
        public static Task SetEnabledAsync(bool enabled) => Task.CompletedTask;

        public static void TrackEvent(string name, IDictionary<string, string> properties = null) { }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
    }
}

namespace Com.OneSignal.Abstractions
{
    public enum OSInFocusDisplayOption { None, InAppAlert, Notification }

    public class OSNotificationPayload
    {
        public string body;
        public Dictionary<string, object> additionalData;
    }

    public class OSNotification
    {
        public OSNotificationPayload payload;
    }

    public class OSNotificationOpenedResult
    {
        public OSNotification notification;
    }
}

namespace Com.OneSignal
{
    public class OneSignal
    {
        public static OneSignal Current { get; } = new OneSignal();

        public Action<OSNotificationOpenedResult> NotificationOpened { get; private set; }
        public Action<OSNotification> NotificationReceived { get; private set; }
        public Dictionary<string, string> Tags { get; } = new Dictionary<string, string>();

        public Builder StartInit(string appId) => new Builder(this);

        /// <summary>
        /// The tags are only kept in Tags here, while the SDK sends them to OneSignal.
        /// </summary>
        public void SendTags(Dictionary<string, string> tags)
        {
            foreach (var tag in tags)
                Tags[tag.Key] = tag.Value;
        }

        public class Builder
        {
            readonly OneSignal _owner;
            Action<OSNotificationOpenedResult> _opened;
            Action<OSNotification> _received;

            internal Builder(OneSignal owner)
            {
                _owner = owner;
            }

            public Builder HandleNotificationOpened(Action<OSNotificationOpenedResult> handler)
            {
                _opened = handler;
                return this;
            }

            public Builder HandleNotificationReceived(Action<OSNotification> handler)
            {
                _received = handler;
                return this;
            }

            /// <summary>
            /// The option is dropped here, while the SDK uses it to choose how notifications show
            /// while the app is open.
            /// </summary>
            public Builder InFocusDisplaying(OSInFocusDisplayOption option) => this;

            public void EndInit()
            {
                _owner.NotificationOpened = _opened;
                _owner.NotificationReceived = _received;
            }
        }
    }
}

namespace Toasts.Forms.Plugin.Abstractions
{
    public enum ToastNotificationType { Info, Success, Error, Warning }

    public interface IToastNotificator
    {
        Task<bool> Notify(ToastNotificationType type, string title, string description, TimeSpan duration, object context = null, bool clickable = true);
    }
}
