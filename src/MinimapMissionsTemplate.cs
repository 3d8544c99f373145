/*
 * A mission entry in the minimap list that shows a quest's title, icons and an expandable
 * bullet-list description. Callers fill it through the Set methods. OpenDescription toggles the
 * description panel and resizes the entry through LayoutElement preferred heights. Collapsed, it
 * uses the height recorded on enable; expanded, it uses a height estimated from the description's
 * character count. Hover enter and exit raise UIEvents that carry this entry.
 */
using UnityEngine;
using TMPro;
using PixelCrushers.DialogueSystem;
using UnityEngine.UI;
using System.Linq;
using System.Text;

public class MinimapMissionsTemplate : BaseElementInteractable
{
    /// <summary>
    /// Raised only when the description expands, before the panel is shown.
    /// </summary>
    public System.Action OnMissionOpen;
    [SerializeField] protected ButtonInteractableActionSO hoverOutAction;
    [SerializeField] protected MinimapMissionTemplateSettingsSO settings;
    [Header("Dependencies")]
    [SerializeField] protected GameObject descriptionPanel;
    [SerializeField] protected TMP_Text missionText;
    [SerializeField] protected TMP_Text missionDescriptionText;
    [SerializeField] protected Image missionIcon;
    [SerializeField] protected Image backgroundMissionIcon;
    protected LayoutElement _layOutElement;
    protected LayoutElement _descriptionLayOutElement;
    protected string _questReference;
    protected QuestState _questState;
    protected string _currentMissionDescription;
    /// <summary>
    /// Expanded height: raw description character count times settings.heightScaler.
    /// </summary>
    protected float _descriptionLength;
    /// <summary>
    /// Collapsed height, read from this object's LayoutElement.minHeight on each enable.
    /// </summary>
    protected float _minHeight;
    protected bool isOpenDescription;

    public string QuestReference => _questReference;

    /// <summary>
    /// Each enable starts collapsed, so a reused entry does not come back expanded.
    /// </summary>
    private void OnEnable()
    {
        isOpenDescription = false;
        descriptionPanel.SetActive(false);
        ConfigureLayoutElement();
    }

    /// <summary>
    /// A second call collapses the entry. Expanding needs a non-empty description; otherwise the
    /// call does nothing.
    /// </summary>
    public void OpenDescription()
    {
        if (isOpenDescription)
        {
            descriptionPanel.SetActive(false);
            isOpenDescription = false;
            SetMissionDescriptionHeight();
            return;
        }
        if (!isOpenDescription && !string.IsNullOrEmpty(_currentMissionDescription))
        {
            OnMissionOpen?.Invoke();
            descriptionPanel.SetActive(true);
            isOpenDescription = true;
            SetMissionDescriptionHeight();
        }
    }

    public virtual void SetQuestReference(string quest)
    {
        _questReference = quest;
    }

    public virtual void SetMissionText(string mission)
    {
        missionText.text = mission;
    }

    public virtual void SetQuestState(QuestState state)
    {
        _questState = state;        
    }

    public virtual void SetMissionDescriptionText(string mission)
    {
        // Identical text is skipped, so height and formatting are not recomputed, and empty text
        // keeps the previous description.
        if (string.IsNullOrEmpty(mission) || _currentMissionDescription == mission)
        {
            return;
        }
        _currentMissionDescription = mission;
        // Example: a 200-character description with heightScaler 0.5 gives 100; the count is taken
        // before bullet tags are added.
        _descriptionLength = _currentMissionDescription.Length * settings.heightScaler;
        missionDescriptionText.text = FormatText(_currentMissionDescription);
    }

    public virtual void SetMissionImage(Sprite icon)
    {
        missionIcon.sprite = icon;
    }

    public virtual void SetBackgroundMissionImage(Sprite icon)
    {
        backgroundMissionIcon.sprite = icon;
    }

    protected virtual void ConfigureLayoutElement()
    {
        GetLayoutElement();
        if (_layOutElement == null)
        {
            return;
        }
        _minHeight = _layOutElement.minHeight;
        _layOutElement.preferredHeight = _minHeight;
    }

    protected virtual void SetMissionDescriptionHeight()
    {
        GetLayoutElement();
        if (_layOutElement == null)
        {
            return;
        }
        // The entry and its description panel receive the same height.
        _layOutElement.preferredHeight = isOpenDescription ? _descriptionLength : _minHeight;
        if (_descriptionLayOutElement == null)
        {
            return;
        }
        _descriptionLayOutElement.preferredHeight = isOpenDescription ? _descriptionLength : _minHeight;
    }

    protected virtual void GetLayoutElement()
    {
        // Cached after the first lookup; both ConfigureLayoutElement and
        // SetMissionDescriptionHeight go through this.
        if (_layOutElement == null)
        {
            _layOutElement = GetComponent<LayoutElement>();
        }
        if (_descriptionLayOutElement == null)
        {
            _descriptionLayOutElement = descriptionPanel.GetComponent<LayoutElement>();
        }
    }

    /// <summary>
    /// Enter raises the inherited buttonAction, exit raises hoverOutAction, each with this entry as
    /// the sender.
    /// </summary>
    protected override void ButtonHoverEnteredMethod()
    {
        UIEvent.Trigger(buttonAction.buttonAction, this);        
    }

    protected override void ButtonHoverExitedMethod()
    {
        UIEvent.Trigger(hoverOutAction.buttonAction, this);
    }

    /// <summary>
    /// Drops empty lines and ends each bullet with a blank line; for example "A\n\nB" becomes
    /// bullet A, blank line, bullet B, blank line.
    /// </summary>
    protected string FormatText(string text)
    {
        var result = new StringBuilder();
        foreach (string line in text.Split('\n').Where(line => line != string.Empty))
        {
            result.Append(BulletWrapper(line) + "\n\n");
        }
        return result.ToString();
    }

    protected string BulletWrapper(string value)
    {
        // TextMeshPro sprite tag that draws the sprite named "0" from the text component's own
        // sprite asset in front of the line.
        return "<sprite=\"" + missionDescriptionText.spriteAsset.name + "\" name=\"0\"> " + value;        
    }
}
