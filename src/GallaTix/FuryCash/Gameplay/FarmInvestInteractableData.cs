using System;

namespace GallaTix.FuryCash.Gameplay
{
    /// <summary>
    /// Saved state of a farm investment interactable (JSON): whether its object is active.
    /// </summary>
    [Serializable]
    public class FarmInvestInteractableData
    {
        public bool isActivated;
    }
}
