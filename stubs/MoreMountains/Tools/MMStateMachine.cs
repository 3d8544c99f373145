// Stand-in for MoreMountains.Tools.MMStateMachine<T> (MoreMountains Tools): holds the current state of an enum and
// raises an MMStateChangeEvent<T> on each change when TriggerEvents is on.
using System;
using UnityEngine;

namespace MoreMountains.Tools
{
    public class MMStateMachine<T> where T : struct, IComparable, IConvertible, IFormattable
    {
        /// <summary>Whether changes raise MMStateChangeEvent&lt;T&gt;.</summary>
        public bool TriggerEvents;
        /// <summary>The object the machine belongs to (sent with the events).</summary>
        public GameObject Target;
        public T CurrentState { get; protected set; }

        public MMStateMachine(GameObject target, bool triggerEvents)
        {
            Target = target;
            TriggerEvents = triggerEvents;
        }

        /// <summary>Moves to the new state; nothing happens when it is the current one.</summary>
        public virtual void ChangeState(T newState)
        {
            if (newState.Equals(CurrentState))
            {
                return;
            }
            CurrentState = newState;
            if (TriggerEvents)
            {
                MMEventManager.TriggerEvent(new MMStateChangeEvent<T>(this));
            }
        }
    }
}
