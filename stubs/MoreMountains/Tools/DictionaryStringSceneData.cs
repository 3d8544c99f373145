// Stand-in for MoreMountains.Tools.DictionaryStringSceneData (MoreMountains Tools): scene name to scene data.
using System;

namespace MoreMountains.Tools
{
    [Serializable]
    public class DictionaryStringSceneData : MMSerializableDictionary<string, MMPersistenceSceneData>
    {
    }
}
