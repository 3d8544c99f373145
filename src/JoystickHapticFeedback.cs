/*
 * Drives mobile haptic pulses from a touch joystick: a press plays a fading interaction pulse, and
 * each change of cardinal direction while held plays a shorter fading pulse. The joystick's down,
 * value and up events are hooked in OnEnable and unhooked in OnDisable, which also stops any
 * running fades. Each kind of pulse keeps its own coroutine handle, so a new pulse restarts only
 * its own kind. Every pulse first passes CanPlay, which needs haptics enabled and, by default,
 * mobile input.
 */
#nullable enable
using System.Collections;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using UnityEngine;

[RequireComponent(typeof(MMTouchJoystick))]
public class JoystickHapticFeedback : MonoBehaviour
{
    [Header("Dependencies")]
    [SerializeField] private MMTouchJoystick? joystick;

    [Header("Interaction")]
    [SerializeField, Range(0f, 2f)] private float movementIntensity = 1f;
    [SerializeField, Range(1, 5)] private int interactionFadeSteps = 3;
    [SerializeField] private float interactionFadeInterval = 0.055f;

    [Header("Direction Change")]
    [SerializeField, Range(0f, 1f)] private float directionThreshold = 0.35f;
    [SerializeField, Range(0f, 2f)] private float directionChangeIntensity = 0.6f;
    [SerializeField, Range(1, 5)] private int directionChangeFadeSteps = 2;
    [SerializeField] private float directionChangeFadeInterval = 0.045f;

    [Header("Rules")]
    [SerializeField] private bool requireMobileInput = true;

    /// <summary>
    /// Last cardinal direction seen in the current press; None means no baseline has been recorded
    /// since the last press or release.
    /// </summary>
    private JoystickDirection _lastDirection = JoystickDirection.None;
    private Coroutine? _interactionFadeRoutine;
    private Coroutine? _directionFadeRoutine;

    private void Awake()
    {
        if (joystick == null)
        {
            // Falls back to the required sibling component when none is assigned in the inspector.
            joystick = GetComponent<MMTouchJoystick>();
        }
    }

    private void OnEnable()
    {
        MobileHaptics.EnsureInitialized();
        if (joystick == null) return;

        joystick.OnPointerDownEvent.AddListener(HandlePointerDown);
        joystick.JoystickValue.AddListener(HandleDirectionChanged);
        joystick.OnPointerUpEvent.AddListener(HandlePointerUp);
    }

    private void OnDisable()
    {
        if (joystick == null) return;

        joystick.OnPointerDownEvent.RemoveListener(HandlePointerDown);
        joystick.JoystickValue.RemoveListener(HandleDirectionChanged);
        joystick.OnPointerUpEvent.RemoveListener(HandlePointerUp);
        StopFadeRoutine(ref _interactionFadeRoutine);
        StopFadeRoutine(ref _directionFadeRoutine);
    }

    private void HandlePointerDown()
    {
        if (!CanPlay()) return;
        RestartFadeRoutine(ref _interactionFadeRoutine, PlayInteractionFade());
        // Reset so the first direction of the new press becomes a baseline rather than a change.
        _lastDirection = JoystickDirection.None;
    }

    private void HandleDirectionChanged(Vector2 joystickValue)
    {
        if (!CanPlay()) return;

        JoystickDirection direction = GetCardinalDirection(joystickValue);
        if (direction == JoystickDirection.None) return;

        // The first direction after a press only sets the baseline, so no pulse plays for it.
        if (_lastDirection == JoystickDirection.None)
        {
            _lastDirection = direction;
            return;
        }

        if (direction == _lastDirection) return;

        _lastDirection = direction;
        RestartFadeRoutine(ref _directionFadeRoutine, PlayDirectionChangeFade());
    }

    private IEnumerator PlayInteractionFade()
    {
        yield return PlayFade(
            interactionFadeSteps,
            interactionFadeInterval,
            movementIntensity,
            MobileHaptics.PlayJoystickInteraction);
        // Clearing the handle after the fade ends lets later checks see that no interaction fade
        // is running.
        _interactionFadeRoutine = null;
    }

    private IEnumerator PlayDirectionChangeFade()
    {
        yield return PlayFade(
            directionChangeFadeSteps,
            directionChangeFadeInterval,
            directionChangeIntensity,
            MobileHaptics.PlayJoystickDirectionChange);
        _directionFadeRoutine = null;
    }

    private IEnumerator PlayFade(
        int steps,
        float interval,
        float intensity,
        System.Action<float, float> play)
    {
        int safeSteps = Mathf.Max(1, steps);
        float safeInterval = Mathf.Max(0.01f, interval);

        for (int i = 0; i < safeSteps; i++)
        {
            // Intensity fades linearly by step: with 3 steps the fade factors are 1, 0.667 and
            // 0.333.
            float fade = 1f - (i / (float)safeSteps);
            play(intensity, fade);

            // No wait follows the last step, so with 3 steps there are two waits and the routine
            // ends right after the final pulse.
            if (i < safeSteps - 1)
            {
                // Realtime waits keep the fade timing independent of Time.timeScale.
                yield return new WaitForSecondsRealtime(safeInterval);
            }
        }
    }

    private void RestartFadeRoutine(ref Coroutine? routine, IEnumerator fadeRoutine)
    {
        StopFadeRoutine(ref routine);
        routine = StartCoroutine(fadeRoutine);
    }

    private void StopFadeRoutine(ref Coroutine? routine)
    {
        if (routine == null) return;
        StopCoroutine(routine);
        routine = null;
    }

    private void HandlePointerUp()
    {
        _lastDirection = JoystickDirection.None;
        // Only the direction fade is cut on release; an interaction fade still in progress plays
        // out.
        StopFadeRoutine(ref _directionFadeRoutine);
    }

    private JoystickDirection GetCardinalDirection(Vector2 joystickValue)
    {
        // Squared lengths avoid a square root: with threshold 0.35, any input whose sqrMagnitude
        // is below 0.1225 yields None.
        if (joystickValue.sqrMagnitude < directionThreshold * directionThreshold)
        {
            return JoystickDirection.None;
        }

        // Ties go to the horizontal axis: (0.3, 0.3) maps to Right, while (0.1, -0.4) maps to
        // Down.
        if (Mathf.Abs(joystickValue.x) >= Mathf.Abs(joystickValue.y))
        {
            return joystickValue.x >= 0f ? JoystickDirection.Right : JoystickDirection.Left;
        }

        return joystickValue.y >= 0f ? JoystickDirection.Up : JoystickDirection.Down;
    }

    private bool CanPlay()
    {
        if (!MobileHaptics.IsEnabled) return false;
        if (!requireMobileInput) return true;

        // Off mobile platforms, pulses play only when the InputManager singleton exists and
        // reports mobile input.
        return Application.isMobilePlatform ||
               (MMSingleton<InputManager>.HasInstance && MMSingleton<InputManager>.Instance.IsMobile);
    }

    private enum JoystickDirection
    {
        None,
        Up,
        Down,
        Left,
        Right
    }
}
