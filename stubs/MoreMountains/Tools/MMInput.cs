// Stand-in for MoreMountains.Tools.MMInput (MoreMountains Tools): button states and the IMButton that tracks one
// input button through a state machine (down, pressed, up, off).
namespace MoreMountains.Tools
{
    public static class MMInput
    {
        public enum ButtonStates { Off, ButtonDown, ButtonPressed, ButtonUp }

        /// <summary>One button and its state machine.</summary>
        public class IMButton
        {
            public MMStateMachine<ButtonStates> State { get; protected set; }

            public IMButton(string playerID, string buttonID)
            {
                State = new MMStateMachine<ButtonStates>(null, false);
            }

            public virtual void TriggerButtonDown()
            {
                State.ChangeState(ButtonStates.ButtonDown);
            }

            public virtual void TriggerButtonUp()
            {
                State.ChangeState(ButtonStates.ButtonUp);
            }
        }
    }
}
