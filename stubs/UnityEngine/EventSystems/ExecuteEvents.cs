// Stand-in for UnityEngine.EventSystems.ExecuteEvents (Unity UI): sends an event to the handler components of an object
// (enabled ones on an active object), or to the first object up the hierarchy that handles it.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        /// <summary>Calls the function on every handler of type T on the object; true if there was one.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            var handlers = GetHandlers<T>(target);
            foreach (var handler in handlers)
            {
                try
                {
                    functor(handler, eventData);
                }
                catch (Exception e)
                {
                    Engine.Report(e);
                }
            }
            return handlers.Count > 0;
        }

        /// <summary>Sends the event to the object or its nearest parent that handles it; returns that object or null.</summary>
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            var handlerObject = GetEventHandler<T>(root);
            if (handlerObject != null)
            {
                Execute(handlerObject, eventData, callbackFunction);
            }
            return handlerObject;
        }

        public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler
        {
            return GetHandlers<T>(go).Count > 0;
        }

        /// <summary>The object itself or its nearest parent with a handler of type T.</summary>
        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            if (root == null)
            {
                return null;
            }
            for (var t = root.transform; t != null; t = t.parent)
            {
                if (CanHandleEvent<T>(t.gameObject))
                {
                    return t.gameObject;
                }
            }
            return null;
        }

        private static List<T> GetHandlers<T>(GameObject go) where T : IEventSystemHandler
        {
            var result = new List<T>();
            if (go == null || !go.activeInHierarchy)
            {
                return result;
            }
            foreach (var component in go.GetComponents<Component>())
            {
                if (component is T handler && (!(component is Behaviour behaviour) || behaviour.isActiveAndEnabled))
                {
                    result.Add(handler);
                }
            }
            return result;
        }
    }
}
