using System;

namespace GallaTix.FuryCash.Gameplay
{
    /// <summary>
    /// One animator step of a narrative sequence: the trigger that plays it, and the trigger of the
    /// transition into it (empty when there is none).
    /// </summary>
    [Serializable]
    public class AnimatorPhase
    {
        public string name;
        public string trigger;
        public string transitionTrigger;
    }
}
