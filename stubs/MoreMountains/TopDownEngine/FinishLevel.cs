// Stand-in for MoreMountains.TopDownEngine.FinishLevel (MoreMountains TopDownEngine): a zone that, activated, sends the
// player to another level.
using UnityEngine;

namespace MoreMountains.TopDownEngine
{
    public class FinishLevel : ButtonActivated
    {
        [Header("Finish Level")]
        public string LevelName;

        public override void TriggerButtonAction()
        {
            if (!CheckNumberOfUses())
            {
                PromptError();
                return;
            }
            ActivateZone();
            GoToNextLevel();
        }

        /// <summary>Loads the level named LevelName.</summary>
        public virtual void GoToNextLevel()
        {
            LevelManager.Instance.GotoLevel(LevelName);
        }
    }
}
