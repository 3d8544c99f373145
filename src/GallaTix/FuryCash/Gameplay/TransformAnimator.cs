/*
 * Plays one idle animation on a target transform: Spin rotates it each frame in Update, and every
 * other type runs looping ping-pong LeanTween tweens. Awake records the target's local position,
 * rotation and scale. OnEnable starts the animation, optionally after a random delay, and
 * OnDisable cancels it and restores the recorded values.
 */
using UnityEngine;

namespace GallaTix.FuryCash.Gameplay
{
    public class TransformAnimator : MonoBehaviour
    {
        [Header("Animation")]
        [SerializeField] private TransformAnimationType animationType = TransformAnimationType.Float;
        /// <summary>
        /// Sets the cycle rate of the tweens and the degrees per second of Spin.
        /// </summary>
        [SerializeField] private float speed = 1f;
        /// <summary>
        /// Multiplies every amplitude: angles, distances and scale offsets.
        /// </summary>
        [SerializeField] private float intensity = 1f;

        [Header("Options")]
        [Tooltip("Offset the start of the animation by a random amount — desynchronizes groups of the same object.")]
        [SerializeField] private bool randomizeOffset = true;
        [Tooltip("Maximum random delay in seconds before the animation starts.")]
        [SerializeField] private float maxRandomOffset = 1.5f;

        /// <summary>
        /// Defaults to this transform in Awake when unset.
        /// </summary>
        [SerializeField] private Transform animationTarget;

        private Vector3 _initialLocalPosition;
        private Quaternion _initialLocalRotation;
        private Vector3 _initialLocalScale;
        private bool _spinning;
        private float _spinDegreesPerSecond;

        private void Awake()
        {
            if (animationTarget == null)
                animationTarget = transform;

            // Capture pristine local values
            _initialLocalPosition = animationTarget.localPosition;
            _initialLocalRotation = animationTarget.localRotation;
            _initialLocalScale = animationTarget.localScale;
        }

        private void OnEnable()
        {
            // None plays nothing, so OnDisable's Stop only restores the recorded values.
            if (animationType == TransformAnimationType.None)
                return;

            // The delay is drawn from 0 to maxRandomOffset seconds; a maximum of zero or less
            // starts immediately.
            if (randomizeOffset && maxRandomOffset > 0f)
                Invoke(nameof(Play), Random.Range(0f, maxRandomOffset));
            else
                Play();
        }

        private void OnDisable()
        {
            // Cancels a delayed Play that has not fired yet, so disabling during the delay starts
            // nothing.
            CancelInvoke(nameof(Play));
            Stop();
        }

        private void Update()
        {
            if (!_spinning)
                return;

            // Rotates about local z at degrees per second times frame time; at speed 1 and
            // intensity 1 this is 90° per second.
            animationTarget.Rotate(0f, 0f, _spinDegreesPerSecond * Time.deltaTime, Space.Self);
        }

        private void Play()
        {
            GameObject go = animationTarget.gameObject;
            // Example: speed 2 gives 0.5 s; speed 0 is clamped to 0.01, giving 100 s.
            float cycleDuration = 1f / Mathf.Max(speed, 0.01f);

            switch (animationType)
            {
                case TransformAnimationType.Sway:
                {
                    // Rotation on Z, wide smooth oscillation
                    float angle = 6f * intensity;
                    // Swings between -6·intensity and +6·intensity degrees, each leg lasting 0.6
                    // of a cycle.
                    LeanTween.rotateZ(go, angle, cycleDuration * 0.6f)
                        .setEaseInOutSine()
                        .setLoopPingPong()
                        .setFrom(-angle);
                    break;
                }

                case TransformAnimationType.Float:
                {
                    // Constant vertical drift up and down
                    float distance = 0.12f * intensity;
                    // The range is uneven: with intensity 1 the target moves between 0.06 below
                    // and 0.12 above its start.
                    LeanTween.moveLocalY(go, _initialLocalPosition.y + distance, cycleDuration)
                        .setEaseInOutSine()
                        .setLoopPingPong()
                        .setFrom(_initialLocalPosition.y - distance * 0.5f);
                    break;
                }

                case TransformAnimationType.Spin:
                {
                    // Continuous uniform rotation — gem, token, coin
                    _spinDegreesPerSecond = 90f * speed * intensity;
                    _spinning = true;
                    break;
                }

                case TransformAnimationType.Bob:
                {
                    // Fast vertical bounce
                    float distance = 0.07f * intensity;
                    // Each leg lasts a quarter cycle, moving between ±0.07·intensity.
                    LeanTween.moveLocalY(go, _initialLocalPosition.y + distance, cycleDuration * 0.25f)
                        .setEaseInOutQuad()
                        .setLoopPingPong()
                        .setFrom(_initialLocalPosition.y - distance);
                    break;
                }

                case TransformAnimationType.Pulse:
                {
                    // Subtle throb in/out — waiting animation for buttons, levers, pedestal items
                    Vector3 targetScale = _initialLocalScale * (1f + 0.09f * intensity);
                    // With intensity 1, scale pulses between 0.96 and 1.09 times the original.
                    LeanTween.scale(go, targetScale, cycleDuration * 0.5f)
                        .setEaseInOutSine()
                        .setLoopPingPong()
                        .setFrom(_initialLocalScale * (1f - 0.04f * intensity));
                    break;
                }

                case TransformAnimationType.Swing:
                {
                    // Pendulum-like hang motion
                    float angle = 14f * intensity;
                    LeanTween.rotateZ(go, angle, cycleDuration * 0.65f)
                        .setEaseInOutSine()
                        .setLoopPingPong()
                        .setFrom(-angle);
                    break;
                }

                case TransformAnimationType.Drift:
                {
                    // Slow lateral floating
                    float distance = 0.3f * intensity;
                    LeanTween.moveLocalX(go, _initialLocalPosition.x + distance, cycleDuration * 1.2f)
                        .setEaseInOutSine()
                        .setLoopPingPong()
                        .setFrom(_initialLocalPosition.x - distance);
                    break;
                }

                case TransformAnimationType.Breathe:
                {
                    // Organic swelling scale — lanterns, torches, magical orbs
                    Vector3 targetScale = _initialLocalScale * (1f + 0.20f * intensity);
                    // With intensity 1, scale swells from 0.95 to 1.2 times the original, each leg
                    // lasting 1.5 cycles.
                    LeanTween.scale(go, targetScale, cycleDuration * 1.5f)
                        .setEaseInOutSine()
                        .setLoopPingPong()
                        .setFrom(_initialLocalScale * (1f - 0.05f * intensity));
                    break;
                }

                case TransformAnimationType.Wobble:
                {
                    // Fast scale jitter on both axes — jelly, slime, unstable objects
                    float tx = _initialLocalScale.x * (1f + 0.12f * intensity);
                    float ty = _initialLocalScale.y * (1f - 0.08f * intensity);

                    // X and Y legs last 0.10 and 0.15 of a cycle, so the axes drift out of phase;
                    // neither sets a start value, so each begins from the current scale.
                    LeanTween.scaleX(go, tx, cycleDuration * 0.10f)
                        .setEaseInOutQuad()
                        .setLoopPingPong();

                    LeanTween.scaleY(go, ty, cycleDuration * 0.15f)
                        .setEaseInOutQuad()
                        .setLoopPingPong();
                    break;
                }
            }
        }

        private void Stop()
        {
            _spinning = false;

            // Cancels every LeanTween on the target object, not only those started here.
            LeanTween.cancel(animationTarget.gameObject);

            // Always restore pristine state so re-enabling never starts from residual values
            animationTarget.localPosition = _initialLocalPosition;
            animationTarget.localRotation = _initialLocalRotation;
            animationTarget.localScale = _initialLocalScale;
        }
    }
}
