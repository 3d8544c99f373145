// Stand-in for MoreMountains.Tools.MMTouchJoystick (MoreMountains Tools): an on-screen joystick that reports its
// value and pointer down/up through UnityEvents; nothing is drawn.
using System;
using UnityEngine;
using UnityEngine.Events;

namespace MoreMountains.Tools
{
    [Serializable]
    public class JoystickEvent : UnityEvent<Vector2>
    {
    }

    public class MMTouchJoystick : MonoBehaviour
    {
        [Tooltip("the value of the joystick, sent while it is held")]
        public JoystickEvent JoystickValue = new JoystickEvent();
        [Tooltip("raised when the joystick is touched")]
        public UnityEvent OnPointerDownEvent = new UnityEvent();
        [Tooltip("raised when the joystick is released")]
        public UnityEvent OnPointerUpEvent = new UnityEvent();
    }
}
