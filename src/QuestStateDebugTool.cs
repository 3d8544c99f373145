#nullable disable
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using PixelCrushers.DialogueSystem;
using UnityEngine;

[DisallowMultipleComponent]
public class QuestStateDebugTool : MonoBehaviour
{
    [Header("Window")]
    [SerializeField] private KeyCode toggleKey = KeyCode.F2;
    [SerializeField] private bool visibleOnStart;
    [SerializeField] private Rect windowRect = new Rect(24f, 80f, 520f, 620f);

    [Header("Actions")]
    [SerializeField] private bool setEntriesWithQuestState = true;
    [SerializeField] private bool runMatchingDialogueScripts;
    [SerializeField] private bool logStateChanges = true;

    private static readonly QuestState AllQuestStates =
        QuestState.Unassigned | QuestState.Active | QuestState.Success | QuestState.Failure |
        QuestState.Abandoned | QuestState.Grantable | QuestState.ReturnToNPC;

    private readonly List<string> _questNames = new List<string>();
    private Vector2 _scrollPosition;
    private bool _isVisible;
    private bool _showEntries;
    private string _filter = string.Empty;
    private string _status = "Press the toggle key to show quest controls.";
    private string _selectedQuest;

    private void Awake()
    {
        if (ShouldDisableForBuild()) { enabled = false; return; }
        _isVisible = visibleOnStart;
        RefreshQuestList();
    }

    private void Update()
    {
        if (toggleKey != KeyCode.None && Input.GetKeyDown(toggleKey))
        {
            _isVisible = !_isVisible;
            if (_isVisible) RefreshQuestList();
        }
    }

    private void OnGUI()
    {
        if (!_isVisible) return;
        windowRect = GUILayout.Window(GetInstanceID(), windowRect, DrawWindow, "Quest State Debug Tool");
    }

    private bool ShouldDisableForBuild()
    {
#if UNITY_EDITOR
        return false;
#else
        return true;
#endif
    }

    private void DrawWindow(int id)
    {
        GUILayout.BeginVertical();

        GUILayout.BeginHorizontal();
        if (GUILayout.Button("Refresh", GUILayout.Width(90f))) RefreshQuestList();
        GUILayout.Label("Filter", GUILayout.Width(42f));
        string filter = GUILayout.TextField(_filter);
        if (!string.Equals(_filter, filter, StringComparison.Ordinal)) _filter = filter;
        GUILayout.EndHorizontal();

        setEntriesWithQuestState = GUILayout.Toggle(setEntriesWithQuestState, "Set all entries when setting a quest state");
        runMatchingDialogueScripts = GUILayout.Toggle(runMatchingDialogueScripts, "Run matching dialogue scripts for effects");
        _showEntries = GUILayout.Toggle(_showEntries, "Show quest entries");

        GUILayout.Space(6f);
        GUILayout.Label(_status);
        GUILayout.Space(6f);

        _scrollPosition = GUILayout.BeginScrollView(_scrollPosition);
        if (_questNames.Count == 0)
            GUILayout.Label("No quests found. Make sure the Dialogue Manager has loaded its database, then refresh.");

        for (int i = 0; i < _questNames.Count; i++)
        {
            string questName = _questNames[i];
            if (!MatchesFilter(questName)) continue;
            DrawQuestControls(questName);
        }
        GUILayout.EndScrollView();

        GUILayout.EndVertical();
        GUI.DragWindow(new Rect(0f, 0f, 10000f, 24f));
    }

    private void DrawQuestControls(string questName)
    {
        QuestState state = QuestLog.GetQuestState(questName);
        bool selected = string.Equals(_selectedQuest, questName, StringComparison.Ordinal);
        GUILayout.BeginVertical(GUI.skin.box);

        GUILayout.BeginHorizontal();
        if (GUILayout.Button(selected ? "-" : "+", GUILayout.Width(26f))) _selectedQuest = selected ? null : questName;
        GUILayout.Label(QuestLog.GetQuestTitle(questName), GUILayout.MinWidth(160f));
        GUILayout.Label(state.ToString(), GUILayout.Width(90f));
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        DrawStateButton(questName, QuestState.Unassigned, "Unassigned");
        DrawStateButton(questName, QuestState.Active, "Active");
        DrawStateButton(questName, QuestState.ReturnToNPC, "Return");
        DrawStateButton(questName, QuestState.Success, "Success");
        DrawStateButton(questName, QuestState.Failure, "Failure");
        GUILayout.EndHorizontal();

        if (selected) DrawSelectedQuestDetails(questName);
        GUILayout.EndVertical();
    }

    private void DrawSelectedQuestDetails(string questName)
    {
        GUILayout.Space(4f);
        GUILayout.Label(QuestLog.GetQuestDescription(questName));
        if (runMatchingDialogueScripts)
        {
            GUILayout.Label("Matching scripts for current state: " +
                FindQuestStateScripts(questName, QuestLog.GetQuestState(questName)).Count);
        }

        GUILayout.BeginHorizontal();
        DrawStateButton(questName, QuestState.Abandoned, "Abandoned");
        DrawStateButton(questName, QuestState.Grantable, "Grantable");
        GUILayout.EndHorizontal();

        if (!_showEntries) return;
        int entryCount = QuestLog.GetQuestEntryCount(questName);
        if (entryCount <= 0) { GUILayout.Label("No quest entries."); return; }

        GUILayout.Space(4f);
        GUILayout.Label("Entries");
        for (int i = 1; i <= entryCount; i++)
        {
            DrawQuestEntryControls(questName, i);
        }
    }

    private void DrawQuestEntryControls(string questName, int entryNumber)
    {
        QuestState state = QuestLog.GetQuestEntryState(questName, entryNumber);
        GUILayout.BeginVertical(GUI.skin.box);
        GUILayout.Label(entryNumber + ". " + QuestLog.GetQuestEntry(questName, entryNumber));
        GUILayout.BeginHorizontal();
        GUILayout.Label(state.ToString(), GUILayout.Width(90f));
        DrawEntryStateButton(questName, entryNumber, QuestState.Unassigned, "Unassigned");
        DrawEntryStateButton(questName, entryNumber, QuestState.Active, "Active");
        DrawEntryStateButton(questName, entryNumber, QuestState.Success, "Success");
        DrawEntryStateButton(questName, entryNumber, QuestState.Failure, "Failure");
        GUILayout.EndHorizontal();
        GUILayout.EndVertical();
    }

    private void DrawStateButton(string questName, QuestState state, string label)
    {
        if (GUILayout.Button(label)) SetQuestState(questName, state);
    }

    private void DrawEntryStateButton(string questName, int entryNumber, QuestState state, string label)
    {
        if (GUILayout.Button(label)) SetQuestEntryState(questName, entryNumber, state);
    }

    private void SetQuestState(string questName, QuestState state)
    {
        if (string.IsNullOrEmpty(questName)) return;
        QuestLog.SetQuestState(questName, state);
        if (setEntriesWithQuestState) SetAllQuestEntries(questName, state);
        int scriptCount = 0;
        if (runMatchingDialogueScripts)
        {
            scriptCount = RunQuestStateScripts(questName, state);
        }
        _status = "Set " + questName + " to " + state + GetScriptStatusSuffix(scriptCount) + ".";
        if (logStateChanges) Debug.Log("[QuestStateDebugTool] " + _status);
        RefreshQuestList(false);
    }

    private void SetAllQuestEntries(string questName, QuestState state)
    {
        int count = QuestLog.GetQuestEntryCount(questName);
        for (int i = 1; i <= count; i++) QuestLog.SetQuestEntryState(questName, i, state);
    }

    private void SetQuestEntryState(string questName, int entryNumber, QuestState state)
    {
        QuestLog.SetQuestEntryState(questName, entryNumber, state);
        int scriptCount = 0;
        if (runMatchingDialogueScripts)
        {
            scriptCount = RunQuestEntryStateScripts(questName, entryNumber, state);
        }
        _status = "Set " + questName + " entry " + entryNumber + " to " + state + GetScriptStatusSuffix(scriptCount) + ".";
        if (logStateChanges) Debug.Log("[QuestStateDebugTool] " + _status);
    }

    private void RefreshQuestList(bool updateStatus = true)
    {
        _questNames.Clear();
        string[] quests = QuestLog.GetAllQuests(AllQuestStates);
        for (int i = 0; i < quests.Length; i++)
        {
            if (!_questNames.Contains(quests[i])) _questNames.Add(quests[i]);
        }
        if (updateStatus) _status = "Loaded " + _questNames.Count + " quests.";
    }

    private bool MatchesFilter(string questName)
    {
        return string.IsNullOrEmpty(_filter) ||
            questName.IndexOf(_filter, StringComparison.OrdinalIgnoreCase) >= 0 ||
            QuestLog.GetQuestTitle(questName).IndexOf(_filter, StringComparison.OrdinalIgnoreCase) >= 0;
    }

    private int RunQuestStateScripts(string questName, QuestState state)
    {
        var matches = FindQuestStateScripts(questName, state);
        RunScripts(matches);
        return matches.Count;
    }

    private int RunQuestEntryStateScripts(string questName, int entryNumber, QuestState state)
    {
        var matches = FindQuestEntryStateScripts(questName, entryNumber, state);
        RunScripts(matches);
        return matches.Count;
    }

    private void RunScripts(List<DialogueScriptMatch> matches)
    {
        for (int i = 0; i < matches.Count; i++)
        {
            DialogueScriptMatch match = matches[i];
            if (logStateChanges)
            {
                Debug.Log("[QuestStateDebugTool] Running dialogue script from " +
                    match.ConversationTitle + " entry " + match.EntryId + ".");
            }
            Lua.Run(match.Script, logStateChanges);
        }
    }

    private List<DialogueScriptMatch> FindQuestStateScripts(string questName, QuestState state)
    {
        string stateText = QuestLog.StateToString(state);
        string pattern = "SetQuestState\\s*\\(\\s*[\"']" + Regex.Escape(questName) +
            "[\"']\\s*,\\s*[\"']" + Regex.Escape(stateText) + "[\"']\\s*\\)";
        return FindDialogueScripts(pattern);
    }

    private List<DialogueScriptMatch> FindQuestEntryStateScripts(string questName, int entryNumber, QuestState state)
    {
        string stateText = QuestLog.StateToString(state);
        string pattern = "SetQuestEntryState\\s*\\(\\s*[\"']" + Regex.Escape(questName) +
            "[\"']\\s*,\\s*" + entryNumber + "\\s*,\\s*[\"']" + Regex.Escape(stateText) + "[\"']\\s*\\)";
        return FindDialogueScripts(pattern);
    }

    private List<DialogueScriptMatch> FindDialogueScripts(string pattern)
    {
        var matches = new List<DialogueScriptMatch>();
        DialogueDatabase database = DialogueManager.masterDatabase;
        if (database == null || database.conversations == null) return matches;

        Regex regex = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        for (int i = 0; i < database.conversations.Count; i++)
        {
            Conversation conversation = database.conversations[i];
            if (conversation == null || conversation.dialogueEntries == null) continue;
            for (int j = 0; j < conversation.dialogueEntries.Count; j++)
            {
                DialogueEntry entry = conversation.dialogueEntries[j];
                if (entry == null || string.IsNullOrEmpty(entry.userScript)) continue;
                if (!regex.IsMatch(entry.userScript)) continue;
                matches.Add(new DialogueScriptMatch
                {
                    ConversationTitle = conversation.Title,
                    EntryId = entry.id,
                    Script = entry.userScript
                });
            }
        }
        return matches;
    }

    private string GetScriptStatusSuffix(int scriptCount)
    {
        if (!runMatchingDialogueScripts) return string.Empty;
        return " and ran " + scriptCount + " matching dialogue scripts";
    }

    private struct DialogueScriptMatch
    {
        public string ConversationTitle;
        public int EntryId;
        public string Script;
    }
}
