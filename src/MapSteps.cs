using System;
using MoreMountains.Tools;

/// <summary>
/// Map tutorial, one step per indication id. Each id completes on one action of the map UI:
/// 5 and 23, the map button (pomiButton) clicked; 6 and 24, the missions panel opened
/// (UIEventTypes.OpenMissionsPanel); 7, a mission opened in that panel
/// (MinimapMissionUIView.OnMissionOpen). Hints shown inside the open map (6, 7, 24) dim the level
/// map and move the indication down, out of the map's way, until they hide. Ordered steps, so
/// Execute runs every frame and shows the indication only once.
/// </summary>
public class MapSteps : ITutorialStep, MMEventListener<UIEvent>
{
    private const int MapButtonStep = 5;
    private const int MissionsPanelStep = 6;
    private const int MissionOpenStep = 7;
    private const int MapButtonAgainStep = 23;
    private const int MissionsPanelAgainStep = 24;

    private OnBoardingView onBoardingView;
    private BaseElementInteractable pomiButton;
    private int id;
    private MinimapMissionUIView minimapMissionUIView;
    private Action onComplete;
    private bool isShowing;

    /// <summary>
    /// The controller is taken for the same signature as the other ordered steps; this step needs
    /// nothing from it.
    /// </summary>
    public MapSteps(OnBoardingView onBoardingView, BaseElementInteractable pomiButton, int id,
                    MinimapMissionUIView minimapMissionUIView, OnBoardingController controller, Action onComplete)
    {
        this.onBoardingView = onBoardingView;
        this.pomiButton = pomiButton;
        this.id = id;
        this.minimapMissionUIView = minimapMissionUIView;
        this.onComplete = onComplete;
    }

    public bool IsComplete { get; set; }
    public bool IsClosed { get; set; }

    private bool WaitsForMapButton => id == MapButtonStep || id == MapButtonAgainStep;
    private bool WaitsForMissionsPanel => id == MissionsPanelStep || id == MissionsPanelAgainStep;
    private bool WaitsForMissionOpen => id == MissionOpenStep;
    private bool IsInsideMap => !WaitsForMapButton;

    public void Execute()
    {
        if (IsComplete == false && IsClosed == false)
        {
            if (isShowing)
            {
                return;
            }

            isShowing = true;
            EnableIndication(true);
            StartListening();
        }
        else
        {
            Stop();
            // A close is a one-off request, so the step can be shown again if it is restarted.
            IsClosed = false;
        }
    }

    private void StartListening()
    {
        if (WaitsForMapButton && pomiButton != null)
        {
            pomiButton.OnButtonClicked += OnMapButtonClicked;
        }
        else if (WaitsForMissionsPanel)
        {
            EventRegister.MMEventStartListening<UIEvent>(this);
        }
        else if (WaitsForMissionOpen && minimapMissionUIView != null)
        {
            minimapMissionUIView.OnMissionOpen += OnMissionOpen;
        }
    }

    private void StopListening()
    {
        if (pomiButton != null)
        {
            pomiButton.OnButtonClicked -= OnMapButtonClicked;
        }

        EventRegister.MMEventStopListening<UIEvent>(this);

        if (minimapMissionUIView != null)
        {
            minimapMissionUIView.OnMissionOpen -= OnMissionOpen;
        }
    }

    private void OnMapButtonClicked(BaseElementInteractable sender)
    {
        Complete();
    }

    private void OnMissionOpen()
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

    private void Complete()
    {
        if (!isShowing)
        {
            return;
        }

        Stop();
        IsComplete = true;
        onComplete?.Invoke();
    }

    private void Stop()
    {
        StopListening();

        if (isShowing)
        {
            isShowing = false;
            EnableIndication(false);
        }
    }

    /// <summary>
    /// The background is moved before the indication tweens start, since DownBackground cancels
    /// the view's current tween.
    /// </summary>
    private void EnableIndication(bool value)
    {
        if (onBoardingView == null)
        {
            return;
        }

        onBoardingView.CancelLeanTweens();

        if (IsInsideMap)
        {
            onBoardingView.DownBackground(value);
            onBoardingView.ChangeMapColor(value);
        }

        if (value)
        {
            onBoardingView.SetIndication(id);
            onBoardingView.Initialize();
        }
        else
        {
            onBoardingView.EnableIndication(false);
        }
    }
}
