// Stand-in for MoreMountains.TopDownEngine.ButtonPrompt (MoreMountains TopDownEngine): the "press a button" prompt of a
// zone; Show/Hide switch its object on and off.
using UnityEngine;

namespace MoreMountains.TopDownEngine
{
    public class ButtonPrompt : MonoBehaviour
    {
        public bool Shown { get; protected set; }

        public virtual void Show()
        {
            Shown = true;
            gameObject.SetActive(true);
        }

        public virtual void Hide()
        {
            Shown = false;
            gameObject.SetActive(false);
        }
    }
}
