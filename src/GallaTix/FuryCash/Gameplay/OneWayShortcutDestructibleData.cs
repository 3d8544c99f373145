using System;

namespace GallaTix.FuryCash.Gameplay
{
    /// <summary>
    /// Saved state of a one-way shortcut barrier (JSON).
    /// </summary>
    [Serializable]
    public class OneWayShortcutDestructibleData
    {
        public bool isOpened;
        public float currentHealth;
    }
}
