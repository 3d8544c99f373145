// Stand-in for MoreMountains.Feedbacks.MMFeedbacksEvents (MoreMountains Feedbacks): the UnityEvents a feedbacks
// player raises when it starts and when it completes.
using System;
using UnityEngine.Events;

namespace MoreMountains.Feedbacks
{
    [Serializable]
    public class MMFeedbacksEvents
    {
        public UnityEvent OnPlay = new UnityEvent();
        public UnityEvent OnComplete = new UnityEvent();
    }
}
