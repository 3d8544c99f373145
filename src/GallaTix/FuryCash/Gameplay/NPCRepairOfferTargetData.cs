using System;

namespace GallaTix.FuryCash.Gameplay
{
    /// <summary>
    /// Saved state of an object an NPC offers to repair (JSON).
    /// </summary>
    [Serializable]
    public class NPCRepairOfferTargetData
    {
        public bool isRepaired;
    }
}
