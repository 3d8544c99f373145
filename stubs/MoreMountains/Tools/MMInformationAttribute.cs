// Stand-in for MoreMountains.Tools.MMInformationAttribute (MoreMountains Tools): an inspector help box on a field;
// no effect at run time.
using UnityEngine;

namespace MoreMountains.Tools
{
    public class MMInformationAttribute : PropertyAttribute
    {
        public enum InformationType { Info }

        public MMInformationAttribute(string message, InformationType type, bool messageAfterProperty)
        {
        }
    }
}
