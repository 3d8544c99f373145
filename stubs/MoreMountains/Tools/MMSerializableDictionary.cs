// Stand-in for MoreMountains.Tools.MMSerializableDictionary<TK,TV> (MoreMountains Tools): a dictionary that the
// save system can write (as a JSON object) and read back.
using System;
using System.Collections.Generic;

namespace MoreMountains.Tools
{
    [Serializable]
    public class MMSerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }
}
