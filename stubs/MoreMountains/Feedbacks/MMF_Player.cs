// Stand-in for MoreMountains.Feedbacks.MMF_Player (MoreMountains Feedbacks): an MMFeedbacks that holds its
// feedbacks in a list, plays them in order and lasts as long as the longest.
using System.Collections.Generic;
using UnityEngine;

namespace MoreMountains.Feedbacks
{
    public class MMF_Player : MMFeedbacks
    {
        [SerializeReference]
        public List<MMF_Feedback> FeedbacksList = new List<MMF_Feedback>();

        /// <summary>The first feedback of type T in the list, or null.</summary>
        public virtual T GetFeedbackOfType<T>() where T : MMF_Feedback
        {
            foreach (MMF_Feedback feedback in FeedbacksList)
            {
                if (feedback is T typed)
                {
                    return typed;
                }
            }
            return null;
        }

        public override float TotalDuration
        {
            get
            {
                float total = 0f;
                foreach (MMF_Feedback feedback in FeedbacksList)
                {
                    if (feedback != null)
                    {
                        total = Mathf.Max(total, feedback.FeedbackDuration);
                    }
                }
                return total;
            }
        }

        protected override void PlayAllFeedbacks(Vector3 position, float feedbacksIntensity)
        {
            foreach (MMF_Feedback feedback in FeedbacksList.ToArray())
            {
                feedback?.PlayFeedback(position, feedbacksIntensity);
            }
        }
    }
}
