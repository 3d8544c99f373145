// Stand-in for MoreMountains.Tools.MMReadOnlyAttribute (MoreMountains Tools): marks a field as read only in the
// inspector; no effect at run time.
using UnityEngine;

namespace MoreMountains.Tools
{
    public class MMReadOnlyAttribute : PropertyAttribute
    {
    }
}
