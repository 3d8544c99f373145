// Stand-in for MoreMountains.TopDownEngine.AIBrain (MoreMountains TopDownEngine): an AI's brain. Plain: it holds whether
// it is active and its target; no decision making runs.
using UnityEngine;

namespace MoreMountains.TopDownEngine
{
    public class AIBrain : MonoBehaviour
    {
        public bool BrainActive = true;
        public Transform Target;

        /// <summary>Forgets the target.</summary>
        public virtual void ResetBrain()
        {
            Target = null;
        }
    }
}
