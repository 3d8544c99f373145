/*
 * Drives the minimap's mission list. Initialize receives the quests and their map markers, builds
 * one hidden list entry per quest and indexes the markers by quest name. While the open button is
 * active the view listens for UIEvent. Each OpenMissionsPanel event flips the panel and hides
 * every marker; when opening, it reads each trackable quest's live state from the Dialogue System
 * quest log to fill its entry and show the matching marker. Hover events tint the marker of the
 * entry under the pointer, and entry clicks are passed on through OnMissionOpen.
 */
using System;
using System.Collections.Generic;
using MoreMountains.Tools;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;

public class MinimapMissionUIView : MonoBehaviour, MMEventListener<UIEvent>
{
    /// <summary>
    /// Raised whenever any created entry raises its own OnMissionOpen.
    /// </summary>
    public System.Action OnMissionOpen;

    [Header("Dependencies")]
    [SerializeField]
    protected Transform menuFrameBox;
    [SerializeField]
    protected Transform questTemplateParent;
    [Header("Buttons")]
    [SerializeField]
    protected BaseElementInteractable openMissionMenuButton;
    [Header("TextBoxes")]
    [SerializeField]
    protected TextMeshProUGUI titleMissionText;
    [Header("Template")]
    [SerializeField]
    protected MinimapMissionsTemplate missionTemplate;
    [Header("Settings")]
    [SerializeField]
    protected MinimapMissionSettingsSO settings;
    /// <summary>
    /// Marker lookup by quest name, filled on the first Initialize; entries reach their marker
    /// through the entry's quest reference.
    /// </summary>
    protected Dictionary<string, MinimapQuestLocationData> _questLocationsMap;
    protected List<MinimapQuestLocationData> _questLocationData;

    /// <summary>
    /// Entry i belongs to quest i of _quests; ShowMissions relies on this index pairing.
    /// </summary>
    protected List<MinimapMissionsTemplate> _missionsTemplates;
    protected List<QuestsData> _quests;
    protected MinimapMissionsTemplate _currentMissionSelected;
    /// <summary>
    /// Open state of the panel, flipped by OpenMissionsPanel events and also settable from outside
    /// through SetIsOpen.
    /// </summary>
    protected bool _isOpen;

    protected virtual void Awake()
    {
        // The prototype stays hidden so that only its clones appear in the list.
        missionTemplate.gameObject.SetActive(false);
        ShowMissionMenu(false);
        SetMissionsTitle(settings.missionTitle);
        _isOpen = false;
    }

    public virtual void Initialize(List<QuestsData> quests, List<MinimapQuestLocationData> questLocation)
    {
        if (_quests == null)
            _quests = new List<QuestsData>();

        if (_quests != quests)
            _quests.Clear();
        _quests = quests;
        // Entries are created only on the first call, one per quest in that list, so later lists
        // must not hold more quests than the first.
        if (_missionsTemplates == null)
        {
            _missionsTemplates = new List<MinimapMissionsTemplate>();

            foreach (QuestsData quest in _quests)
            {
                MinimapMissionsTemplate missionTemplateCreated = Instantiate(missionTemplate, questTemplateParent);
                missionTemplateCreated.gameObject.SetActive(false);
                missionTemplateCreated.OnMissionOpen += SetMissionOpen;
                _missionsTemplates.Add(missionTemplateCreated);
            }
        }

        // Markers are registered only on the first call and all start hidden; a second marker with
        // the same QuestName makes Dictionary.Add throw.
        if (_questLocationsMap == null)
        {
            _questLocationData = new List<MinimapQuestLocationData>();
            _questLocationData = questLocation;

            _questLocationsMap = new Dictionary<string, MinimapQuestLocationData>();
            foreach (MinimapQuestLocationData location in _questLocationData)
            {
                location.SetActiveQuestLocation(false);
                location.SetActiveQuestLocationHover(false);
                _questLocationsMap.Add(location.QuestName, location);
            }
        }
    }

    private void SetMissionOpen()
    {
        OnMissionOpen?.Invoke();
    }

    protected virtual void SetMissionsTitle(string title)
    {
        titleMissionText.text = title;
    }

    /// <summary>
    /// Listening follows the button, so while it is inactive, panel toggles and hover events are
    /// ignored.
    /// </summary>
    public virtual void SetActiveOpenButton(bool isActive)
    {
        openMissionMenuButton.SetActive(isActive);

        if (isActive)
            this.MMEventStartListening<UIEvent>();
        else
            this.MMEventStopListening<UIEvent>();
    }

    public virtual void ShowMissionMenu(bool isActive)
    {
        menuFrameBox.gameObject.SetActive(isActive);
    }

    /// <summary>
    /// Needs Initialize to have run first, since it walks the marker list filled there.
    /// </summary>
    public virtual void HideMission()
    {
        foreach (MinimapQuestLocationData location in _questLocationData)
        {
            location.SetActiveQuestLocation(false);
            location.SetActiveQuestLocationHover(false);
        }
    }

    public virtual void SetIsOpen(bool isOpen)
    {
        _isOpen = isOpen;
    }

    /// <summary>
    /// Closing does nothing here: the caller has already hidden all markers, and the entries keep
    /// their last state under the hidden menu.
    /// </summary>
    protected virtual void ShowMissions(bool show)
    {
        if (!show)
            return;

        for (int i = 0; i < _quests.Count; i++)
        {
            QuestsData quest = _quests[i];
            QuestState currentQuestState = PixelCrushers.DialogueSystem.QuestLog.GetQuestState(quest.questName);
            // Stores the live state so the flags, the description, the template and the icon
            // below use it.
            quest.questState = currentQuestState;
            // Only Active and ReturnToNPC quests get a visible entry and marker; trackable quests
            // in any other state still have their entry refreshed but hidden.
            bool showActiveQuest = quest.questState == PixelCrushers.DialogueSystem.QuestState.Active;
            bool showReturnQuest = quest.questState == PixelCrushers.DialogueSystem.QuestState.ReturnToNPC;
            bool showQuest = showActiveQuest || showReturnQuest;
            bool isTrackable = quest.questTrackable;
            string questText = PixelCrushers.DialogueSystem.QuestLog.GetQuestTitle(quest.questName);
            string questDescriptionText = PixelCrushers.DialogueSystem.QuestLog.GetQuestDescription(quest.questDescription, quest.questState);
            // Untrackable quests are skipped only after their state is stored, so their entries
            // stay as last set and their markers stay hidden by HideMission.
            if (!isTrackable)
                continue;
            
            MinimapMissionsTemplate missionTemplate = _missionsTemplates[i];
            missionTemplate.SetQuestReference(quest.questName);
            missionTemplate.SetQuestState(quest.questState);
            missionTemplate.SetBackgroundMissionImage(settings.backgroundSprite);
            // The icon comes from the settings entry for the quest's current state.
            missionTemplate.SetMissionImage(settings.GetMinimapMissionData(quest.questState).questStateIcon);
            missionTemplate.SetMissionText(questText);
            missionTemplate.SetMissionDescriptionText(questDescriptionText);
            missionTemplate.gameObject.SetActive(showQuest);
            missionTemplate.SetActive(showQuest);
            ShowQuestLocations(missionTemplate, showQuest);
        }
    }

    /// <summary>
    /// Quests with no registered marker are ignored.
    /// </summary>
    protected virtual void ShowQuestLocations(MinimapMissionsTemplate quest, bool isActive)
    {
        if (_questLocationsMap.ContainsKey(quest.QuestReference))
        {
            _questLocationsMap[quest.QuestReference].SetActiveQuestLocation(isActive);
        }
    }

    /// <summary>
    /// Unlike ShowMissions, hover also highlights Success quests, and it reads the state afresh
    /// from the quest log.
    /// </summary>
    protected virtual void HoverInQuestLocation()
    {
        if (_currentMissionSelected != null)
        {
            if (_questLocationsMap.ContainsKey(_currentMissionSelected.QuestReference))
            {
                PixelCrushers.DialogueSystem.QuestState currentQuestState = PixelCrushers.DialogueSystem.QuestLog.GetQuestState(_currentMissionSelected.QuestReference);

                bool showActiveQuest = currentQuestState == PixelCrushers.DialogueSystem.QuestState.Active;
                bool showCompletedQuest = currentQuestState == PixelCrushers.DialogueSystem.QuestState.Success;
                bool showReturnQuest = currentQuestState == PixelCrushers.DialogueSystem.QuestState.ReturnToNPC;
                bool showQuest = showActiveQuest || showCompletedQuest || showReturnQuest;

                _questLocationsMap[_currentMissionSelected.QuestReference].SetActiveQuestLocationHover(showQuest);
            }
        }
    }

    protected virtual void HoverOutQuestLocation()
    {
        if (_currentMissionSelected != null)
        {
            if (_questLocationsMap.ContainsKey(_currentMissionSelected.QuestReference))
            {
                _questLocationsMap[_currentMissionSelected.QuestReference].SetActiveQuestLocationHover(false);
            }
        }
    }

    public void OnMMEvent(UIEvent eventType)
    {
        switch (eventType.EventType)
        {
            case UIEventTypes.HoverInMinimap:
                // A sender that is not a mission entry becomes null, and the hover then does
                // nothing; hover-out acts on whichever entry was last stored here.
                _currentMissionSelected = eventType.EventSender as MinimapMissionsTemplate;
                HoverInQuestLocation();
                break;

            case UIEventTypes.HoverOutMinimap:
                HoverOutQuestLocation();
                break;

            case UIEventTypes.OpenMissionsPanel:
                _isOpen = !_isOpen;
                ShowMissionMenu(_isOpen);
                // Every marker is hidden before the visible quests' markers are shown again, so
                // markers of quests that have left the shown states disappear.
                HideMission();
                ShowMissions(_isOpen);
                break;
        }
    }

    /// <summary>
    /// Detaches the UIEvent listener and the template events.
    /// </summary>
    private void OnDestroy()
    {
        // Runs whether or not listening was ever started.
        this.MMEventStopListening<UIEvent>();
        if (_missionsTemplates == null)
            return;

        for (int i = 0; i < _missionsTemplates.Count; i++)
            _missionsTemplates[i].OnMissionOpen -= SetMissionOpen;
    }
}
