/*
 * Plays an upgrade animation on a health bar. The bar's scale punches out and settles back, the
 * bar can widen for good, and sparks burst around it. Play restarts one coroutine, which cancels
 * the target's tweens and works out the settled scale. It then starts either a separate width
 * growth or a left-edge offset, waits for the punch and settle tweens, and stops the sparks.
 * Widths and scales captured in Awake limit how far repeated upgrades can widen the bar. Each
 * LateUpdate and each width-tween step refit the foreground rect to the reference's left edge. The
 * static PlayForPlayer finds bars by player ID and falls back to a fixed pulse when a bar has no
 * component.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;

namespace GallaTix.FuryCash.UI
{
    /// <summary>
    /// Small "punch" animation shown on the player health bar when the player
    /// upgrades their health. Pops the bar briefly bigger, then smoothly
    /// settles it to its (optionally widened) size, while sparks burst around it.
    /// Driven by LeanTween. No physics involvement.
    /// </summary>
    public class HealthUpgradeBarFeedback : MonoBehaviour
    {
        /// <summary>
        /// The transform that gets the punch. Awake sets it to this object's transform when it is
        /// left empty.
        /// </summary>
        [Header("Pulse")]
        [SerializeField] private Transform target;
        /// <summary>
        /// When this differs from target, it widens on its own tweens and target settles back to
        /// its initial scale. When it is the same, the widening is folded into target's settled x
        /// scale.
        /// </summary>
        [SerializeField] private Transform widthTarget;
        /// <summary>
        /// Rects widened by the same ratio as the width target. Each one's Awake width caps its own
        /// total growth.
        /// </summary>
        [SerializeField] private RectTransform[] additionalWidthTargets;
        /// <summary>
        /// The rect whose world-space left edge anchors the foreground and the extra width targets.
        /// When empty, widthTarget is used if it is a RectTransform.
        /// </summary>
        [SerializeField] private RectTransform leftEdgeReference;
        [SerializeField] private RectTransform foregroundRect;
        /// <summary>
        /// Both paddings are taken off the reference width to size the foreground, and the result
        /// is clamped at zero.
        /// </summary>
        [SerializeField] private float foregroundLeftPadding = 0f;
        [SerializeField] private float foregroundRightPadding = 0f;
        [SerializeField] private bool matchForegroundHeight = false;
        /// <summary>
        /// Multiplied per axis with the settled scale to give the peak, e.g. settled (1.2,1,1)
        /// peaks at (1.296,1.18,1).
        /// </summary>
        [SerializeField] private Vector3 punchScale = new Vector3(1.08f, 1.18f, 1f);
        [SerializeField] private float punchOutDuration = 0.12f;
        [SerializeField] private float settleDuration = 0.22f;
        [SerializeField] private LeanTweenType punchEase = LeanTweenType.easeOutBack;
        [SerializeField] private LeanTweenType settleEase = LeanTweenType.easeOutQuad;

        [Header("Permanent Width Growth")]
        [SerializeField] private bool growWidthOnUpgrade = true;
        [SerializeField] private bool growRectTransformWidth = true;
        [SerializeField] private bool alignAdditionalWidthTargetsToLeftEdge = true;
        [SerializeField] private bool keepLeftEdgeFixed = true;
        /// <summary>
        /// Caps both the ratio of a single upgrade and the total growth against the width or scale
        /// captured in Awake. With an initial width of 200, the rect path never goes past 350.
        /// </summary>
        [SerializeField] private float maxWidthScale = 1.75f;
        [SerializeField] private float widthGrowDuration = 0.35f;
        [SerializeField] private LeanTweenType widthGrowEase = LeanTweenType.easeOutCubic;

        [Header("Foreground Alignment")]
        [SerializeField] private bool driveForegroundFromWidthTarget = true;
        /// <summary>
        /// When set, each sync forces the foreground's x anchors and x pivot to 0, so its x
        /// position is its left edge.
        /// </summary>
        [SerializeField] private bool forceForegroundLeftPivot = true;

        [Header("Sparks")]
        [SerializeField] private ParticleSystem sparkParticles;
        [SerializeField] private float sparkDuration = 0.45f;
        [SerializeField] private bool stopSparksAfterDuration = true;

        /// <summary>
        /// Taken once in Awake. When target and widthTarget differ, target is reset to this before
        /// each punch.
        /// </summary>
        private Vector3 _initialScale;
        private Vector3 _initialWidthScale;
        /// <summary>
        /// Stays 0 when widthTarget is not a RectTransform; the rect path then caps against the
        /// current width instead.
        /// </summary>
        private float _initialWidth;
        private float[] _initialAdditionalWidths;
        /// <summary>
        /// Holds the running routine so a new Play can stop it. Cleared only when the routine
        /// finishes normally.
        /// </summary>
        private Coroutine _routine;

        /// <summary>
        /// target is defaulted first because widthTarget falls back to it.
        /// </summary>
        private void Awake()
        {
            if (target == null)
            {
                target = transform;
            }

            if (widthTarget == null)
            {
                widthTarget = target;
            }

            _initialScale = target.localScale;
            _initialWidthScale = widthTarget.localScale;
            // A non-rect widthTarget becomes null here, and GetRectWidth returns 0 for it.
            _initialWidth = GetRectWidth(widthTarget as RectTransform);
            StoreAdditionalWidths();
        }

        /// <summary>
        /// Refits the foreground every frame, so it also follows layout changes made outside these
        /// tweens.
        /// </summary>
        private void LateUpdate()
        {
            SyncForegroundToWidthTarget();
        }

        /// <summary>
        /// Zero healths fail the growth checks, so only the punch and sparks play.
        /// </summary>
        public void Play()
        {
            Play(0f, 0f);
        }

        /// <summary>
        /// Stopping the old coroutine leaves its tweens running. PlayRoutine cancels target's
        /// tweens itself, and PlayWidthGrowth cancels widthTarget's before it starts new ones.
        /// </summary>
        public void Play(float previousMaximumHealth, float newMaximumHealth)
        {
            if (_routine != null)
            {
                StopCoroutine(_routine);
            }

            _routine = StartCoroutine(PlayRoutine(previousMaximumHealth, newMaximumHealth));
        }

        private IEnumerator PlayRoutine(float previousMaximumHealth, float newMaximumHealth)
        {
            if (target == null)
            {
                yield break;
            }

            // Stops earlier punch, settle and offset tweens on target so they do not fight the new
            // ones.
            LeanTween.cancel(target.gameObject);

            Vector3 baseline = target.localScale;
            // Worked out before the next line resets the scale, so it uses target's current x,
            // which includes earlier widening.
            Vector3 settledScale = GetTargetScaleAfterWidthGrowth(previousMaximumHealth, newMaximumHealth);
            // A combined target keeps its current scale so earlier growth persists. A separate
            // target carries no width, so it snaps to its initial scale.
            target.localScale = widthTarget == target ? baseline : _initialScale;

            if (widthTarget != target)
            {
                PlayWidthGrowth(previousMaximumHealth, newMaximumHealth);
            }
            else
            {
                // Moves the target so it widens to the right while its scale grows. This runs over
                // widthGrowDuration, apart from the punch and settle timing.
                PlayLeftEdgeOffset(widthTarget, baseline, settledScale, widthGrowDuration);
            }

            if (sparkParticles != null)
            {
                sparkParticles.Play(withChildren: true);
            }

            bool punchDone = false;
            // The peak is the settled scale times punchScale. A completion flag, checked once per
            // frame, moves the routine on to the settle.
            LeanTween.scale(target.gameObject, Vector3.Scale(settledScale, punchScale), punchOutDuration)
                .setEase(punchEase)
                .setOnComplete(() => punchDone = true);
            while (!punchDone)
            {
                yield return null;
            }

            bool settleDone = false;
            LeanTween.scale(target.gameObject, settledScale, settleDuration)
                .setEase(settleEase)
                .setOnComplete(() => settleDone = true);
            while (!settleDone)
            {
                yield return null;
            }

            if (sparkParticles != null && stopSparksAfterDuration)
            {
                // sparkDuration counts from when the sparks start, so only the rest is awaited,
                // e.g. 0.45-0.12-0.22 = 0.11s. The wait is clamped at 0 when punch and settle
                // already take longer.
                yield return MMCoroutine.WaitFor(Mathf.Max(0f, sparkDuration - punchOutDuration - settleDuration));
                // StopEmitting ends new emission and lets live particles finish.
                sparkParticles.Stop(withChildren: true, stopBehavior: ParticleSystemStopBehavior.StopEmitting);
            }

            _routine = null;
        }

        /// <summary>
        /// With a separate width target, the punch always settles back to the initial scale.
        /// Otherwise growth multiplies the current x scale by the clamped ratio, capped at initial
        /// x times maxWidthScale. Example: initial 1, current 1.2, health 100→150 gives 1.2×1.5 =
        /// 1.8, capped to 1.75.
        /// </summary>
        private Vector3 GetTargetScaleAfterWidthGrowth(float previousMaximumHealth, float newMaximumHealth)
        {
            if (widthTarget != target)
            {
                return _initialScale;
            }

            // With no growth the current x is kept and y and z go back to their initial values, so
            // earlier widening stays.
            if (!growWidthOnUpgrade || previousMaximumHealth <= 0f || newMaximumHealth <= previousMaximumHealth)
            {
                return new Vector3(target.localScale.x, _initialScale.y, _initialScale.z);
            }

            // Division is safe because previousMaximumHealth > 0 was checked above.
            float rawScaleRatio = newMaximumHealth / previousMaximumHealth;
            float scaleRatio = Mathf.Clamp(rawScaleRatio, 1f, maxWidthScale);
            float maxScaleBeforePunch = _initialWidthScale.x * maxWidthScale;

            return new Vector3(
                Mathf.Min(maxScaleBeforePunch, target.localScale.x * scaleRatio),
                _initialScale.y,
                _initialScale.z);
        }

        /// <summary>
        /// Uses the same guard and ratio as GetTargetScaleAfterWidthGrowth. It prefers resizing the
        /// RectTransform; otherwise it tweens the scale, widens the extra targets and shifts the
        /// position to hold the left edge.
        /// </summary>
        private void PlayWidthGrowth(float previousMaximumHealth, float newMaximumHealth)
        {
            if (!growWidthOnUpgrade || widthTarget == null || previousMaximumHealth <= 0f || newMaximumHealth <= previousMaximumHealth)
            {
                return;
            }

            float rawScaleRatio = newMaximumHealth / previousMaximumHealth;
            float scaleRatio = Mathf.Clamp(rawScaleRatio, 1f, maxWidthScale);
            Vector3 fromScale = widthTarget.localScale;
            float maxScaleBeforePunch = _initialWidthScale.x * maxWidthScale;
            Vector3 toScale = new Vector3(
                Mathf.Min(maxScaleBeforePunch, fromScale.x * scaleRatio),
                fromScale.y,
                fromScale.z);

            // Cancelled before either path, because both tween this same GameObject.
            LeanTween.cancel(widthTarget.gameObject);
            // This also returns true when the rect is already at its cap. The scale path is then
            // skipped, so growth is never applied twice.
            if (TryPlayRectWidthGrowth(widthTarget as RectTransform, scaleRatio, widthGrowDuration))
            {
                return;
            }

            LeanTween.scale(widthTarget.gameObject, toScale, widthGrowDuration)
                .setEase(widthGrowEase);
            PlayAdditionalWidthGrowth(scaleRatio, widthGrowDuration);
            PlayLeftEdgeOffset(widthTarget, fromScale, toScale, widthGrowDuration);
        }

        /// <summary>
        /// Widens the rect through sizeDelta rather than scale, so children are not stretched. The
        /// position shift and the foreground refit run on the same tween.
        /// </summary>
        private bool TryPlayRectWidthGrowth(RectTransform rectTransform, float scaleRatio, float duration)
        {
            if (!growRectTransformWidth || rectTransform == null)
            {
                return false;
            }

            float fromWidth = GetRectWidth(rectTransform);
            // Capped against the Awake width, or the current width if none was captured. Example:
            // initial 200, current 300, ratio 1.5 gives 450, capped to 350.
            float maxWidthBeforePunch = _initialWidth > 0f ? _initialWidth * maxWidthScale : fromWidth * maxWidthScale;
            float toWidth = Mathf.Min(maxWidthBeforePunch, fromWidth * scaleRatio);
            if (Mathf.Approximately(fromWidth, toWidth))
            {
                return true;
            }

            Vector2 fromSize = rectTransform.sizeDelta;
            Vector2 toSize = new Vector2(toWidth, fromSize.y);
            Vector2 fromPosition = rectTransform.anchoredPosition;
            Vector2 toPosition = fromPosition;
            if (keepLeftEdgeFixed)
            {
                // Moving by the width change times pivot.x keeps the left edge fixed. With pivot
                // 0.5 and +100 width the rect moves +50; with pivot 0 it does not move.
                toPosition += Vector2.right * (toWidth - fromWidth) * Mathf.Max(0f, rectTransform.pivot.x);
            }

            // A 0→1 value tween drives both lerps together. LerpUnclamped keeps eased t values
            // outside 0..1 as they are.
            LeanTween.value(rectTransform.gameObject, 0f, 1f, duration)
                .setEase(widthGrowEase)
                .setOnUpdate((float t) =>
                {
                    rectTransform.sizeDelta = Vector2.LerpUnclamped(fromSize, toSize, t);
                    rectTransform.anchoredPosition = Vector2.LerpUnclamped(fromPosition, toPosition, t);
                    // Refits the foreground at each step of the width tween, not only in
                    // LateUpdate.
                    SyncForegroundToWidthTarget();
                });

            PlayAdditionalWidthGrowth(scaleRatio, duration);
            return true;
        }

        /// <summary>
        /// Each non-null rect grows by the shared ratio, capped by its own Awake width at the same
        /// index. Rects already at their width are skipped.
        /// </summary>
        private void PlayAdditionalWidthGrowth(float scaleRatio, float duration)
        {
            if (additionalWidthTargets == null)
            {
                return;
            }

            for (int i = 0; i < additionalWidthTargets.Length; i++)
            {
                RectTransform rectTransform = additionalWidthTargets[i];
                if (rectTransform == null)
                {
                    continue;
                }

                float fromWidth = GetRectWidth(rectTransform);
                float initialWidth = GetInitialAdditionalWidth(i, fromWidth);
                float maxWidthBeforePunch = initialWidth > 0f ? initialWidth * maxWidthScale : fromWidth * maxWidthScale;
                float toWidth = Mathf.Min(maxWidthBeforePunch, fromWidth * scaleRatio);

                if (Mathf.Approximately(fromWidth, toWidth))
                {
                    continue;
                }

                Vector2 fromSize = rectTransform.sizeDelta;
                Vector2 toSize = new Vector2(toWidth, fromSize.y);
                Vector2 fromPosition = rectTransform.anchoredPosition;
                // Either lines the rect up with the reference's left edge or keeps its current
                // position.
                Vector2 toPosition = GetAlignedAdditionalTargetPosition(rectTransform, toWidth, fromPosition);

                LeanTween.value(rectTransform.gameObject, 0f, 1f, duration)
                    .setEase(widthGrowEase)
                    .setOnUpdate((float t) =>
                    {
                        rectTransform.sizeDelta = Vector2.LerpUnclamped(fromSize, toSize, t);
                        rectTransform.anchoredPosition = Vector2.LerpUnclamped(fromPosition, toPosition, t);
                        SyncForegroundToWidthTarget();
                    });
            }
        }

        /// <summary>
        /// A RectTransform moves by its computed left-edge compensation. A plain Transform moves
        /// right by half the scale change, e.g. scale 1→1.5 moves 0.25, which holds the left edge
        /// of a one-unit-wide centred object.
        /// </summary>
        private void PlayLeftEdgeOffset(Transform movedTarget, Vector3 fromScale, Vector3 toScale, float duration)
        {
            if (!keepLeftEdgeFixed || movedTarget == null || Mathf.Approximately(fromScale.x, toScale.x))
            {
                return;
            }

            RectTransform rectTransform = movedTarget as RectTransform;
            if (rectTransform != null)
            {
                Vector2 fromPosition = rectTransform.anchoredPosition;
                float leftEdgeCompensation = GetLeftEdgeCompensation(rectTransform, fromScale, toScale);
                Vector2 toPosition = fromPosition + Vector2.right * leftEdgeCompensation;

                LeanTween.value(movedTarget.gameObject, 0f, 1f, duration)
                    .setEase(widthGrowEase)
                    .setOnUpdate((float t) =>
                    {
                        rectTransform.anchoredPosition = Vector2.LerpUnclamped(fromPosition, toPosition, t);
                    });
                return;
            }

            Vector3 fromLocalPosition = movedTarget.localPosition;
            float widthDelta = toScale.x - fromScale.x;
            Vector3 toLocalPosition = fromLocalPosition + Vector3.right * (widthDelta * 0.5f);

            LeanTween.value(movedTarget.gameObject, 0f, 1f, duration)
                .setEase(widthGrowEase)
                .setOnUpdate((float t) =>
                {
                    movedTarget.localPosition = Vector3.LerpUnclamped(fromLocalPosition, toLocalPosition, t);
                });
        }

        /// <summary>
        /// When the rect is its own reference, the shift is width × pivot.x × scale change, e.g.
        /// 200×0.5×0.5 = 50. Otherwise the shift cancels how far the reference's left edge, in the
        /// rect's local space, moves as the scale grows. An edge at local -100 with a change of 0.5
        /// gives +50.
        /// </summary>
        private float GetLeftEdgeCompensation(RectTransform movedTarget, Vector3 fromScale, Vector3 toScale)
        {
            RectTransform reference = leftEdgeReference != null ? leftEdgeReference : movedTarget;
            if (reference == movedTarget)
            {
                float movedWidth = movedTarget.rect.width;
                if (movedWidth <= 0f)
                {
                    movedWidth = movedTarget.sizeDelta.x;
                }

                return movedWidth * Mathf.Max(0f, movedTarget.pivot.x) * (toScale.x - fromScale.x);
            }

            float leftEdgeX = GetReferenceLeftEdgeInTargetSpace(reference, movedTarget);
            return -leftEdgeX * (toScale.x - fromScale.x);
        }

        private Vector2 GetAlignedAdditionalTargetPosition(RectTransform rectTransform, float targetWidth, Vector2 fallbackPosition)
        {
            if (!alignAdditionalWidthTargetsToLeftEdge || rectTransform == null || !keepLeftEdgeFixed)
            {
                return fallbackPosition;
            }

            RectTransform reference = leftEdgeReference != null ? leftEdgeReference : widthTarget as RectTransform;
            if (reference == null || rectTransform.parent == null)
            {
                return fallbackPosition;
            }

            float leftEdgeX = GetReferenceLeftEdgeInParentSpace(reference, rectTransform.parent);
            // An x of edge + width × pivot places the rect's left edge on the reference's left
            // edge in parent space.
            return new Vector2(leftEdgeX + targetWidth * rectTransform.pivot.x, fallbackPosition.y);
        }

        /// <summary>
        /// Maps all four world corners into the parent and takes the smallest x, so rotated or
        /// flipped references still give their leftmost point.
        /// </summary>
        private static float GetReferenceLeftEdgeInParentSpace(RectTransform reference, Transform parent)
        {
            Vector3[] corners = new Vector3[4];
            reference.GetWorldCorners(corners);

            float minX = float.MaxValue;
            for (int i = 0; i < corners.Length; i++)
            {
                Vector3 localCorner = parent.InverseTransformPoint(corners[i]);
                minX = Mathf.Min(minX, localCorner.x);
            }

            return minX;
        }

        private void SyncForegroundToWidthTarget()
        {
            if (!driveForegroundFromWidthTarget || foregroundRect == null)
            {
                return;
            }

            RectTransform reference = leftEdgeReference != null ? leftEdgeReference : widthTarget as RectTransform;
            if (reference == null || foregroundRect.parent == null)
            {
                return;
            }

            float targetWidth = GetRectWidth(reference);
            // Example: reference 300 wide with paddings of 10 and 5 gives a foreground 285 wide.
            float foregroundWidth = Mathf.Max(0f, targetWidth - foregroundLeftPadding - foregroundRightPadding);

            Vector2 foregroundSize = foregroundRect.sizeDelta;
            foregroundSize.x = foregroundWidth;
            if (matchForegroundHeight)
            {
                foregroundSize.y = reference.rect.height;
            }
            foregroundRect.sizeDelta = foregroundSize;

            if (forceForegroundLeftPivot)
            {
                foregroundRect.anchorMin = new Vector2(0f, foregroundRect.anchorMin.y);
                foregroundRect.anchorMax = new Vector2(0f, foregroundRect.anchorMax.y);
                foregroundRect.pivot = new Vector2(0f, foregroundRect.pivot.y);
            }

            float leftEdgeX = GetReferenceLeftEdgeInParentSpace(reference, foregroundRect.parent);
            Vector3 foregroundLocalPosition = foregroundRect.localPosition;
            // Written through localPosition, which is in the same parent space as leftEdgeX. With
            // pivot 0 this gives x = edge + left padding.
            foregroundLocalPosition.x = leftEdgeX + foregroundLeftPadding + foregroundWidth * foregroundRect.pivot.x;
            foregroundRect.localPosition = foregroundLocalPosition;
        }

        /// <summary>
        /// Null entries store 0, so GetInitialAdditionalWidth later falls back to their current
        /// width.
        /// </summary>
        private void StoreAdditionalWidths()
        {
            if (additionalWidthTargets == null)
            {
                return;
            }

            _initialAdditionalWidths = new float[additionalWidthTargets.Length];
            for (int i = 0; i < additionalWidthTargets.Length; i++)
            {
                _initialAdditionalWidths[i] = GetRectWidth(additionalWidthTargets[i]);
            }
        }

        /// <summary>
        /// Returns the fallback when nothing was stored, the index is out of range, or the stored
        /// width is not positive.
        /// </summary>
        private float GetInitialAdditionalWidth(int index, float fallback)
        {
            if (_initialAdditionalWidths == null || index < 0 || index >= _initialAdditionalWidths.Length)
            {
                return fallback;
            }

            return _initialAdditionalWidths[index] > 0f ? _initialAdditionalWidths[index] : fallback;
        }

        /// <summary>
        /// A null rect gives 0. A non-positive rect width, as with an unlaid-out rect, falls back
        /// to sizeDelta.x.
        /// </summary>
        private static float GetRectWidth(RectTransform rectTransform)
        {
            if (rectTransform == null)
            {
                return 0f;
            }

            float width = rectTransform.rect.width;
            if (width <= 0f)
            {
                width = rectTransform.sizeDelta.x;
            }

            return width;
        }

        /// <summary>
        /// Like GetReferenceLeftEdgeInParentSpace, but maps into the moved rect's own local space,
        /// which the compensation math needs.
        /// </summary>
        private static float GetReferenceLeftEdgeInTargetSpace(RectTransform reference, RectTransform target)
        {
            Vector3[] corners = new Vector3[4];
            reference.GetWorldCorners(corners);

            float minX = float.MaxValue;
            for (int i = 0; i < corners.Length; i++)
            {
                Vector3 localCorner = target.InverseTransformPoint(corners[i]);
                minX = Mathf.Min(minX, localCorner.x);
            }

            return minX;
        }

        /// <summary>
        /// Static call for the cinematic manager: plays the punch on the bar belonging to the given player.
        /// Always falls back to a baked-in pulse on the bar transform if a HealthUpgradeBarFeedback
        /// is not attached — so the feature works without scene edits.
        /// </summary>
        public static void PlayForPlayer(string playerID)
        {
            // Zero healths make this punch-only, with no widening.
            PlayForPlayer(playerID, 0f, 0f);
        }

        /// <summary>
        /// Every bar whose PlayerID matches is played, not just the first. It returns quietly when
        /// there is no GUIManager instance or no bar list.
        /// </summary>
        public static void PlayForPlayer(string playerID, float previousMaximumHealth, float newMaximumHealth)
        {
            if (!MMSingleton<GUIManager>.HasInstance || MMSingleton<GUIManager>.Instance.HealthBars == null)
            {
                return;
            }

            foreach (MMProgressBar bar in MMSingleton<GUIManager>.Instance.HealthBars)
            {
                if (bar == null || bar.PlayerID != playerID)
                {
                    continue;
                }

                // Inactive objects are searched too. Children are tried before parents.
                HealthUpgradeBarFeedback pulse = bar.GetComponentInChildren<HealthUpgradeBarFeedback>(true);
                if (pulse == null)
                {
                    pulse = bar.GetComponentInParent<HealthUpgradeBarFeedback>(true);
                }

                if (pulse != null)
                {
                    pulse.Play(previousMaximumHealth, newMaximumHealth);
                }
                else
                {
                    PlayFallbackPulse(bar.transform, previousMaximumHealth, newMaximumHealth);
                }
            }
        }

        /// <summary>
        /// Uses fixed timings and a 1.75 clamp on the ratio of each call. Scale grows from the
        /// current value with no cap against an initial scale, so repeated upgrades compound.
        /// </summary>
        private static void PlayFallbackPulse(Transform target, float previousMaximumHealth, float newMaximumHealth)
        {
            if (target == null)
            {
                return;
            }

            LeanTween.cancel(target.gameObject);

            Vector3 baseline = target.localScale;
            Vector3 finalScale = baseline;
            if (previousMaximumHealth > 0f && newMaximumHealth > previousMaximumHealth)
            {
                const float fallbackMaxWidthScale = 1.75f;
                float scaleRatio = Mathf.Clamp(newMaximumHealth / previousMaximumHealth, 1f, fallbackMaxWidthScale);
                finalScale = new Vector3(baseline.x * scaleRatio, baseline.y, baseline.z);
            }

            // The 0.32s offset equals punch 0.12 plus settle 0.20, so the edge shift ends with the
            // settle.
            PlayFallbackLeftEdgeOffset(target, baseline, finalScale, 0.32f);

            Vector3 punchedScale = Vector3.Scale(finalScale, new Vector3(1.06f, 1.12f, 1f));
            LeanTween.scale(target.gameObject, punchedScale, 0.12f)
                .setEase(LeanTweenType.easeOutBack)
                .setOnComplete(() =>
                {
                    // Checks again because the bar may be destroyed before the punch completes.
                    if (target != null)
                    {
                        LeanTween.scale(target.gameObject, finalScale, 0.20f).setEase(LeanTweenType.easeOutQuad);
                    }
                });
        }

        /// <summary>
        /// Only RectTransforms are shifted, by width × pivot.x × scale change; plain transforms
        /// keep their position.
        /// </summary>
        private static void PlayFallbackLeftEdgeOffset(Transform target, Vector3 fromScale, Vector3 toScale, float duration)
        {
            if (target == null || Mathf.Approximately(fromScale.x, toScale.x))
            {
                return;
            }

            RectTransform rectTransform = target as RectTransform;
            if (rectTransform != null)
            {
                Vector2 fromPosition = rectTransform.anchoredPosition;
                float width = rectTransform.rect.width;
                if (width <= 0f)
                {
                    width = rectTransform.sizeDelta.x;
                }

                float widthDelta = toScale.x - fromScale.x;
                Vector2 toPosition = fromPosition + Vector2.right * (width * Mathf.Max(0f, rectTransform.pivot.x) * widthDelta);
                LeanTween.value(target.gameObject, 0f, 1f, duration)
                    .setEase(LeanTweenType.easeOutCubic)
                    .setOnUpdate((float t) =>
                    {
                        rectTransform.anchoredPosition = Vector2.LerpUnclamped(fromPosition, toPosition, t);
                    });
            }
        }
    }
}
