// Stand-in for MoreMountains.Tools.MMPersistenceManagerData (MoreMountains Tools): what the persistence manager
// writes to its save file.
using System;

namespace MoreMountains.Tools
{
    [Serializable]
    public class MMPersistenceManagerData
    {
        public string PersistenceID;
        public string SaveDate;
        public DictionaryStringSceneData SceneDatas;
    }
}
