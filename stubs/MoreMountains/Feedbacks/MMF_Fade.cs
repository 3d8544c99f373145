// Stand-in for MoreMountains.Feedbacks.MMF_Fade (MoreMountains Feedbacks): a feedback that asks the faders to fade
// in or out (raises MMFadeInEvent / MMFadeOutEvent with its ID when played); it lasts Duration seconds.
using System;
using MoreMountains.Tools;
using UnityEngine;

namespace MoreMountains.Feedbacks
{
    [Serializable]
    public class MMF_Fade : MMF_Feedback
    {
        public enum FadeTypes { FadeIn, FadeOut }

        public FadeTypes FadeType = FadeTypes.FadeIn;
        public int ID = 0;
        public float Duration = 1f;

        public override float FeedbackDuration => Duration;

        public override void PlayFeedback(Vector3 position, float feedbacksIntensity = 1.0f)
        {
            if (FadeType == FadeTypes.FadeIn)
            {
                MMFadeInEvent.Trigger(Duration, null, ID, true, position);
            }
            else
            {
                MMFadeOutEvent.Trigger(Duration, null, ID, true, position);
            }
        }
    }
}
