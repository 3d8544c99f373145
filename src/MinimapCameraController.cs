using UnityEngine;

/// <summary>
/// Drives the camera that renders the minimap. While the map is open it zooms in steps with the
/// settings' zoom keys, between minCameraZoom and maxCameraZoom (orthographic size), and pans with
/// the arrow or WASD keys within limitX/limitY of the map centre (where the camera stood when
/// Initialize ran).
/// </summary>
public class MinimapCameraController : MonoBehaviour
{
    [Header("Dependencies")]
    [SerializeField]
    private Camera minimapCamera;

    private MinimapSettingsSO _settings;
    private Vector3 _mapCentre;
    private bool _isActive;

    /// <summary>
    /// Takes the zoom and pan settings, clamps the current size into the zoom range and leaves the
    /// camera switched off until the map opens.
    /// </summary>
    public void Initialize(MinimapSettingsSO settings)
    {
        _settings = settings;
        ResolveCamera();

        if (minimapCamera == null)
        {
            Debug.LogWarning($"{nameof(MinimapCameraController)} on {name} has no camera.", this);
            return;
        }

        _mapCentre = minimapCamera.transform.position;
        minimapCamera.orthographicSize = ClampZoom(minimapCamera.orthographicSize);
        MinimapCameraInactive();
    }

    /// <summary>
    /// Centres the camera on the player's icon on the map, kept inside the pan limits. The camera
    /// keeps its own depth.
    /// </summary>
    public void SetPlayer(Transform player)
    {
        if (player == null || minimapCamera == null)
            return;

        Vector3 position = player.position;
        position.z = minimapCamera.transform.position.z;
        minimapCamera.transform.position = ClampPosition(position);
    }

    public void MinimapCameraActive()
    {
        SetCameraActive(true);
    }

    public void MinimapCameraInactive()
    {
        SetCameraActive(false);
    }

    private void SetCameraActive(bool isActive)
    {
        ResolveCamera();
        _isActive = isActive;

        if (minimapCamera != null)
        {
            minimapCamera.enabled = isActive;
        }
    }

    /// <summary>
    /// Unscaled time, so the map still moves while the game is paused.
    /// </summary>
    private void Update()
    {
        if (!_isActive || _settings == null || minimapCamera == null)
            return;

        if (Input.GetKeyDown(_settings.minimapZoomIn))
        {
            Zoom(-_settings.cameraStepZoom);
        }

        if (Input.GetKeyDown(_settings.minimapZoomOut))
        {
            Zoom(_settings.cameraStepZoom);
        }

        Vector3 direction = Vector3.zero;
        if (Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.W))
            direction.y += 1f;
        if (Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.S))
            direction.y -= 1f;
        if (Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.D))
            direction.x += 1f;
        if (Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.A))
            direction.x -= 1f;

        Vector3 displacement = direction.normalized * _settings.movementSpeed * Time.unscaledDeltaTime;
        if (displacement != Vector3.zero)
        {
            minimapCamera.transform.position = ClampPosition(minimapCamera.transform.position + displacement);
        }
    }

    /// <summary>
    /// A smaller orthographic size shows less of the map, so zooming in subtracts the step.
    /// </summary>
    private void Zoom(float amount)
    {
        minimapCamera.orthographicSize = ClampZoom(minimapCamera.orthographicSize + amount);
    }

    private float ClampZoom(float size)
    {
        if (_settings == null)
            return size;

        float min = Mathf.Min(_settings.minCameraZoom, _settings.maxCameraZoom);
        float max = Mathf.Max(_settings.minCameraZoom, _settings.maxCameraZoom);
        return Mathf.Clamp(size, min, max);
    }

    private Vector3 ClampPosition(Vector3 position)
    {
        if (_settings == null)
            return position;

        float limitX = Mathf.Abs(_settings.limitX);
        float limitY = Mathf.Abs(_settings.limitY);
        position.x = Mathf.Clamp(position.x, _mapCentre.x - limitX, _mapCentre.x + limitX);
        position.y = Mathf.Clamp(position.y, _mapCentre.y - limitY, _mapCentre.y + limitY);
        return position;
    }

    /// <summary>
    /// An unassigned camera is looked for on this object, then on its children, inactive ones
    /// included.
    /// </summary>
    private void ResolveCamera()
    {
        if (minimapCamera != null)
            return;

        minimapCamera = GetComponent<Camera>();

        if (minimapCamera == null)
        {
            minimapCamera = GetComponentInChildren<Camera>(true);
        }
    }
}
