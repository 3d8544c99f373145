using System;

namespace GallaTix.FuryCash.Gameplay
{
    /// <summary>
    /// Saved state of a destructible object (JSON).
    /// </summary>
    [Serializable]
    public class DestructibleData
    {
        public bool isDestroyed;
    }
}
