// Stand-in for MoreMountains.Tools.MMProgressBar (MoreMountains Tools): a progress bar of one player; nothing is
// drawn.
using UnityEngine;

namespace MoreMountains.Tools
{
    public class MMProgressBar : MonoBehaviour
    {
        [Tooltip("the ID of the player this bar belongs to")]
        public string PlayerID;

        /// <summary>Shows currentValue within [minValue, maxValue]; nothing is drawn.</summary>
        public virtual void UpdateBar(float currentValue, float minValue, float maxValue)
        {
        }
    }
}
