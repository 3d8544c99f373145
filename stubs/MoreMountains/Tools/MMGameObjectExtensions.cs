// Stand-in for MoreMountains.Tools.MMGameObjectExtensions (MoreMountains Tools): GameObject extension methods.
using UnityEngine;

namespace MoreMountains.Tools
{
    public static class MMGameObjectExtensions
    {
        /// <summary>The first component of type T on the object, or null.</summary>
        public static T MMGetComponentNoAlloc<T>(this GameObject @this) where T : Component
        {
            if (@this == null)
            {
                return null;
            }
            return @this.GetComponent<T>();
        }
    }
}
