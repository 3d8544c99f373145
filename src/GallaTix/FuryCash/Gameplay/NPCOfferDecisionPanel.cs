/*
 * Runs one modal UI panel that asks the player to accept or refuse an offer. It can show a fixed
 * offer (Show) or a quantity pick with plus/minus buttons (ShowQuantity), and it can also show an
 * alert with no choice (ShowLoanSharkAlert). Each Show call writes its callbacks and alert data
 * into fields and builds the view, and the two decision variants also freeze the first player and
 * focus the first button. Update then feeds keyboard or InputManager input into the same handlers
 * the buttons call. A true result from the confirm delegate swaps the decision content for an
 * alert that closes after a delay or on submit, and then runs the completion callback; Hide clears
 * all stored callbacks.
 */
using MoreMountains.TopDownEngine;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GallaTix.FuryCash.Gameplay
{
    /// <summary>
    /// Decision modal for NPC task Q/D offers (General).
    /// Shows task title, optional cost/item display, and YES/NO/CLOSE buttons.
    /// YES calls the onConfirm delegate and shows the success or failure alert.
    /// NO/CLOSE just closes the modal.
    ///
    /// Editor setup: Instance exists as soon as this panel's GameObject is active in a scene.
    /// </summary>
    public class NPCOfferDecisionPanel : MonoBehaviour
    {
        /// <summary>
        /// Read by EnsureCanvas when panelRoot has no Canvas among its parents. True adds a Canvas
        /// to panelRoot itself, while false only logs a warning and leaves the panel unrendered.
        /// </summary>
        [SerializeField] private bool createOwnCanvasWhenNeeded = true;
        /// <summary>
        /// When true, EnsureCanvas sets overrideSorting and ownCanvasSortingOrder on whatever
        /// canvas it finds or creates, including a parent canvas that already exists.
        /// </summary>
        [SerializeField] private bool enforceSortingOrder = true;
        [SerializeField] private int ownCanvasSortingOrder = 32760;
        /// <summary>
        /// Applied to costIcon in Awake and again on every SetCostIcon call, so a swapped sprite
        /// keeps the same aspect setting.
        /// </summary>
        [SerializeField] private bool preserveCostIconAspect = true;

        [Header("Panel Root")]
        [SerializeField] private GameObject panelRoot;
        /// <summary>
        /// When present, visibility is faded through its alpha; without one, SetVisible toggles
        /// panelRoot on and off with no fade.
        /// </summary>
        [SerializeField] private CanvasGroup panelCanvasGroup;
        /// <summary>
        /// When set, SetDecisionContentVisible toggles only this object; when null, it toggles
        /// title, cost, item, quantity, portrait and buttons one by one.
        /// </summary>
        [SerializeField] private GameObject decisionContentRoot;

        [Header("Title")]
        [SerializeField] private TextMeshProUGUI titleText;

        [Header("Cost / Item Display")]
        [SerializeField] private GameObject costContainer;
        [SerializeField] private Image costIcon;
        [SerializeField] private TextMeshProUGUI costText;
        [SerializeField] private GameObject itemContainer;
        [SerializeField] private Image itemIcon;
        [SerializeField] private TextMeshProUGUI itemNameText;

        [Header("Buttons")]
        [SerializeField] private BaseElementInteractable confirmButton;
        [SerializeField] private BaseElementInteractable cancelButton;
        [SerializeField] private BaseElementInteractable closeButton;

        [Header("Success Alert")]
        [SerializeField] private GameObject successAlertPanel;
        [SerializeField] private TextMeshProUGUI successAlertMessageText;
        [SerializeField] private TextMeshProUGUI successAlertItemNameText;
        [SerializeField] private BaseElementInteractable successAlertCloseButton;

        [Header("Loan Shark Alert")]
        [SerializeField] private GameObject elFixerAlert;
        [SerializeField] private Image elFixerPortraitImage;
        [SerializeField] private TextMeshProUGUI elFixerMessageText;
        [SerializeField] private GameObject debtContainer;
        [SerializeField] private TextMeshProUGUI debtValueText;
        /// <summary>
        /// If left unassigned, this falls back to the GameObject of successAlertMessageText, both
        /// in AutoResolveReferences and in ConfigureLoanSharkAlert.
        /// </summary>
        [SerializeField] private GameObject defaultAlertMessageObject;
        [SerializeField] private GameObject alertDescriptionContainer;
        [SerializeField] private GameObject elFixerDecisionPortrait;

        [Header("Quantity")]
        [SerializeField] private GameObject quantityButtonsRoot;
        [SerializeField] private GameObject quantityBackground;
        [SerializeField] private TextMeshProUGUI quantityValueText;
        /// <summary>
        /// Plus and minus are looked up both as Unity Buttons and as BaseElementInteractables under
        /// the same child names, and Awake subscribes whichever ones are found.
        /// </summary>
        [SerializeField] private Button quantityPlusButton;
        [SerializeField] private Button quantityMinusButton;
        [SerializeField] private BaseElementInteractable quantityPlusInteractable;
        [SerializeField] private BaseElementInteractable quantityMinusInteractable;

        [Header("Audio")]
        [SerializeField] private AudioSource audioSource;
        [SerializeField] private AudioClip sfxOpen;
        [SerializeField] private AudioClip sfxClose;
        [SerializeField] private AudioClip sfxSelect;
        [SerializeField] private AudioClip sfxConfirm;
        [SerializeField] private AudioClip sfxCancel;

        // Callback for YES
        private Func<bool> _onConfirm;
        /// <summary>
        /// Used instead of _onConfirm while _quantityMode is true and receives the chosen quantity.
        /// Each Show variant sets one of the two and nulls the other.
        /// </summary>
        private Func<int, bool> _onQuantityConfirm;
        private Action _onDecline;
        /// <summary>
        /// Run after the alert finishes, whether by timeout, by submit/close input or by the
        /// alert's close button.
        /// </summary>
        private Action _onSuccessComplete;
        /// <summary>
        /// Set only by Show. When it returns null or whitespace after a failed confirm, the panel
        /// just closes with no alert.
        /// </summary>
        private Func<string> _failureMessageProvider;
        private string _successMessage;
        private string _successItemName;
        /// <summary>
        /// When non-null, ShowSuccessAlert uses the El Fixer layout (portrait, message, optional
        /// debt) instead of the default message layout.
        /// </summary>
        private LoanSharkAlertData _successLoanSharkAlertData;
        /// <summary>
        /// Always clamped to zero or more by the Show methods.
        /// </summary>
        private float _successCompleteDelay;

        /// <summary>
        /// After ShowQuantity these hold min at least 1, max at least min, step at least 1, and
        /// value within [min, max]; plus/minus keep the value in that range.
        /// </summary>
        private int _quantityValue;
        private int _quantityMin;
        private int _quantityMax;
        private int _quantityStep;
        /// <summary>
        /// A composite format string where {0} is replaced by the quantity; when empty,
        /// UpdateQuantityDisplay falls back to "+${0}".
        /// </summary>
        private string _quantityCostFormat;
        private Func<int, string> _quantityCostTextProvider;
        private Func<int, string> _quantityItemNameTextProvider;
        /// <summary>
        /// Captured in Awake from the sprite set on costIcon in the scene, and restored whenever no
        /// override sprite is given.
        /// </summary>
        private Sprite _defaultCostIcon;
        /// <summary>
        /// Chooses which confirm delegate runs, enables the plus/minus handlers, and drives the
        /// quantity widgets in SetDecisionContentVisible.
        /// </summary>
        private bool _quantityMode;
        /// <summary>
        /// Kept so SetDecisionContentVisible can re-show the portrait only for quantity offers that
        /// asked for it.
        /// </summary>
        private bool _showElFixerDecisionPortrait;
        /// <summary>
        /// Handle of the running alert timer, kept so a new alert or a close can stop it before it
        /// fires.
        /// </summary>
        private Coroutine _successCoroutine;
        private RectTransform _panelRect;
        /// <summary>
        /// The "GloveSelector" pointer moved next to the focused button. It is null when no such
        /// child exists, and every glove method then does nothing.
        /// </summary>
        private RectTransform _gloveRect;
        /// <summary>
        /// Active/inactive child graphics for each button, built once in CachePanelReferences, used
        /// to highlight the focused button.
        /// </summary>
        private ButtonVisualState _confirmButtonVisuals;
        private ButtonVisualState _cancelButtonVisuals;
        private ButtonVisualState _closeButtonVisuals;
        [Header("Navigation")]
        [SerializeField] private float navigationThreshold = 0.5f;
        /// <summary>
        /// Keyboard fallback for submit. While an InputManager with an InteractButton exists,
        /// IsSubmitHeld reads only that button, not this key.
        /// </summary>
        [SerializeField] private KeyCode submitKey = KeyCode.X;
        [SerializeField] private KeyCode closeKey = KeyCode.Escape;
        [Header("Animation")]
        [SerializeField] private float fadeDuration = 0.2f;
        /// <summary>
        /// First player from LevelManager, cached after the first lookup that finds one.
        /// </summary>
        private Character _character;
        /// <summary>
        /// Last frame's held horizontal direction, used to turn a held stick into one step per
        /// push.
        /// </summary>
        private Vector2Int _lastNavigationDirection;
        /// <summary>
        /// Index into the current GetAvailableButtons array, not into a fixed list, so its meaning
        /// changes when buttons are hidden.
        /// </summary>
        private int _focusedButtonIndex;
        private bool _isOpen;
        /// <summary>
        /// While true, input only closes the alert; left/right and button triggering are skipped.
        /// </summary>
        private bool _isShowingSuccessAlert;
        /// <summary>
        /// Set on every open so Update ignores all input until submit is released. A submit still
        /// held as the panel opens is therefore not taken as a press on the focused YES button.
        /// </summary>
        private bool _waitingForSubmitRelease;
        /// <summary>
        /// Pairs each Freeze with exactly one UnFreeze, so repeated Show or Hide calls cannot stack
        /// or over-release.
        /// </summary>
        private bool _didFreezeCharacter;

        #region Singleton

        /// <summary>
        /// Set in Awake and cleared in OnDestroy; it stays null until a panel object has woken.
        /// </summary>
        public static NPCOfferDecisionPanel Instance { get; private set; }

        #endregion

        #region Unity Lifecycle

        /// <summary>
        /// Keeps a single instance: a second panel destroys its own GameObject and subscribes
        /// nothing. References are resolved before caching because CachePanelReferences needs
        /// panelRoot and the buttons. The default cost icon is read before any SetCostIcon call can
        /// overwrite it.
        /// </summary>
        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            AutoResolveReferences();
            CachePanelReferences();

            if (costIcon != null)
            {
                _defaultCostIcon = costIcon.sprite;
                costIcon.preserveAspect = preserveCostIconAspect;
            }

            // Cancel and close both go to HandleDecline, so they behave the same way.
            if (confirmButton != null) confirmButton.OnButtonClicked += HandleConfirm;
            if (cancelButton != null) cancelButton.OnButtonClicked += HandleDecline;
            if (closeButton != null) closeButton.OnButtonClicked += HandleDecline;
            if (successAlertCloseButton != null) successAlertCloseButton.OnButtonClicked += HandleSuccessAlertCloseClicked;
            if (quantityPlusButton != null) quantityPlusButton.onClick.AddListener(HandleQuantityPlusClicked);
            if (quantityMinusButton != null) quantityMinusButton.onClick.AddListener(HandleQuantityMinusClicked);
            if (quantityPlusInteractable != null) quantityPlusInteractable.OnButtonClicked += HandleQuantityPlusClicked;
            if (quantityMinusInteractable != null) quantityMinusInteractable.OnButtonClicked += HandleQuantityMinusClicked;
            RegisterHoverCallbacks();

            EnsureCanvas();
            SetSuccessAlertVisible(false);
            // Immediate hide skips the fade, so the panel is invisible from the first frame.
            SetVisible(false, true);
        }

        /// <summary>
        /// Input is polled only while open. After an open or an alert starts, it waits one or more
        /// frames for submit to be released before navigation is read.
        /// </summary>
        private void Update()
        {
            if (!_isOpen) return;

            if (_waitingForSubmitRelease)
            {
                if (!IsSubmitHeld()) _waitingForSubmitRelease = false;
                return;
            }

            HandleNavigationInput();
        }

        /// <summary>
        /// Removes exactly the handlers Awake added, and releases a freeze this panel still holds
        /// so the player is not left frozen.
        /// </summary>
        private void OnDestroy()
        {
            if (confirmButton != null) confirmButton.OnButtonClicked -= HandleConfirm;
            if (cancelButton != null) cancelButton.OnButtonClicked -= HandleDecline;
            if (closeButton != null) closeButton.OnButtonClicked -= HandleDecline;
            if (successAlertCloseButton != null) successAlertCloseButton.OnButtonClicked -= HandleSuccessAlertCloseClicked;
            if (quantityPlusButton != null) quantityPlusButton.onClick.RemoveListener(HandleQuantityPlusClicked);
            if (quantityMinusButton != null) quantityMinusButton.onClick.RemoveListener(HandleQuantityMinusClicked);
            if (quantityPlusInteractable != null) quantityPlusInteractable.OnButtonClicked -= HandleQuantityPlusClicked;
            if (quantityMinusInteractable != null) quantityMinusInteractable.OnButtonClicked -= HandleQuantityMinusClicked;
            UnregisterHoverCallbacks();
            UnFreezeCharacter();
            // Clears Instance only if it still points here, so a newer panel is not cleared.
            if (Instance == this) Instance = null;
        }

        /// <summary>
        /// Closes without the close sound and without calling the decline callback, since Hide
        /// clears it; the extra UnFreeze covers the case where the panel was already closed.
        /// </summary>
        private void OnDisable()
        {
            if (_isOpen) Hide(false);
            UnFreezeCharacter();
        }

        #endregion

        #region Public API

        /// <summary>
        /// Show the decision panel for an NPC offer.
        /// </summary>
        /// <param name="title">Task title text</param>
        /// <param name="cost">Cost display string (e.g. "+$200", "-$150"), or null/empty to hide cost section</param>
        /// <param name="icon">Item icon sprite, or null to hide item section</param>
        /// <param name="itemName">Item name string, or null to hide</param>
        /// <param name="onConfirm">Delegate called when YES is pressed. Return false to show the failure message or close the modal.</param>
        /// <param name="onDecline">Delegate called when NO or CLOSE is pressed</param>
        /// <param name="successMessage">Message shown in the success alert after YES succeeds</param>
        /// <param name="successItemName">Optional item name shown in the success alert</param>
        /// <param name="successCompleteDelay">Seconds before completing the NPC flow and closing the success alert</param>
        /// <param name="onSuccessComplete">Delegate called after the success alert completes</param>
        /// <param name="failureMessageProvider">Optional provider for a failure message when onConfirm returns false.</param>
        public void Show(
            string title,
            string cost,
            Sprite icon,
            string itemName,
            Func<bool> onConfirm,
            Action onDecline,
            string successMessage,
            string successItemName,
            float successCompleteDelay,
            Action onSuccessComplete,
            Func<string> failureMessageProvider = null,
            Sprite costIconOverride = null)
        {
            // Overwrites all state left by a previous offer, including quantity mode and its text
            // providers, so this call always opens a plain fixed offer.
            _onConfirm = onConfirm;
            _onQuantityConfirm = null;
            _onDecline = onDecline;
            _successMessage = successMessage;
            _successItemName = successItemName;
            _successLoanSharkAlertData = null;
            // A negative delay becomes 0; for example, -1 gives an alert that finishes without
            // waiting.
            _successCompleteDelay = Mathf.Max(0f, successCompleteDelay);
            _onSuccessComplete = onSuccessComplete;
            _failureMessageProvider = failureMessageProvider;
            _quantityMode = false;
            _quantityCostTextProvider = null;
            _quantityItemNameTextProvider = null;

            if (titleText != null) titleText.text = title;

            // Cost text is written only when present; an empty cost hides the container but leaves
            // the old text inside it.
            bool hasCost = string.IsNullOrEmpty(cost) == false;
            if (costContainer != null) costContainer.SetActive(hasCost);
            if (costText != null && hasCost) costText.text = cost;
            // A null override restores the default coin sprite captured in Awake.
            SetCostIcon(costIconOverride);

            // The item section shows if either part exists. For example, a null icon with itemName
            // "Gun" shows the container, disables the icon and shows the name.
            bool hasItem = icon != null || string.IsNullOrEmpty(itemName) == false;
            if (itemContainer != null) itemContainer.SetActive(hasItem);
            // Fixed offers never show the plus/minus controls, even if the previous open was a
            // quantity offer.
            HideFixedQuantityControls();

            if (itemIcon != null && icon != null)
            {
                itemIcon.sprite = icon;
                itemIcon.enabled = true;
            }
            else if (itemIcon != null)
            {
                itemIcon.enabled = false;
            }

            if (itemNameText != null)
            {
                itemNameText.text = hasItem ? itemName : string.Empty;
                itemNameText.gameObject.SetActive(string.IsNullOrEmpty(itemName) == false);
            }

            // Cancels any alert timer from an earlier open, so it cannot close this new offer.
            StopSuccessCoroutine();
            _isShowingSuccessAlert = false;
            SetSuccessAlertVisible(false);

            // Buttons are activated before focusing, because FocusButtonByIndex only counts
            // buttons that are active in the hierarchy.
            ActivateButtons();
            SetVisible(true);
            FreezeCharacter();
            FocusButtonByIndex(0);
            // Set after focusing so the held submit press that opened the panel is ignored until
            // released.
            _waitingForSubmitRelease = true;
            _lastNavigationDirection = Vector2Int.zero;
            _isOpen = true;

            PlaySfx(sfxOpen);
        }

        /// <summary>
        /// Opens the offer in quantity mode: the confirm delegate receives the chosen amount, and
        /// the alert that follows always uses the loan-shark layout when successAlertData is
        /// non-null.
        /// </summary>
        public void ShowQuantity(
            string title,
            string costFormat,
            int minQuantity,
            int maxQuantity,
            int step,
            int initialQuantity,
            Func<int, bool> onConfirm,
            Action onDecline,
            LoanSharkAlertData successAlertData,
            float successCompleteDelay,
            Action onSuccessComplete,
            Func<int, string> costTextProvider = null,
            Func<int, string> itemNameTextProvider = null,
            bool showElFixerPortrait = false)
        {
            _onConfirm = null;
            _onQuantityConfirm = onConfirm;
            _onDecline = onDecline;
            _successMessage = successAlertData != null ? successAlertData.Message : string.Empty;
            _successItemName = string.Empty;
            _successLoanSharkAlertData = successAlertData;
            _successCompleteDelay = Mathf.Max(0f, successCompleteDelay);
            _onSuccessComplete = onSuccessComplete;
            _failureMessageProvider = null;
            _quantityMode = true;
            // Example with min 2, max 10, step 3, initial 1: value starts at 2, then plus gives 5,
            // 8 and 10 (capped), and minus from 2 stays at 2. Min 0, max -5, step 0 all collapse
            // to 1.
            _quantityMin = Mathf.Max(1, minQuantity);
            _quantityMax = Mathf.Max(_quantityMin, maxQuantity);
            _quantityStep = Mathf.Max(1, step);
            _quantityValue = Mathf.Clamp(initialQuantity, _quantityMin, _quantityMax);
            _quantityCostFormat = costFormat;
            _quantityCostTextProvider = costTextProvider;
            _quantityItemNameTextProvider = itemNameTextProvider;
            _showElFixerDecisionPortrait = showElFixerPortrait;

            if (titleText != null) titleText.text = title;
            // Unlike Show, the cost section is shown from the format string alone; with a
            // costTextProvider but an empty format it stays hidden.
            if (costContainer != null) costContainer.SetActive(!string.IsNullOrEmpty(costFormat));
            // Quantity offers always use the default cost icon.
            SetCostIcon(null);
            // The item container is always shown here, because it holds the quantity widgets; the
            // item icon is turned off.
            if (itemContainer != null) itemContainer.SetActive(true);
            if (itemIcon != null) itemIcon.enabled = false;
            ShowFixedQuantityControls();
            SetElFixerDecisionPortraitVisible(showElFixerPortrait);
            // Fills the value, cost and item-name texts once, before the first plus/minus press.
            UpdateQuantityDisplay(costFormat);

            StopSuccessCoroutine();
            _isShowingSuccessAlert = false;
            SetSuccessAlertVisible(false);

            ActivateButtons();
            SetVisible(true);
            FreezeCharacter();
            FocusButtonByIndex(0);
            _waitingForSubmitRelease = true;
            _lastNavigationDirection = Vector2Int.zero;
            _isOpen = true;

            PlaySfx(sfxOpen);
        }

        /// <summary>
        /// Shows only the alert. Buttons are deactivated, no decision delegate is stored, and the
        /// character's freeze state is not changed here.
        /// </summary>
        public void ShowLoanSharkAlert(LoanSharkAlertData alertData, float delay = 2f, Action onComplete = null)
        {
            _onConfirm = null;
            _onQuantityConfirm = null;
            _onDecline = null;
            _onSuccessComplete = onComplete;
            _failureMessageProvider = null;
            _successMessage = alertData != null ? alertData.Message : string.Empty;
            _successItemName = string.Empty;
            _successLoanSharkAlertData = alertData;
            _successCompleteDelay = Mathf.Max(0f, delay);
            _quantityMode = false;
            _quantityCostFormat = null;
            _quantityCostTextProvider = null;
            _quantityItemNameTextProvider = null;
            _showElFixerDecisionPortrait = false;
            SetElFixerDecisionPortraitVisible(false);
            HideFixedQuantityControls();

            // Decision buttons are deactivated so they can't be triggered while only the alert is
            // meant to be visible.
            DeactivateButtons();
            SetVisible(true);
            _isOpen = true;
            // Uses the loan-shark layout when alertData is non-null and the default message layout
            // otherwise; onComplete runs when the alert finishes.
            ShowSuccessAlert(_successCompleteDelay, onComplete);
            PlaySfx(sfxOpen);
        }

        public bool IsOpen
        {
            get { return _isOpen; }
        }

        /// <summary>
        /// Replaces the alert data used by a later successful confirm. A null argument switches
        /// back to the default layout but keeps the current message text.
        /// </summary>
        public void SetLoanSharkSuccessAlertData(LoanSharkAlertData alertData)
        {
            _successLoanSharkAlertData = alertData;
            _successMessage = alertData != null ? alertData.Message : _successMessage;
        }

        /// <summary>
        /// Hide the decision panel immediately.
        /// </summary>
        public void Hide()
        {
            // Public close that plays the close sound, clears every callback without calling any
            // of them, and does nothing if already closed.
            Hide(true);
        }

        private void SetCostIcon(Sprite overrideSprite)
        {
            if (costIcon == null) return;

            costIcon.sprite = overrideSprite != null ? overrideSprite : _defaultCostIcon;
            // The icon is hidden rather than shown blank when neither an override nor a default
            // sprite exists.
            costIcon.enabled = costIcon.sprite != null;
            costIcon.preserveAspect = preserveCostIconAspect;
        }

        /// <summary>
        /// The early return makes repeated calls harmless: a second Hide neither replays the close
        /// sound nor touches the UI.
        /// </summary>
        private void Hide(bool playCloseSfx)
        {
            if (_isOpen == false) return;

            _onConfirm = null;
            _onQuantityConfirm = null;
            _onDecline = null;
            _onSuccessComplete = null;
            _failureMessageProvider = null;
            _successMessage = null;
            _successItemName = null;
            _successLoanSharkAlertData = null;
            _successCompleteDelay = 0f;
            _quantityMode = false;
            _quantityCostFormat = null;
            _quantityCostTextProvider = null;
            _quantityItemNameTextProvider = null;
            _showElFixerDecisionPortrait = false;
            SetElFixerDecisionPortraitVisible(false);
            // Resets the cost icon so a later offer does not inherit this one's override.
            SetCostIcon(null);
            StopSuccessCoroutine();
            _isShowingSuccessAlert = false;
            // The glove is hidden here so it does not show at its old spot when the panel fades in
            // next time.
            SetGloveVisible(false);
            SetSuccessAlertVisible(false);
            SetVisible(false);
            UnFreezeCharacter();
            _isOpen = false;
            _waitingForSubmitRelease = false;
            _lastNavigationDirection = Vector2Int.zero;

            if (playCloseSfx) PlaySfx(sfxClose);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The delegate and callback are copied into locals before the confirm delegate runs. The
        /// alert then uses the values set at open time even if fields change during the call.
        /// </summary>
        private void HandleConfirm(BaseElementInteractable sender)
        {
            Func<bool> onConfirm = _onConfirm;
            Func<int, bool> onQuantityConfirm = _onQuantityConfirm;
            Action onSuccessComplete = _onSuccessComplete;
            float successCompleteDelay = _successCompleteDelay;

            // A missing delegate for the active mode counts as a refusal and takes the failure
            // path.
            bool confirmed = _quantityMode ?
                onQuantityConfirm != null && onQuantityConfirm(_quantityValue) :
                onConfirm != null && onConfirm();

            if (confirmed)
            {
                PlaySfx(sfxConfirm);
                ShowSuccessAlert(successCompleteDelay, onSuccessComplete);
            }
            else
            {
                PlaySfx(sfxCancel);
                // On refusal the panel either shows the provider's message as an alert or closes
                // at once; onDecline is not called in either case.
                ShowFailureAlert();
            }
        }

        /// <summary>
        /// The callback is read before Hide, since Hide nulls _onDecline, and it runs after the
        /// panel has closed.
        /// </summary>
        private void HandleDecline(BaseElementInteractable sender)
        {
            Action onDecline = _onDecline;
            PlaySfx(sfxCancel);
            Hide(false);
            if (onDecline != null) onDecline();
        }

        /// <summary>
        /// Clearing the decision delegates means a stray confirm during the alert returns false.
        /// The release wait and reset direction stop the submit press that confirmed from also
        /// closing the alert.
        /// </summary>
        private void ShowSuccessAlert(float delay, Action onSuccessComplete)
        {
            _onConfirm = null;
            _onQuantityConfirm = null;
            _onDecline = null;
            _onSuccessComplete = onSuccessComplete;
            _failureMessageProvider = null;
            _successCompleteDelay = delay;
            _isShowingSuccessAlert = true;
            _waitingForSubmitRelease = true;
            _lastNavigationDirection = Vector2Int.zero;

            SetGloveVisible(false);
            SetDecisionContentVisible(false);
            SetElFixerDecisionPortraitVisible(false);
            // Layout is chosen from the stored alert data, which can be changed at any time before
            // this point through SetLoanSharkSuccessAlertData.
            if (_successLoanSharkAlertData != null)
            {
                ConfigureLoanSharkAlert(_successLoanSharkAlertData);
            }
            else
            {
                ConfigureDefaultAlert();
            }
            SetSuccessAlertVisible(true);
            StopSuccessCoroutine();
            // A fresh timer replaces any running one. With a delay of 0 there is no yield, so
            // Unity runs FinishSuccessAlert inside this StartCoroutine call, before this method
            // returns.
            _successCoroutine = StartCoroutine(CompleteSuccessAfterDelay(delay, onSuccessComplete));
        }

        /// <summary>
        /// A failure reuses the success alert to show its message, with the default layout and no
        /// completion callback.
        /// </summary>
        private void ShowFailureAlert()
        {
            string failureMessage = _failureMessageProvider != null ? _failureMessageProvider() : null;
            if (string.IsNullOrWhiteSpace(failureMessage))
            {
                Hide(false);
                return;
            }

            _successMessage = failureMessage;
            _successItemName = string.Empty;
            _successLoanSharkAlertData = null;
            // Keeps the delay given to the Show call, so the failure message stays up as long as a
            // success message would.
            ShowSuccessAlert(_successCompleteDelay, null);
        }

        /// <summary>
        /// The wait uses scaled game time (WaitForSeconds), so a timeScale of 0 holds the alert
        /// until input closes it.
        /// </summary>
        private IEnumerator CompleteSuccessAfterDelay(float delay, Action onSuccessComplete)
        {
            if (delay > 0f)
                yield return new WaitForSeconds(delay);

            FinishSuccessAlert(onSuccessComplete);
        }

        /// <summary>
        /// Clicking the alert's close button ends it early with the same completion callback the
        /// timer would have used.
        /// </summary>
        private void HandleSuccessAlertCloseClicked(BaseElementInteractable sender)
        {
            FinishSuccessAlert(_onSuccessComplete);
        }

        /// <summary>
        /// Returns only when both the alert is gone and the panel is closed, so a timer and a click
        /// cannot both run the callback.
        /// </summary>
        private void FinishSuccessAlert(Action onSuccessComplete)
        {
            if (_isShowingSuccessAlert == false && _isOpen == false) return;

            StopSuccessCoroutine();
            _isShowingSuccessAlert = false;
            SetSuccessAlertVisible(false);
            Hide(false);
            // The decision content is turned back on while the root is hidden, ready for the next
            // open. The callback runs last, so it can open the panel again from a clean, closed
            // state.
            SetDecisionContentVisible(true);

            if (onSuccessComplete != null)
                onSuccessComplete();
        }

        private void StopSuccessCoroutine()
        {
            if (_successCoroutine == null) return;

            StopCoroutine(_successCoroutine);
            _successCoroutine = null;
        }

        /// <summary>
        /// An empty or null value hides both the optional container and the text object instead of
        /// showing a blank line.
        /// </summary>
        private void SetText(GameObject container, TextMeshProUGUI text, string value)
        {
            bool hasValue = string.IsNullOrEmpty(value) == false;

            if (container != null) container.SetActive(hasValue);
            if (text == null) return;

            text.text = hasValue ? value : string.Empty;
            text.gameObject.SetActive(hasValue);
        }

        /// <summary>
        /// Turns on the content group and each button, undoing the hiding done by an alert or
        /// ShowLoanSharkAlert.
        /// </summary>
        private void ActivateButtons()
        {
            SetDecisionContentVisible(true);

            if (confirmButton != null) confirmButton.SetActive(true);
            if (cancelButton != null) cancelButton.SetActive(true);
            if (closeButton != null) closeButton.SetActive(true);
        }

        private void SetDecisionContentVisible(bool visible)
        {
            if (decisionContentRoot != null)
            {
                decisionContentRoot.SetActive(visible);
                return;
            }

            if (titleText != null) titleText.gameObject.SetActive(visible);
            if (costContainer != null) costContainer.SetActive(visible);
            if (itemContainer != null) itemContainer.SetActive(visible);
            // Without a content root, the quantity widgets and portrait follow the current mode
            // flags, so restoring content for a fixed offer does not bring them back.
            if (quantityButtonsRoot != null) quantityButtonsRoot.SetActive(visible && _quantityMode);
            if (quantityBackground != null) quantityBackground.SetActive(visible && _quantityMode);
            SetElFixerDecisionPortraitVisible(visible && _showElFixerDecisionPortrait);
            if (confirmButton != null) confirmButton.gameObject.SetActive(visible);
            if (cancelButton != null) cancelButton.gameObject.SetActive(visible);
            if (closeButton != null) closeButton.gameObject.SetActive(visible);
        }

        private void SetElFixerDecisionPortraitVisible(bool visible)
        {
            if (elFixerDecisionPortrait != null)
                elFixerDecisionPortrait.SetActive(visible);
        }

        /// <summary>
        /// Hiding also resets the alert to its default layout: El Fixer group off, message and
        /// description on.
        /// </summary>
        private void SetSuccessAlertVisible(bool visible)
        {
            if (successAlertPanel != null)
                successAlertPanel.SetActive(visible);

            if (successAlertCloseButton != null)
                successAlertCloseButton.SetActive(visible);

            if (!visible)
            {
                if (elFixerAlert != null)
                    elFixerAlert.SetActive(false);

                if (defaultAlertMessageObject != null)
                    defaultAlertMessageObject.SetActive(true);

                if (alertDescriptionContainer != null)
                    alertDescriptionContainer.SetActive(true);
            }
        }

        /// <summary>
        /// With no assigned quantity objects, it searches by child name under the item container,
        /// then panelRoot, then this object.
        /// </summary>
        private void HideFixedQuantityControls()
        {
            Transform root = itemContainer != null ? itemContainer.transform : panelRoot != null ? panelRoot.transform : transform;

            if (quantityButtonsRoot != null)
                quantityButtonsRoot.SetActive(false);
            else
                SetChildActive(root, false, "ItemQuantity_Buttons");

            if (quantityBackground != null)
                quantityBackground.SetActive(false);
            else
                SetChildActive(root, false, "ItemQuantity_BG");
        }

        /// <summary>
        /// Has no name-search fallback, so only assigned or auto-resolved quantity objects are
        /// shown.
        /// </summary>
        private void ShowFixedQuantityControls()
        {
            if (quantityButtonsRoot != null)
                quantityButtonsRoot.SetActive(true);

            if (quantityBackground != null)
                quantityBackground.SetActive(true);
        }

        /// <summary>
        /// Adapters that let BaseElementInteractable events call the parameterless handlers that
        /// Unity Button listeners use.
        /// </summary>
        private void HandleQuantityPlusClicked(BaseElementInteractable sender)
        {
            HandleQuantityPlusClicked();
        }

        private void HandleQuantityMinusClicked(BaseElementInteractable sender)
        {
            HandleQuantityMinusClicked();
        }

        private void HandleQuantityPlusClicked()
        {
            if (_quantityMode == false) return;

            // Clamped at max. For example, with value 9, step 3 and max 10, plus gives 10, and a
            // second press stays at 10 but still plays the select sound.
            _quantityValue = Mathf.Min(_quantityMax, _quantityValue + _quantityStep);
            UpdateQuantityDisplay(_quantityCostFormat);
            PlaySfx(sfxSelect);
        }

        private void HandleQuantityMinusClicked()
        {
            if (_quantityMode == false) return;

            _quantityValue = Mathf.Max(_quantityMin, _quantityValue - _quantityStep);
            UpdateQuantityDisplay(_quantityCostFormat);
            PlaySfx(sfxSelect);
        }

        /// <summary>
        /// A cost text provider takes priority over the format. Without either, value 3 is shown as
        /// "+$3".
        /// </summary>
        private void UpdateQuantityDisplay(string costFormat = null)
        {
            if (quantityValueText != null)
                quantityValueText.text = _quantityValue.ToString();

            if (costText != null)
            {
                if (_quantityCostTextProvider != null)
                {
                    costText.text = _quantityCostTextProvider(_quantityValue);
                }
                else
                {
                    string format = string.IsNullOrEmpty(costFormat) ? "+${0}" : costFormat;
                    costText.text = string.Format(format, _quantityValue);
                }
            }

            if (itemNameText != null)
            {
                // With no item-name provider the name is blanked and hidden, so a fixed offer's
                // name never carries over into quantity mode.
                string itemName = _quantityItemNameTextProvider != null
                    ? _quantityItemNameTextProvider(_quantityValue)
                    : string.Empty;
                itemNameText.text = itemName;
                itemNameText.gameObject.SetActive(string.IsNullOrEmpty(itemName) == false);
            }
        }

        /// <summary>
        /// Does not turn the description container back on itself; that is done whenever
        /// SetSuccessAlertVisible(false) runs.
        /// </summary>
        private void ConfigureDefaultAlert()
        {
            if (elFixerAlert != null)
                elFixerAlert.SetActive(false);

            if (defaultAlertMessageObject != null)
                defaultAlertMessageObject.SetActive(true);

            SetText(null, successAlertMessageText, _successMessage);
            SetText(null, successAlertItemNameText, _successItemName);
        }

        /// <summary>
        /// Expects non-null alertData; every caller checks before calling.
        /// </summary>
        private void ConfigureLoanSharkAlert(LoanSharkAlertData alertData)
        {
            // Ensures the default message object can still be hidden when it was never assigned or
            // resolved.
            if (defaultAlertMessageObject == null && successAlertMessageText != null)
                defaultAlertMessageObject = successAlertMessageText.gameObject;

            if (defaultAlertMessageObject != null)
                defaultAlertMessageObject.SetActive(false);

            if (alertDescriptionContainer != null)
                alertDescriptionContainer.SetActive(false);

            if (successAlertItemNameText != null)
                successAlertItemNameText.gameObject.SetActive(false);

            if (elFixerAlert != null)
                elFixerAlert.SetActive(true);

            if (elFixerPortraitImage != null)
            {
                elFixerPortraitImage.sprite = alertData.Portrait;
                elFixerPortraitImage.enabled = alertData.Portrait != null;
            }

            if (elFixerMessageText != null)
            {
                elFixerMessageText.text = alertData.Message ?? string.Empty;
                elFixerMessageText.gameObject.SetActive(string.IsNullOrEmpty(alertData.Message) == false);
            }

            if (debtContainer != null)
                debtContainer.SetActive(alertData.ShowDebt);

            if (debtValueText != null)
            {
                // Negative debt is shown as "$0"; for example 1200 becomes "$1200", with no
                // thousands separator.
                debtValueText.text = string.Format("${0}", Mathf.Max(0, alertData.Debt));
                debtValueText.gameObject.SetActive(alertData.ShowDebt);
            }
        }

        private void DeactivateButtons()
        {
            if (confirmButton != null) confirmButton.SetActive(false);
            if (cancelButton != null) cancelButton.SetActive(false);
            if (closeButton != null) closeButton.SetActive(false);
        }

        /// <summary>
        /// Activates or deactivates the first descendant (or root) whose name matches one of
        /// childNames, in the order given.
        /// </summary>
        private void SetChildActive(Transform root, bool active, params string[] childNames)
        {
            Transform child = FindChildTransform(root, childNames);
            if (child != null)
                child.gameObject.SetActive(active);
        }

        /// <summary>
        /// Only the three decision buttons report hover; plus/minus and the alert close button do
        /// not move the glove.
        /// </summary>
        private void RegisterHoverCallbacks()
        {
            RegisterHoverCallback(confirmButton);
            RegisterHoverCallback(cancelButton);
            RegisterHoverCallback(closeButton);
        }

        private void UnregisterHoverCallbacks()
        {
            UnregisterHoverCallback(confirmButton);
            UnregisterHoverCallback(cancelButton);
            UnregisterHoverCallback(closeButton);
        }

        private void RegisterHoverCallback(BaseElementInteractable button)
        {
            if (button == null) return;

            button.OnButtonHoverEntered += HandleButtonHoverEntered;
        }

        private void UnregisterHoverCallback(BaseElementInteractable button)
        {
            if (button == null) return;

            button.OnButtonHoverEntered -= HandleButtonHoverEntered;
        }

        /// <summary>
        /// Keeps mouse hover and keyboard focus in step, so a later left/right step moves on from
        /// the hovered button. Hover is ignored while panelRoot is inactive.
        /// </summary>
        private void HandleButtonHoverEntered(BaseElementInteractable hoveredButton)
        {
            if (hoveredButton == null || panelRoot == null || panelRoot.activeSelf == false) return;

            SetGloveVisible(true);
            MoveGloveTo(hoveredButton);
            RefreshButtonVisuals(hoveredButton);
            _focusedButtonIndex = GetButtonIndex(hoveredButton);
        }

        /// <summary>
        /// Any running tween is cancelled first. Without that, the completion of an earlier
        /// fade-out would deactivate panelRoot after it had been shown again.
        /// </summary>
        private void SetVisible(bool isVisible, bool immediate = false)
        {
            if (panelRoot == null) return;

            EnsureCanvas();

            if (panelCanvasGroup == null) panelCanvasGroup = panelRoot.GetComponent<CanvasGroup>();
            if (panelCanvasGroup == null)
            {
                panelRoot.SetActive(isVisible);
                return;
            }

            LeanTween.cancel(panelCanvasGroup.gameObject);

            if (isVisible)
            {
                panelRoot.SetActive(true);
                panelCanvasGroup.interactable = true;
                panelCanvasGroup.blocksRaycasts = true;
                AnimatePanelIn(immediate);
            }

            // With immediate true or fadeDuration 0, alpha jumps straight to 1 or 0; otherwise it
            // fades over fadeDuration, ignoring timeScale.
            float target = isVisible ? 1f : 0f;
            float duration = immediate ? 0f : fadeDuration;

            if (duration > 0f)
            {
                LeanTween.alphaCanvas(panelCanvasGroup, target, duration)
                    .setEaseOutQuad()
                    .setIgnoreTimeScale(true)
                    .setOnComplete(() =>
                    {
                        // Interaction is turned off only after the fade-out ends, so raycasts stay
                        // blocked during the fade.
                        if (!isVisible)
                        {
                            panelCanvasGroup.interactable = false;
                            panelCanvasGroup.blocksRaycasts = false;
                            panelRoot.SetActive(false);
                        }
                    });
            }
            else
            {
                panelCanvasGroup.alpha = target;
                panelCanvasGroup.interactable = isVisible;
                panelCanvasGroup.blocksRaycasts = isVisible;
                if (!isVisible) panelRoot.SetActive(false);
            }
        }

        /// <summary>
        /// Ensures panelRoot renders even when the scene forgot a Canvas. The canvas found is
        /// searched for through inactive parents too and is always switched to screen-space
        /// overlay, which MoveGloveTo's null-camera conversions rely on.
        /// </summary>
        private void EnsureCanvas()
        {
            if (panelRoot == null) return;

            Canvas canvas = panelRoot.GetComponentInParent<Canvas>(true);
            if (canvas == null)
            {
                if (!createOwnCanvasWhenNeeded)
                {
                    Debug.LogWarning(name + ": NPCOfferDecisionPanel panelRoot is not under a Canvas, " +
                        "so it will not render. Move the panel object under a UI Canvas.");
                    return;
                }

                canvas = panelRoot.GetComponent<Canvas>();
                if (canvas == null) canvas = panelRoot.AddComponent<Canvas>();
            }

            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.worldCamera = null;

            if (enforceSortingOrder)
            {
                canvas.overrideSorting = true;
                canvas.sortingOrder = ownCanvasSortingOrder;
            }

            CanvasScaler scaler = canvas.GetComponent<CanvasScaler>();
            if (scaler == null) scaler = canvas.gameObject.AddComponent<CanvasScaler>();
            // Scales with screen size against 1920x1080, weighting width and height equally (0.5).
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            scaler.matchWidthOrHeight = 0.5f;

            GraphicRaycaster raycaster = canvas.GetComponent<GraphicRaycaster>();
            if (raycaster == null) raycaster = canvas.gameObject.AddComponent<GraphicRaycaster>();
            raycaster.enabled = true;
        }

        /// <summary>
        /// Fills only references left null in the Inspector, each by exact child name, with
        /// alternatives tried in order and the first match winning.
        /// </summary>
        private void AutoResolveReferences()
        {
            if (panelRoot == null)
            {
                Transform decisionPanel = transform.Find("DecisionPanel-General");
                if (decisionPanel == null)
                    decisionPanel = transform.Find("DecisionPanel");

                if (decisionPanel != null)
                    panelRoot = decisionPanel.gameObject;
            }

            Transform root = panelRoot != null ? panelRoot.transform : transform;

            if (panelCanvasGroup == null)
                panelCanvasGroup = root.GetComponentInParent<CanvasGroup>(true);

            if (titleText == null)
                titleText = FindText(root, "DeliverText", "StartTaskDisplay", "CancelTaskDisplay", "TaskDescription");

            if (decisionContentRoot == null)
                decisionContentRoot = FindChild(root, "DecisionPanelBG", "DecisionPanel-General", "DecisionPanel");

            if (costContainer == null)
                costContainer = FindChild(root, "Coinrequirement", "CoinRequirement");
            if (costIcon == null)
                costIcon = FindImage(root, "CoinIcon");
            if (costText == null)
                costText = FindText(root, "CoinQuantityText");

            if (itemContainer == null)
                itemContainer = FindChild(root, "ItemRequirement", "ItemRequirementIcon");
            if (itemIcon == null)
                itemIcon = FindImage(root, "ItemRequirementIcon");
            if (itemNameText == null)
                itemNameText = FindText(root, "ItemName_Text", "ItemNameText");
            if (elFixerDecisionPortrait == null)
                elFixerDecisionPortrait = FindChild(root, "ElFixerPortrait");

            if (confirmButton == null)
                confirmButton = FindButton(root, "YESButton");
            if (cancelButton == null)
                cancelButton = FindButton(root, "NOButton");
            if (closeButton == null)
                closeButton = FindButton(root, "CloseButton");

            // Looks for the alert under panelRoot first and then under this whole object, since
            // the alert may sit beside the decision panel rather than inside it.
            Transform alertTransform = successAlertPanel != null ? successAlertPanel.transform : FindChildTransform(root, "AlertPanel");
            if (alertTransform == null)
                alertTransform = FindChildTransform(transform, "AlertPanel");

            if (successAlertPanel == null && alertTransform != null)
                successAlertPanel = alertTransform.gameObject;

            if (alertTransform != null)
            {
                if (successAlertMessageText == null)
                    successAlertMessageText = FindText(alertTransform, "AlertMessage", "NotEnoughRessourcesText");
                if (successAlertItemNameText == null)
                    successAlertItemNameText = FindText(alertTransform, "TaskDescription");
                if (successAlertCloseButton == null)
                    successAlertCloseButton = FindButton(alertTransform, "CloseButton");

                if (elFixerAlert == null)
                    elFixerAlert = FindChild(alertTransform, "ElFixerAlert");

                // El Fixer parts are searched inside the El Fixer group when found, else across
                // the whole alert.
                Transform elFixerTransform = elFixerAlert != null ? elFixerAlert.transform : alertTransform;
                if (elFixerPortraitImage == null)
                    elFixerPortraitImage = FindImage(elFixerTransform, "ElFixer_portrait_neutral", "ElFixer_Portrait", "ElFixerPortrait", "Portrait");
                if (elFixerMessageText == null)
                    elFixerMessageText = FindText(elFixerTransform, "ElFixer_Message_Text", "ElFixerMessageText");
                if (debtContainer == null)
                    debtContainer = FindChild(elFixerTransform, "DebtContainer");

                // Debt text is searched inside the debt container when found, else across the El
                // Fixer area.
                Transform debtTransform = debtContainer != null ? debtContainer.transform : elFixerTransform;
                if (debtValueText == null)
                    debtValueText = FindText(debtTransform, "Debt_Value", "debt value", "DebtValue", "Debt Value");

                if (defaultAlertMessageObject == null && successAlertMessageText != null)
                    defaultAlertMessageObject = successAlertMessageText.gameObject;
                if (alertDescriptionContainer == null)
                    alertDescriptionContainer = FindChild(alertTransform, "DescriptionContainer");
            }

            if (quantityButtonsRoot == null)
                quantityButtonsRoot = FindChild(root, "ItemQuantity_Buttons");
            if (quantityBackground == null)
                quantityBackground = FindChild(root, "ItemQuantity_BG");
            if (quantityValueText == null)
                quantityValueText = FindText(root, "ItemQuantity_Valueçç", "ItemQuantity_Value", "ItemQuantityValue");
            if (quantityPlusButton == null)
                quantityPlusButton = FindUnityButton(root, "PlusButton");
            if (quantityMinusButton == null)
                quantityMinusButton = FindUnityButton(root, "MinusButton");
            if (quantityPlusInteractable == null)
                quantityPlusInteractable = FindButton(root, "PlusButton");
            if (quantityMinusInteractable == null)
                quantityMinusInteractable = FindButton(root, "MinusButton");

            if (audioSource == null)
                audioSource = GetComponentInParent<AudioSource>();
        }

        /// <summary>
        /// Runs once in Awake, so button highlight graphics or a glove added later are not picked
        /// up.
        /// </summary>
        private void CachePanelReferences()
        {
            Transform root = panelRoot != null ? panelRoot.transform : transform;
            _panelRect = panelRoot != null ? panelRoot.GetComponent<RectTransform>() : GetComponent<RectTransform>();
            _gloveRect = FindChildTransform(root, "GloveSelector") as RectTransform;
            _confirmButtonVisuals = BuildVisualState(confirmButton);
            _cancelButtonVisuals = BuildVisualState(cancelButton);
            _closeButtonVisuals = BuildVisualState(closeButton);
        }

        /// <summary>
        /// The Find helpers return the named component on the first matching child, or null when
        /// there is no match or no such component.
        /// </summary>
        private TextMeshProUGUI FindText(Transform root, params string[] childNames)
        {
            Transform child = FindChildTransform(root, childNames);
            return child != null ? child.GetComponent<TextMeshProUGUI>() : null;
        }

        private Image FindImage(Transform root, params string[] childNames)
        {
            Transform child = FindChildTransform(root, childNames);
            return child != null ? child.GetComponent<Image>() : null;
        }

        private BaseElementInteractable FindButton(Transform root, params string[] childNames)
        {
            Transform child = FindChildTransform(root, childNames);
            return child != null ? child.GetComponent<BaseElementInteractable>() : null;
        }

        private Button FindUnityButton(Transform root, params string[] childNames)
        {
            Transform child = FindChildTransform(root, childNames);
            return child != null ? child.GetComponent<Button>() : null;
        }

        private GameObject FindChild(Transform root, params string[] childNames)
        {
            Transform child = FindChildTransform(root, childNames);
            return child != null ? child.gameObject : null;
        }

        /// <summary>
        /// Name order beats depth: a deep match for the first name wins over a shallow match for
        /// the second.
        /// </summary>
        private Transform FindChildTransform(Transform root, params string[] childNames)
        {
            if (root == null || childNames == null) return null;

            for (int i = 0; i < childNames.Length; i++)
            {
                Transform match = FindChildRecursive(root, childNames[i]);
                if (match != null) return match;
            }

            return null;
        }

        /// <summary>
        /// Depth-first pre-order search with an exact, case-sensitive name compare; the root itself
        /// is checked first.
        /// </summary>
        private Transform FindChildRecursive(Transform root, string childName)
        {
            if (root == null || string.IsNullOrEmpty(childName)) return null;
            if (root.name == childName) return root;

            for (int i = 0; i < root.childCount; i++)
            {
                Transform match = FindChildRecursive(root.GetChild(i), childName);
                if (match != null) return match;
            }

            return null;
        }

        /// <summary>
        /// Pops the panel from 90% to full scale over fadeDuration, ignoring timeScale so it also
        /// plays while the game is paused.
        /// </summary>
        private void AnimatePanelIn(bool immediate)
        {
            if (immediate || panelRoot == null) return;

            RectTransform rect = panelRoot.GetComponent<RectTransform>();
            if (rect == null) return;

            LeanTween.cancel(panelRoot);
            rect.localScale = Vector3.one * 0.9f;
            LeanTween.scale(panelRoot, Vector3.one, fadeDuration).setEaseOutQuad().setIgnoreTimeScale(true);
        }

        /// <summary>
        /// During an alert, submit or the close key ends it. Otherwise left/right moves focus,
        /// submit presses the focused button, and the close key declines even if closeButton is
        /// missing, since HandleDecline ignores its sender.
        /// </summary>
        private void HandleNavigationInput()
        {
            if (_isShowingSuccessAlert)
            {
                if (WasSubmitPressed() || Input.GetKeyDown(closeKey))
                    FinishSuccessAlert(_onSuccessComplete);

                return;
            }

            Vector2Int navigationDirectionDown = GetNavigationDirectionDown();
            int availableButtonCount = GetAvailableButtons().Length;

            if (availableButtonCount > 0 && navigationDirectionDown.x != 0)
            {
                // Wraps one step past either end. For example, with three buttons, index 2 plus 1
                // becomes 0 and index 0 minus 1 becomes 2.
                _focusedButtonIndex = WrapIndex(_focusedButtonIndex + navigationDirectionDown.x, availableButtonCount);
                FocusButtonByIndex(_focusedButtonIndex);
                PlaySfx(sfxSelect);
            }

            if (WasSubmitPressed())
            {
                TriggerButtonByIndex(_focusedButtonIndex);
                return;
            }

            if (Input.GetKeyDown(closeKey))
                HandleDecline(closeButton);
        }

        /// <summary>
        /// Returns a direction only on the frame it starts. A stick held at 0.8 for several frames
        /// yields 1 once; arrow keys use GetKeyDown, so each tap counts as a new push.
        /// </summary>
        private Vector2Int GetNavigationDirectionDown()
        {
            Vector2 primaryMovement = Vector2.zero;
            if (InputManager.Instance != null)
                primaryMovement = InputManager.Instance.PrimaryMovement;

            Vector2Int heldDirection = Vector2Int.zero;
            if (primaryMovement.x >= navigationThreshold || Input.GetKeyDown(KeyCode.RightArrow))
                heldDirection.x = 1;
            else if (primaryMovement.x <= -navigationThreshold || Input.GetKeyDown(KeyCode.LeftArrow))
                heldDirection.x = -1;

            Vector2Int directionDown = Vector2Int.zero;
            if (heldDirection.x != 0 && _lastNavigationDirection.x == 0)
                directionDown.x = heldDirection.x;

            _lastNavigationDirection = heldDirection;
            return directionDown;
        }

        /// <summary>
        /// The InteractButton's ButtonDown state is true only on the press frame, which matches
        /// GetKeyDown for the keyboard fallback.
        /// </summary>
        private bool WasSubmitPressed()
        {
            if (InputManager.Instance != null &&
                InputManager.Instance.InteractButton != null &&
                InputManager.Instance.InteractButton.State.CurrentState == MoreMountains.Tools.MMInput.ButtonStates.ButtonDown)
                return true;

            return Input.GetKeyDown(submitKey);
        }

        /// <summary>
        /// Counts both the press frame and the held frames, so the release wait in Update lasts
        /// until the button is fully let go.
        /// </summary>
        private bool IsSubmitHeld()
        {
            if (InputManager.Instance != null && InputManager.Instance.InteractButton != null)
            {
                MoreMountains.Tools.MMInput.ButtonStates state = InputManager.Instance.InteractButton.State.CurrentState;
                return state == MoreMountains.Tools.MMInput.ButtonStates.ButtonDown ||
                    state == MoreMountains.Tools.MMInput.ButtonStates.ButtonPressed;
            }

            return Input.GetKey(submitKey);
        }

        /// <summary>
        /// An out-of-range index is clamped rather than wrapped; with no active buttons, nothing is
        /// focused and the glove stays as it was.
        /// </summary>
        private void FocusButtonByIndex(int index)
        {
            BaseElementInteractable[] availableButtons = GetAvailableButtons();
            if (availableButtons.Length == 0) return;

            _focusedButtonIndex = Mathf.Clamp(index, 0, availableButtons.Length - 1);
            BaseElementInteractable focusedButton = availableButtons[_focusedButtonIndex];
            SetGloveVisible(true);
            MoveGloveTo(focusedButton);
            RefreshButtonVisuals(focusedButton);
        }

        /// <summary>
        /// Only the confirm button confirms; any other available button, cancel or close, declines.
        /// </summary>
        private void TriggerButtonByIndex(int index)
        {
            BaseElementInteractable[] availableButtons = GetAvailableButtons();
            if (availableButtons.Length == 0) return;

            BaseElementInteractable targetButton = availableButtons[Mathf.Clamp(index, 0, availableButtons.Length - 1)];
            if (targetButton == confirmButton) HandleConfirm(targetButton);
            else HandleDecline(targetButton);
        }

        /// <summary>
        /// Uses activeInHierarchy, so while decision content or the panel is inactive the list is
        /// empty and navigation does nothing.
        /// </summary>
        private BaseElementInteractable[] GetAvailableButtons()
        {
            System.Collections.Generic.List<BaseElementInteractable> buttons = new System.Collections.Generic.List<BaseElementInteractable>(3);
            if (confirmButton != null && confirmButton.gameObject.activeInHierarchy) buttons.Add(confirmButton);
            if (cancelButton != null && cancelButton.gameObject.activeInHierarchy) buttons.Add(cancelButton);
            if (closeButton != null && closeButton.gameObject.activeInHierarchy) buttons.Add(closeButton);
            return buttons.ToArray();
        }

        /// <summary>
        /// An unknown or inactive button maps to index 0.
        /// </summary>
        private int GetButtonIndex(BaseElementInteractable button)
        {
            BaseElementInteractable[] availableButtons = GetAvailableButtons();
            for (int i = 0; i < availableButtons.Length; i++)
            {
                if (availableButtons[i] == button) return i;
            }

            return 0;
        }

        /// <summary>
        /// Handles only a single step past either end, which is all HandleNavigationInput produces.
        /// </summary>
        private int WrapIndex(int index, int count)
        {
            if (count <= 0) return 0;
            if (index < 0) return count - 1;
            if (index >= count) return 0;
            return index;
        }

        private void RefreshButtonVisuals(BaseElementInteractable focusedButton)
        {
            SetButtonVisualState(_confirmButtonVisuals, focusedButton == confirmButton);
            SetButtonVisualState(_cancelButtonVisuals, focusedButton == cancelButton);
            SetButtonVisualState(_closeButtonVisuals, focusedButton == closeButton);
        }

        private void SetButtonVisualState(ButtonVisualState visualState, bool showActive)
        {
            if (visualState == null) return;

            if (visualState.ActiveGraphic != null)
                visualState.ActiveGraphic.SetActive(showActive);

            if (visualState.InactiveGraphic != null)
                visualState.InactiveGraphic.SetActive(!showActive);
        }

        /// <summary>
        /// Looks for "ButtonActive" and "ButtonInactive" children; either may be null, and
        /// SetButtonVisualState skips it.
        /// </summary>
        private ButtonVisualState BuildVisualState(BaseElementInteractable button)
        {
            if (button == null) return null;

            return new ButtonVisualState
            {
                ActiveGraphic = FindChild(button.transform, "ButtonActive"),
                InactiveGraphic = FindChild(button.transform, "ButtonInactive")
            };
        }

        /// <summary>
        /// Places the glove just left of the button. Its x is the button's left-edge midpoint in
        /// panel space, minus half the glove's width, plus 52. For example, edge x -200 and glove
        /// width 80 give -188, and y is the button's vertical center.
        /// </summary>
        private void MoveGloveTo(BaseElementInteractable targetButton)
        {
            if (_gloveRect == null || _panelRect == null || targetButton == null) return;

            RectTransform targetRect = targetButton.transform as RectTransform;
            if (targetRect == null) return;

            Vector3[] worldCorners = new Vector3[4];
            targetRect.GetWorldCorners(worldCorners);
            Vector3 buttonWorldLeftCenter = (worldCorners[0] + worldCorners[1]) * 0.5f;
            Vector2 buttonWorldCenter = RectTransformUtility.WorldToScreenPoint(null, targetRect.TransformPoint(targetRect.rect.center));
            Vector2 localPointLeftCenter;
            Vector2 localPointCenter;
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
                _panelRect,
                RectTransformUtility.WorldToScreenPoint(null, buttonWorldLeftCenter),
                null,
                out localPointLeftCenter) &&
                RectTransformUtility.ScreenPointToLocalPointInRectangle(
                _panelRect,
                buttonWorldCenter,
                null,
                out localPointCenter))
            {
                float gloveHalfWidth = _gloveRect.rect.width * 0.5f;
                float targetX = localPointLeftCenter.x - gloveHalfWidth + 52f;
                _gloveRect.anchoredPosition = new Vector2(targetX, localPointCenter.y);
                _gloveRect.gameObject.SetActive(true);
            }
        }

        private void SetGloveVisible(bool isVisible)
        {
            if (_gloveRect != null) _gloveRect.gameObject.SetActive(isVisible);
        }

        /// <summary>
        /// Freezes only the first player, and only once until UnFreezeCharacter; when no player is
        /// found, nothing is marked as frozen.
        /// </summary>
        private void FreezeCharacter()
        {
            if (_didFreezeCharacter) return;

            GetCharacter();
            if (_character == null) return;

            _character.Freeze();
            _didFreezeCharacter = true;
        }

        private void UnFreezeCharacter()
        {
            if (_didFreezeCharacter == false) return;

            GetCharacter();
            if (_character != null) _character.UnFreeze();
            _didFreezeCharacter = false;
        }

        /// <summary>
        /// Looks up the player only while none is cached; a cached character is kept even if the
        /// level's player list changes.
        /// </summary>
        private void GetCharacter()
        {
            if (_character != null) return;

            if (LevelManager.Instance != null && LevelManager.Instance.Players != null && LevelManager.Instance.Players.Count > 0)
            {
                _character = LevelManager.Instance.Players[0];
            }
        }

        /// <summary>
        /// PlayOneShot lets overlapping clips play together instead of cutting each other off.
        /// </summary>
        private void PlaySfx(AudioClip clip)
        {
            if (audioSource != null && clip != null)
                audioSource.PlayOneShot(clip);
        }

        #endregion

        /// <summary>
        /// Pair of child graphics toggled opposite each other to show whether a button has focus.
        /// </summary>
        private class ButtonVisualState
        {
            public GameObject ActiveGraphic;
            public GameObject InactiveGraphic;
        }
    }
}
