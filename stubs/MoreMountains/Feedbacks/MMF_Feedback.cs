// Stand-in for MoreMountains.Feedbacks.MMF_Feedback (MoreMountains Feedbacks): one feedback inside an MMF_Player;
// it records its plays and lasts FeedbackDuration seconds.
using System;
using UnityEngine;

namespace MoreMountains.Feedbacks
{
    [Serializable]
    public abstract class MMF_Feedback
    {
        public bool Active = true;
        public string Label = "";

        /// <summary>How many times the feedback played.</summary>
        public int PlayCount { get; protected set; }

        public virtual float FeedbackDuration { get; set; }

        public virtual void PlayFeedback(Vector3 position, float feedbacksIntensity = 1.0f)
        {
            if (!Active)
            {
                return;
            }
            PlayCount++;
            CustomPlayFeedback(position, feedbacksIntensity);
        }

        protected virtual void CustomPlayFeedback(Vector3 position, float feedbacksIntensity = 1.0f)
        {
        }
    }
}
