/// <summary>
/// Adds nothing of its own; all its behaviour comes from BaseElementInteractable.
/// </summary>
public class MinimapLocationElementInteractable : BaseElementInteractable
{
}
