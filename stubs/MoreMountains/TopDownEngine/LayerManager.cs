// Stand-in for MoreMountains.TopDownEngine.LayerManager (MoreMountains TopDownEngine): the layer numbers and masks the
// engine uses.
using UnityEngine;

namespace MoreMountains.TopDownEngine
{
    public static class LayerManager
    {
        public static int GroundLayer = 9;
        public static int PlayerLayer = 10;

        public static LayerMask GroundLayerMask = 1 << GroundLayer;
    }
}
