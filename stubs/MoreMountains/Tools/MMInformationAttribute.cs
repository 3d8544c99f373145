// Stand-in for MoreMountains.Tools.MMInformationAttribute (MoreMountains Tools): an inspector help box on a field;
// no effect at run time.
using UnityEngine;

namespace MoreMountains.Tools
{
    public class MMInformationAttribute : PropertyAttribute
    {
        public enum InformationType { Error, Info, None, Warning }

        public string Message;
        public InformationType Type;
        public bool MessageAfterProperty;

        public MMInformationAttribute(string message, InformationType type, bool messageAfterProperty)
        {
            Message = message;
            Type = type;
            MessageAfterProperty = messageAfterProperty;
        }
    }
}
