// Stand-in for MoreMountains.TopDownEngine.TypedDamage (MoreMountains TopDownEngine): an extra damage amount of a kind,
// added to a hit.
using System;

namespace MoreMountains.TopDownEngine
{
    [Serializable]
    public class TypedDamage
    {
        public string AssociatedDamageType;
        public float MinDamageCaused = 10f;
        public float MaxDamageCaused = 10f;
    }
}
