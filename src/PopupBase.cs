using System;
using UnityEngine;

/// <summary>
/// Base class to generate popups
/// </summary>
public abstract class PopupBase : MonoBehaviour
{
    /// <summary>
    /// Callback to inform that you answered yes or no question.
    /// </summary>
    public Action<AnswerType> OnConclude;

    /// <summary>
    /// Callback to inform that you answered multiple questions.
    /// </summary>
    public Action<MultipleChoiceAnswerType> OnConcludeQuestion;

    /// <summary>
    /// Type of popup
    /// </summary>
    public PopupType PopupType;

    /// <summary>
    /// Caps the close fade: with timeToClose at its default of 1, the fade lasts only 0.25 seconds.
    /// </summary>
    private const float MaxCloseDuration = 0.25f;

    /// <summary>
    /// Animate enter popup
    /// </summary>
    public bool AnimateOpen { get; set; } = true;

    /// <summary>
    /// Animate exit popup
    /// </summary>
    public bool AnimateClose { get; set; } = true;

    [Header("Popup Components")]

    /// <summary>
    /// Component for scale and alpha poup
    /// </summary>
    [SerializeField] private CanvasGroup canvasGroup;

    /// <summary>
    /// Time to open pop up
    /// </summary>
    [SerializeField] private float timeToOpen;

    /// <summary>
    /// Time to close pop up
    /// </summary>
    [SerializeField] private float timeToClose = 1f;

    /// <summary>
    /// Indicates wheter the popup is open or not
    /// </summary>
    protected bool isPopOpened;

    /// <summary>
    /// Guards Close against re-entry while a fade-out is still running.
    /// </summary>
    private bool isClosing;

    /// <summary>
    /// Setup popup information
    /// </summary>
    /// <param name="_title">Question title</param>
    /// <param name="_description">Question description</param>
    /// <param name="_time">Time to complete the questionnaire, just for instructions</param>
    /// <param name="optionA">Option of multiple choice</param>
    /// <param name="optionB">Option of multiple choice</param>
    /// <param name="optionC">Option of multiple choice</param>
    /// <param name="optionD">Option of multiple choice</param>
    public virtual void Initialize(string _title = null, string _description = null, string _time = null, string optionA = null, string optionB = null, string optionC = null, string optionD = null)
    {
        // Resets the flags only; input stays ignored until Open finishes.
        isPopOpened = false;
        isClosing = false;
    }

    /// <summary>
    /// Open the popup on camera
    /// </summary>
    public virtual void Open()
    {
        isClosing = false;
        // Cancels any running fade so a pending close callback cannot fire after the popup
        // reopens.
        LeanTween.cancel(canvasGroup.gameObject);

        if (AnimateOpen)
        {
            // Input is enabled only when the fade completes, so clicks and keys during the fade-in
            // are ignored.
            LeanTween.alphaCanvas(canvasGroup, 1, timeToOpen).setOnComplete(() =>
            {
                isClosing = false;
                canvasGroup.blocksRaycasts = true;
                canvasGroup.interactable = true;
                isPopOpened = true;
            }).setIgnoreTimeScale(true);
        }
        else
        {
            canvasGroup.alpha = 1;
            canvasGroup.blocksRaycasts = true;
            canvasGroup.interactable = true;
            isPopOpened = true;
            isClosing = false;
        }
    }

    /// <summary>
    /// Hide popup
    /// </summary>
    public virtual void Close(Action onComplete = null)
    {
        if (isClosing)
            return;

        // Input is cut off at once, before the fade, so an answer cannot be submitted twice.
        isPopOpened = false;
        isClosing = true;
        canvasGroup.blocksRaycasts = false;
        canvasGroup.interactable = false;
        LeanTween.cancel(canvasGroup.gameObject);

        if (AnimateClose)
        {
            float animationDuration = Mathf.Min(timeToClose, MaxCloseDuration);
            // The fade ignores time scale, so it still runs while the game is paused.
            LeanTween.alphaCanvas(canvasGroup, 0, animationDuration).setOnComplete(() =>
            {
                isClosing = false;
                canvasGroup.alpha = 0;
                onComplete?.Invoke();
            }).setIgnoreTimeScale(true);
        }
        else
        {
            canvasGroup.alpha = 0;
            isClosing = false;
            onComplete?.Invoke();
        }
    }

    /// <summary>
    /// Disable popup hide automatically alpha and all button options
    /// </summary>
    public virtual void Disable()
    {
        // Hides instantly and drops any pending close callback, so onComplete never runs after
        // Disable.
        LeanTween.cancel(canvasGroup.gameObject);
        canvasGroup.alpha = 0;
        canvasGroup.blocksRaycasts = false;
        canvasGroup.interactable = false;
        isPopOpened = false;
        isClosing = false;
    }

    /// <summary>
    /// Event reference when object is disabled
    /// </summary>
    public virtual void OnDisable()
    {
        Disable();
    }
}
