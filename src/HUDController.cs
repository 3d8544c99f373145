using UnityEngine;

/// <summary>
/// Drives the HUD view: sets it up on enable, tears it down on disable, and passes on the coin,
/// money feedback and time-of-day updates that the money and time handlers send.
/// </summary>
public class HUDController : ControllerBase
{
    [Header("Dependencies")]
    [SerializeField]
    private HUDView hudView;

    public override void OnEnable()
    {
        ResolveView();
        if (hudView != null)
        {
            hudView.Initialize();
        }
    }

    public override void OnDisable()
    {
        if (hudView != null)
        {
            hudView.Disable();
        }
    }

    /// <summary>
    /// Orc coins have their own counter; every other amount goes to the main coin counter.
    /// </summary>
    public void UpdateCoin(string text, bool isOrc)
    {
        ResolveView();
        if (hudView == null)
        {
            return;
        }

        if (isOrc)
        {
            hudView.SetOrcCoins(text);
        }
        else
        {
            hudView.SetCoins(text);
        }
    }

    public void PlayMoneyFeedback(int amount, bool isOrc)
    {
        ResolveView();
        if (hudView != null)
        {
            hudView.PlayMoneyFeedback(amount, isOrc);
        }
    }

    public void UpdateIconDayOrNight(TimeOfDay timeOfDay)
    {
        ResolveView();
        if (hudView != null)
        {
            hudView.SetDayOrNight(timeOfDay);
        }
    }

    public void UpdateTime(string time)
    {
        ResolveView();
        if (hudView != null)
        {
            hudView.SetTime(time);
        }
    }

    /// <summary>
    /// A view left unset in the inspector is looked for on this object, then under it (inactive
    /// children included).
    /// </summary>
    private void ResolveView()
    {
        if (hudView != null)
        {
            return;
        }

        hudView = GetComponent<HUDView>();
        if (hudView == null)
        {
            hudView = GetComponentInChildren<HUDView>(true);
        }
    }
}
