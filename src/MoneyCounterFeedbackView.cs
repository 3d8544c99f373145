/*
 * Plays feedback when the coin or orc money counters change. PlayMoneyChange collects same-sign
 * changes per currency for batchWindow seconds of unscaled time, flushing early when the sign
 * flips; FlushPending turns each batch into a burst level that grows when positive batches come
 * close together. PlayImmediate then flies a pooled MoneyDeltaFlyout from above the first player's
 * screen position to the counter, pulses the counter's scale and flashes its text colour. Flyouts
 * sit on a child canvas created on demand and drawn over its siblings. Initialize binds the
 * counter texts and fills the pool; until texts are bound, flushed batches show nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;

public class MoneyCounterFeedbackView : MonoBehaviour
{
    /// <summary>
    /// Batching and burst data for one currency; _coinState and _orcState each hold one, picked by
    /// the isOrc flag throughout.
    /// </summary>
    private class CurrencyFeedbackState
    {
        public int PendingDelta;
        public int PendingPositiveEventCount;
        public Coroutine BatchRoutine;
        public int PositiveBurstLevel;
        public float LastPositiveBurstTime;
    }

    [Header("Anchors")]
    [SerializeField] private RectTransform coinCounterRoot;
    [SerializeField] private RectTransform orcCounterRoot;
    [SerializeField] private Camera worldCameraOverride;

    [Header("Flyout")]
    [SerializeField] private int flyoutSortingOrder = 32760;
    [SerializeField] private float batchWindow = 0.12f;
    [SerializeField] private float playerOriginYOffset = 1.25f;
    [SerializeField] private float flyDuration = 0.65f;
    [SerializeField] private float flyArcHeight = 80f;
    [SerializeField] private int flyoutPoolSize = 8;
    [SerializeField] private float flyoutFontSize = 28f;

    [Header("Counter Feedback")]
    [SerializeField] private float positivePulseScale = 1.16f;
    [SerializeField] private float negativePulseScale = 1.10f;
    [SerializeField] private float positiveBurstWindow = 0.75f;
    [SerializeField] private int maxPositiveBurstLevel = 5;
    [SerializeField] private float positiveBurstPulseScaleStep = 0.045f;
    [SerializeField] private float positiveBurstFlyoutScaleStep = 0.12f;
    [SerializeField] private float positiveBurstArcHeightStep = 10f;
    [SerializeField] private float pulseInDuration = 0.12f;
    [SerializeField] private float pulseOutDuration = 0.18f;
    [SerializeField] private float colorFlashDuration = 0.45f;
    [SerializeField] private Color positiveColor = new Color(0.35f, 1f, 0.28f, 1f);
    [SerializeField] private Color negativeColor = new Color(1f, 0.22f, 0.18f, 1f);

    private TMP_Text _coinText;
    private TMP_Text _orcCoinText;
    private Canvas _canvas;
    private Canvas _flyoutCanvas;
    private RectTransform _flyoutCanvasRect;
    private Camera _uiCamera;
    private Camera _worldCamera;
    private bool _poolWarmed;
    private readonly CurrencyFeedbackState _coinState = new CurrencyFeedbackState();
    private readonly CurrencyFeedbackState _orcState = new CurrencyFeedbackState();
    /// <summary>
    /// Scale and colour are captured the first time a counter is pulsed or flashed and restored
    /// afterwards, so overlapping effects return to the original values instead of compounding.
    /// </summary>
    private readonly Dictionary<RectTransform, Vector3> _baseScales = new Dictionary<RectTransform, Vector3>();
    private readonly Dictionary<TMP_Text, Color> _baseColors = new Dictionary<TMP_Text, Color>();
    private readonly Dictionary<TMP_Text, Coroutine> _colorRoutines = new Dictionary<TMP_Text, Coroutine>();
    private readonly Queue<MoneyDeltaFlyout> _flyoutPool = new Queue<MoneyDeltaFlyout>();

    /// <summary>
    /// Counter roots fall back to the texts' own RectTransforms when not assigned in the inspector,
    /// and the pool is filled only once per component, however often this is called.
    /// </summary>
    public void Initialize(TMP_Text coinText, TMP_Text orcCoinText)
    {
        _coinText = coinText;
        _orcCoinText = orcCoinText;

        if (coinCounterRoot == null && _coinText != null)
        {
            coinCounterRoot = _coinText.rectTransform;
        }
        if (orcCounterRoot == null && _orcCoinText != null)
        {
            orcCounterRoot = _orcCoinText.rectTransform;
        }

        _canvas = GetComponentInParent<Canvas>();
        if (_canvas != null)
        {
            // An overlay canvas needs a null camera in RectTransformUtility conversions; other
            // render modes use the canvas's own camera.
            _uiCamera = _canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : _canvas.worldCamera;
        }

        EnsureFlyoutCanvas();
        if (!_poolWarmed && _flyoutCanvasRect != null)
        {
            WarmPool();
            _poolWarmed = true;
        }
    }

    /// <summary>
    /// Example: +10 then +5 within 0.12 s play one +15 flyout; +10 then -3 flushes the +10 at once
    /// and starts a new -3 batch. A zero amount is ignored.
    /// </summary>
    public void PlayMoneyChange(int amount, bool isOrc)
    {
        EnsureFlyoutCanvas();
        if (amount == 0 || _flyoutCanvasRect == null)
        {
            return;
        }

        CurrencyFeedbackState state = isOrc ? _orcState : _coinState;
        int pendingSign = Math.Sign(state.PendingDelta);
        int amountSign = Math.Sign(amount);
        if (state.PendingDelta != 0 && pendingSign != amountSign)
        {
            if (state.BatchRoutine != null)
            {
                StopCoroutine(state.BatchRoutine);
                state.BatchRoutine = null;
            }
            FlushPending(isOrc);
        }

        state.PendingDelta += amount;
        if (amount > 0)
        {
            state.PendingPositiveEventCount++;
        }
        // Only the first change in a batch starts the timer, so the window runs from that change
        // rather than being extended by later ones.
        if (state.BatchRoutine == null)
        {
            state.BatchRoutine = StartCoroutine(FlushAfterDelay(isOrc));
        }
    }

    private IEnumerator FlushAfterDelay(bool isOrc)
    {
        // Realtime waiting keeps batching working while the time scale is zero.
        yield return new WaitForSecondsRealtime(batchWindow);
        CurrencyFeedbackState state = isOrc ? _orcState : _coinState;
        // Cleared before flushing so the next change starts a fresh batch and timer.
        state.BatchRoutine = null;
        FlushPending(isOrc);
    }

    private void FlushPending(bool isOrc)
    {
        CurrencyFeedbackState state = isOrc ? _orcState : _coinState;
        int amount = state.PendingDelta;
        int positiveEventCount = state.PendingPositiveEventCount;
        state.PendingDelta = 0;
        state.PendingPositiveEventCount = 0;
        if (amount != 0)
        {
            PlayImmediate(amount, isOrc, GetBurstLevel(state, amount, positiveEventCount));
        }
    }

    /// <summary>
    /// Negative batches reset the burst. A positive batch raises the level by its positive change
    /// count when the previous positive flush was within positiveBurstWindow, otherwise starts over
    /// at that count, capped at maxPositiveBurstLevel. Example with defaults: a batch of 2 changes
    /// gives 2, another of 1 change 0.5 s later gives 3, and a further one 1 s after that restarts
    /// at 1.
    /// </summary>
    private int GetBurstLevel(CurrencyFeedbackState state, int amount, int positiveEventCount)
    {
        if (amount <= 0)
        {
            state.PositiveBurstLevel = 0;
            state.LastPositiveBurstTime = 0f;
            return 0;
        }

        float now = Time.unscaledTime;
        int eventWeight = Mathf.Max(1, positiveEventCount);
        if (now - state.LastPositiveBurstTime <= Mathf.Max(0f, positiveBurstWindow))
        {
            state.PositiveBurstLevel = Mathf.Min(
                state.PositiveBurstLevel + eventWeight,
                Mathf.Max(1, maxPositiveBurstLevel));
        }
        else
        {
            state.PositiveBurstLevel = Mathf.Min(eventWeight, Mathf.Max(1, maxPositiveBurstLevel));
        }

        state.LastPositiveBurstTime = now;
        return state.PositiveBurstLevel;
    }

    private void PlayImmediate(int amount, bool isOrc, int burstLevel)
    {
        TMP_Text targetText = isOrc ? _orcCoinText : _coinText;
        RectTransform targetRoot = isOrc ? orcCounterRoot : coinCounterRoot;
        if (targetText == null || targetRoot == null)
        {
            return;
        }

        bool isPositive = amount > 0;
        Color flashColor = amount > 0 ? positiveColor : negativeColor;
        Vector2 startPosition = GetPlayerOriginLocalPosition(targetRoot);
        Vector2 targetPosition = GetLocalPosition(targetRoot);
        // Level 0 or 1 adds no boost. Example with defaults at level 3: multiplier 2, flyout scale
        // 1.24, arc height 100, pulse scale 1.16 + 0.09 = 1.25.
        float burstMultiplier = Mathf.Max(0f, burstLevel - 1);
        float flyoutScale = 1f + (positiveBurstFlyoutScaleStep * burstMultiplier);
        float arcHeight = flyArcHeight + (positiveBurstArcHeightStep * burstMultiplier);
        float pulseScale = isPositive
            ? GetPositivePulseScale() + (positiveBurstPulseScaleStep * burstMultiplier)
            : negativePulseScale;
        MoneyDeltaFlyout flyout = GetFlyout(targetText);
        flyout.Play(amount, startPosition, targetPosition, flashColor, flyDuration, arcHeight, flyoutScale, ReturnFlyout);
        PulseCounter(targetRoot, pulseScale);
        FlashCounterColor(targetText, flashColor);
    }

    private float GetPositivePulseScale()
    {
        // A configured value of 1 or below is replaced by 1.16, so positive pulses always enlarge
        // the counter.
        return positivePulseScale > 1f ? positivePulseScale : 1.16f;
    }

    private Vector2 GetPlayerOriginLocalPosition(RectTransform fallbackTarget)
    {
        Transform player = GetPlayerTransform();
        // Resolved again on each play; the previously resolved camera is only one candidate,
        // checked after the override.
        _worldCamera = ResolveWorldCamera(player);
        if (player == null || _worldCamera == null)
        {
            // Without a player or a usable camera the flyout starts 120 units below the counter
            // and travels up to it.
            return GetLocalPosition(fallbackTarget) + Vector2.down * 120f;
        }

        Vector3 worldPoint = player.position + (Vector3.up * playerOriginYOffset);
        Vector2 screenPoint = _worldCamera.WorldToScreenPoint(worldPoint);
        // A nested flyout canvas takes the parent canvas's render mode, so it converts with the
        // parent's camera (null for an overlay parent).
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(_flyoutCanvasRect, screenPoint, _uiCamera, out Vector2 localPoint))
        {
            return localPoint;
        }
        return GetLocalPosition(fallbackTarget) + Vector2.down * 120f;
    }

    private Transform GetPlayerTransform()
    {
        // Uses the first registered player only; any missing link in this chain yields null.
        if (MMSingleton<LevelManager>.Instance == null || MMSingleton<LevelManager>.Instance.Players == null || MMSingleton<LevelManager>.Instance.Players.Count == 0)
        {
            return null;
        }
        if (MMSingleton<LevelManager>.Instance.Players[0] == null)
        {
            return null;
        }
        return MMSingleton<LevelManager>.Instance.Players[0].transform;
    }

    private Vector2 GetLocalPosition(RectTransform target)
    {
        // Centre of the counter's rect in world space, so a pivot away from the centre doesn't
        // shift the target.
        Vector3 worldPoint = target.TransformPoint(target.rect.center);
        // The counter and the nested flyout canvas live on the parent canvas, which may use a
        // camera, so both conversions go through _uiCamera.
        Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(_uiCamera, worldPoint);
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(_flyoutCanvasRect, screenPoint, _uiCamera, out Vector2 localPoint))
        {
            return localPoint;
        }
        // This fallback is in the counter's parent space, not the flyout canvas's.
        return target.anchoredPosition;
    }

    /// <summary>
    /// Cancelling every LeanTween on the counter object and snapping back to the base scale lets a
    /// new pulse restart cleanly mid-animation: it scales up with easeOutBack, then back down, both
    /// in unscaled time.
    /// </summary>
    private void PulseCounter(RectTransform targetRoot, float scaleMultiplier)
    {
        if (!_baseScales.ContainsKey(targetRoot))
        {
            _baseScales[targetRoot] = targetRoot.localScale;
        }

        Vector3 baseScale = _baseScales[targetRoot];
        LeanTween.cancel(targetRoot.gameObject);
        targetRoot.localScale = baseScale;

        LeanTween.scale(targetRoot.gameObject, baseScale * scaleMultiplier, pulseInDuration)
            .setEase(LeanTweenType.easeOutBack)
            .setIgnoreTimeScale(true)
            .setOnComplete(() =>
                LeanTween.scale(targetRoot.gameObject, baseScale, pulseOutDuration)
                    .setEase(LeanTweenType.easeOutQuad)
                    .setIgnoreTimeScale(true));
    }

    private void FlashCounterColor(TMP_Text targetText, Color flashColor)
    {
        if (!_baseColors.ContainsKey(targetText))
        {
            _baseColors[targetText] = targetText.color;
        }

        // A running flash is stopped so only one coroutine writes the text colour; the new one
        // fades back to the stored base colour, not the mid-flash colour.
        if (_colorRoutines.TryGetValue(targetText, out Coroutine activeRoutine) && activeRoutine != null)
        {
            StopCoroutine(activeRoutine);
        }

        _colorRoutines[targetText] = StartCoroutine(FlashCounterColorRoutine(targetText, flashColor));
    }

    private void EnsureFlyoutCanvas()
    {
        if (_flyoutCanvas != null && _flyoutCanvasRect != null)
        {
            _flyoutCanvas.sortingOrder = flyoutSortingOrder;
            return;
        }

        // Parented under the found canvas, or under this object when none was found, and placed
        // last among siblings; overrideSorting with the high sorting order draws it above other
        // UI, and the zero offsets stretch it over the parent.
        GameObject canvasObject = new GameObject(
            "MoneyFeedbackOverlayCanvas",
            typeof(RectTransform),
            typeof(Canvas));
        canvasObject.transform.SetParent(_canvas != null ? _canvas.transform : transform, false);
        canvasObject.transform.SetAsLastSibling();

        _flyoutCanvas = canvasObject.GetComponent<Canvas>();
        _flyoutCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
        _flyoutCanvas.overrideSorting = true;
        _flyoutCanvas.sortingOrder = flyoutSortingOrder;
        _flyoutCanvas.targetDisplay = _canvas != null ? _canvas.targetDisplay : 0;

        _flyoutCanvasRect = canvasObject.transform as RectTransform;
        _flyoutCanvasRect.anchorMin = Vector2.zero;
        _flyoutCanvasRect.anchorMax = Vector2.one;
        _flyoutCanvasRect.pivot = new Vector2(0.5f, 0.5f);
        _flyoutCanvasRect.offsetMin = Vector2.zero;
        _flyoutCanvasRect.offsetMax = Vector2.zero;
    }

    /// <summary>
    /// Tries the inspector override, then the previously resolved camera, then Camera.main, and
    /// finally scores every active camera that passes IsUsableWorldCamera. Returns null when none
    /// qualifies.
    /// </summary>
    private Camera ResolveWorldCamera(Transform player)
    {
        if (IsUsableWorldCamera(worldCameraOverride, player))
        {
            return worldCameraOverride;
        }

        if (IsUsableWorldCamera(_worldCamera, player))
        {
            return _worldCamera;
        }

        Camera mainCamera = Camera.main;
        if (IsUsableWorldCamera(mainCamera, player))
        {
            return mainCamera;
        }

        Camera[] cameras = Camera.allCameras;
        Camera bestCamera = null;
        int bestScore = int.MinValue;
        for (int i = 0; i < cameras.Length; i++)
        {
            Camera candidate = cameras[i];
            if (!IsUsableWorldCamera(candidate, player))
            {
                continue;
            }

            int score = ScoreWorldCamera(candidate, player);
            if (score > bestScore)
            {
                bestScore = score;
                bestCamera = candidate;
            }
        }

        return bestCamera;
    }

    private bool IsUsableWorldCamera(Camera candidate, Transform player)
    {
        if (candidate == null || !candidate.isActiveAndEnabled || candidate == _uiCamera)
        {
            return false;
        }

        // Names containing "ui" or "mini" anywhere, in any letter case, are excluded.
        string cameraName = candidate.name.ToLowerInvariant();
        if (cameraName.Contains("ui") || cameraName.Contains("mini"))
        {
            return false;
        }

        if (player == null)
        {
            return true;
        }

        // The point above the player must be in front of the camera and inside the viewport
        // widened by a quarter screen on each side.
        Vector3 viewport = candidate.WorldToViewportPoint(player.position + (Vector3.up * playerOriginYOffset));
        return viewport.z > 0f &&
               viewport.x > -0.25f && viewport.x < 1.25f &&
               viewport.y > -0.25f && viewport.y < 1.25f;
    }

    /// <summary>
    /// Example: a depth -1 camera tagged MainCamera with a CinemachineBrain and the player centred
    /// scores -1 + 100 + 50 = 149, plus 25 if its name contains "main"; a player in a viewport
    /// corner subtracts about 14.
    /// </summary>
    private int ScoreWorldCamera(Camera candidate, Transform player)
    {
        int score = Mathf.RoundToInt(candidate.depth);
        if (candidate.CompareTag("MainCamera"))
        {
            score += 100;
        }
        if (candidate.name.ToLowerInvariant().Contains("main"))
        {
            score += 25;
        }
        // Looked up by type name, so no Cinemachine reference is needed at compile time.
        if (candidate.GetComponent("CinemachineBrain") != null)
        {
            score += 50;
        }

        if (player != null)
        {
            Vector3 viewport = candidate.WorldToViewportPoint(player.position + (Vector3.up * playerOriginYOffset));
            float distanceFromCenter = Vector2.Distance(new Vector2(viewport.x, viewport.y), new Vector2(0.5f, 0.5f));
            score -= Mathf.RoundToInt(distanceFromCenter * 20f);
        }

        return score;
    }

    /// <summary>
    /// The text jumps to the flash colour and eases back to the base colour over colorFlashDuration
    /// of unscaled time; clearing the dictionary entry at the end marks no flash as running.
    /// </summary>
    private IEnumerator FlashCounterColorRoutine(TMP_Text targetText, Color flashColor)
    {
        Color baseColor = _baseColors[targetText];
        targetText.color = flashColor;

        float elapsed = 0f;
        while (elapsed < colorFlashDuration)
        {
            elapsed += Time.unscaledDeltaTime;
            // The floor avoids division by zero; with a duration of zero the loop never runs and
            // the colour resets at once.
            float t = Mathf.Clamp01(elapsed / Mathf.Max(0.01f, colorFlashDuration));
            targetText.color = Color.Lerp(flashColor, baseColor, EaseOutCubic(t));
            yield return null;
        }

        targetText.color = baseColor;
        _colorRoutines[targetText] = null;
    }

    private void WarmPool()
    {
        if (_flyoutCanvasRect == null)
        {
            return;
        }

        while (_flyoutPool.Count < flyoutPoolSize)
        {
            _flyoutPool.Enqueue(CreateFlyout());
        }
    }

    private MoneyDeltaFlyout GetFlyout(TMP_Text sourceText)
    {
        // An empty pool grows with a new flyout, and returned flyouts are all queued, so
        // flyoutPoolSize is only the starting count.
        MoneyDeltaFlyout flyout = _flyoutPool.Count > 0 ? _flyoutPool.Dequeue() : CreateFlyout();
        flyout.ApplyTextStyle(sourceText, flyoutFontSize);
        return flyout;
    }

    private MoneyDeltaFlyout CreateFlyout()
    {
        GameObject flyoutObject = new GameObject(
            "MoneyDeltaFlyout",
            typeof(RectTransform),
            typeof(CanvasGroup),
            typeof(TextMeshProUGUI),
            typeof(MoneyDeltaFlyout));

        RectTransform rectTransform = flyoutObject.transform as RectTransform;
        rectTransform.SetParent(_flyoutCanvasRect, false);
        // Centred anchors and pivot make anchoredPosition equal the canvas-local points, which are
        // measured from the canvas's centred pivot.
        rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
        rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
        rectTransform.pivot = new Vector2(0.5f, 0.5f);
        rectTransform.sizeDelta = new Vector2(160f, 48f);

        MoneyDeltaFlyout flyout = flyoutObject.GetComponent<MoneyDeltaFlyout>();
        // Kept inactive until Play activates it.
        flyoutObject.SetActive(false);
        return flyout;
    }

    /// <summary>
    /// Passed to each flyout's Play and invoked when its flight ends, putting it back in the pool
    /// for reuse.
    /// </summary>
    private void ReturnFlyout(MoneyDeltaFlyout flyout)
    {
        flyout.gameObject.SetActive(false);
        _flyoutPool.Enqueue(flyout);
    }

    /// <summary>
    /// Fast start, slow finish: t = 0.5 gives 0.875.
    /// </summary>
    private static float EaseOutCubic(float t)
    {
        t = Mathf.Clamp01(t);
        return 1f - Mathf.Pow(1f - t, 3f);
    }
}
