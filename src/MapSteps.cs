using System;
using MoreMountains.Tools;

/// <summary>
/// Map tutorial, one step per indication id. Each id completes on one action of the map UI:
/// 5 and 23, the map button (pomiButton) clicked; 6 and 24, the missions panel opened
/// (UIEventTypes.OpenMissionsPanel); 7, a mission opened in that panel
/// (MinimapMissionUIView.OnMissionOpen). Hints shown inside the open map (6, 7, 24) dim the level
/// map and move the indication down, out of the map's way, until they hide. Ordered steps.
/// </summary>
public class MapSteps : IndicationStep, MMEventListener<UIEvent>
{
    private const int MapButtonStep = 5;
    private const int MissionsPanelStep = 6;
    private const int MissionOpenStep = 7;
    private const int MapButtonAgainStep = 23;
    private const int MissionsPanelAgainStep = 24;

    private BaseElementInteractable pomiButton;
    private MinimapMissionUIView minimapMissionUIView;

    /// <summary>
    /// The controller is taken for the same signature as the other ordered steps; this step needs
    /// nothing from it.
    /// </summary>
    public MapSteps(OnBoardingView onBoardingView, BaseElementInteractable pomiButton, int id,
                    MinimapMissionUIView minimapMissionUIView, OnBoardingController controller, Action onComplete)
        : base(onBoardingView, id, onComplete)
    {
        this.pomiButton = pomiButton;
        this.minimapMissionUIView = minimapMissionUIView;
    }

    private bool WaitsForMapButton => id == MapButtonStep || id == MapButtonAgainStep;

    protected override void StartWatching()
    {
        if (WaitsForMapButton && pomiButton != null)
        {
            pomiButton.OnButtonClicked += OnMapButtonClicked;
        }
        else if (id == MissionsPanelStep || id == MissionsPanelAgainStep)
        {
            EventRegister.MMEventStartListening<UIEvent>(this);
        }
        else if (id == MissionOpenStep && minimapMissionUIView != null)
        {
            minimapMissionUIView.OnMissionOpen += Complete;
        }
    }

    protected override void StopWatching()
    {
        if (pomiButton != null)
        {
            pomiButton.OnButtonClicked -= OnMapButtonClicked;
        }

        EventRegister.MMEventStopListening<UIEvent>(this);

        if (minimapMissionUIView != null)
        {
            minimapMissionUIView.OnMissionOpen -= Complete;
        }
    }

    private void OnMapButtonClicked(BaseElementInteractable sender)
    {
        Complete();
    }

    public void OnMMEvent(UIEvent eventType)
    {
        if (eventType.EventType == UIEventTypes.OpenMissionsPanel)
        {
            Complete();
        }
    }

    /// <summary>
    /// The background is moved before the indication tweens start, since DownBackground cancels
    /// the view's current tween.
    /// </summary>
    protected override void EnableIndication(bool value)
    {
        if (onBoardingView != null && !WaitsForMapButton)
        {
            onBoardingView.DownBackground(value);
            onBoardingView.ChangeMapColor(value);
        }

        base.EnableIndication(value);
    }
}
