// Stand-in for MoreMountains.TopDownEngine.AIAction (MoreMountains TopDownEngine): an action an AI brain performs. Plain.
using UnityEngine;

namespace MoreMountains.TopDownEngine
{
    public class AIAction : MonoBehaviour
    {
        public string Label;

        public virtual void PerformAction()
        {
        }
    }
}
