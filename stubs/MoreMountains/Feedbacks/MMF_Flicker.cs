// Stand-in for MoreMountains.Feedbacks.MMF_Flicker (MoreMountains Feedbacks): makes a renderer flicker; here it only
// holds the renderer it is bound to.
using System;
using UnityEngine;

namespace MoreMountains.Feedbacks
{
    [Serializable]
    public class MMF_Flicker : MMF_Feedback
    {
        [Tooltip("the renderer to flicker")]
        public Renderer BoundRenderer;
    }
}
