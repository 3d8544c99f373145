// Stand-in for MoreMountains.Tools.MMInspectorButtonAttribute (MoreMountains Tools): draws an inspector button that
// calls the named method; no effect at run time.
using UnityEngine;

namespace MoreMountains.Tools
{
    public class MMInspectorButtonAttribute : PropertyAttribute
    {
        public MMInspectorButtonAttribute(string methodName)
        {
        }
    }
}
