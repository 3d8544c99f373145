/*
 * Drives the HUD: it sets the fuel and wealth bar fills, and it shows or hides the HUD canvas
 * group, the mobile control groups and the pause button. Hiding or showing happens when a dialogue
 * conversation starts or ends, or when a minigame tutorial event arrives. Any inspector reference
 * left empty is found by object name among the children on Awake and again on OnEnable. The shared
 * _inConversation flag makes the visibility setter ignore calls, so the start and end handlers
 * must hide before setting the flag and clear the flag before showing. Enabling also forces the
 * input manager into mobile mode.
 */
using UnityEngine;
using UnityEngine.UI;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using PixelCrushers.DialogueSystem;
using System.Collections.Generic;

public class GUIManagerExtended : MMSingleton<GUIManagerExtended>, MMEventListener<MinigameTutorialEvent>
{
    /// the fuel bars to update
    [Tooltip("the fuel bars to update")]
    public Image[] FuelBars;

    /// the wealth bars to update
    [Tooltip("the wealth bars to update")]
    public Image[] WealthBars;

    /// the HUD
    [Tooltip("the HUD")]
    public CanvasGroup canvasGroupHUD;
    /// <summary>
    /// Mobile control groups that fade and block input together with the HUD. When this is empty,
    /// it is filled from named groups under the HUD.
    /// </summary>
    public CanvasGroup[] buttonMobileHUD;
    public Transform pauseButton;
    /// <summary>
    /// While this is true, SetCanvasGroupdHUDVisibility and InitializeHUDRaycasts return at once,
    /// so the HUD keeps the state it had when the conversation began.
    /// </summary>
    protected bool _inConversation;

    protected override void Awake()
    {
        base.Awake();
        // Resolves only fields that are still empty, so the second call in OnEnable leaves
        // references found here untouched.
        ResolveReferences();
    }
    protected virtual void OnEnable()
    {
        ResolveReferences();
        InitializeHUDRaycasts();

        EventRegister.MMEventStartListening<MinigameTutorialEvent>(this);
        // Subscription happens only if a dialogue manager exists at enable time. Otherwise
        // conversations do not hide the HUD until the next enable.
        if (DialogueManager.instance != null)
        {
            DialogueManager.instance.conversationStarted += OnConversationStarted;
            DialogueManager.instance.conversationEnded += OnConversationEnded;
        }

        // Prefers the registered singleton and falls back to a scene search. If neither finds a
        // manager, the input mode is left as it is.
        InputManager inputManager = MMSingleton<InputManager>.HasInstance
            ? MMSingleton<InputManager>.Instance
            : FindObjectOfType<InputManager>();

        if (inputManager != null)
        {
            inputManager.InputForcedMode = InputManager.InputForcedModes.Mobile;
        }
    }

    protected virtual void InitializeHUDRaycasts()
    {
        if (_inConversation) { return;}
        // Only turns raycasts on, and only for a visible HUD. A hidden HUD (alpha 0) stays
        // click-through.
        if (canvasGroupHUD != null && canvasGroupHUD.alpha > 0)
        {
            canvasGroupHUD.blocksRaycasts = true;
        }
    }

    protected void OnConversationStarted(Transform t)
    {
        // Hides before setting the flag. Once the flag is set, the visibility call returns early,
        // so swapping these lines would leave the HUD visible during the conversation.
        SetCanvasGroupdHUDVisibility(0);
        SetInConversation(true);
    }

    protected void OnConversationEnded(Transform t)
    {
        // Clears the flag first, because otherwise the show call would be ignored and the HUD
        // would stay hidden.
        SetInConversation(false);
        SetCanvasGroupdHUDVisibility(1);
    }

    protected void SetInConversation(bool inConversation)
    {
        _inConversation = inConversation;
    }

    /// <summary>
    /// Each non-null bar gets fill currentFuel / maxFuel, so 30 of 120 gives 0.25. A maxFuel of
    /// zero leaves every bar unchanged instead of dividing by zero.
    /// </summary>
    public virtual void UpdateFuelBar(float currentFuel, float minFuel, float maxFuel, string playerID)
    {
        if (FuelBars == null) { return; }
        if (FuelBars.Length == 0) { return; }
        foreach (Image fuelBar in FuelBars)
        {
            if (fuelBar != null && (maxFuel != 0))
            {
                fuelBar.fillAmount = currentFuel / maxFuel;
            }
        }
    }

    /// <summary>
    /// Same rule as the fuel bars: 50 of 200 sets each bar to 0.25, and a maxWealth of zero skips
    /// the update.
    /// </summary>
    public virtual void UpdateWealthBar(float currentWealth, float minWealth, float maxWealth)
    {
        if (WealthBars == null){ return; }
        if(WealthBars.Length == 0){ return; }
        foreach (Image wealthBar in WealthBars)
        {
            if (wealthBar != null && (maxWealth != 0))
            {
                wealthBar.fillAmount = currentWealth / maxWealth;
            }
        }
    }

    /// <summary>
    /// Only an alpha of exactly 0 makes the groups click-through. Any other value, even 0.5, blocks
    /// raycasts. Null entries in the mobile array are skipped.
    /// </summary>
    protected virtual void SetCanvasGroupdHUDVisibility(float alpha)
    {
        if (_inConversation){ return; }
        if (canvasGroupHUD != null)
        {
            canvasGroupHUD.alpha = alpha;
            canvasGroupHUD.blocksRaycasts = alpha == 0 ? false : true;
        }

        if (buttonMobileHUD == null)
        {
            return;
        }

        foreach (CanvasGroup child in buttonMobileHUD)
        {
            if (child != null)
            {
                child.alpha = alpha;
                child.blocksRaycasts = alpha == 0 ? false : true;
            }
        }
    }

    /// <summary>
    /// Clears the conversation flag first so the show call takes effect even if a conversation
    /// never reported its end.
    /// </summary>
    public virtual void RestoreHUDVisibility()
    {
        SetInConversation(false);
        SetCanvasGroupdHUDVisibility(1);
        SetActivePauseButton(true);
    }

    protected virtual void SetActivePauseButton(bool isActive)
    {
        if (pauseButton != null)
        {
            pauseButton.gameObject.SetActive(isActive);
        }
    }

    /// <summary>
    /// ShowInstructions, HidePanel and ShowPanelPopUp hide the HUD and pause button, while
    /// HideInstructions and ShowPanel show them. During a conversation only the pause button
    /// changes, since the visibility setter returns early.
    /// </summary>
    public void OnMMEvent(MinigameTutorialEvent eventType)
    {
        switch (eventType.EventType)
        {
            case MinigameTutorialType.ShowInstructions:
                SetCanvasGroupdHUDVisibility(0);
                SetActivePauseButton(false);
                break;

            case MinigameTutorialType.HideInstructions:
                SetCanvasGroupdHUDVisibility(1);
                SetActivePauseButton(true);
                break;

            case MinigameTutorialType.ShowPanel:
                SetCanvasGroupdHUDVisibility(1);
                SetActivePauseButton(true);
                break;

            case MinigameTutorialType.HidePanel:
                SetCanvasGroupdHUDVisibility(0);
                SetActivePauseButton(false);
                break;

            case MinigameTutorialType.ShowPanelPopUp:
                SetCanvasGroupdHUDVisibility(0);
                SetActivePauseButton(false);
                break;
        }
    }

    /// <summary>
    /// Searches children, including inactive ones, by exact object name. The HUD must be resolved
    /// before the mobile groups, because their search keeps only groups below the HUD.
    /// </summary>
    protected virtual void ResolveReferences()
    {
        if (canvasGroupHUD == null)
        {
            canvasGroupHUD = FindChildComponentByName<CanvasGroup>("HUD");
        }

        if (buttonMobileHUD == null || buttonMobileHUD.Length == 0)
        {
            buttonMobileHUD = ResolveMobileButtonCanvasGroups();
        }

        if (pauseButton == null)
        {
            pauseButton = FindChildTransformByName("PauseButton");
        }

        if (FuelBars == null || FuelBars.Length == 0)
        {
            FuelBars = ResolveImagesByName("FuelOilBar");
        }

        if (WealthBars == null || WealthBars.Length == 0)
        {
            WealthBars = ResolveImagesByName("WealthBar");
        }
    }

    /// <summary>
    /// Keeps groups below the HUD that carry one of five names. If no HUD was found, the child test
    /// is skipped and a matching name anywhere under this object qualifies.
    /// </summary>
    protected virtual CanvasGroup[] ResolveMobileButtonCanvasGroups()
    {
        var foundCanvasGroups = GetComponentsInChildren<CanvasGroup>(true);
        var mobileButtonCanvasGroups = new List<CanvasGroup>();

        foreach (CanvasGroup canvasGroup in foundCanvasGroups)
        {
            if (canvasGroup == null || canvasGroup == canvasGroupHUD)
            {
                continue;
            }

            if (canvasGroupHUD != null && !canvasGroup.transform.IsChildOf(canvasGroupHUD.transform))
            {
                continue;
            }

            if (canvasGroup.name != "Buttons" &&
                canvasGroup.name != "Joystick" &&
                canvasGroup.name != "Arrows" &&
                canvasGroup.name != "PuzzleResetButton" &&
                canvasGroup.name != "QuestionImage")
            {
                continue;
            }

            mobileButtonCanvasGroups.Add(canvasGroup);
        }

        return mobileButtonCanvasGroups.ToArray();
    }

    /// <summary>
    /// Returns every match, possibly an empty array. An empty result makes ResolveReferences search
    /// again on the next enable.
    /// </summary>
    protected virtual Image[] ResolveImagesByName(string objectName)
    {
        var foundImages = GetComponentsInChildren<Image>(true);
        var resolvedImages = new List<Image>();

        foreach (Image image in foundImages)
        {
            if (image == null || image.name != objectName)
            {
                continue;
            }

            resolvedImages.Add(image);
        }

        return resolvedImages.ToArray();
    }

    /// <summary>
    /// Returns the first match in GetComponentsInChildren order, or null when none has that name.
    /// </summary>
    protected virtual T FindChildComponentByName<T>(string objectName) where T : Component
    {
        var childComponents = GetComponentsInChildren<T>(true);

        foreach (T child in childComponents)
        {
            if (child == null || child.name != objectName)
            {
                continue;
            }

            return child;
        }

        return null;
    }

    protected virtual Transform FindChildTransformByName(string objectName)
    {
        Transform[] childTransforms = GetComponentsInChildren<Transform>(true);

        foreach (Transform child in childTransforms)
        {
            if (child == null || child.name != objectName)
            {
                continue;
            }

            return child;
        }

        return null;
    }

    protected virtual void OnDisable()
    {
        // Mirrors OnEnable so that a disabled manager no longer reacts to tutorial or conversation
        // events.
        EventRegister.MMEventStopListening<MinigameTutorialEvent>(this);

        if (DialogueManager.instance != null)
        {
            DialogueManager.instance.conversationStarted -= OnConversationStarted;
            DialogueManager.instance.conversationEnded -= OnConversationEnded;
        }
    }
}
