// Stand-in for MoreMountains.Tools.MMPersistenceManager (MoreMountains Tools): collects the IMMPersistent objects of
// the loaded scenes, keeps their saved strings in memory by scene name and guid, writes that memory to a save file
// and reads it back. Reacts to the "Save" and "Load" MMGameEvents and restores objects when a scene loads.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MoreMountains.Tools
{
    public class MMPersistenceManager : MMPersistentSingleton<MMPersistenceManager>, MMEventListener<MMGameEvent>
    {
        [Tooltip("the id of this persistence manager, used to name its save file")]
        public string PersistenceID = "MMPersistence";

        /// <summary>The saved data of each scene, by scene name.</summary>
        public DictionaryStringSceneData SceneDatas = new DictionaryStringSceneData();

        protected const string _saveFolderName = "MMPersistence";
        protected const string _saveFileExtension = ".persistence";
        protected string _currentSceneName;

        /// <summary>Asks every persistent object of the loaded scenes for its data and stores it under the current scene.</summary>
        public virtual void SaveToMemory()
        {
            ComputeCurrentSceneName();
            if (SceneDatas == null)
            {
                SceneDatas = new DictionaryStringSceneData();
            }
            if (!SceneDatas.TryGetValue(_currentSceneName, out MMPersistenceSceneData sceneData) || sceneData == null)
            {
                sceneData = new MMPersistenceSceneData();
            }
            if (sceneData.ObjectDatas == null)
            {
                sceneData.ObjectDatas = new DictionaryStringString();
            }

            foreach (IMMPersistent persistent in FindAllPersistentObjects())
            {
                if (!persistent.ShouldBeSaved())
                {
                    continue;
                }
                string guid = persistent.GetGuid();
                if (string.IsNullOrEmpty(guid))
                {
                    continue;
                }
                sceneData.ObjectDatas[guid] = persistent.OnSave();
            }

            SceneDatas[_currentSceneName] = sceneData;
        }

        /// <summary>Hands each persistent object of the loaded scenes the data stored for its guid in the current scene.</summary>
        public virtual void LoadFromMemory()
        {
            ComputeCurrentSceneName();
            if (SceneDatas == null || !SceneDatas.TryGetValue(_currentSceneName, out MMPersistenceSceneData sceneData)
                || sceneData?.ObjectDatas == null)
            {
                return;
            }

            foreach (IMMPersistent persistent in FindAllPersistentObjects())
            {
                string guid = persistent.GetGuid();
                if (string.IsNullOrEmpty(guid))
                {
                    continue;
                }
                if (sceneData.ObjectDatas.TryGetValue(guid, out string data))
                {
                    persistent.OnLoad(data);
                }
            }
        }

        /// <summary>Writes the memory to the save file.</summary>
        public virtual void SaveFromMemoryToFile()
        {
            MMPersistenceManagerData data = new MMPersistenceManagerData();
            data.PersistenceID = PersistenceID;
            data.SaveDate = System.DateTime.Now.ToString();
            data.SceneDatas = SceneDatas;
            MMSaveLoadManager.Save(data, DetermineSaveName(), GetUserFolderName());
        }

        /// <summary>Reads the save file into memory; a missing file leaves the memory as it is.</summary>
        public virtual void LoadFromFileToMemory()
        {
            MMPersistenceManagerData data = (MMPersistenceManagerData)MMSaveLoadManager.Load(typeof(MMPersistenceManagerData), DetermineSaveName(), GetUserFolderName());
            if (data != null && data.SceneDatas != null)
            {
                SceneDatas = data.SceneDatas;
            }
        }

        /// <summary>Forgets everything in memory and deletes the save file.</summary>
        public virtual void ResetPersistence()
        {
            SceneDatas = new DictionaryStringSceneData();
            MMSaveLoadManager.DeleteSave(DetermineSaveName(), GetUserFolderName());
        }

        /// <summary>The save folder of this manager.</summary>
        public virtual string GetUserFolderName()
        {
            return _saveFolderName;
        }

        /// <summary>The save file name: the object's name, the persistence id and the extension.</summary>
        protected virtual string DetermineSaveName()
        {
            return gameObject.name + "_" + PersistenceID + _saveFileExtension;
        }

        /// <summary>Stores the active scene's name in _currentSceneName.</summary>
        protected virtual void ComputeCurrentSceneName()
        {
            _currentSceneName = SceneManager.GetActiveScene().name ?? string.Empty;
        }

        protected virtual IEnumerable<IMMPersistent> FindAllPersistentObjects()
        {
            return FindObjectsOfType<MonoBehaviour>(true).OfType<IMMPersistent>().ToList();
        }

        public virtual void OnMMEvent(MMGameEvent gameEvent)
        {
            if (gameEvent.EventName == "Save")
            {
                SaveToMemory();
                SaveFromMemoryToFile();
            }
            else if (gameEvent.EventName == "Load")
            {
                LoadFromFileToMemory();
                LoadFromMemory();
            }
        }

        protected virtual void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            LoadFromMemory();
        }

        protected virtual void OnEnable()
        {
            this.MMEventStartListening<MMGameEvent>();
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        protected virtual void OnDisable()
        {
            this.MMEventStopListening<MMGameEvent>();
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }
    }
}
