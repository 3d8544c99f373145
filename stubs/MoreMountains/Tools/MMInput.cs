// Stand-in for MoreMountains.Tools.MMInput (MoreMountains Tools): button states and the IMButton that tracks one
// input button through a state machine (down, pressed, up, off).
using UnityEngine;

namespace MoreMountains.Tools
{
    public static class MMInput
    {
        public enum ButtonStates { Off, ButtonDown, ButtonPressed, ButtonUp }

        /// <summary>One button: its state machine and the callbacks run on down, pressed and up.</summary>
        public class IMButton
        {
            public MMStateMachine<ButtonStates> State { get; protected set; }
            public string ButtonID;

            public delegate void ButtonDownMethodDelegate();
            public delegate void ButtonPressedMethodDelegate();
            public delegate void ButtonUpMethodDelegate();

            public ButtonDownMethodDelegate ButtonDownMethod;
            public ButtonPressedMethodDelegate ButtonPressedMethod;
            public ButtonUpMethodDelegate ButtonUpMethod;

            /// <summary>Time.unscaledTime of the last ButtonDown, and of the last ButtonUp.</summary>
            public float LastButtonDownAt { get; protected set; }
            public float LastButtonUpAt { get; protected set; }

            public IMButton(string playerID, string buttonID, ButtonDownMethodDelegate btnDown = null, ButtonPressedMethodDelegate btnPressed = null, ButtonUpMethodDelegate btnUp = null)
            {
                ButtonID = playerID + "_" + buttonID;
                ButtonDownMethod = btnDown;
                ButtonPressedMethod = btnPressed;
                ButtonUpMethod = btnUp;
                State = new MMStateMachine<ButtonStates>(null, false);
                State.ChangeState(ButtonStates.Off);
            }

            public virtual void TriggerButtonDown()
            {
                LastButtonDownAt = Time.unscaledTime;
                if (ButtonDownMethod == null)
                {
                    State.ChangeState(ButtonStates.ButtonDown);
                }
                else
                {
                    ButtonDownMethod();
                }
            }

            public virtual void TriggerButtonPressed()
            {
                if (ButtonPressedMethod == null)
                {
                    State.ChangeState(ButtonStates.ButtonPressed);
                }
                else
                {
                    ButtonPressedMethod();
                }
            }

            public virtual void TriggerButtonUp()
            {
                LastButtonUpAt = Time.unscaledTime;
                if (ButtonUpMethod == null)
                {
                    State.ChangeState(ButtonStates.ButtonUp);
                }
                else
                {
                    ButtonUpMethod();
                }
            }
        }
    }
}
