// Stand-in for UnityEngine.Events (Unity engine): UnityAction delegates and UnityEvent with 0, 1 and 2 arguments;
// listeners added at run time are called in order on Invoke.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] private readonly List<Delegate> _listeners = new List<Delegate>();

        public void RemoveAllListeners()
        {
            _listeners.Clear();
        }

        protected void AddDelegate(Delegate listener)
        {
            if (listener != null)
            {
                _listeners.Add(listener);
            }
        }

        /// <summary>
        /// Only the last matching listener is removed here, unlike Unity, which removes every
        /// matching one.
        /// </summary>
        protected void RemoveDelegate(Delegate listener)
        {
            int index = _listeners.LastIndexOf(listener);
            if (index >= 0)
            {
                _listeners.RemoveAt(index);
            }
        }

        protected void InvokeAll(Action<Delegate> call)
        {
            foreach (var listener in _listeners.ToArray())
            {
                try
                {
                    call(listener);
                }
                catch (Exception e)
                {
                    Engine.Report(e);
                }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddDelegate(call);

        public void RemoveListener(UnityAction call) => RemoveDelegate(call);

        public void Invoke() => InvokeAll(d => ((UnityAction)d)());
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddDelegate(call);

        public void RemoveListener(UnityAction<T0> call) => RemoveDelegate(call);

        public void Invoke(T0 arg0) => InvokeAll(d => ((UnityAction<T0>)d)(arg0));
    }

    /// <summary>
    /// This stub has no AddListener or RemoveListener, unlike Unity, so Invoke reaches no
    /// listeners.
    /// </summary>
    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void Invoke(T0 arg0, T1 arg1) => InvokeAll(d => ((UnityAction<T0, T1>)d)(arg0, arg1));
    }
}
