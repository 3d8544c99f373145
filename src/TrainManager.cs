/*
 * Saves and restores which teleport stations are activated. SetCurrentTeleport records an ID.
 * SaveTrainStation marks the matching entry in the settings asset as activated, then writes every
 * entry's ID, name and flag through MMSaveLoadManager to a file and folder built from this
 * object's name. LoadTrainStation reads that file and copies each saved flag onto the asset entry
 * with the same ID. Both run from "Save" and "Load" game events, but only when persistent is set.
 */
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using UnityEngine;

public class TrainManager : MonoBehaviour, MMEventListener<MMGameEvent>
{
    // props
    public static string _resourceItemPath = "Items/";
    public static string _saveFolderName = "InventoryEngine/";
    public static string _saveFileExtension = ".inventory";

    // Dependencies
    [SerializeField] protected TeleportSettingsSO settings;

    // checkpoint
    [SerializeField] protected bool persistent;
    /// <summary>
    /// Reused across saves and cleared at the start of each one.
    /// </summary>
    private SerializableList<TeleportTrainData> teleportDataToSave;
    protected SaveFileAndFolderGetter _saveFileAndFolderGetter;

    private int currentTeleportID;

    private void Awake()
    {
        if (teleportDataToSave == null)
            teleportDataToSave = new SerializableList<TeleportTrainData>();

        // File names depend on gameObject.name, so renaming the object changes which file is read
        // and written.
        _saveFileAndFolderGetter = new SaveFileAndFolderGetter(gameObject.name);
    }


    public void SetCurrentTeleport(int teleporteID)
    {
        currentTeleportID = teleporteID;
    }

    public void SaveTrainStation()
    {
        TeleportData currentTeleport = settings.teleportData.Find(td => td.teleportID == currentTeleportID);
        // An unknown current ID marks nothing, but the save still goes ahead with the existing
        // flags.
        if (currentTeleport != null)
            currentTeleport.isActived = true;

        // Cleared so that repeated saves do not pile up duplicate entries.
        teleportDataToSave.GetList().Clear();

        foreach (TeleportData teleportData in settings.teleportData)
        {
            TeleportTrainData trainData = new TeleportTrainData();

            trainData.teleportID = teleportData.teleportID;
            // The name is stored as the JSON text of teleportName, and loading never reads it
            // back.
            trainData.teleportName = JsonUtility.ToJson(teleportData.teleportName);
            trainData.isActived = teleportData.isActived;

            teleportDataToSave.AddToList(trainData);
        }
       
        string saveFileName = _saveFileAndFolderGetter.DetermineSaveName(_saveFileExtension);
        string saveFolderName = _saveFileAndFolderGetter.DetermineUserNameFolder(_saveFolderName);

        MMSaveLoadManager.Save(teleportDataToSave, saveFileName, saveFolderName);
    }

    // This is the primary load function
    public void LoadTrainStation()
    {
        string saveFileName = _saveFileAndFolderGetter.DetermineSaveName(_saveFileExtension);
        string saveFolderName = _saveFileAndFolderGetter.DetermineUserNameFolder(_saveFolderName);

        // A null result leaves the asset's flags as they are.
        SerializableList<TeleportTrainData> loadedData = (SerializableList<TeleportTrainData>)MMSaveLoadManager.Load(typeof(SerializableList<TeleportTrainData>), saveFileName, saveFolderName);

        if (loadedData != null)
            ExtractSerializedData(loadedData);
    }

    protected virtual void ExtractSerializedData(SerializableList<TeleportTrainData> serializedData)
    {
        if(serializedData == null) return;

        var teleportDataList = new System.Collections.Generic.List<TeleportTrainData>();

        foreach (var data in serializedData.GetList())
        {
            teleportDataList.Add(data);
        }

        if (teleportDataList.Count > 0)
        {
            // Copies each saved flag onto the asset's entry with the same ID, so the entries keep
            // their name assets.
            foreach (var teleportData in teleportDataList)
            {
                // Saved IDs with no matching asset entry are ignored, and asset entries missing
                // from the file keep their current flag.
                TeleportData td = settings.teleportData.Find(t => t.teleportID == teleportData.teleportID);
                if (td != null)
                    td.isActived = teleportData.isActived;
            }
        }
    }

    public void OnMMEvent(MMGameEvent eventType)
    {
        // The two checks are independent, so each event name triggers only its own path.
        if (eventType.EventName == "Save" && persistent)
        {
            SaveTrainStation();
        }

        if (eventType.EventName == "Load" && persistent)
        {
            LoadTrainStation();
        }
    }

    protected virtual void OnEnable()
    {
        EventRegister.MMEventStartListening(this);
    }

    protected virtual void OnDisable()
    {
        EventRegister.MMEventStopListening(this);
    }
}
