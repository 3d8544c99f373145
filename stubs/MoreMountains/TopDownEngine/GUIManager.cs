// Stand-in for MoreMountains.TopDownEngine.GUIManager (MoreMountains TopDownEngine): the HUD singleton. Holds the health
// bars and the buttons and puts the health into the bar of the matching player. There is no pause screen to show.
using MoreMountains.Tools;
using UnityEngine;

namespace MoreMountains.TopDownEngine
{
    public class GUIManager : MMSingleton<GUIManager>
    {
        [Header("Bindings")]
        public MMProgressBar[] HealthBars;
        public GameObject Buttons;

        /// <summary>Shows or hides the pause screen (none here).</summary>
        public virtual void SetPauseScreen(bool state)
        {
        }

        /// <summary>Puts the values into the health bars of the player.</summary>
        public virtual void UpdateHealthBar(float currentHealth, float minHealth, float maxHealth, string playerID)
        {
            if (HealthBars == null)
            {
                return;
            }
            foreach (MMProgressBar bar in HealthBars)
            {
                if (bar != null && bar.PlayerID == playerID)
                {
                    bar.UpdateBar(currentHealth, minHealth, maxHealth);
                }
            }
        }
    }
}
