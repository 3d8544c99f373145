/*
 * Vibrates when an MMTouchButton is first pressed, using either the attack pulse or the action
 * pulse. When autoSubscribeToPress is set it hooks Play to ButtonPressedFirstTime while enabled;
 * Play can also be called directly. CanPlay requires haptics to be enabled and, unless
 * requireMobileInput is off, either a mobile platform or an InputManager that reports mobile
 * input.
 */
using MoreMountains.TopDownEngine;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(MMTouchButton))]
public class TouchButtonHapticFeedback : MonoBehaviour
{
    public enum FeedbackTypes
    {
        Attack,
        Action
    }

    [Header("Dependencies")]
    [SerializeField] private MMTouchButton touchButton;

    [Header("Settings")]
    [SerializeField] private FeedbackTypes feedbackType = FeedbackTypes.Action;
    [SerializeField] private bool autoSubscribeToPress = true;
    [SerializeField] private bool requireMobileInput = true;

    private void Awake()
    {
        if(touchButton == null)
        {
            touchButton = GetComponent<MMTouchButton>();
        }
    }

    private void OnEnable()
    {
        MobileHaptics.EnsureInitialized();

        if(autoSubscribeToPress && touchButton != null)
        {
            touchButton.ButtonPressedFirstTime.AddListener(Play);
        }
    }

    private void OnDisable()
    {
        // Uses the same condition as OnEnable, so the listener added there is the one removed
        // here.
        if(autoSubscribeToPress && touchButton != null)
        {
            touchButton.ButtonPressedFirstTime.RemoveListener(Play);
        }
    }

    public void Play()
    {
        if(!CanPlay())
        {
            return;
        }

        switch(feedbackType)
        {
            case FeedbackTypes.Attack:
                MobileHaptics.PlayAttack();
                break;

            case FeedbackTypes.Action:
                MobileHaptics.PlayAction();
                break;
        }
    }

    private bool CanPlay()
    {
        if(!MobileHaptics.IsEnabled)
        {
            return false;
        }

        if(!requireMobileInput)
        {
            return true;
        }

        // When no InputManager exists, only the platform check decides.
        return Application.isMobilePlatform
            || (MMSingleton<InputManager>.HasInstance
                && MMSingleton<InputManager>.Instance.IsMobile);
    }
}
