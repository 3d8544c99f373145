// Stand-in for MoreMountains.Feedbacks.MMF_Fade (MoreMountains Feedbacks): a feedback that asks the faders to fade
// in or out (raises MMFadeInEvent / MMFadeOutEvent / MMFadeEvent with its ID, duration and tween when played).
using System;
using MoreMountains.Tools;
using UnityEngine;

namespace MoreMountains.Feedbacks
{
    [Serializable]
    public class MMF_Fade : MMF_Feedback
    {
        public enum FadeTypes { FadeIn, FadeOut, Custom }

        public FadeTypes FadeType = FadeTypes.FadeIn;
        public int ID = 0;
        public float Duration = 1f;
        public float TargetAlpha = 1f;
        public MMTweenType Curve = new MMTweenType(MMTween.MMTweenCurve.EaseInCubic);
        public bool IgnoreTimeScale = true;

        public override float FeedbackDuration
        {
            get => Duration;
            set => Duration = value;
        }

        protected override void CustomPlayFeedback(Vector3 position, float feedbacksIntensity = 1.0f)
        {
            switch (FadeType)
            {
                case FadeTypes.FadeIn:
                    MMFadeInEvent.Trigger(Duration, Curve, ID, IgnoreTimeScale, position);
                    break;
                case FadeTypes.FadeOut:
                    MMFadeOutEvent.Trigger(Duration, Curve, ID, IgnoreTimeScale, position);
                    break;
                case FadeTypes.Custom:
                    MMFadeEvent.Trigger(Duration, TargetAlpha, Curve, ID, IgnoreTimeScale, position);
                    break;
            }
        }
    }
}
