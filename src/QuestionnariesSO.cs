/*
 * Groups questionnaire assets. The inspector context menu Eliminate Data clears every listed
 * questionnaire's answered flag and the chosen answer of each of its questions.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "QuestionnariesSO", menuName = "ScriptableObjects/Questionnarie/QuestionnariesSO")]
public class QuestionnariesSO : ScriptableObject
{
    public List<QuestionnarieSetupSO> Questionnaries;

    [ContextMenu("Eliminate Data")]
    public void EliminateData()
    {
        // A null Questionnaries list or a null entry in it makes this loop throw.
        foreach (QuestionnarieSetupSO questionnarie in Questionnaries)
        {
            questionnarie.IsAnswered = false;

            foreach (QuestionInformation questionInformation in questionnarie.QuestionInformation)
            {
                questionInformation.CurrentChosenAnswer = AnswerType.None;
            }

            foreach (MultipleChoiceQuestionInformation multipleChoiceQuestionInformation in questionnarie.MultipleChoiceQuestions)
            {
                multipleChoiceQuestionInformation.CurrentChosenAnswer = MultipleChoiceAnswerType.None;
            }
        }
    }
}
