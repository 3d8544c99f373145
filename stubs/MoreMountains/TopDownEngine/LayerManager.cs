// Stand-in for MoreMountains.TopDownEngine.LayerManager (MoreMountains TopDownEngine): the layer numbers and masks the
// engine uses.
using UnityEngine;

namespace MoreMountains.TopDownEngine
{
    public static class LayerManager
    {
        public static int ObstaclesLayer = 8;
        public static int GroundLayer = 9;
        public static int PlayerLayer = 10;
        public static int EnemiesLayer = 13;

        public static LayerMask ObstaclesLayerMask = 1 << ObstaclesLayer;
        public static LayerMask GroundLayerMask = 1 << GroundLayer;
        public static LayerMask PlayerLayerMask = 1 << PlayerLayer;
        public static LayerMask EnemiesLayerMask = 1 << EnemiesLayer;
    }
}
