/*
 * Named asset whose reference identifies a surface direction, and which serves as a dictionary key
 * in the surface settings.
 */
using UnityEngine;

namespace _16BitRemnants.Scripts.SlidingSurface
{
    [CreateAssetMenu(fileName = "SurfaceDirection", menuName = "ScriptableObjects/Surface/Direction")]
    public class SurfaceDirectionSO : ScriptableObject
    {
        public string surfaceName;
    }
}
