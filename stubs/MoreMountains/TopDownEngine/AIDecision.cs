// Stand-in for MoreMountains.TopDownEngine.AIDecision (MoreMountains TopDownEngine): a decision an AI brain evaluates.
// Plain.
using UnityEngine;

namespace MoreMountains.TopDownEngine
{
    public class AIDecision : MonoBehaviour
    {
        public string Label;

        public virtual bool Decide()
        {
            return false;
        }
    }
}
