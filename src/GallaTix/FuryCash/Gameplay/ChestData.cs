using System;

namespace GallaTix.FuryCash.Gameplay
{
    /// <summary>
    /// Saved state of a chest (JSON).
    /// </summary>
    [Serializable]
    public class ChestData
    {
        public bool isUsedSaved;
    }
}
