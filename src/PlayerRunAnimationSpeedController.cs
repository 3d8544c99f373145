/*
 * Each frame sets the animator's playback speed from the character's movement state: the run
 * multiplier while Running, the default speed otherwise.
 */
using MoreMountains.TopDownEngine;
using UnityEngine;

public class PlayerRunAnimationSpeedController : MonoBehaviour
{
    [SerializeField] private Animator animator;
    [SerializeField] private float defaultAnimationSpeed = 1f;
    [SerializeField] private float runAnimationSpeedMultiplier = 1f;

    private Character _character;

    private void Awake()
    {
        _character = GetComponent<Character>();
        if (animator == null)
        {
            animator = GetComponentInChildren<Animator>();
        }
    }

    private void Update()
    {
        if (animator == null || _character == null || _character.MovementState == null)
        {
            return;
        }

        var isRunning = _character.MovementState.CurrentState == CharacterStates.MovementStates.Running;
        animator.speed = isRunning ? runAnimationSpeedMultiplier : defaultAnimationSpeed;
    }

    /// <summary>
    /// Negative values are clamped to 0, which freezes the animation while running; the new value
    /// applies from the next Update.
    /// </summary>
    public void SetRunAnimationSpeed(float speedMultiplier)
    {
        runAnimationSpeedMultiplier = Mathf.Max(0f, speedMultiplier);
    }

    /// <summary>
    /// Puts the default speed back, so a disabled component does not leave the run speed on the
    /// animator.
    /// </summary>
    private void OnDisable()
    {
        if (animator != null)
        {
            animator.speed = defaultAnimationSpeed;
        }
    }
}
