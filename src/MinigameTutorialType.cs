/// <summary>
/// Requests carried by MinigameTutorialEvent to show or hide instructions and tutorial panels.
/// </summary>
public enum MinigameTutorialType
{
    ShowInstructions,
    HideInstructions,
    ShowPanel,
    HidePanel,
    ShowPanelPopUp,
    Open,
    OpeningDelayed
}
