/*
 * Animates one floating money amount. ApplyTextStyle copies font and material from a counter text,
 * and Play writes the signed, grouped amount, places the label at the start point and runs a
 * coroutine that moves it on an arc to the target while swelling and fading it in unscaled time.
 * When the flight ends the label is fully transparent and hands itself to the completion callback;
 * it stays active until that callback deactivates it.
 */
using System;
using System.Collections;
using System.Globalization;
using TMPro;
using UnityEngine;

public class MoneyDeltaFlyout : MonoBehaviour
{
    private RectTransform _rectTransform;
    private CanvasGroup _canvasGroup;
    private TextMeshProUGUI _text;
    private Coroutine _routine;
    private Action<MoneyDeltaFlyout> _onComplete;

    private void Awake()
    {
        CacheComponents();
    }

    public void ApplyTextStyle(TMP_Text sourceText, float fontSize)
    {
        // Components are fetched on demand, so styling works even on an instance whose cached
        // fields are still empty.
        CacheComponents();
        if (sourceText != null)
        {
            _text.font = sourceText.font;
            _text.fontMaterial = sourceText.fontMaterial;
            _text.alignment = TextAlignmentOptions.Center;
        }

        _text.fontSize = fontSize;
        _text.raycastTarget = false;
    }

    public void Play(int amount, Vector2 startPosition, Vector2 targetPosition, Color color, float duration, float arcHeight, Action<MoneyDeltaFlyout> onComplete)
    {
        Play(amount, startPosition, targetPosition, color, duration, arcHeight, 1f, onComplete);
    }

    public void Play(int amount, Vector2 startPosition, Vector2 targetPosition, Color color, float duration, float arcHeight, float scaleMultiplier, Action<MoneyDeltaFlyout> onComplete)
    {
        CacheComponents();
        // Replaying stops the earlier flight; its callback is replaced, so the earlier callback is
        // never invoked.
        if (_routine != null)
        {
            StopCoroutine(_routine);
        }
        _onComplete = onComplete;

        gameObject.SetActive(true);
        transform.SetAsLastSibling();

        // Invariant grouping: 1500 shows "+1,500" and -1500 shows "-1,500"; negatives carry their
        // own minus sign.
        string formattedAmount = amount.ToString("N0", CultureInfo.InvariantCulture);
        _text.text = amount > 0 ? "+" + formattedAmount : formattedAmount;
        _text.color = color;
        _canvasGroup.alpha = 1f;
        _rectTransform.anchoredPosition = startPosition;
        _rectTransform.localScale = Vector3.one * 0.85f * Mathf.Max(0.01f, scaleMultiplier);

        _routine = StartCoroutine(PlayRoutine(startPosition, targetPosition, duration, arcHeight, scaleMultiplier));
    }

    private IEnumerator PlayRoutine(Vector2 startPosition, Vector2 targetPosition, float duration, float arcHeight, float scaleMultiplier)
    {
        float elapsed = 0f;
        float safeDuration = Mathf.Max(0.01f, duration);
        float safeScaleMultiplier = Mathf.Max(0.01f, scaleMultiplier);

        while (elapsed < safeDuration)
        {
            elapsed += Time.unscaledDeltaTime;
            float t = Mathf.Clamp01(elapsed / safeDuration);
            float eased = EaseOutCubic(t);
            Vector2 position = Vector2.LerpUnclamped(startPosition, targetPosition, eased);
            // The sine lifts the path by arcHeight at t = 0.5 and back to zero at both ends.
            position.y += Mathf.Sin(t * Mathf.PI) * arcHeight;
            _rectTransform.anchoredPosition = position;
            // Scale grows from 0.85 to 1.08 at the midpoint and back, times the burst multiplier.
            _rectTransform.localScale = Vector3.one * Mathf.Lerp(0.85f, 1.08f, Mathf.Sin(t * Mathf.PI)) * safeScaleMultiplier;
            // Opaque until t = 0.65, then fades linearly; at t = 0.825 alpha is 0.5.
            _canvasGroup.alpha = Mathf.Lerp(1f, 0f, Mathf.Clamp01((t - 0.65f) / 0.35f));
            yield return null;
        }

        _canvasGroup.alpha = 0f;
        _routine = null;
        _onComplete?.Invoke(this);
    }

    private void CacheComponents()
    {
        if (_rectTransform == null)
        {
            _rectTransform = transform as RectTransform;
        }
        if (_canvasGroup == null)
        {
            _canvasGroup = GetComponent<CanvasGroup>();
        }
        if (_text == null)
        {
            _text = GetComponent<TextMeshProUGUI>();
        }
    }

    private static float EaseOutCubic(float t)
    {
        t = Mathf.Clamp01(t);
        return 1f - Mathf.Pow(1f - t, 3f);
    }
}
