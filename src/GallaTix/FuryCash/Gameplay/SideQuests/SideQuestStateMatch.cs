/*
 * Describes a condition on a side quest: a required state and, optionally, a required stage.
 * Matches is true only when both hold.
 */
using System;

namespace GallaTix.FuryCash.Gameplay.SideQuests
{
    [Serializable]
    public class SideQuestStateMatch
    {
        public SideQuestState state = SideQuestState.Active;

        [UnityEngine.Tooltip("When matching Active, optionally require a specific stage index.")]
        public bool requireSpecificStage;
        public int stage;

        public bool Matches(SideQuestState currentState, int currentStage)
        {
            if (currentState != state)
            {
                return false;
            }

            // The stage is checked only when requireSpecificStage is set, whatever the state; e.g.
            // Active at stage 2 fails against stage 0 only with the flag on.
            if (requireSpecificStage && currentStage != stage)
            {
                return false;
            }

            return true;
        }
    }
}
