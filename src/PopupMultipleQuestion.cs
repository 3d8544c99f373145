using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Class of multiple question answers pop up
/// </summary>
public class PopupMultipleQuestion : PopupBase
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
    /// Option A of multiple answers
    /// </summary>
    [SerializeField] private TMP_Text optionA;

    /// <summary>
    /// Option B of multiple answers
    /// </summary>
    [SerializeField] private TMP_Text optionB;

    /// <summary>
    /// Option C of multiple answers
    /// </summary>
    [SerializeField] private TMP_Text optionC;

    /// <summary>
    /// Option D of multiple answers
    /// </summary>
    [SerializeField] private TMP_Text optionD;


    /// <summary>
    /// The button to click to continue the questionnaire.
    /// </summary>
    [SerializeField] private Button continueBtn;

    /// <summary>
    /// The button to click to show Option A.
    /// </summary>
    [SerializeField] private Button optionABtn;

    /// <summary>
    /// The button to click to show Option B.
    /// </summary>
    [SerializeField] private Button optionBBtn;

    /// <summary>
    /// The button to click to show Option C.
    /// </summary>
    [SerializeField] private Button optionCBtn;

    /// <summary>
    /// The button to click Option D.
    /// </summary>
    [SerializeField] private Button optionDBtn;

    /// <summary>
    /// keyCode to click the continue option.
    /// </summary>
    [SerializeField] private KeyCode keyCodeToContinue = KeyCode.Space;

    /// <summary>
    /// The key code to activate the choice of option A.
    /// </summary>
    [SerializeField] private KeyCode keyCodeToA = KeyCode.A;

    /// <summary>
    /// The key code to activate the choice of option B.
    /// </summary>
    [SerializeField] private KeyCode keyCodeToB = KeyCode.B;

    /// <summary>
    /// The key code to activate the choice of option C.
    /// </summary>
    [SerializeField] private KeyCode keyCodeToC = KeyCode.C;

    /// <summary>
    /// The key code to activate the choice of option D.
    /// </summary>
    [SerializeField] private KeyCode keyCodeToD = KeyCode.D;

    /// <summary>
    /// Holds the last option chosen, reported on continue.
    /// </summary>
    private MultipleChoiceAnswerType currentAnswer;
    private PopupState currentState;

    private Animator animatorA;
    private Animator animatorB;
    private Animator animatorC;
    private Animator animatorD;


    /// <summary>
    /// Getting the animators references
    /// </summary>
    private void Awake()
    {
        // Each option button needs an Animator; a missing one makes SetAnswer throw.
        animatorA = optionABtn.GetComponent<Animator>();
        animatorB = optionBBtn.GetComponent<Animator>();
        animatorC = optionCBtn.GetComponent<Animator>();
        animatorD = optionDBtn.GetComponent<Animator>();
    }


    /// <summary>
    /// <inheritdoc/>
    /// </summary>
    /// <param name="title">title description</param>
    /// <param name="description">item description</param>
    /// <param name="time">time to finish the questionnarie</param>
    /// <param name="optionA">A of multiple answer</param>
    /// <param name="optionB">B of multiple answer</param>
    /// <param name="optionC">C of multiple answer</param>
    /// <param name="optionD">D of multiple answer</param>

    public override void Initialize(string title = null, string description = null, string time = null, string optionA = null, string optionB = null, string optionC = null, string optionD = null)
    {
        SetPopupInformation(title, description, optionA, optionB, optionC, optionD);
        base.Initialize(title, description, time, null, null, null, null);
        // Continue stays disabled until an option is picked.
        this.continueBtn.interactable = false;
    }

    /// <summary>
    ///<inheritdoc/>
    /// </summary>
    public override void Open()
    {
        base.Open();
        AssignButtonListeners();
        currentState = PopupState.WaitForSelection;
    }

    private void AssignButtonListeners()
    {
        // RemoveAllListeners in Close keeps these from stacking when the popup is reused.
        continueBtn.onClick.AddListener(SetContinue);
        optionABtn.onClick.AddListener(() => SetAnswer(MultipleChoiceAnswerType.A));
        optionBBtn.onClick.AddListener(() => SetAnswer(MultipleChoiceAnswerType.B));
        optionCBtn.onClick.AddListener(() => SetAnswer(MultipleChoiceAnswerType.C));
        optionDBtn.onClick.AddListener(() => SetAnswer(MultipleChoiceAnswerType.D));
    }

    private void RemoveButtonListeners()
    {
        continueBtn.onClick.RemoveAllListeners();
        optionABtn.onClick.RemoveAllListeners();
        optionBBtn.onClick.RemoveAllListeners();
        optionCBtn.onClick.RemoveAllListeners();
        optionDBtn.onClick.RemoveAllListeners();
    }

    private void SetPopupInformation(string _title, string _description,string _optionA,string _optionB, string _optionC, string _optionD)
    {
        title.text = _title;
        description.text = _description;
        optionA.text = _optionA;
        optionB.text = _optionB;
        optionC.text = _optionC;
        optionD.text = _optionD;
    }

    /// <summary>
    /// Set the answer to the multiple answer 
    /// </summary>
    /// <param name="answerType"></param>
    private void SetAnswer(MultipleChoiceAnswerType answerType)
    {
        currentAnswer = answerType;
        continueBtn.interactable = true;

        // Resets all four options so only the picked one shows as Selected.
        animatorA.Play("Normal", 0, 0f);
        animatorB.Play("Normal", 0, 0f);
        animatorC.Play("Normal", 0, 0f);
        animatorD.Play("Normal", 0, 0f);

        if (answerType == MultipleChoiceAnswerType.A)
        {
            animatorA.Play("Selected", 0, 0f);
        }
        else if (answerType == MultipleChoiceAnswerType.B)
        {
            animatorB.Play("Selected", 0, 0f);
        }
        else if (answerType == MultipleChoiceAnswerType.C)
        {
            animatorC.Play("Selected", 0, 0f);
        }
        else if (answerType == MultipleChoiceAnswerType.D)
        {
            animatorD.Play("Selected", 0, 0f);
        }

        // Picking again in this state just changes the choice.
        currentState = PopupState.WaitForContinue;
    }

    private void SetContinue()
    {
        if (currentState != PopupState.WaitForContinue)
        {
            return;
        }

        // Close the popup
        var multipleAnswer = this.currentAnswer;
        // Reset before closing so the continue key or button cannot report the answer twice.
        currentState = PopupState.WaitForSelection;
        Close(() =>
        {
            // The copied answer is reported once the close fade finishes.
            OnConcludeQuestion?.Invoke(multipleAnswer);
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
        if (Input.GetKeyDown(keyCodeToA))
        {
            SetAnswer(MultipleChoiceAnswerType.A);
            return;
        }

        if (Input.GetKeyDown(keyCodeToB))
        {
            SetAnswer(MultipleChoiceAnswerType.B);
            return;
        }

        if (Input.GetKeyDown(keyCodeToC))
        {
            SetAnswer(MultipleChoiceAnswerType.C);
            return;
        }
        if (Input.GetKeyDown(keyCodeToD))
        {
            SetAnswer(MultipleChoiceAnswerType.D);
            return;
        }

    }

    private void WaitForContinueUpdate()
    {
        // No return after continue, so a letter pressed in the same frame can still change the
        // choice; the popup is already closing by then.
        if (Input.GetKeyDown(keyCodeToContinue))
        {
            SetContinue();
        }

        if (Input.GetKeyDown(keyCodeToA))
        {
            SetAnswer(MultipleChoiceAnswerType.A);
            return;
        }

        if (Input.GetKeyDown(keyCodeToB))
        {
            SetAnswer(MultipleChoiceAnswerType.B);
            return;
        }

        if (Input.GetKeyDown(keyCodeToC))
        {
            SetAnswer(MultipleChoiceAnswerType.C);
            return;
        }

        if (Input.GetKeyDown(keyCodeToD))
        {
            SetAnswer(MultipleChoiceAnswerType.D);
            return;
        }
    }

    /// <summary>
    /// <inheritdoc/>
    /// </summary>
    public override void OnDisable()
    {
        base.OnDisable();
        // Removes all listeners, not only those added in Open.
        RemoveButtonListeners();
    }

    /// <summary>
    /// Represent the flow of questions, options and we cannot jump to the next question without calling the setContinue function.
    /// </summary>
    private enum PopupState
    {
        /// <summary>
        /// Continue is accepted only in WaitForContinue, which is reached only after an option is
        /// chosen.
        /// </summary>
        WaitForSelection,
        WaitForContinue
    }
}
