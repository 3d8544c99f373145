/*
 * Opens questionnaire popups from interaction points and freezes the players while one is open.
 * OnEnable gives each point its questionnaire asset and subscribes to its OnOpen event. OpenPopup
 * then finds a PopupFactory, starts the questionnaire and listens for its finish.
 * FinishedQuestionnarie closes the popups, releases the players, stops that point from opening
 * again and fires its trigger. isQuestionnaireOpen is shared by these steps and by the delayed
 * pause, so only one questionnaire runs at a time.
 */
using System;
using System.Collections.Generic;
using GallaTix.FuryCash.Handlers;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using UnityEngine;

/// <summary>
/// Pairs a questionnaire asset with the scene component that opens it; OnEnable skips entries whose
/// point is null.
/// </summary>
[Serializable]
public class QuestionnairePoints
{
    public QuestionnarieSetupSO                     questionnarie;
    public ActiveCuestionnaireComponent             point;
}

public class QuestionnaireHandler : MonoBehaviour
{
    [Header("Debug")]
    [SerializeField] KeyCode                        debugTriggerKey = KeyCode.F9;
    [SerializeField] bool                           debugForceInteraction = false;
    /// <summary>
    /// Index into points used by the debug key; values outside the list only log a warning.
    /// </summary>
    [SerializeField] int                            debugPointIndex = 0;

    [SerializeField] private EnemiesManager enemiesManager;
    [SerializeField] private PopupFactory           popupFactory;
    [SerializeField] private List<QuestionnairePoints> points;
    ActiveCuestionnaireComponent                    currentPoint;
    private bool                                    isQuestionnaireOpen;

    private void Awake()
    {
        ResolvePopupFactory();
    }

    private void Update()
    {
        if (debugForceInteraction && Input.GetKeyDown(debugTriggerKey))
        {
            if (debugPointIndex >= 0 && debugPointIndex < points.Count)
            {
                var qPoint = points[debugPointIndex];
                Debug.Log($"[QuestionnaireHandler] Debug trigger: forcing interaction with point {debugPointIndex}");
                OpenPopup(qPoint.questionnarie, qPoint.point);
            }
            else
            {
                Debug.LogWarning($"[QuestionnaireHandler] Invalid debugPointIndex: {debugPointIndex}");
            }
        }
    }

    private void OnEnable()
    {
        ResolvePopupFactory();

        foreach (var qPoint in points)
        {
            if (qPoint.point == null)
            {
                Debug.LogWarning("[QuestionnaireHandler] Questionnaire point reference is missing.", this);
                continue;
            }

            qPoint.point.Questionnarie = qPoint.questionnarie;
            // OnDisable removes this subscription, so enable and disable cycles do not stack
            // handlers.
            qPoint.point.OnOpen += OpenPopup;
        }
    }

    private void OnDisable()
    {
        foreach (var qPoint in points)
        {
            if (qPoint.point != null)
            {
                qPoint.point.OnOpen -= OpenPopup;
            }
        }

        if (popupFactory != null)
        {
            // Unsubscribing and closing the popups here means a questionnaire interrupted by
            // disabling the handler leaves no popup open and no finish callback pointing at it.
            popupFactory.OnFinishQuestionnarie -= FinishedQuestionnarie;
            popupFactory.DisableAllPopups();
        }

        isQuestionnaireOpen = false;
    }
    
    void OpenPopup(QuestionnarieSetupSO questionnarie, ActiveCuestionnaireComponent point)
    {
        if (isQuestionnaireOpen)
        {
            // A second point opened while a questionnaire runs is ignored, not queued.
            return;
        }

        // The lookup is repeated here in case no factory was found during Awake or OnEnable.
        ResolvePopupFactory();
        if (popupFactory == null)
        {
            Debug.LogError("[QuestionnaireHandler] Cannot open questionnaire because no PopupFactory was found in the loaded scene.", this);
            return;
        }

        isQuestionnaireOpen = true;
        PauseCharacter(false);
        currentPoint = point;
        // Subscribed on each opening and removed in FinishedQuestionnarie; with the open flag
        // guarding entry, at most one such subscription exists at a time.
        popupFactory.OnFinishQuestionnarie += FinishedQuestionnarie;
        popupFactory.StartQuestionnaire(questionnarie);
    }

    void FinishedQuestionnarie()
    {
        popupFactory.OnFinishQuestionnarie -= FinishedQuestionnarie;
        popupFactory.DisableAllPopups();
        isQuestionnaireOpen = false;
        PauseCharacter(true);
        // Removing the handler from the finished point stops it from reopening this questionnaire;
        // OnEnable subscribes it again only after the handler is disabled and re-enabled.
        currentPoint.OnOpen -= OpenPopup;
        currentPoint.trigger.OnUse();
    }

    void ResolvePopupFactory()
    {
        if (popupFactory != null)
        {
            return;
        }

        // FindObjectsOfTypeAll also returns inactive objects and assets such as prefabs; the scene
        // checks below keep only instances that live in a scene.
        var candidates = Resources.FindObjectsOfTypeAll<PopupFactory>();

        // Search in the same scene as the questionnaire handler.
        for (int i = 0; i < candidates.Length; i++)
        {
            var candidate = candidates[i];
            if (candidate != null && candidate.gameObject.scene == gameObject.scene)
            {
                popupFactory = candidate;
                return;
            }
        }

        // Otherwise pick a PopupFactory from any loaded, valid scene.
        for (int i = 0; i < candidates.Length; i++)
        {
            var candidate = candidates[i];
            if (candidate != null && candidate.gameObject.scene.IsValid())
            {
                popupFactory = candidate;
                return;
            }
        }
    }

    void PauseCharacter(bool unPause)
    {
        if (unPause)
        {
            // Every registered player is released, and enemiesManager.OnConversationEnded runs
            // once for each player that has a CharacterPause ability, so two such players call it
            // twice.
            foreach (var character in MMSingleton<LevelManager>.Instance.Players)
            {
                var characterPause = character.FindAbility<CharacterPause>();
                if (characterPause != null)
                {
                    this.enemiesManager.OnConversationEnded(null);
                    characterPause.UnPauseCharacter();
                }
                // UnPauseCharacter brings back the Frozen set before the pause; every player is released here.
                character.ConditionState.ChangeState(CharacterStates.CharacterConditions.Normal);
            }

            return;
        }

        // The pause waits 0.5 seconds. If the questionnaire has already finished or the handler
        // was disabled by then, the pause is skipped.
        LeanTween.delayedCall(0.5f, () =>
        {
            if (!isQuestionnaireOpen)
            {
                return;
            }

            foreach (var character in MMSingleton<LevelManager>.Instance.Players)
            {
                // Players are frozen and set idle even without a CharacterPause ability; the
                // enemies manager and the pause ability are touched only when that ability is
                // found.
                character.ConditionState.ChangeState(CharacterStates.CharacterConditions.Frozen);
                character.MovementState.ChangeState(CharacterStates.MovementStates.Idle);
                var characterPause = character.FindAbility<CharacterPause>();
                if (characterPause != null)
                {
                    this.enemiesManager.OnConversationStarted(null);
                    characterPause.PauseCharacter();
                }
            }
        });
    }
}
