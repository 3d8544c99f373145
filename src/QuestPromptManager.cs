/*
 * Shows a button prompt while a named Dialogue System quest is in one chosen state, and hides it
 * when the quest reaches another. OnEnable hides the prompt and registers a Lua observer on the
 * quest's State field. It then shows the prompt at once if the quest already matches; after that,
 * the observer toggles the prompt as the state changes. isListenerActive keeps the observer
 * registered at most once, and the observer is removed on deactivation or destroy.
 */
using MoreMountains.TopDownEngine;
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class QuestPromptManager : MonoBehaviour
{
    [SerializeField] string   questName;
    [SerializeField] QuestState questStateToActive;
    [SerializeField] QuestState questStateToDeactivate = QuestState.Success;
    [SerializeField] ButtonPrompt promptObject;

    bool isListenerActive;

    private void OnEnable()
    {
        promptObject.Hide();
        AddQuestObserver();

        QuestState questState = QuestLog.GetQuestState(questName);
        if(questState == questStateToActive)
        {   
            ActivatePrompt();
        }
    }
    private void OnDestroy()
    {
        RemoveQuestObserver();
    }
    private void OnQuestStateChange(LuaWatchItem luaWatchItem, PixelCrushers.DialogueSystem.Lua.Result newValue)
    {
        string newQuestState = newValue.AsString;

        // The observed value is compared with the enum name with only its first letter lowered, so
        // Success becomes "success" and a multi-word name keeps its inner capitals.
        string questStateToActiveString = FirstLetterToLower(questStateToActive.ToString());
        string questStateToDeactivateString = FirstLetterToLower(questStateToDeactivate.ToString());

        if (newQuestState == questStateToActiveString || 
            (newQuestState == QuestState.Unassigned.ToString().ToLower() && questStateToActive == QuestState.Unassigned))
        {
            ActivatePrompt();
        }
        else if (newQuestState == questStateToDeactivateString)
        {
            // DeactivatePrompt also removes the observer, so later state changes are ignored until
            // OnEnable registers it again.
            DeactivatePrompt(); 
        }
    }
    void ActivatePrompt()
    {
        promptObject.Show();
    }
    public void DeactivatePrompt()
    {
        promptObject.Hide();
        RemoveQuestObserver();
    }
    void AddQuestObserver()
    {
        if (!isListenerActive)
        {
            // The same path string and frequency must be passed to RemoveLuaObserver, or the
            // observer will not be matched for removal.
            DialogueManager.AddLuaObserver("Quest[\"" + questName + "\"].State", LuaWatchFrequency.EveryDialogueEntry, OnQuestStateChange);
            isListenerActive = true;
        }
    }
    void RemoveQuestObserver()
    {
        if (isListenerActive)
        {
            DialogueManager.RemoveLuaObserver("Quest[\"" + questName + "\"].State", LuaWatchFrequency.EveryDialogueEntry, OnQuestStateChange);
            isListenerActive = false;
        }
    }
    string FirstLetterToLower(string input)
    {
        if (string.IsNullOrEmpty(input) || char.IsLower(input[0]))
        {
            return input;
        }

        return char.ToLower(input[0]) + input.Substring(1);
    }
}
