// Stand-in for MoreMountains.Feedbacks.MMF_Feedback (MoreMountains Feedbacks): one feedback inside an MMF_Player;
// it lasts FeedbackDuration seconds.
using System;
using UnityEngine;

namespace MoreMountains.Feedbacks
{
    [Serializable]
    public abstract class MMF_Feedback
    {
        public virtual float FeedbackDuration => 0f;

        public virtual void PlayFeedback(Vector3 position, float feedbacksIntensity = 1.0f)
        {
        }
    }
}
