using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// It handles creating and managing popups for a questionnaire in Unity. The PopupFactory class is
/// responsible for creating and managing popups for a questionnaire in Unity. It handles different types
/// of popups, such as instructional popups, question popups, and multiple choice question popups. It
/// also manages the transition between popups and keeps track of the current question index for each
/// popup type.
/// </summary>
public class PopupFactory : MonoBehaviour
{
    /// <summary>
    /// Callback to inform that you finish the questionnarie
    /// </summary>
    public Action OnFinishQuestionnarie;


    [Header("Popup Root")]
    [SerializeField] private GameObject popupRoot;

    /// <summary>
    /// An array of PopupBase objects.
    /// </summary>
    [SerializeField] private PopupBase[] popups;

    private PopupBase currentPopup;
    private QuestionnarieSetupSO currentQuestionnarie;

    private int currentQuestionIndex;
    private int currentMultipleChoiceQuestionIndex;

    private bool isInstructionalPopupOpen;

    /// <summary>
    /// Hide every popup when the factory is enabled.
    /// </summary>
    private void OnEnable()
    {
        // Null entries in the array are skipped here and in the other loops.
        foreach (PopupBase popup in popups)
        {
            if (popup != null)
            {
                popup.Disable();
            }
        }
    }

    /// <summary>
    /// StartQuestionnaire is a method that takes a QuestionnarieSetupSO object as a parameter.
    /// It makes sure the popup root is active and resets every popup. It assigns the questionnarie
    /// object to the currentQuestionnarie variable. It then sets the currentQuestionIndex and
    /// currentMultipleChoiceQuestionIndex to 0. It also sets the isInstructionalPopupOpen variable to
    /// true. It then calls the CreatePopup method, passing in the PopupType of Instructional and the
    /// currentQuestionnarie object, which creates, initializes and opens the instructional popup.
    /// </summary>
    /// <param name="questionnarie">It is a object that contains the information of the questionnarie.</param>
    public void StartQuestionnaire(QuestionnarieSetupSO questionnarie)
    {
        // Every popup is activated and then hidden so each starts invisible with no leftover fade
        // or input.
        EnsurePopupRootIsActive();
        foreach (PopupBase popup in popups)
        {
            if (popup == null)
                continue;

            popup.gameObject.SetActive(true);
            popup.Disable();
        }
        currentQuestionnarie = questionnarie;
        currentQuestionIndex = 0;
        currentMultipleChoiceQuestionIndex = 0;
        isInstructionalPopupOpen = true;
        // An index of -1 marks that the intro uses no question index.
        CreatePopup(PopupType.Instructional, currentQuestionnarie, -1);

    }

    /// <summary>
    /// CreatePopup creates a popup of the specified type and initializes it with the information from the
    /// questionnarie object]. It also sets the current question index and multiple choice question index
    /// </summary>
    /// <param name="popupType">The type of popup to be created. It can be an instructional popup, a question
    /// popup, or a multiple choice question popup.</param>
    /// <param name="questionnarie">The questionnarie object that contains the information of the questionnarie.</param>
    /// <param name="questionIndex">The index of the question that you want to create.</param>
    /// <returns>A PopupBase object.</returns>
    public PopupBase CreatePopup(PopupType popupType, QuestionnarieSetupSO questionnarie, int questionIndex)
    {
        EnsurePopupRootIsActive();
        // Hides every other popup type before showing the new one.
        DisableInactivePopups(popupType);
        // Takes the first popup of the type, skipping null array entries.
        PopupBase popup = popups.FirstOrDefault(p => p != null && p.PopupType == popupType);
        if (popup != null)
        {
            popup.gameObject.SetActive(true);
            switch (popupType)
            {
                case PopupType.Instructional:
                    // Time is shown as text in the intro's time format.
                    popup.Initialize(questionnarie.Title, questionnarie.Description, questionnarie.Time.ToString(), null, null, null, null);
                    break;
                case PopupType.Question:
                    if (questionIndex >= 0 && questionIndex < questionnarie.QuestionInformation.Count)
                    {
                        var question = questionnarie.QuestionInformation[questionIndex];
                        popup.Initialize(question.Title, question.Description, null, null, null, null, null);
                        // The index is stored only when valid; an invalid index leaves the popup
                        // showing its previous text.
                        currentQuestionIndex = questionIndex;
                    }
                    else
                    {
                        Debug.LogWarning($"Invalid questionIndex: {questionIndex}");
                    }
                    break;
                case PopupType.MultipleChoiceQuestion:
                    if (questionIndex >= 0 && questionIndex < questionnarie.MultipleChoiceQuestions.Count)
                    {
                        var multipleChoiceQuestion = questionnarie.MultipleChoiceQuestions[questionIndex];
                        popup.Initialize(multipleChoiceQuestion.Title, multipleChoiceQuestion.Description, null,
                                         multipleChoiceQuestion.OptionA, multipleChoiceQuestion.OptionB, multipleChoiceQuestion.OptionC, multipleChoiceQuestion.OptionD);
                        currentMultipleChoiceQuestionIndex = questionIndex;
                    }
                    break;
                default:
                    break;
            }
            // Removing before adding keeps exactly one subscription when the same popup instance
            // is reused across questions.
            popup.OnConclude -= this.SetPopupConclude;
            popup.OnConcludeQuestion -= this.SetPopupConcludeMultiple;
            popup.OnConclude += this.SetPopupConclude;
            popup.OnConcludeQuestion += this.SetPopupConcludeMultiple;
            // Configure popup animation/behavior based on popup type and questionnaire state
            bool isInstructionalPopup = popupType == PopupType.Instructional;
            // This uses currentQuestionnarie, which StartQuestionnaire sets before the intro is
            // created.
            bool isLastPopupInQuestionnaire = IsLastPopup(popupType, questionIndex);

            // Instructional popup opens with animation, all other popups open without animation
            popup.AnimateOpen = isInstructionalPopup;
            // Only the last popup of the questionnaire closes with animation,
            // popups that continue to another popup close without animation
            popup.AnimateClose = isLastPopupInQuestionnaire;
            // Set before Open so the conclude handlers unsubscribe from this popup.
            currentPopup = popup;
            popup.Open();
        }

        return popup;
    }

    private void DisableInactivePopups(PopupType popupType)
    {
        foreach (PopupBase popup in popups)
        {
            if (popup == null || popup.PopupType == popupType)
                continue;

            popup.Disable();
        }
    }

    /// <summary>
    /// SetPopupConclude is a method that takes an AnswerType object as a parameter. It unsubscribes
    /// itself from the OnConclude callback of the current popup.
    /// If the isInstructionalPopupOpen variable is true, it sets the isInstructionalPopupOpen variable to
    /// false. It then calls the ProceedToNextQuestion method.
    /// If the isInstructionalPopupOpen variable is false, it checks if the currentQuestionIndex variable
    /// is less than the QuestionInformation count in the currentQuestionnarie object.
    /// If it is, it sets the CurrentChosenAnswer variable to the type object, sends the answer and
    /// increments the currentQuestionIndex variable. It then calls the ProceedToNextQuestion method.
    /// </summary>
    /// <param name="type">The type of answer that the user selected.</param>
    private void SetPopupConclude(AnswerType type)
    {
        // After unsubscribing, CreatePopup subscribes again when the same popup is reused.
        currentPopup.OnConclude -= this.SetPopupConclude;
        // The intro's conclusion records no answer; it only moves on to the first question.
        if (isInstructionalPopupOpen)
        {
            isInstructionalPopupOpen = false;
            ProceedToNextQuestion();
            return;
        }

        if (currentQuestionIndex < currentQuestionnarie.QuestionInformation.Count)
        {
            currentQuestionnarie.QuestionInformation[currentQuestionIndex].CurrentChosenAnswer = type;
            // Any value other than Yes, including None, is sent as "No".
            string answer = type == AnswerType.Yes ? "Yes" : "No";
            SendAnswerToAPI(answer, currentQuestionnarie.QuestionInformation[currentQuestionIndex].Title);
            // The index advances only while in range, so extra conclusions cannot push it past the
            // end.
            currentQuestionIndex++;
        }
        ProceedToNextQuestion();

    }

    /// <summary>
    /// SetPopupConcludeMultiple is a method that takes a MultipleChoiceAnswerType object as a parameter.
    /// It unsubscribes itself from the OnConcludeQuestion callback of the current popup. If the
    /// currentMultipleChoiceQuestionIndex is within the MultipleChoiceQuestions, it assigns the type
    /// object to the CurrentChosenAnswer variable and sends the answer. It then increments the
    /// currentMultipleChoiceQuestionIndex variable and calls the ProceedToNextQuestion method.
    /// </summary>
    /// <param name="type">The type of answer that the user selected.</param>
    private void SetPopupConcludeMultiple(MultipleChoiceAnswerType type)
    {
        currentPopup.OnConcludeQuestion -= this.SetPopupConcludeMultiple;
        if (currentMultipleChoiceQuestionIndex < currentQuestionnarie.MultipleChoiceQuestions.Count)
        {
            currentQuestionnarie.MultipleChoiceQuestions[currentMultipleChoiceQuestionIndex].CurrentChosenAnswer = type;
            SendAnswerToAPI(type.ToString(), currentQuestionnarie.MultipleChoiceQuestions[currentMultipleChoiceQuestionIndex].Title);
        }
        // Unlike the yes/no path, this increments even when the index is already out of range.
        currentMultipleChoiceQuestionIndex++;
        ProceedToNextQuestion();

    }

    /// <summary>
    /// Disable all popups.
    /// </summary>
    public void DisableAllPopups()
    {
        foreach (PopupBase popup in popups)
        {
            if (popup != null)
            {
                popup.Disable();
            }
        }
        currentPopup = null;
    }

    /// <summary>
    /// Walks up from the root, or from this object when no root is set, activating every inactive
    /// ancestor so the popups can render.
    /// </summary>
    private void EnsurePopupRootIsActive()
    {
        Transform target = popupRoot != null ? popupRoot.transform : transform;

        while (target != null)
        {
            if (!target.gameObject.activeSelf)
            {
                target.gameObject.SetActive(true);
            }

            target = target.parent;
        }
    }

    /// <summary>
    /// Determines if the current popup is the last popup in the questionnaire sequence.
    /// </summary>
    /// <param name="popupType">The type of popup being created.</param>
    /// <param name="questionIndex">The index of the question for Question/MultipleChoiceQuestion types.</param>
    /// <returns>True if this is the last popup, false otherwise.</returns>
    private bool IsLastPopup(PopupType popupType, int questionIndex)
    {
        // For Instructional popup: it's the last only if there are no questions at all
        if (popupType == PopupType.Instructional)
        {
            // An intro with no questions at all closes with the fade because the questionnaire
            // ends right after it.
            return currentQuestionnarie.QuestionInformation.Count == 0 && 
                   currentQuestionnarie.MultipleChoiceQuestions.Count == 0;
        }

        // For Question popup: it's the last only if it's the last question AND no multiple choice questions exist
        if (popupType == PopupType.Question)
        {
            // Example: with 3 yes/no questions, index 2 gives 3 >= 3, the last one.
            bool isLastQuestion = questionIndex + 1 >= currentQuestionnarie.QuestionInformation.Count;
            bool noMultipleChoiceQuestions = currentQuestionnarie.MultipleChoiceQuestions.Count == 0;
            return isLastQuestion && noMultipleChoiceQuestions;
        }

        // For MultipleChoiceQuestion popup: it's the last only if it's the last multiple choice question
        if (popupType == PopupType.MultipleChoiceQuestion)
        {
            return questionIndex + 1 >= currentQuestionnarie.MultipleChoiceQuestions.Count;
        }

        return false;
    }

    /// <summary>
    /// Proceed to the next question or finish the questionnaire.
    /// </summary>
    public void ProceedToNextQuestion()
    {
        // Does nothing while the intro is still showing.
        if (isInstructionalPopupOpen)
        {
            return;
        }

        // Every yes/no question comes before any multiple-choice question.
        if (currentQuestionIndex < currentQuestionnarie.QuestionInformation.Count)
        {
            CreatePopup(PopupType.Question, currentQuestionnarie, currentQuestionIndex);
        }
        else if (currentMultipleChoiceQuestionIndex < currentQuestionnarie.MultipleChoiceQuestions.Count)
        {
            CreatePopup(PopupType.MultipleChoiceQuestion, currentQuestionnarie, currentMultipleChoiceQuestionIndex);

        }
        else
        {
            // Marks the asset answered before hiding popups and notifying listeners.
            currentQuestionnarie.IsAnswered = true;
            DisableAllPopups();
            OnFinishQuestionnarie?.Invoke();
        }
    }

    private void SendAnswerToAPI(string answer, string question)
    {
        // Answers whose title has no key are logged and never sent.
        string questionKey = MapQuestionToEnum(question);
        if (questionKey != null)
        {
            QuestionnaireResponseData response = new QuestionnaireResponseData
            {
                question = questionKey,
                answer = answer
            };

            SendQuestionnaireResponseToAPI(response);
        }
        else
        {
            Debug.LogError("Question mapping not found for: " + question);
        }
    }
    //Maps the question titles used in the project to the keys expected for the questionnaire
    private string MapQuestionToEnum(string question)
    {
        // Matched on exact title text, so renaming a question title stops its answer from being
        // sent.
        switch (question)
        {
            case "Pregunta #1":
                return "receives_money_from_parents_or_guardian";
            case "Pregunta #2":
                return "involves_parents_or_guardian_in_purchases";
            case "Pregunta #3":
                return "does_chores_without_being_told";
            case "Pregunta #4":
                return "spends_money_immediately";
            case "Pregunta #5":
                return "buys_without_worrying_about_money";
            case "Pregunta #6":
                return "prefers_spending_over_saving";
            case "Pregunta #7":
                return "has_savings";
            case "Pregunta #8":
                return "enjoys_making_shopping_lists";
            case "Pregunta #9":
                return "sells_to_friends_and_family";
            case "Pregunta #10":
                return "consults_before_buying";
            case "Pregunta #11":
                return "avoids_spending";
            case "Pregunta #12":
                return "understands_money_function";
            case "Pregunta #13":
                return "emergency_financial";
            default:
                return null; // Return null if the question is not found
        }
    }
    /// <summary>
    /// Each answer goes out in its own request as a one-item list.
    /// </summary>
    private void SendQuestionnaireResponseToAPI(QuestionnaireResponseData response)
    {
        // Create a list of questionnaire responses
        var responses = new System.Collections.Generic.List<QuestionnaireResponseData> { response };

        // Create the questionnaire data object
        var questionnaireData = new QuestionnaireData
        {
            responses = responses,
            save_id = GameDataSaveLoaderController.SaveId,
            sourceId = Application.version
        };

        // Serialize the object to JSON
        string jsonData = JsonUtility.ToJson(questionnaireData);

        // Send the POST request using ApiManager
        ApiManager.Instance.PostRequest("questionnaires", jsonData, null, true);
    }
}
