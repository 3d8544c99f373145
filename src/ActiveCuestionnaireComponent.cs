using PixelCrushers.DialogueSystem;
using System;
using UnityEngine;

/// <summary>
/// Controll the questionnaire to open in npc dialogues
/// </summary>
public class ActiveCuestionnaireComponent : MonoBehaviour
{
    /// <summary>
    /// Callback to inform when the questionnaire is open
    /// </summary>
    public Action<QuestionnarieSetupSO,ActiveCuestionnaireComponent> OnOpen;

    /// <summary>
    /// Questionnarie to execute
    /// </summary>
    public QuestionnarieSetupSO Questionnarie { get; set; }

    /// <summary>
    /// Component of dialogue trigger
    /// </summary>
    public DialogueSystemTrigger trigger;

    /// <summary>
    /// Start the questionnaire
    /// </summary>
    public void StartQuestions()
    {
        // Does nothing when no listener is attached; Questionnarie may still be null here and is
        // passed through as is.
        OnOpen?.Invoke(Questionnarie,this);
    }
}
