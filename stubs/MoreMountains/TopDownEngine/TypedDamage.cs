// Stand-in for MoreMountains.TopDownEngine.TypedDamage (MoreMountains TopDownEngine): an extra damage of a kind that a
// hit may carry; the game sends none.
using System;

namespace MoreMountains.TopDownEngine
{
    [Serializable]
    public class TypedDamage
    {
    }
}
