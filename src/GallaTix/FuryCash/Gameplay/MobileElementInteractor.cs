/*
 * Forwards a mobile interaction to the ButtonActivated component on the same GameObject, which is
 * looked up on first use and then cached.
 */
using MoreMountains.TopDownEngine;
using UnityEngine;

namespace GallaTix.FuryCash.Gameplay
{
  /// <summary>
  /// Handles interactions from mobile buttons
  /// </summary>
  public class MobileElementInteractor : MonoBehaviour, IInteractor
  {
    protected ButtonActivated zoneInteracted;
    protected bool isUsed;

    public bool IsUsed => isUsed;

    /// <summary>
    /// Interacts with the element
    /// </summary>
    public void Interact()
    {
      GetZoneInteractor();

      // If no ButtonActivated is attached, the lookup leaves the field null and the interaction is
      // silently ignored.
      if (zoneInteracted != null)
      {
        zoneInteracted.TriggerButtonAction();
      }
    }

    public void Restart()
    {
    }

    protected void GetZoneInteractor()
    {
      if (zoneInteracted == null)
      {
        zoneInteracted = GetComponent<ButtonActivated>();
      }
    }
  }
}
