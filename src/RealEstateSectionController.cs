/*
 * Builds a real estate panel that merges property records from saved storage, the catalog and
 * scene farms into one list keyed by property id, spawns a selectable card for each entry and
 * shows the selected entry's name, level, yield, picture and task rows. Each Refresh resolves
 * references again, rebuilds the merged list sorted by display name and recreates the cards. It
 * then reselects the previous property if that id is still listed, or else the first one. Scene
 * farms answer level, yield, sprite and task questions directly, while entries without a farm
 * derive them from their saved FarmDataSave and FarmSettingsSO. Update polls visibility and, only
 * when it changes, hides or restores two shared inventory objects, remembering their earlier
 * active state so it can be put back.
 */
using System;
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Inventory section that lists properties from the PropertyCatalog, the saved
/// property storage and the farms in the scene, with their info and task list.
/// </summary>
public class RealEstateSectionController : MonoBehaviour
{
    /// <summary>
    /// With autoFindFarms, each Refresh appends any scene FarmUpgradeManager not already in the
    /// farms list, and nothing here removes entries, so destroyed farms remain as references that
    /// compare equal to null and are skipped when data is merged.
    /// </summary>
    [Header("Data")]
    [SerializeField] private List<FarmUpgradeManager> farms = new List<FarmUpgradeManager>();
    [SerializeField] private bool autoFindFarms = true;
    [SerializeField] private PropertyCatalogSO propertyCatalog;
    [SerializeField] private PropertiesStorage propertiesStorage;
    /// <summary>
    /// When true, catalog entries are ignored and scene farms whose IsOwned is false are left out,
    /// while owned properties from storage are listed either way.
    /// </summary>
    [SerializeField] private bool showOnlyOwnedProperties = true;

    [Header("Shared Inventory UI")]
    [Tooltip("The general inventory Information object. It is hidden while this section is selected.")]
    [SerializeField] private GameObject informationObjectToHide;
    [Tooltip("The general inventory Cash Profile object. It is hidden while this section is selected.")]
    [SerializeField] private GameObject cashProfileObjectToHide;

    [Header("Property Grid")]
    [SerializeField] private Transform propertiesGrid;
    /// <summary>
    /// Inactive prototype cloned once per listed property; if unassigned it is found by name and
    /// given a RealEstatePropertyCardView when it lacks one.
    /// </summary>
    [SerializeField] private RealEstatePropertyCardView propertyCardTemplate;

    [Header("Farm Info")]
    [SerializeField] private TMPro.TextMeshProUGUI farmNameText;
    [SerializeField] private TMPro.TextMeshProUGUI farmLevelText;
    [SerializeField] private TMPro.TextMeshProUGUI yieldValueText;
    [SerializeField] private TMPro.TextMeshProUGUI descriptionText;
    /// <summary>
    /// SetFarmImage drives both: the RawImage shows a texture or the sprite's texture, and the
    /// Image shows a sprite only when there is no texture.
    /// </summary>
    [SerializeField] private UnityEngine.UI.RawImage farmRawImage;
    [SerializeField] private UnityEngine.UI.Image farmImage;

    [Header("Task List")]
    [SerializeField] private Transform taskContent;
    /// <summary>
    /// When null, each task becomes a generated text row, and taskTextRowHeight and
    /// taskTextFontSize apply only to those rows.
    /// </summary>
    [SerializeField] private FarmTaskDisplayTemplate taskTemplate;
    /// <summary>
    /// Written to the spacing of the VerticalLayoutGroup that EnsureTaskListLayout sets up on the
    /// task content.
    /// </summary>
    [SerializeField] private float taskRowSpacing = 6f;
    [SerializeField] private float taskTextRowHeight = 28f;
    [SerializeField] private float taskTextFontSize = 20f;

    [Header("Formatting")]
    [SerializeField] private string levelFormat = "lvl {0}";
    [SerializeField] private string yieldFormat = "$ {0}";
    [SerializeField] private string emptyNameText = "Sin propiedades";
    [SerializeField] private string emptyDescriptionText = "Compra una propiedad para verla aqui.";

    /// <summary>
    /// Instances owned by this controller, destroyed and cleared before each rebuild so rows never
    /// pile up.
    /// </summary>
    private readonly List<RealEstatePropertyCardView> _spawnedCards = new List<RealEstatePropertyCardView>();
    private readonly List<FarmTaskDisplayTemplate> _spawnedTasks = new List<FarmTaskDisplayTemplate>();
    private readonly List<GameObject> _spawnedTaskTextRows = new List<GameObject>();
    /// <summary>
    /// Output of the latest RefreshPropertyData, sorted by display name; selection lookups and the
    /// default selection read from it.
    /// </summary>
    private readonly List<PropertyDisplayData> _visibleProperties = new List<PropertyDisplayData>();

    private CanvasGroup _canvasGroup;
    private FarmUpgradeManager _selectedFarm;
    /// <summary>
    /// An empty string means nothing is selected; the id survives refreshes while it is still
    /// listed.
    /// </summary>
    private string _selectedPropertyId;
    /// <summary>
    /// Visibility as last handled by Update; a mismatch with IsVisible triggers
    /// SetMenuSectionVisible.
    /// </summary>
    private bool _isMenuSectionVisible;
    /// <summary>
    /// Each pair records whether a shared object's original activeSelf has been captured and what
    /// it was, so repeated hides keep the first value and a single restore puts it back.
    /// </summary>
    private bool _hasStoredInformationState;
    private bool _informationWasActive;
    private bool _hasStoredCashProfileState;
    private bool _cashProfileWasActive;

    /// <summary>
    /// Templates are deactivated at startup so only their activated clones show in the grid and
    /// task list.
    /// </summary>
    private void Awake()
    {
        AutoResolveReferences();
        HideTemplates();
    }

    private void OnEnable()
    {
        // The flag is cleared after refreshing, so if the section is visible the next Update sees
        // a change and calls SetMenuSectionVisible(true), which hides the shared objects and
        // refreshes once more.
        Refresh();
        _isMenuSectionVisible = false;
    }

    private void OnDisable()
    {
        // Puts the shared Information and Cash Profile objects back when this object is disabled,
        // even if Update never saw it become hidden.
        RestoreInformationVisibility();
    }

    private void Update()
    {
        // Edge-triggered: the shared object handling and Refresh run only on the frame visibility
        // flips.
        bool visible = IsVisible();
        if (visible == _isMenuSectionVisible) return;
        SetMenuSectionVisible(visible);
    }

    /// <summary>
    /// Showing hides the shared objects and rebuilds everything, while hiding only restores the
    /// shared objects.
    /// </summary>
    public void SetMenuSectionVisible(bool visible)
    {
        _isMenuSectionVisible = visible;
        ApplyInformationVisibility(visible);
        if (visible) Refresh();
    }

    /// <summary>
    /// Order matters: references first, then the farm list, then the merged data that the grid and
    /// the selection depend on.
    /// </summary>
    public void Refresh()
    {
        AutoResolveReferences();
        RefreshFarmList();
        RefreshPropertyData();
        PopulatePropertyGrid();

        // Keeps the current selection while its id is listed, or else falls back to the first
        // entry by name. With an empty list it falls back to an empty id, which makes
        // SelectProperty show the placeholder texts.
        if (string.IsNullOrEmpty(_selectedPropertyId) || GetVisibleProperty(_selectedPropertyId) == null)
        {
            _selectedPropertyId = GetFirstVisiblePropertyId();
        }

        SelectProperty(_selectedPropertyId);
    }

    private void RefreshFarmList()
    {
        // Inspector-assigned farms stay in the list even when auto-finding is off.
        if (!autoFindFarms) return;

        FarmUpgradeManager[] foundFarms = FindObjectsOfType<FarmUpgradeManager>();
        for (int i = 0; i < foundFarms.Length; i++)
        {
            if (foundFarms[i] != null && !farms.Contains(foundFarms[i]))
            {
                farms.Add(foundFarms[i]);
            }
        }
    }

    private void PopulatePropertyGrid()
    {
        ClearPropertyCards();
        // Old cards are cleared before the reference check, so a missing grid or template leaves
        // the grid empty rather than stale.
        if (propertiesGrid == null || propertyCardTemplate == null) return;

        for (int i = 0; i < _visibleProperties.Count; i++)
        {
            PropertyDisplayData data = _visibleProperties[i];
            RealEstatePropertyCardView card =
                Instantiate(propertyCardTemplate, propertiesGrid);
            card.gameObject.SetActive(true);
            // Each card gets HandlePropertyCardSelected as its callback, which routes clicks back
            // through SelectProperty.
            card.Bind(
                data.farm,
                data.settings,
                data.propertyId,
                GetPropertyIcon(data),
                FormatLevel(data),
                FormatYield(data),
                HandlePropertyCardSelected);
            _spawnedCards.Add(card);
        }
    }

    /// <summary>
    /// Selection callback passed to each <see cref="RealEstatePropertyCardView"/> in Bind.
    /// </summary>
    private void HandlePropertyCardSelected(RealEstatePropertyCardView card)
    {
        if (card == null) return;
        SelectProperty(card.PropertyId);
    }

    private void SelectProperty(string propertyId)
    {
        // An unknown or empty id resolves to null, which clears both selection fields, shows the
        // placeholder info and leaves the task list empty.
        PropertyDisplayData property = GetVisibleProperty(propertyId);
        _selectedPropertyId = property != null ? property.propertyId : string.Empty;
        _selectedFarm = property != null ? property.farm : null;

        // Highlighting follows id equality, and ids are unique because the list comes from a
        // dictionary keyed by id, so at most one card is marked.
        for (int i = 0; i < _spawnedCards.Count; i++)
        {
            _spawnedCards[i].SetSelected(
                _spawnedCards[i].PropertyId == _selectedPropertyId);
        }

        PopulateFarmInfo(property);
        PopulateTaskList(property);
    }

    private void PopulateFarmInfo(PropertyDisplayData property)
    {
        // A null property means an empty list or no valid selection.
        if (property == null)
        {
            SetText(farmNameText, emptyNameText);
            SetText(farmLevelText, string.Empty);
            SetText(yieldValueText, string.Empty);
            SetText(descriptionText, emptyDescriptionText);
            SetFarmVisual(null);
            return;
        }

        FarmSettingsSO settings = property.settings;
        SetText(farmNameText, GetPropertyName(property));
        SetText(farmLevelText, FormatLevel(property));
        SetText(yieldValueText, FormatYield(property));
        // Description comes only from settings, so an entry without settings shows an empty
        // description.
        SetText(descriptionText, settings != null ? settings.farmDescription : string.Empty);
        SetFarmVisual(property);
    }

    private void PopulateTaskList(PropertyDisplayData property)
    {
        // Rows are cleared first, so any early return below leaves an empty list.
        ClearTasks();
        if (property == null || property.settings == null || taskContent == null) return;
        EnsureTaskListLayout();
        List<FarmTaskSO> tasksToShow = GetTasksForDisplay(property);

        for (int i = 0; i < tasksToShow.Count; i++)
        {
            FarmTaskSO task = tasksToShow[i];
            if (task == null) continue;

            // State and row type are chosen per task: a template row when a template is set, or
            // else a plain text row.
            FarmTaskState state = GetTaskState(property, task);
            if (taskTemplate != null)
                CreateTaskTemplateRow(property, task, state);
            else
                CreateTaskTextRow(task, state);
        }

        // Forces the layout group and size fitter to recompute now, so the content height matches
        // the new rows in this same frame.
        LayoutRebuilder.ForceRebuildLayoutImmediate(taskContent as RectTransform);
    }

    private void CreateTaskTemplateRow(
        PropertyDisplayData property,
        FarmTaskSO task,
        FarmTaskState state)
    {
        // The row is filled with state and days remaining, which come from the farm when one
        // exists and otherwise from saved state. It is then anchored for the vertical layout,
        // switched to summary mode and made non-interactive, so the list only displays tasks.
        FarmTaskDisplayTemplate row = Instantiate(taskTemplate, taskContent);
        row.gameObject.SetActive(true);
        row.DisplayTask(task, state, property != null ? property.farm : null, GetDaysRemaining(property, task));
        PrepareTaskRowForList(row);
        row.SetRealEstateSummaryMode();
        DisableTaskInteraction(row);
        _spawnedTasks.Add(row);
    }

    private void CreateTaskTextRow(FarmTaskSO task, FarmTaskState state)
    {
        // Builds a row from scratch; its LayoutElement's fixed preferred height is the height the
        // VerticalLayoutGroup gives it, because the group controls child heights.
        GameObject row = new GameObject(
            "TaskTextRow",
            typeof(RectTransform),
            typeof(TextMeshProUGUI),
            typeof(LayoutElement));

        row.transform.SetParent(taskContent, false);
        RectTransform rowRect = row.GetComponent<RectTransform>();
        rowRect.anchorMin = new Vector2(0f, 1f);
        rowRect.anchorMax = new Vector2(1f, 1f);
        rowRect.pivot = new Vector2(0.5f, 1f);
        rowRect.anchoredPosition = Vector2.zero;

        LayoutElement layoutElement = row.GetComponent<LayoutElement>();
        layoutElement.preferredHeight = taskTextRowHeight;
        layoutElement.flexibleHeight = 0f;

        TextMeshProUGUI text = row.GetComponent<TextMeshProUGUI>();
        ApplyTaskTextStyle(text);
        text.text = task != null ? task.taskName : string.Empty;
        // Completed tasks are struck through; every other state looks the same in this text form.
        text.fontStyle = state == FarmTaskState.Completed
            ? FontStyles.Strikethrough
            : FontStyles.Normal;

        _spawnedTaskTextRows.Add(row);
    }

    /// <summary>
    /// Takes font, material, color and alignment from the first TextMeshProUGUI under the task
    /// template (inactive children included) when a template exists, or else only sets left
    /// alignment; size, wrapping and overflow are set in both cases.
    /// </summary>
    private void ApplyTaskTextStyle(TextMeshProUGUI text)
    {
        if (text == null) return;

        TextMeshProUGUI templateText = taskTemplate != null
            ? taskTemplate.GetComponentInChildren<TextMeshProUGUI>(true)
            : null;

        if (templateText != null)
        {
            text.font = templateText.font;
            text.fontSharedMaterial = templateText.fontSharedMaterial;
            text.color = templateText.color;
            text.alignment = templateText.alignment;
        }
        else
        {
            text.alignment = TextAlignmentOptions.Left;
        }

        // A fixed size with no wrapping and an ellipsis keeps each task on one line inside the
        // fixed row height.
        text.fontSize = taskTextFontSize;
        text.enableAutoSizing = false;
        text.raycastTarget = false;
        text.margin = Vector4.zero;
        text.enableWordWrapping = false;
        text.overflowMode = TextOverflowModes.Ellipsis;
    }

    private void EnsureTaskListLayout()
    {
        // Does nothing unless taskContent is a RectTransform; otherwise it adds missing layout
        // components and overwrites their settings on every call, replacing any values set in the
        // inspector.
        RectTransform taskContentRect = taskContent as RectTransform;
        if (taskContentRect == null) return;

        VerticalLayoutGroup layout = taskContent.GetComponent<VerticalLayoutGroup>();
        if (layout == null)
            layout = taskContent.gameObject.AddComponent<VerticalLayoutGroup>();

        layout.padding = new RectOffset(0, 0, 0, 0);
        layout.spacing = taskRowSpacing;
        layout.childAlignment = TextAnchor.UpperCenter;
        layout.childControlWidth = true;
        // Heights are controlled but not force-expanded, so each row takes its preferred height,
        // while widths stretch to the content width.
        layout.childControlHeight = true;
        layout.childForceExpandWidth = true;
        layout.childForceExpandHeight = false;

        ContentSizeFitter fitter = taskContent.GetComponent<ContentSizeFitter>();
        if (fitter == null)
            fitter = taskContent.gameObject.AddComponent<ContentSizeFitter>();

        fitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
        // Preferred-size fitting sets the content height to the rows plus spacing: three text rows
        // of 28 with spacing 6 give 28*3 + 6*2 = 96, since padding is zero.
        fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

        // Top-stretch anchors with a top pivot make the content grow downward from its top edge as
        // rows are added.
        taskContentRect.anchorMin = new Vector2(0f, 1f);
        taskContentRect.anchorMax = new Vector2(1f, 1f);
        taskContentRect.pivot = new Vector2(0.5f, 1f);
        taskContentRect.anchoredPosition = Vector2.zero;
    }

    private void PrepareTaskRowForList(FarmTaskDisplayTemplate row)
    {
        if (row == null) return;

        RectTransform rowRect = row.transform as RectTransform;
        if (rowRect == null) return;

        // Height is read before the anchors change, because moving anchors alters the rect while
        // sizeDelta stays the same. The Max with 1 keeps a zero-height template from collapsing
        // the row.
        float rowHeight = Mathf.Max(1f, rowRect.rect.height);
        rowRect.anchorMin = new Vector2(0f, 1f);
        rowRect.anchorMax = new Vector2(1f, 1f);
        rowRect.pivot = new Vector2(0.5f, 1f);
        rowRect.anchoredPosition = Vector2.zero;

        LayoutElement layoutElement = row.GetComponent<LayoutElement>();
        if (layoutElement == null)
            layoutElement = row.gameObject.AddComponent<LayoutElement>();

        // The layout group uses this preferred height for the row, since it controls child
        // heights.
        layoutElement.preferredHeight = rowHeight;
        layoutElement.flexibleHeight = 0f;
    }

    private void DisableTaskInteraction(FarmTaskDisplayTemplate row)
    {
        if (row == null) return;

        // Inactive children are searched too, so controls that get activated later are disabled as
        // well.
        BaseElementInteractable[] interactables =
            row.GetComponentsInChildren<BaseElementInteractable>(true);
        for (int i = 0; i < interactables.Length; i++)
        {
            interactables[i].SetActive(false);
        }

        Button[] buttons = row.GetComponentsInChildren<Button>(true);
        for (int i = 0; i < buttons.Length; i++)
        {
            buttons[i].interactable = false;
        }
    }

    /// <summary>
    /// Merges in a fixed order: owned storage entries, then catalog entries not yet present when
    /// showOnlyOwnedProperties is false, then scene farms. Later sources overwrite earlier non-null
    /// fields, so a scene farm's reference and its state take precedence.
    /// </summary>
    private void RefreshPropertyData()
    {
        _visibleProperties.Clear();
        Dictionary<string, PropertyDisplayData> propertiesById =
            new Dictionary<string, PropertyDisplayData>();

        // Storage falls back to the shared instance, and the catalog falls back to the storage's
        // catalog or a PropertyCatalog resource.
        propertiesStorage = propertiesStorage != null
            ? propertiesStorage
            : PropertiesStorage.GetOrCreate();
        propertyCatalog = propertyCatalog != null
            ? propertyCatalog
            : propertiesStorage != null
                ? propertiesStorage.Catalog
                : Resources.Load<PropertyCatalogSO>("PropertyCatalog");

        if (propertiesStorage != null)
        {
            List<PropertyDataSave> ownedProperties = propertiesStorage.GetOwnedProperties();
            for (int i = 0; i < ownedProperties.Count; i++)
            {
                PropertyDataSave propertyData = ownedProperties[i];
                // The id is the merge key, so records without one cannot be listed.
                if (propertyData == null || string.IsNullOrEmpty(propertyData.propertyId)) continue;

                FarmSettingsSO settings = propertiesStorage.GetSettings(propertyData.propertyId);
                AddOrUpdateProperty(propertiesById, propertyData.propertyId, settings,
                    propertyData.state, null);
            }
        }

        if (!showOnlyOwnedProperties && propertyCatalog != null && propertyCatalog.Properties != null)
        {
            for (int i = 0; i < propertyCatalog.Properties.Count; i++)
            {
                FarmSettingsSO settings = propertyCatalog.Properties[i] != null
                    ? propertyCatalog.Properties[i].settings
                    : null;
                string propertyId = PropertyCatalogSO.GetPropertyId(settings);
                // Catalog entries already listed from storage are skipped, and settings that yield
                // no id are dropped.
                if (string.IsNullOrEmpty(propertyId) || propertiesById.ContainsKey(propertyId)) continue;

                // Without storage, a default state built from settings is used, so ownedByDefault
                // and baseDailyEarned decide what is shown.
                FarmDataSave state = propertiesStorage != null
                    ? propertiesStorage.GetState(settings)
                    : CreateDefaultState(settings);
                AddOrUpdateProperty(propertiesById, propertyId, settings, state, null);
            }
        }

        for (int i = 0; i < farms.Count; i++)
        {
            FarmUpgradeManager farm = farms[i];
            if (farm == null) continue;

            // For farms, ownership comes from the live farm, not from saved state.
            if (showOnlyOwnedProperties && !farm.IsOwned) continue;

            FarmDataSave state = propertiesStorage != null
                ? propertiesStorage.GetState(farm.Settings)
                : CreateStateFromFarm(farm);
            // Passing the farm makes later lookups prefer live farm values over saved state for
            // this id.
            AddOrUpdateProperty(propertiesById, farm.PropertyId, farm.Settings, state, farm);
        }

        _visibleProperties.AddRange(propertiesById.Values);
        // string.Compare uses current-culture ordering, and the first entry after sorting becomes
        // the default selection.
        _visibleProperties.Sort((a, b) => string.Compare(
            GetPropertyName(a),
            GetPropertyName(b)));
    }

    /// <summary>
    /// Null arguments never erase values set by an earlier source: a storage entry holding settings
    /// and state keeps its settings when a later call passes only a new state and a farm.
    /// </summary>
    private void AddOrUpdateProperty(
        Dictionary<string, PropertyDisplayData> propertiesById,
        string propertyId,
        FarmSettingsSO settings,
        FarmDataSave state,
        FarmUpgradeManager farm)
    {
        if (string.IsNullOrEmpty(propertyId)) return;

        PropertyDisplayData data;
        if (!propertiesById.TryGetValue(propertyId, out data))
        {
            data = new PropertyDisplayData();
            propertiesById[propertyId] = data;
        }

        data.propertyId = propertyId;
        data.settings = settings != null ? settings : data.settings;
        data.state = state != null ? state : data.state;
        data.farm = farm != null ? farm : data.farm;
    }


    private string GetFirstVisiblePropertyId()
    {
        return _visibleProperties.Count > 0 ? _visibleProperties[0].propertyId : string.Empty;
    }

    private PropertyDisplayData GetVisibleProperty(string propertyId)
    {
        // A linear scan is enough here, and ids in the list are unique because it is built from
        // the dictionary's values.
        if (string.IsNullOrEmpty(propertyId)) return null;

        for (int i = 0; i < _visibleProperties.Count; i++)
        {
            if (_visibleProperties[i] != null && _visibleProperties[i].propertyId == propertyId)
                return _visibleProperties[i];
        }

        return null;
    }

    /// <summary>
    /// Prefers the settings' dedicated icon and otherwise uses the current level sprite.
    /// </summary>
    private Sprite GetPropertyIcon(PropertyDisplayData property)
    {
        if (property == null) return null;

        FarmSettingsSO settings = property.settings;
        if (settings != null && settings.propertyIcon != null) return settings.propertyIcon;
        return GetCurrentFarmSprite(property);
    }

    private Sprite GetCurrentFarmSprite(PropertyDisplayData property)
    {
        if (property == null || property.settings == null) return null;

        if (property.farm != null)
        {
            return property.farm.GetCurrentFarmSprite();
        }

        if (property.settings.farmLevelSprites == null ||
            property.settings.farmLevelSprites.Length == 0)
        {
            return null;
        }

        // Without a live farm, the sprite index is the completed task count clamped to the array:
        // with 3 sprites, 0 completed gives index 0 and 5 completed gives index 2.
        int spriteIndex = Mathf.Clamp(
            GetCompletedTaskCount(property),
            0,
            property.settings.farmLevelSprites.Length - 1);

        return property.settings.farmLevelSprites[spriteIndex];
    }

    /// <summary>
    /// Uses the farm's preview texture, or the settings' live view texture when there is
    /// no farm, and falls back to the current level sprite when no texture is available.
    /// </summary>
    private void SetFarmVisual(PropertyDisplayData property)
    {
        // Visibility is handed to the farm's preview call; entries without a farm use the
        // settings' live view texture.
        bool selectionVisible = IsVisible();
        Texture liveTexture = property != null && property.farm != null
            ? property.farm.GetPreviewTexture(selectionVisible)
            : property != null && property.settings != null
                ? property.settings.farmLiveViewTexture
                : null;

        // A sprite is looked up only when no texture was found.
        Sprite sprite = liveTexture == null ? GetCurrentFarmSprite(property) : null;
        SetFarmImage(sprite, liveTexture);
    }

    private void SetFarmImage(Sprite sprite, Texture texture = null)
    {
        if (farmImage != null)
        {
            farmImage.sprite = sprite;
            // With only a sprite, both the Image and the RawImage end up enabled, because the
            // RawImage falls back to the sprite's texture.
            farmImage.enabled = sprite != null && texture == null;
            farmImage.preserveAspect = true;
        }

        if (farmRawImage != null)
        {
            farmRawImage.texture = texture != null
                ? texture
                : sprite != null
                    ? sprite.texture
                    : null;
            farmRawImage.enabled = farmRawImage.texture != null;
        }
    }

    private string FormatLevel(PropertyDisplayData property)
    {
        if (property == null) return string.Empty;
        // Levels are one-based: two completed tasks, or a farm whose FarmLevel is 2, show "lvl 3"
        // with the default format.
        return string.Format(levelFormat, GetCompletedTaskCount(property) + 1);
    }

    private string FormatYield(PropertyDisplayData property)
    {
        if (property == null) return string.Empty;
        return string.Format(yieldFormat, GetCurrentYield(property));
    }

    private string GetPropertyName(PropertyDisplayData property)
    {
        // Falls back from the farm's name to the settings name and then to the raw id.
        if (property == null) return string.Empty;
        if (property.farm != null) return property.farm.PropertyName;
        return property.settings != null ? property.settings.farmName : property.propertyId;
    }

    private int GetCompletedTaskCount(PropertyDisplayData property)
    {
        // For live farms, FarmLevel takes the place of the completed count; otherwise the saved
        // completed ids are counted.
        if (property == null) return 0;
        if (property.farm != null) return property.farm.FarmLevel;

        return property.state != null && property.state.completedTaskIds != null
            ? property.state.completedTaskIds.Count
            : 0;
    }

    /// <summary>
    /// Yield precedence: live farm, then saved state, then the settings' base daily value, or 0.
    /// </summary>
    private int GetCurrentYield(PropertyDisplayData property)
    {
        if (property == null) return 0;
        if (property.farm != null) return property.farm.CurrentYield;
        if (property.state != null) return property.state.currentDailyYield;
        return property.settings != null ? property.settings.baseDailyEarned : 0;
    }

    /// <summary>
    /// Without a farm, this lists each settings task whose prerequisite tasks are completed. Quest
    /// prerequisites are not checked here, so such tasks can still appear, and GetTaskState marks
    /// them Locked.
    /// </summary>
    private List<FarmTaskSO> GetTasksForDisplay(PropertyDisplayData property)
    {
        if (property == null) return new List<FarmTaskSO>();

        if (property.farm != null)
        {
            return property.farm.GetTasksForDisplay();
        }

        List<FarmTaskSO> tasks = new List<FarmTaskSO>();
        if (property.settings == null || property.settings.allTasks == null) return tasks;

        for (int i = 0; i < property.settings.allTasks.Count; i++)
        {
            FarmTaskSO task = property.settings.allTasks[i];
            if (task != null && HasCompletedTaskPrerequisites(property, task))
                tasks.Add(task);
        }
        return tasks;
    }

    /// <summary>
    /// For saved state the checks run in order: unowned gives Locked, then Completed, then
    /// InProgress, then Available when quest and task prerequisites are met, else Locked. A
    /// completed id wins even if the task is also listed as in progress.
    /// </summary>
    private FarmTaskState GetTaskState(PropertyDisplayData property, FarmTaskSO task)
    {
        if (property != null && property.farm != null)
            return property.farm.GetTaskState(task);

        if (property == null || property.state == null || !property.state.isOwned || task == null)
            return FarmTaskState.Locked;

        if (property.state.completedTaskIds != null &&
            property.state.completedTaskIds.Contains(task.taskId))
        {
            return FarmTaskState.Completed;
        }

        FarmTaskInProgress inProgress;
        if (TryGetInProgressTask(property, task.taskId, out inProgress))
            return FarmTaskState.InProgress;

        return ArePrerequisitesMet(property, task)
            ? FarmTaskState.Available
            : FarmTaskState.Locked;
    }

    /// <summary>
    /// Returns 0 when the task is not in progress or there is nothing to look it up in.
    /// </summary>
    private int GetDaysRemaining(PropertyDisplayData property, FarmTaskSO task)
    {
        if (property != null && property.farm != null)
            return property.farm.GetDaysRemaining(task);

        if (property == null || task == null) return 0;

        FarmTaskInProgress inProgress;
        if (!TryGetInProgressTask(property, task.taskId, out inProgress)) return 0;
        return inProgress.daysRemaining;
    }

    /// <summary>
    /// Returns the first in-progress entry with a matching id, skipping null entries.
    /// </summary>
    private bool TryGetInProgressTask(
        PropertyDisplayData property,
        string taskId,
        out FarmTaskInProgress progress)
    {
        progress = null;

        if (property == null || property.state == null || property.state.inProgressTasks == null)
            return false;

        for (int i = 0; i < property.state.inProgressTasks.Count; i++)
        {
            FarmTaskInProgress current = property.state.inProgressTasks[i];
            if (current == null || current.taskId != taskId) continue;

            progress = current;
            return true;
        }

        return false;
    }

    private bool ArePrerequisitesMet(PropertyDisplayData property, FarmTaskSO task)
    {
        if (task == null) return false;

        // An empty quest name means no quest gate; otherwise the Dialogue System quest must be in
        // the Success state, so any other state blocks the task.
        if (!string.IsNullOrEmpty(task.prerequisiteQuestName) &&
            QuestLog.GetQuestState(task.prerequisiteQuestName) != QuestState.Success)
        {
            return false;
        }

        return HasCompletedTaskPrerequisites(property, task);
    }

    private bool HasCompletedTaskPrerequisites(PropertyDisplayData property, FarmTaskSO task)
    {
        // Null prerequisite entries are ignored, and any real prerequisite fails when there is no
        // saved completed list.
        if (task == null || task.prerequisiteTasks == null || task.prerequisiteTasks.Count == 0)
            return true;

        for (int i = 0; i < task.prerequisiteTasks.Count; i++)
        {
            FarmTaskSO prerequisite = task.prerequisiteTasks[i];
            if (prerequisite == null) continue;

            if (property == null || property.state == null || property.state.completedTaskIds == null ||
                !property.state.completedTaskIds.Contains(prerequisite.taskId))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Snapshots a live farm into a FarmDataSave when no storage exists, copying ownership, yield,
    /// debt, completed ids and the days remaining for in-progress tasks.
    /// </summary>
    private FarmDataSave CreateStateFromFarm(FarmUpgradeManager farm)
    {
        FarmDataSave state = new FarmDataSave();
        state.isOwned = farm != null && farm.IsOwned;
        state.currentDailyYield = farm != null ? farm.CurrentYield : 0;
        state.unpaidMaintenanceDebt = farm != null ? farm.UnpaidMaintenanceDebt : 0;
        state.lastYieldDay = -1;
        state.completedTaskIds = new List<string>();
        state.inProgressTasks = new List<FarmTaskInProgress>();

        // A null farm gets the empty defaults set above.
        if (farm == null) return state;

        List<FarmTaskSO> completedTasks = farm.GetCompletedTasks();
        for (int i = 0; i < completedTasks.Count; i++)
        {
            if (completedTasks[i] != null) state.completedTaskIds.Add(completedTasks[i].taskId);
        }

        List<FarmTaskSO> inProgressTasks = farm.GetInProgressTasks();
        for (int i = 0; i < inProgressTasks.Count; i++)
        {
            if (inProgressTasks[i] == null) continue;
            state.inProgressTasks.Add(new FarmTaskInProgress
            {
                taskId = inProgressTasks[i].taskId,
                daysRemaining = farm.GetDaysRemaining(inProgressTasks[i])
            });
        }

        return state;
    }

    /// <summary>
    /// Used for catalog entries when no storage exists; the task lists start empty, so such entries
    /// show level 1.
    /// </summary>
    private FarmDataSave CreateDefaultState(FarmSettingsSO settings)
    {
        return new FarmDataSave
        {
            isOwned = settings != null && settings.ownedByDefault,
            currentDailyYield = settings != null ? settings.baseDailyEarned : 0,
            unpaidMaintenanceDebt = 0,
            lastYieldDay = -1,
            completedTaskIds = new List<string>(),
            inProgressTasks = new List<FarmTaskInProgress>()
        };
    }

    /// <summary>
    /// Showing hides both shared objects, and hiding restores whatever state was recorded.
    /// </summary>
    private void ApplyInformationVisibility(bool realEstateVisible)
    {
        if (realEstateVisible)
        {
            HideSharedObject(
                informationObjectToHide,
                ref _hasStoredInformationState,
                ref _informationWasActive);

            HideSharedObject(
                cashProfileObjectToHide,
                ref _hasStoredCashProfileState,
                ref _cashProfileWasActive);

            return;
        }

        RestoreInformationVisibility();
    }

    private void RestoreInformationVisibility()
    {
        RestoreSharedObject(
            informationObjectToHide,
            ref _hasStoredInformationState,
            _informationWasActive);

        RestoreSharedObject(
            cashProfileObjectToHide,
            ref _hasStoredCashProfileState,
            _cashProfileWasActive);
    }

    private void HideSharedObject(
        GameObject target,
        ref bool hasStoredState,
        ref bool wasActive)
    {
        if (target == null) return;

        // Only the first hide since the last restore records activeSelf, so hiding twice does not
        // overwrite the original with the already-hidden false.
        if (!hasStoredState)
        {
            wasActive = target.activeSelf;
            hasStoredState = true;
        }

        target.SetActive(false);
    }

    private void RestoreSharedObject(
        GameObject target,
        ref bool hasStoredState,
        bool wasActive)
    {
        // With no recorded state nothing changes, so restoring twice or before any hide does
        // nothing.
        if (!hasStoredState || target == null) return;

        target.SetActive(wasActive);
        hasStoredState = false;
    }

    /// <summary>
    /// Counts as visible when active in the hierarchy and either no CanvasGroup exists or its alpha
    /// is above 0.5, so a fade at alpha 0.4 reads as hidden.
    /// </summary>
    private bool IsVisible()
    {
        if (!gameObject.activeInHierarchy) return false;

        if (_canvasGroup == null)
            _canvasGroup = GetComponent<CanvasGroup>();

        return _canvasGroup == null || _canvasGroup.alpha > 0.5f;
    }

    private void ClearPropertyCards()
    {
        for (int i = 0; i < _spawnedCards.Count; i++)
        {
            if (_spawnedCards[i] != null) Destroy(_spawnedCards[i].gameObject);
        }
        _spawnedCards.Clear();
    }

    private void ClearTasks()
    {
        for (int i = 0; i < _spawnedTasks.Count; i++)
        {
            if (_spawnedTasks[i] != null) Destroy(_spawnedTasks[i].gameObject);
        }
        _spawnedTasks.Clear();

        for (int i = 0; i < _spawnedTaskTextRows.Count; i++)
        {
            if (_spawnedTaskTextRows[i] != null) Destroy(_spawnedTaskTextRows[i]);
        }
        _spawnedTaskTextRows.Clear();
    }

    private void HideTemplates()
    {
        if (propertyCardTemplate != null) propertyCardTemplate.gameObject.SetActive(false);
        if (taskTemplate != null) taskTemplate.gameObject.SetActive(false);
    }

    /// <summary>
    /// Fills only unassigned fields, looking up fixed names in this object's subtree, while the
    /// shared inventory objects are searched in ancestors' subtrees outside this section. Because
    /// Refresh calls it each time, earlier failed lookups are retried.
    /// </summary>
    private void AutoResolveReferences()
    {
        if (_canvasGroup == null) _canvasGroup = GetComponent<CanvasGroup>();
        if (propertiesStorage == null) propertiesStorage = PropertiesStorage.GetOrCreate();
        if (propertyCatalog == null)
            propertyCatalog = propertiesStorage != null
                ? propertiesStorage.Catalog
                : Resources.Load<PropertyCatalogSO>("PropertyCatalog");

        if (propertiesGrid == null)
            propertiesGrid = FindChildTransform(transform, "PropertiesGrid");

        if (propertyCardTemplate == null)
        {
            Transform templateTransform = FindChildTransform(transform, "PropertyCardTemplate");
            if (templateTransform != null)
            {
                propertyCardTemplate = templateTransform.GetComponent<RealEstatePropertyCardView>();
                if (propertyCardTemplate == null)
                {
                    propertyCardTemplate = templateTransform.gameObject.AddComponent<RealEstatePropertyCardView>();
                }
            }
        }

        if (farmNameText == null)
            farmNameText = FindText("FarmNameText");
        if (farmLevelText == null)
            farmLevelText = FindText("FarmLevelText");
        if (yieldValueText == null)
            yieldValueText = FindText("YieldValue", "YieldText");
        if (descriptionText == null)
            descriptionText = FindText("DescriptionText");

        if (farmRawImage == null)
            farmRawImage = FindRawImage("FarmImage (RawImage)", "FarmImage");
        if (farmImage == null)
            farmImage = FindImage("FarmImage", "FarmIcon");

        // Matched by name, so the first object called Content in depth-first order is used.
        if (taskContent == null)
            taskContent = FindChildTransform(transform, "Content");

        if (taskTemplate == null)
        {
            Transform taskTemplateTransform = FindChildTransform(transform, "TaskTemplate");
            if (taskTemplateTransform != null)
                taskTemplate = taskTemplateTransform.GetComponent<FarmTaskDisplayTemplate>();
        }

        if (informationObjectToHide == null)
        {
            Transform target = FindSiblingOrAncestorChild("Information");
            if (target != null) informationObjectToHide = target.gameObject;
        }

        if (cashProfileObjectToHide == null)
        {
            Transform target = FindSiblingOrAncestorChild("CashProfile", "Cash Profile");
            if (target != null) cashProfileObjectToHide = target.gameObject;
        }
    }

    private void SetText(TMPro.TextMeshProUGUI text, string value)
    {
        if (text != null) text.text = value;
    }

    /// <summary>
    /// Only the first name that matches any object is tried, so a match lacking the component
    /// returns null rather than trying the next name.
    /// </summary>
    private TMPro.TextMeshProUGUI FindText(params string[] names)
    {
        Transform child = FindChildTransform(transform, names);
        return child != null ? child.GetComponent<TMPro.TextMeshProUGUI>() : null;
    }

    private UnityEngine.UI.Image FindImage(params string[] names)
    {
        Transform child = FindChildTransform(transform, names);
        return child != null ? child.GetComponent<UnityEngine.UI.Image>() : null;
    }

    private UnityEngine.UI.RawImage FindRawImage(params string[] names)
    {
        Transform child = FindChildTransform(transform, names);
        return child != null ? child.GetComponent<UnityEngine.UI.RawImage>() : null;
    }

    /// <summary>
    /// Climbs from the parent upward and searches each ancestor's whole subtree. Nearer ancestors
    /// win, names are tried in order at each level, and matches inside this section (or this object
    /// itself) are skipped.
    /// </summary>
    private Transform FindSiblingOrAncestorChild(params string[] childNames)
    {
        Transform parent = transform.parent;
        while (parent != null)
        {
            for (int i = 0; i < childNames.Length; i++)
            {
                Transform candidate = FindChildRecursive(parent, childNames[i]);
                if (candidate != null && !candidate.IsChildOf(transform)) return candidate;
            }
            parent = parent.parent;
        }
        return null;
    }

    /// <summary>
    /// Names are tried in priority order, and each is searched through the whole subtree before the
    /// next name is tried.
    /// </summary>
    private Transform FindChildTransform(Transform root, params string[] names)
    {
        if (root == null || names == null) return null;

        for (int i = 0; i < names.Length; i++)
        {
            Transform found = FindChildRecursive(root, names[i]);
            if (found != null) return found;
        }
        return null;
    }

    /// <summary>
    /// Depth-first pre-order search that can return the root itself; the first match in child order
    /// wins.
    /// </summary>
    private Transform FindChildRecursive(Transform root, string childName)
    {
        if (root == null || string.IsNullOrEmpty(childName)) return null;
        if (root.name == childName) return root;

        for (int i = 0; i < root.childCount; i++)
        {
            Transform found = FindChildRecursive(root.GetChild(i), childName);
            if (found != null) return found;
        }
        return null;
    }

    /// <summary>
    /// Merged view of one property. The farm is null for entries known only from storage or the
    /// catalog, and the helper methods then fall back to settings and state.
    /// </summary>
    private class PropertyDisplayData
    {
        public string propertyId;
        public FarmSettingsSO settings;
        public FarmDataSave state;
        public FarmUpgradeManager farm;
    }
}
