// Stand-in for MoreMountains.TopDownEngine.InputManager (MoreMountains TopDownEngine): the player's input state. Nothing
// reads a device: the host or a test presses the buttons (IMButton.TriggerButtonDown/Up) and sets the movement
// (SetMovement). A button pressed down is ButtonPressed from the next frame on, and a released one Off.
using System.Collections.Generic;
using MoreMountains.Tools;
using UnityEngine;

namespace MoreMountains.TopDownEngine
{
    public class InputManager : MMSingleton<InputManager>
    {
        public enum InputForcedModes
        {
            None,
            Mobile,
            Desktop
        }

        [Header("Settings")]
        public bool InputDetectionActive = true;
        public string PlayerID = "Player1";
        public InputForcedModes InputForcedMode = InputForcedModes.None;
        public Vector2 Threshold = new Vector2(0.1f, 0.4f);

        /// <summary>True on a mobile device or when mobile controls are forced.</summary>
        public bool IsMobile { get; protected set; }

        public MMInput.IMButton InteractButton { get; protected set; }
        public MMInput.IMButton ShootButton { get; protected set; }
        public MMInput.IMButton RunButton { get; protected set; }
        public MMInput.IMButton PauseButton { get; protected set; }
        public MMInput.IMButton SwitchWeaponButton { get; protected set; }
        public MMInput.IMButton SwitchCharacterButton { get; protected set; }

        /// <summary>The state of the shoot axis (a trigger used as a button).</summary>
        public MMInput.ButtonStates ShootAxis { get; protected set; }

        /// <summary>The movement input (x right, y up).</summary>
        public Vector2 PrimaryMovement => _primaryMovement;

        protected List<MMInput.IMButton> ButtonList;
        protected Vector2 _primaryMovement = Vector2.zero;

        protected override void Awake()
        {
            base.Awake();
            IsMobile = InputForcedMode == InputForcedModes.Mobile
                || (InputForcedMode == InputForcedModes.None && (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer));
            ButtonList = new List<MMInput.IMButton>();
            ButtonList.Add(InteractButton = new MMInput.IMButton(PlayerID, "Interact"));
            ButtonList.Add(ShootButton = new MMInput.IMButton(PlayerID, "Shoot"));
            ButtonList.Add(RunButton = new MMInput.IMButton(PlayerID, "Run"));
            ButtonList.Add(PauseButton = new MMInput.IMButton(PlayerID, "Pause"));
            ButtonList.Add(SwitchWeaponButton = new MMInput.IMButton(PlayerID, "SwitchWeapon"));
            ButtonList.Add(SwitchCharacterButton = new MMInput.IMButton(PlayerID, "SwitchCharacter"));
            ShootAxis = MMInput.ButtonStates.Off;
        }

        /// <summary>Sets the movement input.</summary>
        public virtual void SetMovement(Vector2 movement)
        {
            _primaryMovement = movement;
        }

        /// <summary>Clears the movement input.</summary>
        public virtual void ResetMovementInputState()
        {
            _primaryMovement = Vector2.zero;
        }

        /// <summary>After the frame: Down becomes Pressed, Up becomes Off.</summary>
        protected virtual void LateUpdate()
        {
            if (ButtonList == null)
            {
                return;
            }
            foreach (MMInput.IMButton button in ButtonList)
            {
                if (button.State.CurrentState == MMInput.ButtonStates.ButtonDown)
                {
                    button.State.ChangeState(MMInput.ButtonStates.ButtonPressed);
                }
                else if (button.State.CurrentState == MMInput.ButtonStates.ButtonUp)
                {
                    button.State.ChangeState(MMInput.ButtonStates.Off);
                }
            }
            if (ShootAxis == MMInput.ButtonStates.ButtonDown)
            {
                ShootAxis = MMInput.ButtonStates.ButtonPressed;
            }
            else if (ShootAxis == MMInput.ButtonStates.ButtonUp)
            {
                ShootAxis = MMInput.ButtonStates.Off;
            }
        }
    }
}
