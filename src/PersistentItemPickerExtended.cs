/*
 * Item picker with a save ID and a collected flag. The flag blocks repeat picks and is written by
 * OnSave. The ID is built by GenerateGuid and checked on Awake and OnValidate, which regenerate it
 * until no other scene-bound picker shares it.
 */
using UnityEngine;
using MoreMountains.Feedbacks;
using System.Linq;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using System;

/// <summary>
/// Persists whether an item has been picked up.
/// Pickup state is persisted immediately on the first pickup, and a
/// collected item is deactivated when its saved state is loaded.
/// </summary>
public class PersistentItemPickerExtended : ItemPickerExtended, IMMPersistent
{
    [Header("ID")]
    [Tooltip("Optional suffix to add to the GUID, to make it more readable.")]
    public string UniqueIDSuffix;
    [SerializeField]
    [MMReadOnly]
    [Tooltip("The object's unique ID.")]
    protected string _guid;
    [MMInspectorButton("GenerateGuid")]
    public bool GenerateGuidButton;

    [Header("Save")]
    [Tooltip("Whether or not this object should be saved.")]
    public bool SaveActive = true;

    [Header("Debug")]
    [MMReadOnly]
    [SerializeField] private bool isCollected = false;

    protected virtual void Awake()
    {
        ValidateGuid();
    }

    protected virtual void OnValidate()
    {
        ValidateGuid();
    }

    public override void Pick(string targetInventoryName, string playerID = "Player1")
    {
        // An already collected item can't be picked again.
        if (isCollected)
        {
            return;
        }
        base.Pick(targetInventoryName, playerID);
    }

    protected override void PickSuccess()
    {
        base.PickSuccess();

        // Set before saving, so any save triggered below records the item as collected.
        if (isCollected)
        {
            return;
        }

        isCollected = true;
        PersistCollectedState();
    }

    private void PersistCollectedState()
    {
        if (_targetInventory != null)
        {
            _targetInventory.SaveInventory();
        }

        // This object is saved immediately only with the extended manager; with any other manager,
        // only the inventory is saved here.
        if (MMPersistenceManager.Instance is MMPersistanceManagerExtended extended)
        {
            extended.SavePersistentObject(this);
        }
    }

    public virtual string GetGuid()
    {
        return _guid;
    }

    public virtual void SetGuid(string newGUID)
    {
        _guid = newGUID;
    }

    /// <summary>
    /// Serializes the isCollected flag.
    /// </summary>
    public virtual string OnSave()
    {
        // The struct's only field is assigned, so it counts as fully assigned for serialization.
        PersistentItemPickerData json;
        json.isCollected = this.isCollected;
        return JsonUtility.ToJson(json);
    }

    /// <summary>
    /// Restore the isCollected flag from a saved JSON blob.
    /// If isCollected is true, the object is deactivated so it never
    /// enters the scene.
    /// </summary>
    public virtual void OnLoad(string data)
    {
        // Missing or empty data leaves the flag unchanged.
        if (string.IsNullOrEmpty(data))
        {
            return;
        }

        try
        {
            PersistentItemPickerData json = JsonUtility.FromJson<PersistentItemPickerData>(data);
            this.isCollected = json.isCollected;
        }
        catch (Exception e)
        {
            Debug.LogWarning($"[PersistentItemPickerExtended] Failed to load save data for '{this.name}': {e.Message}", this);
            return;
        }

        if (this.isCollected)
        {
            this.gameObject.SetActive(false);
        }
    }

    public virtual bool ShouldBeSaved()
    {
        return SaveActive;
    }

    public virtual string GenerateGuid()
    {
        string guid = System.Guid.NewGuid().ToString();
        // For example, an object named Gem in scene Cave with suffix A gets Cave-Gem-<random
        // GUID>-A.
        string newGUID = this.gameObject.scene.name + "-" + this.gameObject.name + "-" + guid;
        if (!String.IsNullOrEmpty(UniqueIDSuffix))
        {
            newGUID = newGUID + "-" + UniqueIDSuffix;
        }
        this.SetGuid(newGUID);
        return newGUID;
    }

    public virtual bool GuidIsUnique(string guid)
    {
        // FindObjectsOfTypeAll also returns inactive objects and prefab assets. The scene filter
        // drops the assets, and the count includes this instance, so exactly one match means the
        // ID is unique.
        return Resources.FindObjectsOfTypeAll<PersistentItemPickerExtended>()
            .Where(item => item != null && item.gameObject.scene.IsValid())
            .Count(item => item.GetGuid() == guid) == 1;
    }

    public virtual void ValidateGuid()
    {
        // Objects outside a valid scene, such as prefab assets, get an empty ID, so a prefab asset
        // holds no ID of its own.
        if (!this.gameObject.scene.IsValid())
        {
            _guid = string.Empty;
            return;
        }

        // The attempt cap bounds the loop at 1000 regenerations.
        int infiniteLoopPreventer = 0;
        while ((String.IsNullOrEmpty(_guid) || !GuidIsUnique(_guid)) && (infiniteLoopPreventer < 1000))
        {
            GenerateGuid();
            infiniteLoopPreventer++;
        }

        if (infiniteLoopPreventer == 1000)
        {
            Debug.LogWarning(string.Format("{0} couldn't generate a unique GUID after {1} tries, you should probably change its UniqueIDSuffix.", this.gameObject.name, 1000), this);
        }
    }

    [Serializable]
    private struct PersistentItemPickerData
    {
        public bool isCollected;
    }
}
