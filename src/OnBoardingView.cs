/*
 * Animated onboarding hint panel that fades and scales a background in and out with LeanTween,
 * using unscaled time so the tweens keep running when Time.timeScale is zero, and hides itself
 * after a set duration. Each step is an OnBoardingIndication chosen by ID from either a desktop
 * array or a mobile array. EnableIndication and TransitionToStep both record their scale tween in
 * currentTween and their hide timer in autoHideTweenId. CancelLeanTweens uses these to stop
 * pending callbacks before a new animation starts. The view can also tint a map sprite and move
 * the background between two positions.
 */
using UnityEngine;
using UnityEngine.UI;

public class OnBoardingView : ViewBase
{
    [Header("Configuration")]
    [SerializeField] private bool isOnboardingForMobile = false;
    /// <summary>
    /// When true, Awake skips SetOnboardingPlatform, so the inspector value of
    /// isOnboardingForMobile is kept.
    /// </summary>
    [SerializeField] private bool isTesting = false;
    [Space]
    [SerializeField] private float indicationTime;
    [SerializeField] private RectTransform indicationBg;
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private OnBoardingIndication[] indicationItems;
    [SerializeField] private OnBoardingIndication[] indicationItemsForMobile;
    [SerializeField] private Button questionButton;
        [SerializeField] private float displayDuration = 2.5f; // Duration to display before auto-closing

    [Space]
    [Header("Map Instructions")]
    [SerializeField] private SpriteRenderer levelMapImg;

    /// <summary>
    /// Handle to the latest scale tween; CancelLeanTweens cancels it so its completion callback
    /// cannot fire late.
    /// </summary>
    private LTDescr currentTween;
    private Vector2 initialPosition = new Vector2(-870f, 425);
    private Vector2 downPosition = new Vector2(-870,-376f);
    private int autoHideTweenId = -1; // Track auto-hide tween ID

    public bool IsOnboardingForMobile => isOnboardingForMobile;

    void Awake()
    {
        if(isTesting == false)
            SetOnboardingPlatform();
    }

    #region Health Check
    /// <summary>
    /// Sets isOnboardingForMobile to false, so outside test mode GetActiveIndications returns the
    /// desktop array.
    /// </summary>
    void SetOnboardingPlatform()
    {
        isOnboardingForMobile = false;
    }
    #endregion
    public override void Initialize()
    {
        EnableIndication(true);
    }

    #region External Call Health Check
    /// <summary>
    /// Returns true when any non-null entry in the active array has this ID; a null array or no
    /// match gives false.
    /// </summary>
    public bool HasIndication(int value)
    {
        var items = GetActiveIndications();
        if (items == null) return false;

        foreach (OnBoardingIndication indication in items)
        {
            if (indication == null) continue;
            if (indication.IndicationID == value) return true;
        }
        return false;
    }

    /// <summary>
    /// Activates every entry whose ID matches and deactivates all others, so an ID with no match
    /// hides every step; null entries are skipped.
    /// </summary>
    public void SetIndication(int value)
    {
        var items = GetActiveIndications();
        if (items == null) return;

        foreach (OnBoardingIndication indication in items)
        {
            if (indication == null) continue;

            if (indication.IndicationID == value)
            {
                indication.Initialize();
                continue;
            }

            indication.Conclude();
        }
    }

    OnBoardingIndication[] GetActiveIndications()
    {
        if(isOnboardingForMobile == false) return indicationItems;

        return indicationItemsForMobile;
    }
    #endregion

    #region Enable Indication
    /// <summary>
    /// Expects the button to have at least one child; the first child's active state follows the
    /// button's interactability.
    /// </summary>
    public void EnableQuestionButton(bool value)
    {
        questionButton.interactable = value;
        questionButton.transform.GetChild(0).gameObject.SetActive(value);
    }

    /// <summary>
    /// Cancelling first stops an earlier hide's completion callback from deactivating the panel
    /// while it is being shown again, and stops an old auto-hide timer.
    /// </summary>
    public void EnableIndication(bool value)
    {
        CancelLeanTweens();

        if (value)
        {
            // Start indication
            indicationBg.gameObject.SetActive(true);
            // Show always starts from transparent at 0.8 scale, so the bounce to full size looks
            // the same wherever the last animation stopped.
            canvasGroup.alpha = 0;
            indicationBg.localScale = Vector3.one * 0.8f;

            // Fade in
            LeanTween.alphaCanvas(canvasGroup, 1f, indicationTime)
                .setIgnoreTimeScale(true)
                .setEase(LeanTweenType.easeOutQuad);

            // Scale up with bounce
            currentTween = LeanTween.scale(indicationBg, Vector3.one, indicationTime)
                .setIgnoreTimeScale(true)
                .setEase(LeanTweenType.easeOutBack)
                .setOnComplete(() => 
                {
                    // Clicks reach the panel only once the bounce has finished; the timer ID is
                    // stored so a later cancel can stop the auto-hide.
                    canvasGroup.blocksRaycasts = true;
                    // Auto-hide after display duration
                    autoHideTweenId = LeanTween.delayedCall(displayDuration, () => 
                    {
                        EnableIndication(false);
                    }).setIgnoreTimeScale(true).id;
                });
            // The show path returns here; the code below runs only when hiding.
            return;
        }

        // End indication
        canvasGroup.blocksRaycasts = false;
        
        // Fade out
        LeanTween.alphaCanvas(canvasGroup, 0, indicationTime / 2f)
            .setIgnoreTimeScale(true)
            .setEase(LeanTweenType.easeInQuad);

        // Scale down
        currentTween = LeanTween.scale(indicationBg, Vector3.one * 0.8f, indicationTime / 2f)
            .setIgnoreTimeScale(true)
            .setEase(LeanTweenType.easeInBack)
            .setOnComplete(() => 
            {
                // The panel is deactivated only when the half-length scale-down completes, so
                // cancelling currentTween before then leaves it active.
                indicationBg.gameObject.SetActive(false);
            });
    }

    /// <summary>
    /// Hides the current step over half of indicationTime, switches to stepId while the panel is
    /// invisible, then shows it again with the full bounce and a fresh auto-hide timer.
    /// </summary>
    public void TransitionToStep(int stepId, System.Action onTransitionComplete = null)
    {
        CancelLeanTweens();
        
        // Fade out current indication
        canvasGroup.blocksRaycasts = false;
        
        // Raycasts are turned off above before this fade, so the panel cannot be clicked while it
        // is changing steps.
        LeanTween.alphaCanvas(canvasGroup, 0, indicationTime / 2f)
            .setIgnoreTimeScale(true)
            .setEase(LeanTweenType.easeInQuad);

        currentTween = LeanTween.scale(indicationBg, Vector3.one * 0.8f, indicationTime / 2f)
            .setIgnoreTimeScale(true)
            .setEase(LeanTweenType.easeInBack)
            .setOnComplete(() => 
            {
                // Switch to new indication
                SetIndication(stepId);
                // The callback runs after the new step is selected but before it fades in, while
                // alpha is still about 0.
                onTransitionComplete?.Invoke();
                
                // Fade in new indication
                indicationBg.gameObject.SetActive(true);
                // These reset the starting state that the fade-out left behind, in the same way as
                // EnableIndication's show path.
                canvasGroup.alpha = 0;
                indicationBg.localScale = Vector3.one * 0.8f;

                LeanTween.alphaCanvas(canvasGroup, 1f, indicationTime)
                    .setIgnoreTimeScale(true)
                    .setEase(LeanTweenType.easeOutQuad);

                // currentTween is reassigned here so that a cancel during the fade-in stops this
                // tween rather than the finished one.
                currentTween = LeanTween.scale(indicationBg, Vector3.one, indicationTime)
                    .setIgnoreTimeScale(true)
                    .setEase(LeanTweenType.easeOutBack)
                    .setOnComplete(() => 
                    {
                        // As in EnableIndication, clicks are enabled only after the bounce, and
                        // the new timer ID replaces the old one.
                        canvasGroup.blocksRaycasts = true;
                        // Reset auto-hide timer for new indication
                        autoHideTweenId = LeanTween.delayedCall(displayDuration, () => 
                        {
                            EnableIndication(false);
                        }).setIgnoreTimeScale(true).id;
                    });
            });
    }

    /// <summary>
    /// Hides the panel at once, without any animation.
    /// </summary>
    public void CloseScreen()
    {
        indicationBg.gameObject.SetActive(false);
        canvasGroup.blocksRaycasts = false;
    }

    /// <summary>
    /// -1 marks that no auto-hide timer is pending; both handles are cleared after cancelling so a
    /// second call does nothing.
    /// </summary>
    public void CancelLeanTweens()
    {
        if (currentTween != null)
        {
            LeanTween.cancel(currentTween.id);
            currentTween = null;
        }
        
        if (autoHideTweenId != -1)
        {
            LeanTween.cancel(autoHideTweenId);
            autoHideTweenId = -1;
        }
    }
    #endregion

    public void ChangeMapColor(bool changeColor)
    {
        if (levelMapImg != null)
        {
            if (changeColor)
            {
                // Dims the map sprite to a gray tint; passing false restores white, which shows
                // the sprite's own colors. A missing sprite is ignored.
                levelMapImg.color = new Color(0.333f,0.333f,0.333f);
            }
            else
            {
                levelMapImg.color = Color.white;
            }
        }
    }

    /// <summary>
    /// After 1.4 s of unscaled time, moves the background to downPosition or initialPosition. This
    /// delayed call is stored in neither currentTween nor autoHideTweenId.
    /// </summary>
    public void DownBackground(bool isDown)
    {
        CancelLeanTweens();

        if (isDown)
        {
            LeanTween.delayedCall(1.4f, () =>
            {
                indicationBg.transform.localPosition = downPosition;
            }).setIgnoreTimeScale(true);
        }
        else
        {
            LeanTween.delayedCall(1.4f, () =>
            {
                indicationBg.transform.localPosition = initialPosition;
            }).setIgnoreTimeScale(true);
        }
    }

    /// <summary>
    /// Uses the animated hide rather than an instant one.
    /// </summary>
    public override void Disable()
    {
        EnableIndication(false);
    }
}
