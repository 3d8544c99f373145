using System;

namespace GallaTix.FuryCash.Gameplay
{
    /// <summary>
    /// Saved state of a destructible object with health (JSON).
    /// </summary>
    [Serializable]
    public class HealthDestructibleData
    {
        public bool isDestroyed;
        public float currentHealth;
    }
}
