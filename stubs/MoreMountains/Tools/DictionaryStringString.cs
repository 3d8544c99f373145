// Stand-in for MoreMountains.Tools.DictionaryStringString (MoreMountains Tools): string to string dictionary
// (a persistent object's data by guid).
using System;

namespace MoreMountains.Tools
{
    [Serializable]
    public class DictionaryStringString : MMSerializableDictionary<string, string>
    {
    }
}
