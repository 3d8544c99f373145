// Stand-in for MoreMountains.Tools.MMTouchButton (MoreMountains Tools): an on-screen button that raises
// ButtonPressedFirstTime when touched, ButtonPressed each frame while held and ButtonReleased when let go. The host
// or a test presses it with PointerDown / PointerUp; nothing is drawn.
using UnityEngine;
using UnityEngine.Events;

namespace MoreMountains.Tools
{
    public class MMTouchButton : MonoBehaviour
    {
        public enum ButtonStates { Off, ButtonDown, ButtonPressed, ButtonUp, Disabled }

        [Tooltip("raised when the button is first pressed")]
        public UnityEvent ButtonPressedFirstTime = new UnityEvent();
        [Tooltip("raised when the button is released")]
        public UnityEvent ButtonReleased = new UnityEvent();
        [Tooltip("raised every frame while the button is held")]
        public UnityEvent ButtonPressed = new UnityEvent();

        public ButtonStates CurrentState { get; protected set; } = ButtonStates.Off;

        /// <summary>The button is touched.</summary>
        public virtual void PointerDown()
        {
            if (CurrentState != ButtonStates.Off && CurrentState != ButtonStates.ButtonUp)
            {
                return;
            }
            CurrentState = ButtonStates.ButtonDown;
            ButtonPressedFirstTime?.Invoke();
        }

        /// <summary>The button is let go.</summary>
        public virtual void PointerUp()
        {
            if (CurrentState != ButtonStates.ButtonDown && CurrentState != ButtonStates.ButtonPressed)
            {
                return;
            }
            CurrentState = ButtonStates.ButtonUp;
            ButtonReleased?.Invoke();
        }

        protected virtual void Update()
        {
            if (CurrentState == ButtonStates.ButtonPressed)
            {
                ButtonPressed?.Invoke();
            }
        }

        protected virtual void LateUpdate()
        {
            if (CurrentState == ButtonStates.ButtonUp)
            {
                CurrentState = ButtonStates.Off;
            }
            if (CurrentState == ButtonStates.ButtonDown)
            {
                CurrentState = ButtonStates.ButtonPressed;
            }
        }
    }
}
