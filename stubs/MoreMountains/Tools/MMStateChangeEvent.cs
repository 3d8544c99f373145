// Stand-in for MoreMountains.Tools.MMStateChangeEvent<T> (MoreMountains Tools): the event a state machine raises
// when its state changes.
using System;
using UnityEngine;

namespace MoreMountains.Tools
{
    public struct MMStateChangeEvent<T> where T : struct, IComparable, IConvertible, IFormattable
    {
        public GameObject Target;
        public T NewState;

        public MMStateChangeEvent(MMStateMachine<T> stateMachine)
        {
            Target = stateMachine.Target;
            NewState = stateMachine.CurrentState;
        }
    }
}
