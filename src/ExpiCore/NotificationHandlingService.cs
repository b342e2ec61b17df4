/*
 * Collects error and information messages in two lists on one shared instance. Each Add call
 * stores an item stamped with local time and then raises onNotification through EventManager,
 * passing the exception itself for errors and the text for information, so listeners can tell the
 * two apart by the argument's type.
 */
using System;
using System.Collections.Generic;

namespace ExpiCore
{
    /// <summary>
    /// Keeps the errors and the information messages of the program; each new item raises
    /// "onNotification" with the exception or the text.
    /// </summary>
    public sealed class NotificationHandlingService
    {
        public static NotificationHandlingService Instance { get; } = new NotificationHandlingService();

        public List<INotificationItem> Errors { get; } = new List<INotificationItem>();
        public List<INotificationItem> Notifications { get; } = new List<INotificationItem>();

        public void AddError(Exception exception)
        {
            // Only the exception's message is stored.
            Errors.Add(new NotificationItem(exception.Message));
            EventManager.Instance.TriggerEvent("onNotification", exception);
        }

        public void AddNotification(string notification)
        {
            Notifications.Add(new NotificationItem(notification));
            EventManager.Instance.TriggerEvent("onNotification", notification);
        }

        private sealed class NotificationItem : INotificationItem
        {
            public NotificationItem(string text)
            {
                Time = DateTime.Now;
                Text = text;
            }

            public DateTime Time { get; }
            public string Text { get; }
        }
    }
}
