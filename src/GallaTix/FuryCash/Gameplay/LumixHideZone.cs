/*
 * Plays a one-time exit for the Lumix transform. Awake places Lumix at the visible point. The
 * first player-tagged trigger entry, with all three references set, plays the optional sound and
 * starts a coroutine. Over _skipDuration, the coroutine moves Lumix from the visible to the hidden
 * point with hops and a rotation wiggle. It then snaps Lumix to the end, clears the rotation and
 * optionally deactivates it. _triggered is never reset, so the exit plays only once per instance.
 */
using System.Collections;
using UnityEngine;

namespace GallaTix.FuryCash.Gameplay
{
    /**
     * Hide the Lumix gameObject in a trigger area.
     */
    public class LumixHideZone : MonoBehaviour
    {
        [Header("Lumix References")]
        [SerializeField] private Transform _lumix;
        [SerializeField] private Transform _visiblePoint;
        [SerializeField] private Transform _hiddenPoint;

        [Header("Skip Tuning")]
        [Tooltip("Total time it takes Lumix to travel from the visible point to the hidden point.")]
        [SerializeField] private float _skipDuration = 1.2f;
        [Tooltip("How many little hops Lumix does on the way out.")]
        [SerializeField] private int _hopCount = 4;
        [Tooltip("Peak height of each hop, in world units.")]
        [SerializeField] private float _hopHeight = 0.6f;
        [Tooltip("Curve that maps normalized time (0..1) to horizontal progress. Use ease-out for a playful 'rushing away' feel.")]
        [SerializeField] private AnimationCurve _moveCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        [Tooltip("How much Lumix wiggles in rotation (degrees) while skipping.")]
        [SerializeField] private float _wiggleAngle = 12f;

        [Header("Hide Behavior")]
        [Tooltip("If true, Lumix is deactivated once he reaches the hidden point.")]
        [SerializeField] private bool _deactivateWhenHidden = true;

        [Tooltip("Optional one-shot SFX played when Lumix starts skipping away.")]
        [SerializeField] private AudioClip _skipSfx;
        [SerializeField] private AudioSource _audioSource;

        private bool _triggered;
        private Coroutine _skipRoutine;

        void Awake()
        {
            if (_lumix != null && _visiblePoint != null)
            {
                _lumix.position = _visiblePoint.position;
            }
        }

        void OnTriggerEnter2D(Collider2D other)
        {
            if (_triggered) return;
            if (!other.CompareTag("Player")) return;
            // This check returns before _triggered is set, so entries while references are missing
            // do not use up the one-time trigger.
            if (_lumix == null || _visiblePoint == null || _hiddenPoint == null) return;

            _triggered = true;
            if (_skipSfx != null && _audioSource != null)
            {
                _audioSource.PlayOneShot(_skipSfx);
            }
            _skipRoutine = StartCoroutine(SkipAway());
        }

        private IEnumerator SkipAway()
        {
            // Both endpoints are read once at start, so moving the points during the exit has no
            // effect.
            Vector3 start = _visiblePoint.position;
            Vector3 end = _hiddenPoint.position;
            float elapsed = 0f;

            // If _skipDuration is 0 or less the loop never runs, and Lumix jumps straight to the
            // end point.
            while (elapsed < _skipDuration)
            {
                elapsed += Time.deltaTime;
                // The clamp makes the last frame evaluate exactly t = 1 even when elapsed
                // overshoots.
                float t = Mathf.Clamp01(elapsed / _skipDuration);

                // Horizontal progress driven by the configurable ease curve.
                float curvedT = _moveCurve.Evaluate(t);
                // Lerp is not clamped, so curve values outside 0..1 push Lumix past either point.
                Vector3 horizontal = Vector3.Lerp(start, end, curvedT);

                // Sinus hops on top of the horizontal move so Lumix visibly bounces away.
                float hopOffset = Mathf.Abs(Mathf.Sin(curvedT * Mathf.PI * _hopCount)) * _hopHeight;
                _lumix.position = horizontal + Vector3.up * hopOffset;

                // Tiny wiggle for extra character.
                float wiggle = Mathf.Sin(curvedT * Mathf.PI * _hopCount * 2f) * _wiggleAngle;
                _lumix.rotation = Quaternion.Euler(0f, 0f, wiggle);

                yield return null;
            }

            // The final snap ensures the exact end pose whatever the last frame's step was.
            _lumix.position = end;
            _lumix.rotation = Quaternion.identity;

            if (_deactivateWhenHidden)
            {
                _lumix.gameObject.SetActive(false);
            }
        }
    }
}
