/*
 * A single-instance modal yes/no prompt for buying a property. Show fills the texts, freezes the
 * first player character and focuses the first navigable button. Update then polls the engine's
 * InputManager and raw keys to move a glove marker between confirm and cancel, and to submit or
 * close. A confirm callback that returns true swaps the panel for a success alert, which finishes
 * after a delay or on close and then runs the success callback. Any other outcome hides the panel,
 * and decline and close also run the decline callback. Hide clears every stored callback, so each
 * handler copies what it needs before hiding.
 */
using System;
using System.Collections;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using TMPro;
using UnityEngine;

namespace GallaTix.FuryCash.Gameplay
{
    public class PropertyPurchaseDecisionPanel : MonoBehaviour
    {
        /// <summary>
        /// When true, Awake forces the nearest parent Canvas to override sorting and use
        /// canvasSortingOrder. The default of 32760 sits near the top of Unity's 16-bit sorting
        /// range, so the panel draws over lower-ordered canvases.
        /// </summary>
        [SerializeField] private bool enforceSortingOrder = true;
        [SerializeField] private int canvasSortingOrder = 32760;
        [Header("Panel Root")]
        [SerializeField] private GameObject panelRoot;
        /// <summary>
        /// If left unassigned, this is looked up in AutoResolveReferences and again in SetVisible.
        /// Without it, SetVisible only toggles panelRoot on or off and does no fade.
        /// </summary>
        [SerializeField] private CanvasGroup panelCanvasGroup;

        [Header("Text")]
        [SerializeField] private TextMeshProUGUI titleText;
        /// <summary>
        /// Each container and its text are hidden whenever the matching string passed to Show is
        /// null or empty.
        /// </summary>
        [SerializeField] private GameObject priceContainer;
        [SerializeField] private TextMeshProUGUI priceText;
        [SerializeField] private GameObject yieldContainer;
        [SerializeField] private TextMeshProUGUI yieldText;

        [Header("Navigation")]
        [SerializeField] private float navigationThreshold = 0.5f;
        /// <summary>
        /// Checked alongside the InputManager interact button for submit presses. For the held
        /// check it is used only when InputManager or its interact button is missing.
        /// </summary>
        [SerializeField] private KeyCode submitKey = KeyCode.X;
        [SerializeField] private KeyCode closeKey = KeyCode.Escape;

        [Header("Buttons")]
        [SerializeField] private BaseElementInteractable confirmButton;
        [SerializeField] private BaseElementInteractable cancelButton;
        /// <summary>
        /// The close button is never part of the navigable button list, so only a click or closeKey
        /// reaches it.
        /// </summary>
        [SerializeField] private BaseElementInteractable closeButton;

        [Header("Success Alert")]
        [SerializeField] private GameObject successAlertPanel;
        [SerializeField] private TextMeshProUGUI successAlertMessageText;
        [SerializeField] private TextMeshProUGUI successAlertPropertyNameText;
        [SerializeField] private BaseElementInteractable successAlertCloseButton;

        [Header("Shared Alert Sections")]
        [SerializeField] private GameObject loanSharkAlertRoot;
        [SerializeField] private GameObject defaultAlertMessageObject;
        [SerializeField] private GameObject alertDescriptionContainer;

        [Header("Animation")]
        [SerializeField] private float fadeDuration = 0.2f;

        [Header("Audio")]
        [SerializeField] private AudioSource audioSource;
        [SerializeField] private AudioClip sfxOpen;
        [SerializeField] private AudioClip sfxClose;
        [SerializeField] private AudioClip sfxSelect;
        [SerializeField] private AudioClip sfxConfirm;
        [SerializeField] private AudioClip sfxCancel;

        /// <summary>
        /// The first instance to run Awake claims this. Any later instance destroys its own
        /// GameObject.
        /// </summary>
        public static PropertyPurchaseDecisionPanel Instance { get; private set; }
        public bool IsOpen => _isOpen;

        /// <summary>
        /// Returns true when the purchase went through, which switches the panel to the success
        /// alert. False or null just hides the panel.
        /// </summary>
        private Func<bool> _onConfirm;
        private Action _onDecline;
        private Action _onSuccessComplete;
        private string _successMessage;
        private string _successPropertyName;
        private float _successCompleteDelay;
        /// <summary>
        /// Handle of the pending auto-finish routine, kept so a new Show or a manual finish can
        /// stop it.
        /// </summary>
        private Coroutine _successCoroutine;
        private RectTransform _panelRect;
        private RectTransform _gloveRect;
        private Character _character;
        /// <summary>
        /// The previous frame's horizontal direction, used to turn held input into one-step
        /// presses.
        /// </summary>
        private Vector2Int _lastNavigationDirection;
        /// <summary>
        /// Index into GetAvailableButtons(), not into fixed slots. If confirm is inactive, index 0
        /// means cancel.
        /// </summary>
        private int _focusedButtonIndex;
        private bool _isOpen;
        private bool _isShowingSuccessAlert;
        /// <summary>
        /// Set on open and when the success alert appears. Update ignores all input until submit is
        /// released, so the press that opened or confirmed cannot trigger the next step straight
        /// away.
        /// </summary>
        private bool _waitingForSubmitRelease;
        /// <summary>
        /// Ensures UnFreeze is called only on a character this panel froze itself.
        /// </summary>
        private bool _didFreezeCharacter;

        private void Awake()
        {
            // A duplicate panel removes itself before subscribing to anything, so only one
            // instance ever handles button events.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            AutoResolveReferences();
            ApplyCanvasSorting();

            if (confirmButton != null)
            {
                confirmButton.OnButtonClicked += HandleConfirm;
            }

            if (cancelButton != null)
            {
                cancelButton.OnButtonClicked += HandleDecline;
            }

            if (closeButton != null)
            {
                closeButton.OnButtonClicked += HandleCloseClicked;
            }

            if (successAlertCloseButton != null)
            {
                successAlertCloseButton.OnButtonClicked += HandleSuccessAlertCloseClicked;
            }

            // Hover callbacks are registered only for the three panel buttons, not for the success
            // alert's close button.
            RegisterHoverCallbacks();
            SetSuccessAlertVisible(false);
            // Starts hidden with no fade: alpha becomes 0 and panelRoot is deactivated.
            SetVisible(false, true);
        }

        private void Update()
        {
            if (!_isOpen)
            {
                return;
            }

            // While waiting for the release, navigation and the close key are ignored too, not
            // just submit.
            if (_waitingForSubmitRelease)
            {
                if (!IsSubmitHeld())
                {
                    _waitingForSubmitRelease = false;
                }

                return;
            }

            HandleNavigationInput();
        }

        private void OnDestroy()
        {
            if (confirmButton != null)
            {
                confirmButton.OnButtonClicked -= HandleConfirm;
            }

            if (cancelButton != null)
            {
                cancelButton.OnButtonClicked -= HandleDecline;
            }

            if (closeButton != null)
            {
                closeButton.OnButtonClicked -= HandleCloseClicked;
            }

            if (successAlertCloseButton != null)
            {
                successAlertCloseButton.OnButtonClicked -= HandleSuccessAlertCloseClicked;
            }

            UnregisterHoverCallbacks();
            UnFreezeCharacter();

            if (Instance == this)
            {
                Instance = null;
            }
        }

        /// <summary>
        /// Hides without the close sound when disabled while open. UnFreezeCharacter is also called
        /// directly, and it does nothing unless this panel froze a character.
        /// </summary>
        private void OnDisable()
        {
            if (_isOpen)
            {
                Hide(false);
            }

            UnFreezeCharacter();
        }

        /// <summary>
        /// Calling Show while already open replaces the stored callbacks without invoking the old
        /// decline callback.
        /// </summary>
        public void Show(
            string title,
            string price,
            string yieldValue,
            string successMessage,
            string successPropertyName,
            Func<bool> onConfirm,
            Action onDecline,
            float successCompleteDelay,
            Action onSuccessComplete)
        {
            _onConfirm = onConfirm;
            _onDecline = onDecline;
            _successMessage = successMessage;
            _successPropertyName = successPropertyName;
            // A negative delay becomes zero. For example, -1 gives 0, so the success alert
            // finishes inside StartCoroutine itself.
            _successCompleteDelay = Mathf.Max(0f, successCompleteDelay);
            _onSuccessComplete = onSuccessComplete;

            if (titleText != null)
            {
                titleText.text = title;
            }

            SetText(priceContainer, priceText, price);
            SetText(yieldContainer, yieldText, yieldValue);
            // Stops a leftover success timer from an earlier purchase, which would otherwise close
            // this new prompt.
            StopSuccessCoroutine();
            _isShowingSuccessAlert = false;
            SetSuccessAlertVisible(false);
            ActivateButtons();
            SetVisible(true, false);

            // Reactivates panelRoot, which ShowSuccessAlert switches off directly rather than
            // through SetVisible.
            if (panelRoot != null)
            {
                panelRoot.SetActive(true);
            }

            FreezeCharacter();
            // Index 0 is confirm whenever confirm is active in the hierarchy.
            FocusButtonByIndex(0);
            _waitingForSubmitRelease = true;
            _lastNavigationDirection = Vector2Int.zero;
            _isOpen = true;
            PlaySfx(sfxOpen);
        }

        public void Hide()
        {
            Hide(true);
        }

        /// <summary>
        /// Does nothing when already closed, so a second call cannot replay the sound or clear
        /// state twice. Callers that need a callback must read it before calling this.
        /// </summary>
        private void Hide(bool playCloseSfx)
        {
            if (!_isOpen)
            {
                return;
            }

            _onConfirm = null;
            _onDecline = null;
            _onSuccessComplete = null;
            _successMessage = null;
            _successPropertyName = null;
            _successCompleteDelay = 0f;
            StopSuccessCoroutine();
            _isShowingSuccessAlert = false;
            SetGloveVisible(false);
            SetSuccessAlertVisible(false);
            SetVisible(false, false);
            UnFreezeCharacter();
            _isOpen = false;
            _waitingForSubmitRelease = false;
            _lastNavigationDirection = Vector2Int.zero;

            if (playCloseSfx)
            {
                PlaySfx(sfxClose);
            }
        }

        /// <summary>
        /// The success callback and delay are copied before onConfirm runs. The confirm sound plays
        /// whatever the result, and a failed purchase hides the panel without calling the decline
        /// callback.
        /// </summary>
        private void HandleConfirm(BaseElementInteractable sender)
        {
            Func<bool> callback = _onConfirm;
            Action successComplete = _onSuccessComplete;
            float successCompleteDelay = _successCompleteDelay;
            PlaySfx(sfxConfirm);

            if (callback != null && callback())
            {
                ShowSuccessAlert(successCompleteDelay, successComplete);
                return;
            }

            Hide(false);
        }

        /// <summary>
        /// Clearing confirm and decline means a stray submit during the alert cannot buy again.
        /// panelRoot is switched off directly, with no fade, and the canvas group stays
        /// interactable for the alert.
        /// </summary>
        private void ShowSuccessAlert(float delay, Action onSuccessComplete)
        {
            _onConfirm = null;
            _onDecline = null;
            _onSuccessComplete = onSuccessComplete;
            _successCompleteDelay = delay;
            _isShowingSuccessAlert = true;
            _waitingForSubmitRelease = true;
            _lastNavigationDirection = Vector2Int.zero;
            SetGloveVisible(false);

            if (panelRoot != null)
            {
                panelRoot.SetActive(false);
            }

            ConfigureDefaultAlert();
            SetSuccessAlertVisible(true);
            StopSuccessCoroutine();
            // With a zero delay the routine never yields, so FinishSuccessAlert runs before
            // StartCoroutine returns.
            _successCoroutine = StartCoroutine(CompleteSuccessAfterDelay(delay, onSuccessComplete));
        }

        /// <summary>
        /// WaitForSeconds uses scaled time, unlike the unscaled fades. At a timeScale of 0 the
        /// alert only finishes through submit, the close key or its close button.
        /// </summary>
        private IEnumerator CompleteSuccessAfterDelay(float delay, Action onSuccessComplete)
        {
            if (delay > 0f)
            {
                yield return new WaitForSeconds(delay);
            }

            FinishSuccessAlert(onSuccessComplete);
        }

        /// <summary>
        /// The callback is read before Hide clears it and is invoked after the panel has closed, so
        /// it can call Show again. Only the cancel sound plays, not the close sound.
        /// </summary>
        private void HandleDecline(BaseElementInteractable sender)
        {
            Action callback = _onDecline;
            PlaySfx(sfxCancel);
            Hide(false);
            callback?.Invoke();
        }

        /// <summary>
        /// During the success alert, closing completes the purchase flow rather than declining it.
        /// Otherwise it plays the close sound and runs the decline callback.
        /// </summary>
        private void HandleClose()
        {
            if (_isShowingSuccessAlert)
            {
                FinishSuccessAlert(_onSuccessComplete);
                return;
            }

            Action callback = _onDecline;
            Hide(true);
            callback?.Invoke();
        }

        private void HandleCloseClicked(BaseElementInteractable sender)
        {
            HandleClose();
        }

        private void HandleSuccessAlertCloseClicked(BaseElementInteractable sender)
        {
            FinishSuccessAlert(_onSuccessComplete);
        }

        /// <summary>
        /// The guard makes a second finish do nothing, for example when the timer and a click
        /// arrive in the same frame: after the first run both flags are false. The callback arrives
        /// as a parameter because Hide clears _onSuccessComplete first.
        /// </summary>
        private void FinishSuccessAlert(Action onSuccessComplete)
        {
            if (!_isShowingSuccessAlert && !_isOpen)
            {
                return;
            }

            StopSuccessCoroutine();
            _isShowingSuccessAlert = false;
            SetSuccessAlertVisible(false);
            Hide(false);
            onSuccessComplete?.Invoke();
        }

        private void StopSuccessCoroutine()
        {
            if (_successCoroutine == null)
            {
                return;
            }

            StopCoroutine(_successCoroutine);
            _successCoroutine = null;
        }

        /// <summary>
        /// A null container is allowed, and then only the text object is toggled. A whitespace-only
        /// value still counts as present here.
        /// </summary>
        private void SetText(GameObject container, TextMeshProUGUI text, string value)
        {
            bool hasValue = !string.IsNullOrEmpty(value);

            if (container != null)
            {
                container.SetActive(hasValue);
            }

            if (text == null)
            {
                return;
            }

            text.text = hasValue ? value : string.Empty;
            text.gameObject.SetActive(hasValue);
        }

        private void ActivateButtons()
        {
            if (confirmButton != null)
            {
                confirmButton.SetActive(true);
            }

            if (cancelButton != null)
            {
                cancelButton.SetActive(true);
            }

            if (closeButton != null)
            {
                closeButton.SetActive(true);
            }
        }

        private void SetSuccessAlertVisible(bool visible)
        {
            if (successAlertPanel != null)
            {
                successAlertPanel.SetActive(visible);
            }

            if (successAlertCloseButton != null)
            {
                successAlertCloseButton.SetActive(visible);
            }

            // Every hide also restores the default section layout, so the next alert starts from a
            // known state.
            if (!visible)
            {
                ConfigureDefaultAlertSections();
            }
        }

        private void ConfigureDefaultAlert()
        {
            ConfigureDefaultAlertSections();

            if (successAlertMessageText != null)
            {
                // Whitespace-only messages are hidden here, a stricter test than the one SetText
                // applies to the property name.
                successAlertMessageText.text = string.IsNullOrWhiteSpace(_successMessage) ? string.Empty : _successMessage;
                successAlertMessageText.gameObject.SetActive(!string.IsNullOrWhiteSpace(_successMessage));
            }

            SetText(null, successAlertPropertyNameText, _successPropertyName);
        }

        private void ConfigureDefaultAlertSections()
        {
            if (loanSharkAlertRoot != null)
            {
                loanSharkAlertRoot.SetActive(false);
            }

            if (defaultAlertMessageObject != null)
            {
                defaultAlertMessageObject.SetActive(true);
            }

            if (alertDescriptionContainer != null)
            {
                alertDescriptionContainer.SetActive(true);
            }
        }

        /// <summary>
        /// Any running tween on the canvas group is cancelled first. Without that, a half-finished
        /// fade-out's completion callback could deactivate a panel that was just reopened.
        /// </summary>
        private void SetVisible(bool isVisible, bool immediate)
        {
            if (panelRoot == null)
            {
                return;
            }

            if (panelCanvasGroup == null)
            {
                // GetComponentInParent also checks panelRoot itself and includes inactive objects.
                panelCanvasGroup = panelRoot.GetComponentInParent<CanvasGroup>(true);
            }

            if (panelCanvasGroup == null)
            {
                panelRoot.SetActive(isVisible);
                return;
            }

            LeanTween.cancel(panelCanvasGroup.gameObject);

            // Showing enables interaction and raycasts at once, before the fade-in.
            if (isVisible)
            {
                panelRoot.SetActive(true);
                panelCanvasGroup.interactable = true;
                panelCanvasGroup.blocksRaycasts = true;
                AnimatePanelIn(immediate);
            }

            float targetAlpha = isVisible ? 1f : 0f;
            float duration = immediate ? 0f : fadeDuration;

            // Hiding with a fade keeps the panel clickable until the fade ends, and only then
            // disables raycasts and deactivates panelRoot.
            if (duration > 0f)
            {
                LeanTween.alphaCanvas(panelCanvasGroup, targetAlpha, duration)
                    .setEaseOutQuad()
                    .setIgnoreTimeScale(true)
                    .setOnComplete(() =>
                    {
                        if (!isVisible)
                        {
                            panelCanvasGroup.interactable = false;
                            panelCanvasGroup.blocksRaycasts = false;
                            panelRoot.SetActive(false);
                        }
                    });
                return;
            }

            // The immediate path, also taken when fadeDuration is 0 or less, sets the final state
            // in one step.
            panelCanvasGroup.alpha = targetAlpha;
            panelCanvasGroup.interactable = isVisible;
            panelCanvasGroup.blocksRaycasts = isVisible;

            if (!isVisible)
            {
                panelRoot.SetActive(false);
            }
        }

        /// <summary>
        /// Fills only fields left unassigned, by searching child names depth-first. Each list of
        /// names is tried in order, and the first name found anywhere in the subtree wins over
        /// later names.
        /// </summary>
        private void AutoResolveReferences()
        {
            if (panelRoot == null)
            {
                Transform panelTransform = transform.Find("DecisionPanelUI") ?? transform.Find("DecisionPanel");
                if (panelTransform != null)
                {
                    panelRoot = panelTransform.gameObject;
                }
            }

            // Panel lookups search under panelRoot when one exists, otherwise under this object.
            Transform root = panelRoot != null ? panelRoot.transform : transform;
            _panelRect = panelRoot != null ? panelRoot.GetComponent<RectTransform>() : GetComponent<RectTransform>();

            if (panelCanvasGroup == null)
            {
                panelCanvasGroup = GetComponent<CanvasGroup>();
                if (panelCanvasGroup == null)
                {
                    panelCanvasGroup = root.GetComponentInParent<CanvasGroup>(true);
                }
            }

            if (titleText == null)
            {
                titleText = FindText(root, "DeliverText", "TitleText");
            }

            if (priceContainer == null)
            {
                priceContainer = FindChild(root, "RequirementContainer", "Coinrequirement");
            }

            if (priceText == null)
            {
                // Searching inside the price container keeps this lookup from picking up a
                // same-named text elsewhere.
                priceText = FindText(priceContainer != null ? priceContainer.transform : root,
                    "CoinQuantityText",
                    "PriceText",
                    "PropertyPriceText");
            }

            if (yieldContainer == null)
            {
                yieldContainer = FindChild(root, "YieldContainer", "YiedlDetail", "YieldDetail");
            }

            if (yieldText == null)
            {
                // CoinQuantityText also appears in the price lookup. With no yield container, this
                // search runs from root and can return the price text if no earlier yield name
                // exists.
                yieldText = FindText(yieldContainer != null ? yieldContainer.transform : root,
                    "YieldValueText",
                    "PropertyYieldValueText",
                    "CoinQuantityText",
                    "YieldText",
                    "PropertyYieldText",
                    "BaseYieldText");
            }

            if (confirmButton == null)
            {
                confirmButton = FindButton(root, "YESButton");
            }

            if (cancelButton == null)
            {
                cancelButton = FindButton(root, "NOButton");
            }

            if (closeButton == null)
            {
                closeButton = FindButton(root, "CloseButton");
            }

            // The success alert is searched from this object, not from panelRoot, so it can sit
            // beside the decision panel.
            Transform successAlert = successAlertPanel != null ? successAlertPanel.transform : FindChildTransform(transform, "AlertPanel");

            if (successAlertPanel == null && successAlert != null)
            {
                successAlertPanel = successAlert.gameObject;
            }

            if (successAlert != null)
            {
                if (successAlertMessageText == null)
                {
                    successAlertMessageText = FindText(successAlert, "AlertMessage", "NotEnoughRessourcesText");
                }

                if (successAlertPropertyNameText == null)
                {
                    successAlertPropertyNameText = FindText(successAlert, "TaskDescription");
                }

                if (successAlertCloseButton == null)
                {
                    // Scoped to the alert subtree, so it does not return the decision panel's own
                    // CloseButton.
                    successAlertCloseButton = FindButton(successAlert, "CloseButton");
                }

                if (loanSharkAlertRoot == null)
                {
                    loanSharkAlertRoot = FindChild(successAlert, "ElFixerAlert", "LoanSharkAlert", "LoanSharkSection", "DebtAlert");
                }

                // Falls back to the message text's own GameObject as the default message section.
                if (defaultAlertMessageObject == null && successAlertMessageText != null)
                {
                    defaultAlertMessageObject = successAlertMessageText.gameObject;
                }

                if (alertDescriptionContainer == null)
                {
                    alertDescriptionContainer = FindChild(
                        successAlert,
                        "AlertDescription",
                        "AlertDescriptionContainer",
                        "TaskDescriptionContainer",
                        "DescriptionContainer");
                }
            }

            if (_gloveRect == null)
            {
                // The cast yields null when GloveSelector has a plain Transform, and then
                // MoveGloveTo does nothing.
                _gloveRect = FindChildTransform(root, "GloveSelector") as RectTransform;
            }

            if (audioSource == null)
            {
                audioSource = GetComponentInParent<AudioSource>();
            }
        }

        private void ApplyCanvasSorting()
        {
            if (!enforceSortingOrder)
            {
                return;
            }

            // Includes inactive parents. Without a parent Canvas the setting is skipped.
            Canvas canvas = GetComponentInParent<Canvas>(true);
            if (canvas == null)
            {
                return;
            }

            canvas.overrideSorting = true;
            canvas.sortingOrder = canvasSortingOrder;
        }

        private TextMeshProUGUI FindText(Transform root, params string[] childNames)
        {
            Transform child = FindChildTransform(root, childNames);
            return child != null ? child.GetComponent<TextMeshProUGUI>() : null;
        }

        private BaseElementInteractable FindButton(Transform root, params string[] childNames)
        {
            Transform child = FindChildTransform(root, childNames);
            return child != null ? child.GetComponent<BaseElementInteractable>() : null;
        }

        private GameObject FindChild(Transform root, params string[] childNames)
        {
            Transform child = FindChildTransform(root, childNames);
            return child != null ? child.gameObject : null;
        }

        /// <summary>
        /// Tries each name with a full subtree search before moving to the next. For example, with
        /// names (A, B), a deep A is preferred over a shallow B.
        /// </summary>
        private Transform FindChildTransform(Transform root, params string[] childNames)
        {
            if (root == null || childNames == null)
            {
                return null;
            }

            for (int i = 0; i < childNames.Length; i++)
            {
                Transform child = FindChildRecursive(root, childNames[i]);
                if (child != null)
                {
                    return child;
                }
            }

            return null;
        }

        /// <summary>
        /// Pre-order depth-first search that also tests root itself and returns the first match in
        /// child order.
        /// </summary>
        private Transform FindChildRecursive(Transform root, string childName)
        {
            if (root == null || string.IsNullOrEmpty(childName))
            {
                return null;
            }

            if (root.name == childName)
            {
                return root;
            }

            for (int i = 0; i < root.childCount; i++)
            {
                Transform child = FindChildRecursive(root.GetChild(i), childName);
                if (child != null)
                {
                    return child;
                }
            }

            return null;
        }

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
            if (button == null)
            {
                return;
            }

            button.OnButtonHoverEntered += HandleButtonHoverEntered;
        }

        private void UnregisterHoverCallback(BaseElementInteractable button)
        {
            if (button == null)
            {
                return;
            }

            button.OnButtonHoverEntered -= HandleButtonHoverEntered;
        }

        private void HandleButtonHoverEntered(BaseElementInteractable hoveredButton)
        {
            // Hovers are ignored while panelRoot is inactive, which covers the whole success
            // alert.
            if (hoveredButton == null || panelRoot == null || !panelRoot.activeSelf)
            {
                return;
            }

            // Hovering the close button sets the index to 0, because close is not in the navigable
            // list, while the glove still moves to close.
            _focusedButtonIndex = GetButtonIndex(hoveredButton);
            MoveGloveTo(hoveredButton);
        }

        /// <summary>
        /// Scales panelRoot from 0.9 up to 1 over fadeDuration, after cancelling any earlier tween
        /// on that object.
        /// </summary>
        private void AnimatePanelIn(bool immediate)
        {
            if (immediate || panelRoot == null)
            {
                return;
            }

            RectTransform panelTransform = panelRoot.GetComponent<RectTransform>();
            if (panelTransform == null)
            {
                return;
            }

            LeanTween.cancel(panelRoot);
            panelTransform.localScale = Vector3.one * 0.9f;
            LeanTween.scale(panelRoot, Vector3.one, fadeDuration).setEaseOutQuad().setIgnoreTimeScale(true);
        }

        private void HandleNavigationInput()
        {
            if (_isShowingSuccessAlert)
            {
                // While the alert is shown, both submit and the close key finish the purchase
                // flow.
                if (WasSubmitPressed() || Input.GetKeyDown(closeKey))
                {
                    FinishSuccessAlert(_onSuccessComplete);
                }

                return;
            }

            Vector2Int navigationDown = GetNavigationDirectionDown();
            int availableButtonCount = GetAvailableButtons().Length;

            // Focus moves before the submit check, so a step and a submit in the same frame act on
            // the newly focused button. For example, with 2 buttons and index 1, a right step
            // gives 2, which wraps to 0.
            if (availableButtonCount > 0 && navigationDown.x != 0)
            {
                _focusedButtonIndex = WrapIndex(_focusedButtonIndex + navigationDown.x, availableButtonCount);
                FocusButtonByIndex(_focusedButtonIndex);
                PlaySfx(sfxSelect);
            }

            if (WasSubmitPressed())
            {
                TriggerButtonByIndex(_focusedButtonIndex);
                return;
            }

            if (Input.GetKeyDown(closeKey))
            {
                HandleClose();
            }
        }

        /// <summary>
        /// Returns a direction only in the frame it first appears. With the stick held at 0.7,
        /// frame 1 returns 1 and frame 2 returns 0. An arrow key counts only on its press frame, so
        /// repeated taps each step. Right wins over left.
        /// </summary>
        private Vector2Int GetNavigationDirectionDown()
        {
            Vector2 movement = Vector2.zero;
            if (InputManager.Instance != null)
            {
                movement = InputManager.Instance.PrimaryMovement;
            }

            var currentDirection = Vector2Int.zero;
            if (movement.x >= navigationThreshold || Input.GetKeyDown(KeyCode.RightArrow))
            {
                currentDirection.x = 1;
            }
            else if (movement.x <= -navigationThreshold || Input.GetKeyDown(KeyCode.LeftArrow))
            {
                currentDirection.x = -1;
            }

            var down = Vector2Int.zero;
            if (currentDirection.x != 0 && _lastNavigationDirection.x == 0)
            {
                down.x = currentDirection.x;
            }

            _lastNavigationDirection = currentDirection;
            return down;
        }

        /// <summary>
        /// Fires only on the first frame of a press, never while the button is held.
        /// </summary>
        private bool WasSubmitPressed()
        {
            if (InputManager.Instance != null && InputManager.Instance.InteractButton != null &&
                InputManager.Instance.InteractButton.State.CurrentState == MMInput.ButtonStates.ButtonDown)
            {
                return true;
            }

            return Input.GetKeyDown(submitKey);
        }

        private bool IsSubmitHeld()
        {
            // When the interact button exists, submitKey is not consulted for the held check.
            if (InputManager.Instance != null && InputManager.Instance.InteractButton != null)
            {
                MMInput.ButtonStates state = InputManager.Instance.InteractButton.State.CurrentState;
                return state == MMInput.ButtonStates.ButtonDown || state == MMInput.ButtonStates.ButtonPressed;
            }

            return Input.GetKey(submitKey);
        }

        private void FocusButtonByIndex(int index)
        {
            BaseElementInteractable[] buttons = GetAvailableButtons();
            if (buttons.Length == 0)
            {
                return;
            }

            // Clamps instead of wrapping, so an out-of-range index focuses the nearest end.
            _focusedButtonIndex = Mathf.Clamp(index, 0, buttons.Length - 1);
            MoveGloveTo(buttons[_focusedButtonIndex]);
        }

        private void TriggerButtonByIndex(int index)
        {
            BaseElementInteractable[] buttons = GetAvailableButtons();
            if (buttons.Length == 0)
            {
                return;
            }

            BaseElementInteractable button = buttons[Mathf.Clamp(index, 0, buttons.Length - 1)];
            // Every available button other than confirm leads to decline.
            if (button == confirmButton)
            {
                HandleConfirm(button);
                return;
            }

            HandleDecline(button);
        }

        /// <summary>
        /// Only confirm and cancel are listed, and only while active in the hierarchy, so the list
        /// holds 0, 1 or 2 buttons.
        /// </summary>
        private BaseElementInteractable[] GetAvailableButtons()
        {
            var buttons = new System.Collections.Generic.List<BaseElementInteractable>(3);
            if (confirmButton != null && confirmButton.gameObject.activeInHierarchy)
            {
                buttons.Add(confirmButton);
            }

            if (cancelButton != null && cancelButton.gameObject.activeInHierarchy)
            {
                buttons.Add(cancelButton);
            }

            return buttons.ToArray();
        }

        private int GetButtonIndex(BaseElementInteractable button)
        {
            BaseElementInteractable[] buttons = GetAvailableButtons();
            for (int i = 0; i < buttons.Length; i++)
            {
                if (buttons[i] == button)
                {
                    return i;
                }
            }

            // A button not in the list, such as the close button, maps to index 0.
            return 0;
        }

        /// <summary>
        /// Handles single steps only: -1 becomes the last index and count becomes 0. A larger value
        /// such as 5 with count 2 also becomes 0, not 1.
        /// </summary>
        private int WrapIndex(int index, int count)
        {
            if (count <= 0)
            {
                return 0;
            }

            if (index < 0)
            {
                return count - 1;
            }

            if (index >= count)
            {
                return 0;
            }

            return index;
        }

        /// <summary>
        /// Uses the midpoint of the button's left edge (world corners 0 and 1) and its center. Both
        /// go through a null camera, which treats the canvas as screen-space overlay, into the
        /// panel's local space.
        /// </summary>
        private void MoveGloveTo(BaseElementInteractable button)
        {
            if (_gloveRect == null || _panelRect == null || button == null)
            {
                return;
            }

            RectTransform buttonRect = button.transform as RectTransform;
            if (buttonRect == null)
            {
                return;
            }

            var corners = new Vector3[4];
            buttonRect.GetWorldCorners(corners);

            Vector2 leftScreen = RectTransformUtility.WorldToScreenPoint(null, (corners[0] + corners[1]) * 0.5f);
            Vector2 centerScreen = RectTransformUtility.WorldToScreenPoint(null, buttonRect.TransformPoint(buttonRect.rect.center));
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(_panelRect, leftScreen, null, out Vector2 leftLocal) &&
                RectTransformUtility.ScreenPointToLocalPointInRectangle(_panelRect, centerScreen, null, out Vector2 centerLocal))
            {
                float gloveSpacing = _gloveRect.rect.width * 0.5f;
                // The glove's x is the left edge minus half the glove's width plus a fixed 52. For
                // example, a left edge at -120 with an 80-wide glove gives -120 - 40 + 52 = -108,
                // and y is the button's center.
                var gloveX = leftLocal.x - gloveSpacing + 52f;
                _gloveRect.anchoredPosition = new Vector2(gloveX, centerLocal.y);
                // The glove is shown only when both conversions succeed, so a failed conversion
                // leaves it where it was.
                _gloveRect.gameObject.SetActive(true);
            }
        }

        private void SetGloveVisible(bool visible)
        {
            if (_gloveRect != null)
            {
                _gloveRect.gameObject.SetActive(visible);
            }
        }

        private void FreezeCharacter()
        {
            // Freezes at most once per open. If no player exists, the flag stays false and the
            // next Show tries again.
            if (_didFreezeCharacter)
            {
                return;
            }

            GetCharacter();
            if (_character == null)
            {
                return;
            }

            _character.Freeze();
            _didFreezeCharacter = true;
        }

        private void UnFreezeCharacter()
        {
            if (!_didFreezeCharacter)
            {
                return;
            }

            if (_character != null)
            {
                _character.UnFreeze();
            }

            // Dropping the cached character makes the next open fetch Players[0] afresh.
            _didFreezeCharacter = false;
            _character = null;
        }

        private void GetCharacter()
        {
            if (_character != null)
            {
                return;
            }

            if (LevelManager.Instance != null && LevelManager.Instance.Players != null && LevelManager.Instance.Players.Count > 0)
            {
                // Only the first registered player is frozen.
                _character = LevelManager.Instance.Players[0];
            }
        }

        private void PlaySfx(AudioClip clip)
        {
            if (clip == null)
            {
                return;
            }

            if (audioSource == null)
            {
                // The audio source is resolved lazily, in case none was found in Awake.
                // PlayOneShot lets a new sound overlap one still playing.
                audioSource = GetComponentInParent<AudioSource>();
            }

            if (audioSource != null)
            {
                audioSource.PlayOneShot(clip);
            }
        }
    }
}
