/// <summary>
/// Requests carried by TutorialPanelEvent.
/// </summary>
public enum TutorialPanelEventType
{
    Show,
    Hide
}
