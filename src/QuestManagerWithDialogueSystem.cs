/*
 * Mirrors the Dialogue System quest log into a name-keyed map of QuestsData, adding one per-update
 * state observer per quest, and turns state changes into timing records, a completion-percentage
 * bar update and an autosave. QuestEvent messages are forwarded to QuestLog.SetQuestState, and the
 * resulting state changes come back through OnQuestStateChanged. An Active state stores a start
 * time in PlayerPrefs; Success or Failure computes an end time, posts the elapsed time through
 * ApiManager and deletes both keys. Events are heard between OnEnable and OnDisable; observers are
 * removed in OnDestroy.
 */
using System.Collections.Generic;
using MoreMountains.Tools;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.SceneManagement;

public class QuestManagerWithDialogueSystem : MonoBehaviour, MMEventListener<QuestEvent>
{
    /// <summary>
    /// Builds a new list from the map on each read; the map exists only after Start has run.
    /// </summary>
    public List<QuestsData> Quests { get { return GetQuests(); } }

    private Dictionary<string, QuestsData> _questsMap;
    private QuestsData _currentQuest;
    /// <summary>
    /// Floats so the division in UpdateWealthyBar yields a fraction.
    /// </summary>
    private float _maxQuests;
    private float _questCounter;
    private float _percentage;
    
    protected string _playerID;

    private void OnEnable()
    {
        this.MMEventStartListening();
    }

    private void Start()
    {
        InitializeQuests();
    }

    private void InitializeQuests()
    {
        // The map is built once; later calls only refresh the bar.
        if (_questsMap == null)
        {
            _questsMap = new Dictionary<string, QuestsData>();

            // Every QuestState value is asked for its quests, so the map covers the whole log.
            foreach (QuestState state in System.Enum.GetValues(typeof(QuestState)))
            {
                string[] questsInState = QuestLog.GetAllQuests(state);

                foreach (string quest in questsInState)
                {
                    QuestsData newQuest = new QuestsData();
                    newQuest.questName = quest;
                    // The description is filled with the quest name.
                    newQuest.questDescription = quest;
                    newQuest.questState = QuestLog.GetQuestState(quest);
                    newQuest.questTrackable = QuestLog.IsQuestTrackingEnabled(quest);
                        
                    // The observer is added with the quest, so each stored quest gets one observer.
                    // A quest listed under more than one state is stored once.
                    if (!_questsMap.ContainsKey(quest))
                    {
                        QuestLog.AddQuestStateObserver(quest, LuaWatchFrequency.EveryUpdate, OnQuestStateChanged);
                        _questsMap.Add(quest, newQuest);
                    }
                }
            }
        }
        // Runs even when the map already existed.
        UpdateWealthyBar();
    }

    private void OnQuestStateChanged(string quest, QuestState questState)
    {
        // Quests not in the map, such as ones not in the log at Start, are ignored.
        if (_questsMap.TryGetValue(quest, out QuestsData questData))
        {
            _currentQuest = questData;
            _currentQuest.questState = questState;
            float currentTime = Time.time;
            switch (_currentQuest.questState)
            {
                case QuestState.Active:
                    // Time.time counts seconds since the application started.
                    PlayerPrefs.SetFloat(quest+"_startTime", currentTime);
                    break;
                case QuestState.Success:
                {
                    float startTime = PlayerPrefs.GetFloat(quest+"_startTime");
                    // If now is before the stored start, as when the start came from an earlier
                    // run, the end is start plus now. Example: start 500, now 120 gives end 620
                    // and elapsed 120.
                    float endTime = currentTime < startTime ? startTime + currentTime : currentTime;
                    PlayerPrefs.SetFloat(quest+"_endTime", endTime);
                    SendQuestCompletionTime(quest, endTime);
                    break;
                }
                case QuestState.Failure:
                {
                    float startTime = PlayerPrefs.GetFloat(quest+"_startTime");
                    float endTime = currentTime < startTime ? startTime + currentTime : currentTime;
                    PlayerPrefs.SetFloat(quest+"_endTime", endTime);
                    SendQuestCompletionTime(quest, endTime);
                    break;
                }
            }
            UpdateWealthyBar();
            SaveGame();
        }
    }

    /// <summary>
    /// Wealthy bar updater
    /// </summary>
    private void UpdateWealthyBar()
    {
        _maxQuests = _questsMap.Count;
        // Counts every Success quest in the log. Example: 3 successes of 12 mapped quests give
        // 0.25.
        _questCounter = QuestLog.GetAllQuests(QuestState.Success).Length;
        _percentage = 0;
        if (_maxQuests > 0)
        {
            _percentage = _questCounter / _maxQuests;
        }
        DropValuEvent.Trigger(DropValueTypes.Percentage, _percentage);
        GUIManagerExtended.Instance.UpdateWealthBar(_percentage, 0,1);
    }

    private void SaveGame()
    {
        // Invoked only when something is subscribed.
        BedController.SetAutoSave?.Invoke();
    }
    
    /// <summary>
    /// Update the state of a Quest, using the Dialogue System Plugin
    /// </summary>
    /// <param name="questName">QuestName</param>
    /// <param name="state">New State</param>
    private void UpdateQuestState(string questName, QuestState state)
    {
        QuestLog.SetQuestState(questName, state);
    }
    
    /// <summary>
    /// Returns all tracked quests
    /// </summary>
    private List<QuestsData> GetQuests()
    {
        List<QuestsData> quests = new List<QuestsData>();
        foreach (var entry in _questsMap)
        {
            quests.Add(entry.Value);
        }
        return quests;
    }

    public void OnMMEvent(QuestEvent eventType)
    {
        UpdateQuestState(eventType.QuestName, eventType.EventType);
    }

    private void OnDisable()
    {
        this.MMEventStopListening();
    }

    private void OnDestroy()
    {
        if (_questsMap == null) return;
        foreach (string quest in _questsMap.Keys)
        {
            QuestLog.RemoveQuestStateObserver(quest, LuaWatchFrequency.EveryUpdate, OnQuestStateChanged);
        }
    }

    private void SendQuestCompletionTime(string quest, float endTime)
    {
        
        // Without a stored start, nothing is sent and no keys are deleted.
        if (PlayerPrefs.HasKey(quest + "_startTime"))
        {
            float startTime = PlayerPrefs.GetFloat(quest + "_startTime");
            // The difference is in seconds of Time.time; init backdates now by it and t.minutes
            // converts it. Example: 90 gives init 90 seconds ago and minutes 1.5.
            float minutes = endTime - startTime;
            // The scene field joins the active scene name and the quest name.
            string scene = SceneManager.GetActiveScene().name +"_"+quest;
            TimeData t = new TimeData();
            t.type = "Mission";
            t.init = System.DateTime.Now.AddSeconds(-minutes).ToString("o");
            t.end = System.DateTime.Now.ToString("o");
            t.minutes = minutes / 60f;
            t.scene = scene;
            t.save_id = GameDataSaveLoaderController.SaveId;
            string jsonMessage = JsonUtility.ToJson(t);
            ApiManager.Instance.PostRequest("time", jsonMessage, null, true);

            // Both keys are removed after posting, so a later Active starts fresh timing.
            PlayerPrefs.DeleteKey(quest + "_startTime");
            PlayerPrefs.DeleteKey(quest + "_endTime");
        }
    }
}

[System.Serializable]
public class QuestsData
{
    public string questName;
    public string questDescription;
    public PixelCrushers.DialogueSystem.QuestState questState;
    public bool questTrackable;
}
