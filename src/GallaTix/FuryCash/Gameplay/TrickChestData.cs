using System;

namespace GallaTix.FuryCash.Gameplay
{
    /// <summary>
    /// Saved state of a trick chest (JSON).
    /// </summary>
    [Serializable]
    public class TrickChestData
    {
        public bool isUsedSaved;
    }
}
