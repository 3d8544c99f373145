using TMPro;
using UnityEngine;

/// <summary>
/// Points of interest on the open minimap. While active it runs a MinimapRaycastController each
/// frame, which turns the cursor or touch into a point in the minimap camera's world and tests it
/// against the interest layer. The MinimapLocationElementInteractable found there is shown: it is
/// activated, hovered in, and its name goes to the location label. It stays shown until another
/// location is found or DesactivateLocations runs. A press while the pointer is over the shown
/// location clicks it, which raises its button action.
/// </summary>
public class MinimapInterestHandler : MonoBehaviour
{
    [Header("Dependencies")]
    [SerializeField]
    private Camera minimapCamera;
    [Tooltip("Marker moved to the cursor in minimap space; one is created as a child when empty.")]
    [SerializeField]
    private Transform cursorMarker;
    [SerializeField]
    private GameObject locationInfoPanel;
    [SerializeField]
    private TextMeshProUGUI locationName;

    private MinimapRaycastController _raycastController;
    private MinimapLocationElementInteractable _currentLocation;
    private bool _locationFoundThisFrame;
    private bool _isActive;

    /// <summary>
    /// Called by MinimapUIController in its Awake. Without settings or a camera nothing is
    /// detected, but the other calls stay safe.
    /// </summary>
    public void Initialize(MinimapInterestSettingsSO settings)
    {
        // An unassigned camera is taken from the minimap camera controller of the scene.
        if (minimapCamera == null)
        {
            MinimapCameraController cameraController = FindObjectOfType<MinimapCameraController>(true);
            if (cameraController != null)
            {
                minimapCamera = cameraController.GetComponentInChildren<Camera>(true);
            }
        }

        if (settings == null || minimapCamera == null)
        {
            Debug.LogWarning($"{nameof(MinimapInterestHandler)} on {name} has no settings or no minimap camera; points of interest are not detected.", this);
            SetLocationInfo(null);
            return;
        }

        if (cursorMarker == null)
        {
            cursorMarker = new GameObject("MinimapCursor").transform;
            cursorMarker.SetParent(transform, false);
        }

        _raycastController = new MinimapRaycastController(minimapCamera, settings.interestLayerMask,
            settings.raycastLength, settings.offset, settings.offsetMobile, settings.offsetWebGL,
            settings.isTesting);
        _raycastController.SetTransform(cursorMarker);
        _raycastController.ElementInteractableFound += OnElementInteractableFound;

        SetLocationInfo(null);
        SetIsActive(_isActive);
    }

    /// <summary>
    /// Follows the map's open state: detection runs only while the map is open.
    /// </summary>
    public void SetIsActive(bool isActive)
    {
        _isActive = isActive;

        if (_raycastController == null)
            return;

        if (isActive)
            _raycastController.Initialize();
        else
            _raycastController.StopDetecting();
    }

    /// <summary>
    /// Hides the shown location, if any. Called when the map closes and when a dialogue or the
    /// missions panel opens.
    /// </summary>
    public void DesactivateLocations()
    {
        if (_currentLocation != null)
        {
            _currentLocation.OnPointerExit(null);
            _currentLocation.SetActive(false);
        }

        _currentLocation = null;
        SetLocationInfo(null);
    }

    private void Update()
    {
        if (!_isActive || _raycastController == null)
            return;

        _locationFoundThisFrame = false;
        _raycastController.RaycastCreator();

        bool pressed = Input.touchCount > 0 ? Input.GetTouch(0).phase == TouchPhase.Began : Input.GetMouseButtonDown(0);
        if (_locationFoundThisFrame && _currentLocation != null && pressed)
        {
            // A location without an action has nothing to raise on click.
            if (_currentLocation.ButtonAction != null)
            {
                _currentLocation.OnPointerClick(null);
            }
        }
    }

    private void OnElementInteractableFound()
    {
        Transform found = _raycastController.MinimapLocationClicked;
        MinimapLocationElementInteractable location = found != null
            ? found.GetComponentInParent<MinimapLocationElementInteractable>()
            : null;

        if (location == null)
            return;

        _locationFoundThisFrame = true;

        if (location == _currentLocation)
            return;

        DesactivateLocations();
        _currentLocation = location;
        _currentLocation.SetActive(true);
        _currentLocation.OnPointerEnter(null);
        SetLocationInfo(_currentLocation.name);
    }

    /// <summary>
    /// A null name hides the label and its panel.
    /// </summary>
    private void SetLocationInfo(string locationTitle)
    {
        bool show = !string.IsNullOrEmpty(locationTitle);

        if (locationInfoPanel != null)
        {
            locationInfoPanel.SetActive(show);
        }

        if (locationName != null)
        {
            locationName.text = show ? locationTitle : string.Empty;
        }
    }

    private void OnDestroy()
    {
        if (_raycastController != null)
        {
            _raycastController.ElementInteractableFound -= OnElementInteractableFound;
        }
    }
}
