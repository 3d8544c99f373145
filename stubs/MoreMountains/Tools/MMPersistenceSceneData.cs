// Stand-in for MoreMountains.Tools.MMPersistenceSceneData (MoreMountains Tools): the saved data of one scene.
using System;

namespace MoreMountains.Tools
{
    [Serializable]
    public class MMPersistenceSceneData
    {
        /// <summary>Each persistent object's saved string, by guid.</summary>
        public DictionaryStringString ObjectDatas;
    }
}
