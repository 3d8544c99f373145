// Stand-in for MoreMountains.Tools.MMProgressBar (MoreMountains Tools): a progress bar that keeps the normalized
// value it was last given; nothing is drawn.
using UnityEngine;

namespace MoreMountains.Tools
{
    public class MMProgressBar : MonoBehaviour
    {
        [Tooltip("the ID of the player this bar belongs to")]
        public string PlayerID;

        /// <summary>The value the bar shows, 0 to 1.</summary>
        public float BarProgress { get; protected set; }

        /// <summary>Shows currentValue within [minValue, maxValue].</summary>
        public virtual void UpdateBar(float currentValue, float minValue, float maxValue)
        {
            BarProgress = Mathf.Clamp01(MMMaths.Remap(currentValue, minValue, maxValue, 0f, 1f));
        }

    }
}
