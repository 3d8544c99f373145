/*
 * Asset holding a movement speed and a vertical offset for stair surfaces.
 */
using UnityEngine;

namespace _16BitRemnants.Scripts.SlidingSurface
{
    [CreateAssetMenu(fileName = "StairsSurfaceSettings", menuName = "ScriptableObjects/Surface/Stairs")]
    public class StairsSurfaceSettingsSO : ScriptableObject
    {
        public float speed;
        public float verticalOffset;
    }
}
