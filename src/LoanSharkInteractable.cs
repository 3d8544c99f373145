/*
 * Lets the player ask the NPC for a loan. A trigger collider tracks whether the player is inside.
 * While they are inside, no decision panel is open, and the loan manager allows a new loan, Update
 * shows a bouncing bubble and a subtitle prompt. Releasing the interact button then opens a
 * quantity picker on the decision panel. The panel calls back into ConfirmLoan, which requests the
 * loan from the manager and hands the resulting alert data to the panel, and into OnDecline or
 * OnLoanDecisionComplete, which restore the prompt. The loan manager is looked up on this
 * GameObject whenever the field is still empty.
 */
using MoreMountains.TopDownEngine;
using MoreMountains.Tools;
using GallaTix.FuryCash.Gameplay;
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class LoanSharkInteractable : MonoBehaviour
{
    /// <summary>
    /// This GameObject name is searched only when neither the field nor the panel's Instance
    /// supplies a panel.
    /// </summary>
    private const string DecisionPanelObjectName = "DecisionPanel-NPC";

    [Header("Loan")]
    [SerializeField] private LoanSharkLoanManager loanManager;
    /// <summary>
    /// This is the preferred starting amount when positive; it is also the maximum, raised to at
    /// least 1, when no loan manager exists.
    /// </summary>
    [SerializeField] private int initialLoanAmount = 100;
    /// <summary>
    /// Raised to at least 1 before it reaches the panel.
    /// </summary>
    [SerializeField] private int minimumLoanAmount = 1;
    /// <summary>
    /// Raised to at least 1 before it reaches the panel, so a zero step cannot stall the picker.
    /// </summary>
    [SerializeField] private int loanStep = 50;

    [Header("Dialogue Prompt")]
    [SerializeField] private string speakerName = "El Fixer";
    [SerializeField] private Sprite speakerPortrait;
    [SerializeField, TextArea] private string promptMessage = "Presiona X si necesitas plata rapida.";
    [SerializeField, TextArea] private string decisionTitle = "Cuanta plata quieres pedirle a El Fixer?";
    [SerializeField] private float decisionSuccessAlertDuration = 10f;
    /// <summary>
    /// These are string.Format patterns in which {0} receives the amount; empty owed and rate
    /// formats fall back to built-in patterns, but the cost format is passed to the panel as is.
    /// </summary>
    [SerializeField] private string loanCostFormat = "+${0}";
    [SerializeField] private string totalOwedFormat = "Debes ${0}";
    [SerializeField] private string interestRateFormat = "Interes: {0}%";

    [Header("Decision Panel")]
    [SerializeField] private NPCOfferDecisionPanel decisionPanel;

    [Header("Behavior")]
    [SerializeField] private KeyCode interactKey = KeyCode.X;
    [Header("Bubble (Optional)")]
    [SerializeField] private SpriteRenderer bubbleSprite;
    [SerializeField] private float bounceHeight = 0.15f;
    [SerializeField] private float bounceSpeed = 1f;

    private bool _playerInside;
    private bool _isShowingPrompt;
    /// <summary>
    /// Set when the panel opens and cleared once the interact button is no longer held, or when the
    /// player leaves or the component is disabled; it keeps one press from retriggering the panel.
    /// </summary>
    private bool _waitingForInteractRelease;
    private Vector3 _bubbleInitialPos;
    /// <summary>
    /// Filled by the latest TryRequestLoan call; it is passed into ShowQuantity when the panel
    /// opens and pushed to the panel after an accepted loan.
    /// </summary>
    private LoanSharkAlertData _pendingAlertData;

    private void Awake()
    {
        if (loanManager == null)
        {
            loanManager = GetComponent<LoanSharkLoanManager>();
        }

        Collider2D col = GetComponent<Collider2D>();
        if (col != null)
        {
            // The collider is forced into a trigger so the player can overlap it and the
            // OnTriggerEnter2D and OnTriggerExit2D callbacks fire.
            col.isTrigger = true;
        }

        if (bubbleSprite != null)
        {
            // The resting position is recorded before hiding, so every bounce and reset returns to
            // it.
            _bubbleInitialPos = bubbleSprite.transform.localPosition;
            bubbleSprite.gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        // IsDecisionOpen reads only the cached panel field, so it reports false until
        // ResolveDecisionPanel has found a panel.
        if (IsDecisionOpen())
        {
            HidePrompt();
            HideBubble();
            return;
        }

        if (!CanRequestLoan())
        {
            HidePrompt();
            HideBubble();
            return;
        }

        // The bubble is re-shown each frame it is inactive while the player is inside, for example
        // after a refused loan or a closed panel.
        if (_playerInside && bubbleSprite != null && !bubbleSprite.gameObject.activeSelf)
        {
            ShowBubble();
        }

        if (_playerInside && !_isShowingPrompt)
        {
            ShowPrompt();
        }

        // Example: the release frame opens the panel and sets the flag; frames return early while
        // the panel is open, and once it closes the flag clears on the first frame the button is
        // not down or pressed.
        if (_waitingForInteractRelease)
        {
            if (!IsInteractHeld())
            {
                _waitingForInteractRelease = false;
            }

            return;
        }

        // Opening on release rather than press means holding the button down never opens the
        // panel.
        if (_playerInside && WasInteractReleased())
        {
            _waitingForInteractRelease = true;
            HidePrompt();
            HideBubble();
            OpenDecisionPanel();
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (!IsPlayerCollider(collision))
        {
            return;
        }

        _playerInside = true;
        if (!IsDecisionOpen() && CanRequestLoan())
        {
            ShowBubble();
            ShowPrompt();
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (!IsPlayerCollider(collision))
        {
            return;
        }

        _playerInside = false;
        _waitingForInteractRelease = false;
        HideBubble();
        HidePrompt();
    }

    private void OnDisable()
    {
        _playerInside = false;
        _waitingForInteractRelease = false;
        HideBubble();
        HidePrompt();
    }

    private bool IsPlayerCollider(Collider2D collision)
    {
        if (collision == null)
        {
            return false;
        }

        if (collision.CompareTag("Player"))
        {
            return true;
        }

        // Accepting a collider whose attached rigidbody is tagged Player also covers untagged
        // child colliders on the player.
        return collision.attachedRigidbody != null && collision.attachedRigidbody.CompareTag("Player");
    }

    private void OpenDecisionPanel()
    {
        NPCOfferDecisionPanel panel = ResolveDecisionPanel();
        if (panel == null)
        {
            Debug.LogWarning(name + ": No NPCOfferDecisionPanel referenced and no " + DecisionPanelObjectName + " found in the scene.");
            return;
        }

        // Minimum and step are raised to at least 1 here; the initial amount is separately clamped
        // between the minimum and the maximum.
        panel.ShowQuantity(
            BuildDecisionTitle(),
            loanCostFormat,
            Mathf.Max(1, minimumLoanAmount),
            GetMaximumLoanAmount(),
            Mathf.Max(1, loanStep),
            GetInitialLoanAmount(),
            ConfirmLoan,
            OnDecline,
            _pendingAlertData,
            decisionSuccessAlertDuration,
            OnLoanDecisionComplete,
            BuildTotalOwedText,
            BuildInterestRateText,
            true
        );
    }

    private NPCOfferDecisionPanel ResolveDecisionPanel()
    {
        if (decisionPanel != null)
        {
            return decisionPanel;
        }

        // Fallback results are cached in the field, which IsDecisionOpen and ConfirmLoan then
        // read.
        if (NPCOfferDecisionPanel.Instance != null)
        {
            decisionPanel = NPCOfferDecisionPanel.Instance;
            return decisionPanel;
        }

        GameObject panelObject = GameObject.Find(DecisionPanelObjectName);
        if (panelObject != null && panelObject.TryGetComponent(out NPCOfferDecisionPanel foundPanel))
        {
            decisionPanel = foundPanel;
            return decisionPanel;
        }

        return null;
    }

    private bool ConfirmLoan(int amount)
    {
        if (loanManager == null)
        {
            loanManager = GetComponent<LoanSharkLoanManager>();
        }

        if (loanManager == null)
        {
            Debug.LogWarning(name + ": No LoanSharkLoanManager assigned.");
            return false;
        }

        bool accepted = loanManager.TryRequestLoan(amount, false, out _pendingAlertData);
        // The field is set by ResolveDecisionPanel before the panel can call back, so accepted
        // alert data reaches that same panel.
        if (accepted && decisionPanel != null)
        {
            decisionPanel.SetLoanSharkSuccessAlertData(_pendingAlertData);
        }

        return accepted;
    }

    private void OnDecline()
    {
        if (_playerInside && CanRequestLoan())
        {
            ShowBubble();
            ShowPrompt();
        }
    }

    private void OnLoanDecisionComplete()
    {
        if (_playerInside && CanRequestLoan())
        {
            ShowBubble();
            ShowPrompt();
        }
    }

    private string BuildDecisionTitle()
    {
        if (!string.IsNullOrWhiteSpace(decisionTitle))
        {
            return decisionTitle;
        }

        // This title is used only when decisionTitle is blank.
        return "Pedir prestado a " + speakerName + "?";
    }

    private bool CanRequestLoan()
    {
        if (loanManager == null)
        {
            loanManager = GetComponent<LoanSharkLoanManager>();
        }

        return loanManager != null && loanManager.CanRequestNewLoan;
    }

    private int GetMaximumLoanAmount()
    {
        if (loanManager == null)
        {
            loanManager = GetComponent<LoanSharkLoanManager>();
        }

        // Without a manager, the maximum falls back to initialLoanAmount, and never below 1.
        return loanManager != null ? loanManager.MaximumLoanAmount : Mathf.Max(1, initialLoanAmount);
    }

    private int GetInitialLoanAmount()
    {
        if (loanManager == null)
        {
            loanManager = GetComponent<LoanSharkLoanManager>();
        }

        int managerDefault = loanManager != null ? loanManager.DefaultLoanAmount : initialLoanAmount;
        // Example: with initialLoanAmount 0, a manager default of 250, a minimum of 1 and a
        // maximum of 200, the preferred value is 250 and the clamp returns 200; with
        // initialLoanAmount 100, 100 is returned.
        int preferredDefault = initialLoanAmount > 0 ? initialLoanAmount : managerDefault;
        return Mathf.Clamp(preferredDefault, Mathf.Max(1, minimumLoanAmount), GetMaximumLoanAmount());
    }

    private string BuildTotalOwedText(int principal)
    {
        // Without a manager, the owed total equals the principal, with no interest.
        int totalOwed = loanManager != null ? loanManager.GetTotalDebtForPrincipal(principal) : principal;
        string format = string.IsNullOrWhiteSpace(totalOwedFormat) ? "${0}" : totalOwedFormat;
        return string.Format(format, totalOwed);
    }

    private string BuildInterestRateText(int principal)
    {
        // The rate comes from the manager whatever the principal is, and is 0 without a manager.
        int interestPercent = loanManager != null ? loanManager.InterestPercent : 0;
        string format = string.IsNullOrWhiteSpace(interestRateFormat) ? "Interes: {0}%" : interestRateFormat;
        return string.Format(format, interestPercent);
    }

    private bool IsDecisionOpen()
    {
        return decisionPanel != null && decisionPanel.IsOpen;
    }

    private bool WasInteractReleased()
    {
        // A ButtonUp from the engine's InputManager counts first; otherwise the raw interactKey
        // release is checked, so either source can open the panel.
        if (MMSingleton<InputManager>.Instance != null
            && MMSingleton<InputManager>.Instance.InteractButton != null
            && MMSingleton<InputManager>.Instance.InteractButton.State.CurrentState == MMInput.ButtonStates.ButtonUp)
        {
            return true;
        }

        return Input.GetKeyUp(interactKey);
    }

    private bool IsInteractHeld()
    {
        if (MMSingleton<InputManager>.Instance != null && MMSingleton<InputManager>.Instance.InteractButton != null)
        {
            MMInput.ButtonStates state = MMSingleton<InputManager>.Instance.InteractButton.State.CurrentState;
            // Both the first-down frame and held frames count as held.
            return state == MMInput.ButtonStates.ButtonDown || state == MMInput.ButtonStates.ButtonPressed;
        }

        // Without the InputManager button, only the raw key state decides.
        return Input.GetKey(interactKey);
    }

    private void ShowPrompt()
    {
        if (string.IsNullOrWhiteSpace(promptMessage))
        {
            return;
        }

        // The flag is set only when the guard accepts, so HidePrompt releases only subtitles this
        // component showed, and a refused attempt is retried on the next Update while the player
        // is inside.
        if (ConversationRuntimeGuard.Instance.TryShowManualSubtitle(this,
                nameof(LoanSharkInteractable), speakerName, speakerPortrait, promptMessage))
        {
            _isShowingPrompt = true;
        }
    }

    private void HidePrompt()
    {
        if (_isShowingPrompt)
        {
            ConversationRuntimeGuard.Instance.HideManualSubtitle(this);
            _isShowingPrompt = false;
        }
    }

    private void ShowBubble()
    {
        if (bubbleSprite == null)
        {
            return;
        }

        bubbleSprite.gameObject.SetActive(true);
        bubbleSprite.transform.localPosition = _bubbleInitialPos;

        // Cancelling first stops an earlier bounce tween from stacking with the new one.
        LeanTween.cancel(bubbleSprite.gameObject);

        // Example: bounceSpeed 1 gives a duration of 1, so each leg lasts 0.3 s; bounceSpeed 0
        // clamps to 0.1, giving 10 and a 3 s leg.
        float duration = 1f / Mathf.Max(bounceSpeed, 0.1f);

        LeanTween.moveLocalY(
                bubbleSprite.gameObject,
                _bubbleInitialPos.y + bounceHeight,
                duration * 0.3f)
            .setEaseOutQuad()
            .setLoopPingPong();
    }

    private void HideBubble()
    {
        if (bubbleSprite == null)
        {
            return;
        }

        LeanTween.cancel(bubbleSprite.gameObject);

        // The position is reset after cancelling so a stopped tween cannot leave the bubble
        // mid-bounce for its next show.
        bubbleSprite.transform.localPosition = _bubbleInitialPos;
        bubbleSprite.gameObject.SetActive(false);
    }
}
