// Stand-in for MoreMountains.Tools.MMTouchButton (MoreMountains Tools): an on-screen button that raises
// ButtonPressedFirstTime when touched; nothing is drawn.
using UnityEngine;
using UnityEngine.Events;

namespace MoreMountains.Tools
{
    public class MMTouchButton : MonoBehaviour
    {
        [Tooltip("raised when the button is first pressed")]
        public UnityEvent ButtonPressedFirstTime = new UnityEvent();
    }
}
