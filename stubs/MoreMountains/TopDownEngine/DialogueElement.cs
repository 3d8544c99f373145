// Stand-in for MoreMountains.TopDownEngine.DialogueElement (MoreMountains TopDownEngine): one line of a dialogue zone.
using System;

namespace MoreMountains.TopDownEngine
{
    [Serializable]
    public class DialogueElement
    {
        public string DialogueLine;
    }
}
