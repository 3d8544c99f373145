/*
 * Data assets for one questionnaire: an intro title, description and time, then yes/no questions
 * and four-option questions, each with score percentages per answer and the answer chosen so far.
 * Chosen answers and IsAnswered live on the asset itself, and QuestionnariesSO resets them.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "QuestionnarieSetupSO", menuName = "ScriptableObjects/Questionnarie/QuestionnarieSetupSO")]
public class QuestionnarieSetupSO : ScriptableObject
{
    public bool IsAnswered = false;

    [Header("Instruction Setup")]
    public string Title = string.Empty;
    [TextArea]
    public string Description = string.Empty;
    public float Time = 3;

    [Space]
    [Header("Questions Setup")]
    public List<QuestionInformation> QuestionInformation = new();
    public List<MultipleChoiceQuestionInformation> MultipleChoiceQuestions = new();
}

[System.Serializable]
public class QuestionInformation
{
    public string Title;
    [TextArea]
    public string Description;
    /// <summary>
    /// The inspector slider limits each percentage to the range -100 through 100, so negative
    /// values are allowed.
    /// </summary>
    [Range(-100, 100)]
    public float YesPorcentage;
    [Range(-100, 100)]
    public float NoPorcentage;

    [Space]
    public AnswerType CurrentChosenAnswer = AnswerType.None;
}

[System.Serializable]
public class MultipleChoiceQuestionInformation
{
    public string Title;
    [TextArea]
    public string Description;
    public string OptionA;
    public string OptionB;
    public string OptionC;
    public string OptionD;
    [Range(-100, 100)]
    public float OptionAPercentage;
    [Range(-100, 100)]
    public float OptionBPercentage;
    [Range(-100, 100)]
    public float OptionCPercentage;
    [Range(-100, 100)]
    public float OptionDPercentage;

    [Space]
    public MultipleChoiceAnswerType CurrentChosenAnswer;
}
