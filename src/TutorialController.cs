/*
 * Initializes the tutorial view on each enable, shows or hides it according to showTutorial, and
 * disables the view when this controller is disabled.
 */
using UnityEngine;

public class TutorialController : ControllerBase
{
    [SerializeField] private TutorialView tutorialView;
    [SerializeField] private bool showTutorial;

    public override void OnEnable()
    {
        tutorialView.Initialize();
        SetEnableTutorial(showTutorial);
    }

    public void SetEnableTutorial(bool enable)
    {
        if (enable)
        {
            tutorialView.Show(true);
        }
        else
        {
            tutorialView.Show(false);
        }
    }

    public override void OnDisable()
    {
        tutorialView.Disable();
    }
}
