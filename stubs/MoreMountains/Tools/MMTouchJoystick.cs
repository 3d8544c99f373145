// Stand-in for MoreMountains.Tools.MMTouchJoystick (MoreMountains Tools): an on-screen joystick that reports its
// value and pointer down/up through UnityEvents. The host or a test moves it with SetJoystickValue / PointerDown /
// PointerUp; nothing is drawn.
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
        [Tooltip("the value of the joystick, sent every frame while it is held and whenever it changes")]
        public JoystickEvent JoystickValue = new JoystickEvent();
        [Tooltip("raised when the joystick is touched")]
        public UnityEvent OnPointerDownEvent = new UnityEvent();
        [Tooltip("raised when the joystick is released")]
        public UnityEvent OnPointerUpEvent = new UnityEvent();

        /// <summary>The current value, each axis in [-1, 1].</summary>
        public Vector2 RawValue { get; protected set; }

        protected bool _held;

        /// <summary>The joystick is touched.</summary>
        public virtual void PointerDown()
        {
            _held = true;
            OnPointerDownEvent?.Invoke();
        }

        /// <summary>Moves the joystick; the value is clamped to the unit circle.</summary>
        public virtual void SetJoystickValue(Vector2 value)
        {
            RawValue = Vector2.ClampMagnitude(value, 1f);
            JoystickValue?.Invoke(RawValue);
        }

        /// <summary>The joystick is released: it goes back to the centre.</summary>
        public virtual void PointerUp()
        {
            _held = false;
            RawValue = Vector2.zero;
            JoystickValue?.Invoke(RawValue);
            OnPointerUpEvent?.Invoke();
        }

        protected virtual void Update()
        {
            if (_held)
            {
                JoystickValue?.Invoke(RawValue);
            }
        }
    }
}
