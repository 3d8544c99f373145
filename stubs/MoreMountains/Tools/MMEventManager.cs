// Stand-in for MoreMountains.Tools.MMEventManager (MoreMountains Tools): a static event bus that dispatches
// struct events by their type to the listeners registered for that type.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MoreMountains.Tools
{
    public static class MMEventManager
    {
        private static readonly Dictionary<Type, List<MMEventListenerBase>> _subscribersList = new Dictionary<Type, List<MMEventListenerBase>>();

        static MMEventManager()
        {
            Engine.Restarted += () => _subscribersList.Clear();
        }

        /// <summary>Registers a listener for events of type T (a listener is registered once per type).</summary>
        public static void AddListener<T>(MMEventListener<T> listener) where T : struct
        {
            Type eventType = typeof(T);
            if (!_subscribersList.TryGetValue(eventType, out List<MMEventListenerBase> listeners))
            {
                listeners = new List<MMEventListenerBase>();
                _subscribersList[eventType] = listeners;
            }
            if (!listeners.Contains(listener))
            {
                listeners.Add(listener);
            }
        }

        /// <summary>Removes a listener for events of type T; removing an unknown listener does nothing.</summary>
        public static void RemoveListener<T>(MMEventListener<T> listener) where T : struct
        {
            Type eventType = typeof(T);
            if (!_subscribersList.TryGetValue(eventType, out List<MMEventListenerBase> listeners))
            {
                return;
            }
            listeners.Remove(listener);
            if (listeners.Count == 0)
            {
                _subscribersList.Remove(eventType);
            }
        }

        /// <summary>Sends the event to every listener of its type. Listeners added or removed during the
        /// dispatch take effect for the next event; a listener removed during the dispatch is not called.</summary>
        public static void TriggerEvent<T>(T newEvent) where T : struct
        {
            if (!_subscribersList.TryGetValue(typeof(T), out List<MMEventListenerBase> listeners))
            {
                return;
            }
            MMEventListenerBase[] snapshot = listeners.ToArray();
            foreach (MMEventListenerBase listenerBase in snapshot)
            {
                if (!listeners.Contains(listenerBase))
                {
                    continue;
                }
                if (listenerBase is UnityEngine.Object unityObject && unityObject == null)
                {
                    // A destroyed component that never stopped listening is skipped (its object is gone).
                    continue;
                }
                if (listenerBase is MMEventListener<T> listener)
                {
                    listener.OnMMEvent(newEvent);
                }
            }
        }
    }
}
