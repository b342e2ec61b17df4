using System;
using System.Collections.Generic;

namespace ExpiCore
{
    /// <summary>
    /// Named events with one argument, usable from any thread. StopListening removes what the
    /// owner of the given delegate (its Target) registered under that name, so a caller can pass a
    /// new lambda of the same owner.
    /// </summary>
    public sealed class EventManager
    {
        private readonly Dictionary<string, List<Action<object>>> _listeners = new Dictionary<string, List<Action<object>>>();

        public static EventManager Instance { get; } = new EventManager();

        public void StartListening(string eventName, Action<object> listener)
        {
            lock (_listeners)
            {
                if (!_listeners.TryGetValue(eventName, out var list))
                {
                    _listeners[eventName] = list = new List<Action<object>>();
                }
                list.Add(listener);
            }
        }

        public void StopListening(string eventName, Action<object> listener)
        {
            lock (_listeners)
            {
                if (_listeners.TryGetValue(eventName, out var list))
                {
                    list.RemoveAll(r => r.Target == listener.Target);
                }
            }
        }

        public void TriggerEvent(string eventName, object param = null)
        {
            Action<object>[] listeners;
            lock (_listeners)
            {
                if (!_listeners.TryGetValue(eventName, out var list))
                    return;
                listeners = list.ToArray();
            }
            foreach (var listener in listeners)
            {
                listener(param);
            }
        }
    }
}
