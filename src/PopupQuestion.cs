using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Class of question pop up
/// </summary>
public class PopupQuestion : PopupBase
{
    [Header("UI Components")]

    /// <summary>
    /// Component to show the title.
    /// </summary>
    [SerializeField] private TMP_Text title;

    /// <summary>
    /// Component to show the description.
    /// </summary>
    [SerializeField] private TMP_Text description;

    /// <summary>
    /// The button to click to continue the questionnaire.
    /// </summary>
    [SerializeField] private Button continueBtn;

    /// <summary>
    /// The button to click to yes this question.
    /// </summary>
    [SerializeField] private Button affirmativeBtn;

    /// <summary>
    /// The button to click to no this question.
    /// </summary>
    [SerializeField] private Button negativeBtn;

    /// <summary>
    /// keyCode to click the continue option.
    /// </summary>
    [SerializeField] private KeyCode keyCodeToContinue = KeyCode.Space;

    /// <summary>
    /// The key code to activate the choice of affirmative.
    /// </summary>
    [SerializeField] private KeyCode keyCodeToAffirmative = KeyCode.LeftArrow;

    /// <summary>
    /// The key code to activate the choice of negative button.
    /// </summary>
    [SerializeField] private KeyCode keyCodeToNegative = KeyCode.RightArrow;

    private AnswerType currentAnswer;
    private PopupState currentState;

    private Animator affirmativeAnimator;
    private Animator negativeAnimator;

    private void Awake()
    {
        affirmativeAnimator = affirmativeBtn.GetComponent<Animator>();
        negativeAnimator = negativeBtn.GetComponent<Animator>();
    }

    /// <summary>
    /// <inheritdoc/>
    /// </summary>
    /// <param name="title">title description</param>
    /// <param name="description">item description</param>
    /// <param name="time">time to finish the questionnarie</param>
    public override void Initialize(string title = null, string description = null, string time = null, string optionA = null, string optionB = null, string optionC = null, string optionD = null)
    {
        SetPopupInformation(title, description);
        base.Initialize(title, description, time, null, null, null, null);
        // Continue stays disabled until Yes or No is picked.
        this.continueBtn.interactable = false;

        // Clears the highlight left over from the previous question on this reused popup.
        affirmativeAnimator.Play("Normal", 0, 0f);
        negativeAnimator.Play("Normal", 0, 0f);
    }

    /// <summary>
    /// <inheritdoc/>
    /// </summary>
    public override void Open()
    {
        base.Open();
        AssignButtonListeners();
        currentState = PopupState.WaitForSelection;
    }

    private void AssignButtonListeners()
    {
        continueBtn.onClick.AddListener(SetContinue);
        affirmativeBtn.onClick.AddListener(() => SetAnswer(AnswerType.Yes));
        negativeBtn.onClick.AddListener(() => SetAnswer(AnswerType.No));
    }

    private void RemoveButtonListeners()
    {
        continueBtn.onClick.RemoveAllListeners();
        affirmativeBtn.onClick.RemoveAllListeners();
        negativeBtn.onClick.RemoveAllListeners();
    }

    private void SetPopupInformation(string _title, string _description)
    {
        title.text = _title;
        description.text = _description;
    }

    private void SetAnswer(AnswerType answerType)
    {
        currentAnswer = answerType;
        continueBtn.interactable = true;

        if (answerType == AnswerType.Yes)
        {
            affirmativeAnimator.Play("Selected", 0, 0f);
            negativeAnimator.Play("Normal", 0, 0f);
        }
        else if (answerType == AnswerType.No)
        {
            negativeAnimator.Play("Selected", 0, 0f);
            affirmativeAnimator.Play("Normal", 0, 0f);
        }

        currentState = PopupState.WaitForContinue;
    }

    private void SetContinue()
    {
        if (currentState != PopupState.WaitForContinue)
        {
            return;
        }

        // Close the popup
        var answer = currentAnswer;
        // Reset before closing so a second continue cannot report the answer again.
        currentState = PopupState.WaitForSelection;
        Close(() =>
        {
            OnConclude?.Invoke(answer);
        });
    }

    /// <summary>
    /// <inheritdoc/>
    /// </summary>
    public override void Close(System.Action onComplete = null)
    {
        continueBtn.interactable = false;
        // Listeners are removed before the fade so buttons do nothing while closing.
        RemoveButtonListeners();
        base.Close(onComplete);
    }

    private void Update()
    {
        if (!isPopOpened)
        {
            return;
        }

        switch (currentState)
        {
            case PopupState.WaitForSelection:
                WaitForSelectionUpdate();
                break;
            case PopupState.WaitForContinue:
                WaitForContinueUpdate();
                break;
        }
    }

    private void WaitForSelectionUpdate()
    {
        if (Input.GetKeyDown(keyCodeToAffirmative))
        {
            SetAnswer(AnswerType.Yes);
            return;
        }

        if (Input.GetKeyDown(keyCodeToNegative))
        {
            SetAnswer(AnswerType.No);
        }
    }

    private void WaitForContinueUpdate()
    {
        if (Input.GetKeyDown(keyCodeToContinue))
        {
            SetContinue();
            // Returning here stops an arrow key in the same frame from changing the answer after
            // closing starts.
            return;
        }

        if (Input.GetKeyDown(keyCodeToAffirmative))
        {
            SetAnswer(AnswerType.Yes);
            return;
        }

        if (Input.GetKeyDown(keyCodeToNegative))
        {
            SetAnswer(AnswerType.No);
        }
    }

    /// <summary>
    /// <inheritdoc/>
    /// </summary>
    public override void OnDisable()
    {
        base.OnDisable();
        RemoveButtonListeners();
    }

    /// <summary>
    /// Represent the flow of questions, options and we cannot jump to the next question without calling the setContinue function.
    /// </summary>
    private enum PopupState
    {
        WaitForSelection,
        WaitForContinue
    }
}
