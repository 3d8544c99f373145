/*
 * Inventory subclass whose save and load get their file name and folder from a
 * SaveFileAndFolderGetter built from the GameObject's name, the configured extension and the
 * folder name. Loading rebuilds Content slot by slot from the serialized name and quantity arrays
 * and then raises an InventoryLoaded event.
 */
using UnityEngine;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;

public class InventoryExtended : Inventory
{
    protected SaveFileAndFolderGetter _saveFileAndFolderGetter;
    protected override void Awake()
    {
        base.Awake();
        // Created after base.Awake; SaveInventory and LoadSavedInventory depend on it, so they
        // must not run before Awake.
        _saveFileAndFolderGetter = new SaveFileAndFolderGetter(gameObject.name);
    }

    /// <summary>
    /// Saves the inventory to a file
    /// </summary>
    public override void SaveInventory()
    {
        string saveName = _saveFileAndFolderGetter.DetermineSaveName(_saveFileExtension);
        string folder = _saveFileAndFolderGetter.DetermineUserNameFolder(_saveFolderName);
        SerializedInventory serializedInventory = new SerializedInventory();
        FillSerializedInventory(serializedInventory);
        MMSaveLoadManager.Save(serializedInventory, saveName, folder);
    }

    /// <summary>
    /// Loads the saved inventory from a file
    /// </summary>
    public override void LoadSavedInventory()
    {
        string saveName = _saveFileAndFolderGetter.DetermineSaveName(_saveFileExtension);
        string folder = _saveFileAndFolderGetter.DetermineUserNameFolder(_saveFolderName);
        // When nothing is loaded, ExtractSerializedInventory returns early and the current
        // contents stay, but InventoryLoaded is still triggered.
        SerializedInventory serializedInventory = (SerializedInventory)MMSaveLoadManager.Load(typeof(SerializedInventory), saveName, folder);
        ExtractSerializedInventory(serializedInventory);
        MMInventoryEvent.Trigger(MMInventoryEventType.InventoryLoaded, null, name, null, 0, 0, PlayerID);
    }

    /// <summary>
    /// This method gets a serialized inventory (a file loaded from disk for example), and fills the inventory's contents with it.
    /// </summary>
    /// <param name="serializedInventory">Serialized inventory.</param>
    protected override void ExtractSerializedInventory(SerializedInventory serializedInventory)
    {
        if (serializedInventory == null)
        {
            return;
        }

        InventoryType = serializedInventory.InventoryType;
        DrawContentInInspector = serializedInventory.DrawContentInInspector;

        // Content is resized to the saved slot count; ContentQuantity is read at the same indices,
        // so it must be at least as long as ContentType.
        Content = new InventoryItem[serializedInventory.ContentType.Length];
        for (int i = 0; i < serializedInventory.ContentType.Length; i++)
        {
            string contentType = serializedInventory.ContentType[i];
            if (string.IsNullOrEmpty(contentType))
            {
                // An empty or null name stores an empty slot.
                Content[i] = null;
            }
            else
            {
                _loadedInventoryItem = LoadInventoryItemResource(contentType);
                if (_loadedInventoryItem == null)
                {
                    // The slot stays null, which is the new array's default, so a missing resource
                    // becomes an empty slot rather than stopping the load.
                    Debug.LogError("InventoryEngine : Couldn't find any inventory item to load at " + _resourceItemPath + " named " + contentType + ". Make sure all your items definitions names are loadable from Resources.");
                }
                else
                {
                    // The slot holds the item returned by Copy(), with its quantity taken from the
                    // same index of the saved data.
                    Content[i] = _loadedInventoryItem.Copy();
                    Content[i].Quantity = serializedInventory.ContentQuantity[i];
                }
            }
        }
    }
}
