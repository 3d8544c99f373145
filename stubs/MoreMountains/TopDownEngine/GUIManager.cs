// Stand-in for MoreMountains.TopDownEngine.GUIManager (MoreMountains TopDownEngine): the HUD singleton. Holds the health
// bars, the buttons and the pause screen, puts the health into the bar of the matching player and shows or hides the
// pause screen.
using MoreMountains.Tools;
using UnityEngine;

namespace MoreMountains.TopDownEngine
{
    public class GUIManager : MMSingleton<GUIManager>
    {
        [Header("Bindings")]
        public MMProgressBar[] HealthBars;
        public GameObject Buttons;
        public GameObject PauseScreen;

        /// <summary>Shows or hides the pause screen.</summary>
        public virtual void SetPauseScreen(bool state)
        {
            if (PauseScreen != null)
            {
                PauseScreen.SetActive(state);
            }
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
