// Stand-in for MoreMountains.TopDownEngine.AIBrain (MoreMountains TopDownEngine): an AI's brain. Plain: it holds whether
// it is active and its target; no decision making runs.
using UnityEngine;

namespace MoreMountains.TopDownEngine
{
    public class AIBrain : TopDownMonoBehaviour
    {
        public bool BrainActive = true;
        public Transform Target;

        /// <summary>Time since the last reset.</summary>
        public float TimeInThisState { get; protected set; }

        protected virtual void Update()
        {
            if (BrainActive)
            {
                TimeInThisState += Time.deltaTime;
            }
        }

        /// <summary>Forgets the target and restarts the state time.</summary>
        public virtual void ResetBrain()
        {
            Target = null;
            TimeInThisState = 0f;
        }
    }
}
