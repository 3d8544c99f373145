/*
 * Keeps persistence data in a per-user folder named after the login email. The email comes from
 * LoginDataSO, then from PlayerPrefs "UserEmail", and otherwise the default _saveFolderName is
 * used. The class remembers which folder the in-memory SceneDatas came from, so a read or save
 * after the user changes reloads from the new folder instead of mixing users' data.
 * SavePersistentObject stores one object's serialized state under the current scene and GUID, then
 * writes the whole file.
 */
using UnityEngine;
using MoreMountains.Tools;
using UnityEngine.SceneManagement;
using MoreMountains.InventoryEngine;


public class MMPersistanceManagerExtended : MMPersistenceManager
{
    [Tooltip("the data that stores the user email, in order to create the folder where the data is stored")]
    public LoginDataSO loginDataSO;

    protected string _userFolderName;
    /// <summary>
    /// Together with _sceneDataFolderName, this records that SceneDatas matches the file in that
    /// folder; EnsureSceneDataLoaded checks both before reusing memory.
    /// </summary>
    protected bool _sceneDataLoadedFromFile = false;
    protected string _sceneDataFolderName;

    public override void SaveFromMemoryToFile()
    {
        SetUserNameFolder();

        MMPersistenceManagerData data = new MMPersistenceManagerData();
        data.PersistenceID = PersistenceID;
        data.SaveDate = System.DateTime.Now.ToString();
        data.SceneDatas = SceneDatas;

        // Writes the full SceneDatas dictionary for all scenes every time, not only the scene that
        // changed.
        MMSaveLoadManager.Save(data, DetermineSaveName(), _userFolderName);
        _sceneDataLoadedFromFile = true;
        _sceneDataFolderName = _userFolderName;
        MMPersistenceEvent.Trigger(MMPersistenceEventType.DataSavedFromMemoryToFile, PersistenceID);
    }

    public override void LoadFromFileToMemory()
    {
        SetUserNameFolder();
        // Another user's scene data is dropped first, so a missing file does not keep it.
        if (_sceneDataLoadedFromFile && _sceneDataFolderName != _userFolderName)
        {
            SceneDatas = new DictionaryStringSceneData();
        }

        // If no file exists or it holds no scene data, memory stays as it was, which after the
        // check above is empty for a switched user.
        MMPersistenceManagerData data = (MMPersistenceManagerData)MMSaveLoadManager.Load(typeof(MMPersistenceManagerData), DetermineSaveName(), _userFolderName);
        
        if (data != null && data.SceneDatas != null)
        {
            SceneDatas = new DictionaryStringSceneData();
            SceneDatas = data.SceneDatas;
        }

        _sceneDataLoadedFromFile = true;
        _sceneDataFolderName = _userFolderName;
        MMPersistenceEvent.Trigger(MMPersistenceEventType.DataLoadedFromFileToMemory, PersistenceID);
    }

    public virtual void SavePersistentObject(IMMPersistent persistent)
    {
        if (persistent == null || !persistent.ShouldBeSaved())
        {
            return;
        }

        // Loading first makes the new entry join this user's saved scenes; without it, the save
        // below could write a previous user's dictionary into this folder.
        EnsureSceneDataLoaded();
        ComputeCurrentSceneName();

        MMPersistenceSceneData sceneData;
        if (!SceneDatas.TryGetValue(_currentSceneName, out sceneData) || sceneData == null)
        {
            sceneData = new MMPersistenceSceneData();
            sceneData.ObjectDatas = new DictionaryStringString();
        }
        else if (sceneData.ObjectDatas == null)
        {
            sceneData.ObjectDatas = new DictionaryStringString();
        }

        string guid = persistent.GetGuid();
        // An object with no GUID is not stored, and no file write happens.
        if (string.IsNullOrEmpty(guid))
        {
            return;
        }

        string serializedObject = persistent.OnSave();
        if (sceneData.ObjectDatas.ContainsKey(guid))
        {
            sceneData.ObjectDatas[guid] = serializedObject;
        }
        else
        {
            sceneData.ObjectDatas.Add(guid, serializedObject);
        }

        if (SceneDatas.ContainsKey(_currentSceneName))
        {
            SceneDatas[_currentSceneName] = sceneData;
        }
        else
        {
            SceneDatas.Add(_currentSceneName, sceneData);
        }

        SaveFromMemoryToFile();
    }

    public override string GetUserFolderName()
    {
        SetUserNameFolder();
        return _userFolderName;
    }

    /// <summary>
    /// For example, with an empty LoginDataSO email and a PlayerPrefs "UserEmail" key, that stored
    /// value becomes the folder; with neither, _saveFolderName is used.
    /// </summary>
    protected virtual void SetUserNameFolder()
    {
        if (!string.IsNullOrEmpty(loginDataSO.userEmail))
        {
            _userFolderName = loginDataSO.userEmail; 

            return;
        }

        if (PlayerPrefs.HasKey("UserEmail"))
        {
            _userFolderName = PlayerPrefs.GetString("UserEmail", string.Empty);

            return;
        }

        _userFolderName = _saveFolderName;
    }

    protected virtual void EnsureSceneDataLoaded()
    {
        SetUserNameFolder();
        // Loads from file only on first use or after the user folder has changed.
        if (_sceneDataLoadedFromFile && _sceneDataFolderName == _userFolderName)
        {
            return;
        }

        LoadFromFileToMemory();
    }

}
