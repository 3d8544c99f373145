/*
 * Plays a one-shot credits sequence. StartAnimation shows the canvas group and tweens a cash icon
 * and a credits block toward target positions. When the credits tween ends, a delayed call waits,
 * then the group fades to zero alpha, deactivates and raises OnComplete. Start positions are
 * cached once in Awake so each run restarts from the same layout. With the defaults (1 s move, 2 s
 * wait, 0.5 s fade), OnComplete fires about 3.5 s after StartAnimation.
 */
using UnityEngine;
using UnityEngine.Events;

public class CreditsView : ViewBase
{	
	[SerializeField] private RectTransform cashIcon;
	[SerializeField] private RectTransform credits;
	[SerializeField] private CanvasGroup canvasGroup;
	[SerializeField] private LeanTweenType leanTweenType;
	
	[Space]
	public UnityEvent OnComplete;
	
	[SerializeField] private float cashMoveDuration = 1f;
	[SerializeField] private float creditsMoveDuration = 1f;
	[SerializeField] private float fadeDuration = 0.5f;
	[SerializeField] private float waitDuration = 2f;
	[SerializeField] private Vector2 cashTargetPosition = new Vector2(0, -500); 
	[SerializeField] private Vector2 creditsTargetPosition = new Vector2(0, -500);
	
	private Vector2 initialCashPosition;
	private Vector2 initialCreditsPosition;
	
	private void Awake()
	{
		// Cached before any tween moves them; StartAnimation snaps back to these values, so
		// replaying the sequence does not begin from the previous end position.
		initialCashPosition   = cashIcon.anchoredPosition;
		initialCreditsPosition = credits.anchoredPosition;
		Initialize();
	}

	public override void Initialize()
	{
		canvasGroup.alpha = 0f;
		canvasGroup.blocksRaycasts = false;
		canvasGroup.interactable = false;
	}
	
	public override void Disable()
	{
		canvasGroup.alpha = 0f;
		canvasGroup.blocksRaycasts = false;
		canvasGroup.interactable = false;
	}

	public void StartAnimation()
	{
		MinigameTutorialEvent.Trigger(MinigameTutorialType.HidePanel);

		cashIcon.anchoredPosition = initialCashPosition;
		credits.anchoredPosition  = initialCreditsPosition;

		canvasGroup.gameObject.SetActive(true);
		canvasGroup.alpha = 1f;
		canvasGroup.blocksRaycasts = true;
		canvasGroup.interactable   = true;
		
		LeanTween.move(cashIcon, cashTargetPosition, cashMoveDuration).setEase(leanTweenType);
		// Only the credits tween drives the chain, so the wait starts after creditsMoveDuration
		// whatever cashMoveDuration is.
		LeanTween.move(credits, creditsTargetPosition, creditsMoveDuration).setEase(leanTweenType).setOnComplete(WaitBeforeFadeOut);
	}

	private void WaitBeforeFadeOut()
	{
		LeanTween.delayedCall(waitDuration, FadeOutCanvasGroup);
	}

	private void FadeOutCanvasGroup()
	{
		LeanTween.alphaCanvas(canvasGroup, 0f, fadeDuration)
		         .setEase(LeanTweenType.easeInOutQuad)
		         .setOnComplete(OnFadeComplete);
	}

	private void OnFadeComplete()
	{
		canvasGroup.gameObject.SetActive(false);
		canvasGroup.blocksRaycasts = false;
		canvasGroup.interactable   = false;
		OnComplete?.Invoke();
	}
}
