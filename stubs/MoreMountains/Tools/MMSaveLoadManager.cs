// Stand-in for MoreMountains.Tools.MMSaveLoadManager (MoreMountains Tools): saves objects as JSON files under
// Application.persistentDataPath/MMData/<folder>/ and loads them back; file access goes through the write cache of
// MMSaveLoadManagerMethodJson.
using System;
using System.IO;
using UnityEngine;

namespace MoreMountains.Tools
{
    public static class MMSaveLoadManager
    {
        private const string _baseFolderName = "/MMData/";
        private const string _defaultFolderName = "MMSaveLoadManager";

        /// <summary>The folder the files of the given save folder go to (ends with a separator).</summary>
        private static string DetermineSavePath(string folderName)
        {
            if (string.IsNullOrEmpty(folderName))
            {
                folderName = _defaultFolderName;
            }
            string path = Application.persistentDataPath + _baseFolderName + folderName + "/";
            return path.Replace('/', Path.DirectorySeparatorChar);
        }

        /// <summary>Saves the object (its serialized fields) to the file.</summary>
        public static void Save(object saveObject, string fileName, string foldername)
        {
            string path = DetermineSavePath(foldername) + fileName;
            MMSaveLoadManagerMethodJson.Write(path, JsonUtility.ToJson(saveObject));
        }

        /// <summary>Loads an object of the given type from the file; null when there is no file or it cannot be read.</summary>
        public static object Load(Type objectType, string fileName, string foldername)
        {
            string path = DetermineSavePath(foldername) + fileName;
            string content = MMSaveLoadManagerMethodJson.Read(path);
            if (content == null)
            {
                return null;
            }
            try
            {
                return JsonUtility.FromJson(content, objectType);
            }
            catch (Exception e)
            {
                Debug.LogWarning("[MMSaveLoadManager] Load error: " + e.Message);
                return null;
            }
        }

        /// <summary>Deletes one save file.</summary>
        public static void DeleteSave(string fileName, string folderName)
        {
            string path = DetermineSavePath(folderName) + fileName;
            MMSaveLoadManagerMethodJson.Delete(path);
        }

        /// <summary>Deletes a whole save folder and its files.</summary>
        public static void DeleteSaveFolder(string folderName)
        {
            string path = DetermineSavePath(folderName);
            MMSaveLoadManagerMethodJson.DeleteFolder(path);
        }
    }
}
