/*
 * Turns the pointer position over the minimap camera into a world point, moves a marker transform
 * there and casts a zero-length 2D ray to find what lies under it, raising
 * ElementInteractableFound on a hit. The constructor fixes the camera, mask, ray length and
 * per-platform offsets and selects PC. SetTransform and Initialize must both run before
 * RaycastCreator does anything, and StopDetecting switches it off again.
 */
using MoreMountains.Tools;
using UnityEngine;

[System.Serializable]
public class MinimapRaycastController
{
    public System.Action ElementInteractableFound;
    protected Camera _minimapCamera;
    protected Transform _mouseTransform;
    protected Vector2 _offset;
    protected Vector2 _offsetMobile;
    protected Vector2 _offsetWebGL;
    protected LayerMask _layerMask;
    protected PlatformSelection _platformSelected;
    protected float _raycastLength;
    protected bool _isActive;
    protected bool _isTesting;

    [MMReadOnly]
    [SerializeField]
    protected Transform _minimapLocationClicked;

    public Transform MinimapLocationClicked => _minimapLocationClicked;

    public MinimapRaycastController(Camera minimapCamera, LayerMask layerMask, float raycastLength,
                                    Vector2 offSet, Vector2 offSetMobile, Vector2 offSetWebGL,
                                     bool isTesting)
    {
        _minimapCamera = minimapCamera;
        _layerMask = layerMask;
        _raycastLength = raycastLength;
        _offset = offSet;
        _offsetMobile = offSetMobile;
        _offsetWebGL = offSetWebGL;
        _isTesting = isTesting;
        // PC is the starting platform; only subclasses can change it, through PlatformSelected.
        PlatformSelected(PlatformSelection.PC);
    }

    public void SetTransform(Transform transformMouse)
    {
        _mouseTransform = transformMouse;

        if (_mouseTransform == null)
            return;

        // The marker is visible only in testing mode, though RaycastCreator still moves it.
        _mouseTransform.gameObject.SetActive(_isTesting);
    }

    public void Initialize()
    {
        _isActive = true;
    }

    public void RaycastCreator()
    {
        if (!_isActive)
            return;

        if (_mouseTransform == null)
            return;

        // Orthographic size is half the view height in world units, so the mapping below assumes
        // an orthographic minimap camera.
        float cameraSize = _minimapCamera.orthographicSize;
        float aspect = _minimapCamera.aspect;
        Vector3 cursorPosition = Vector3.zero;

        // Touch is read only on Mobile; on Mobile with no touch the position stays at the screen
        // origin.
        if (Input.touchCount > 0 && _platformSelected == PlatformSelection.Mobile)
        {
            cursorPosition = Input.GetTouch(0).position;
        }
        else if (_platformSelected != PlatformSelection.Mobile)
        {
            cursorPosition = Input.mousePosition;
        }

        Vector3 viewportPoint = _minimapCamera.ScreenToViewportPoint(cursorPosition);
        // Maps the viewport to an offset from the camera centre. For example, viewport x 0.75 with
        // size 5 and aspect 2 gives (0.25)*2*5*2 = 5.
        Vector3 customPosition = new Vector3((viewportPoint.x - 0.5f) * 2f * cameraSize * aspect,
                                         (viewportPoint.y - 0.5f) * 2f * cameraSize,
                                         0);
        customPosition += _minimapCamera.transform.position; //Asegúrate de sumar la posición de la cámara

        // Each platform subtracts its own offset, and the result always has z set to 0.
        switch (_platformSelected)
        {
            case PlatformSelection.Mobile:
                customPosition = new Vector3(customPosition.x - _offsetMobile.x, customPosition.y - _offsetMobile.y, 0);
                break;

            case PlatformSelection.PC:
                customPosition = new Vector3(customPosition.x - _offset.x, customPosition.y - _offset.y, 0);
                break;

            case PlatformSelection.WebGL:
                customPosition = new Vector3(customPosition.x - _offsetWebGL.x, customPosition.y - _offsetWebGL.y, 0);
                break;
        }

        _mouseTransform.position = customPosition;

        // A zero direction tests only the point itself, so any collider on the mask that covers it
        // counts as a hit.
        var hit = Physics2D.Raycast(customPosition, Vector2.zero, _raycastLength, _layerMask);

        if (hit.collider != null)
        {
            _minimapLocationClicked = hit.collider.transform;
            ElementInteractableFoundMethod();
        }
    }

    public void StopDetecting()
    {
        _isActive = false;
    }

    protected void PlatformSelected(PlatformSelection platform)
    {
        _platformSelected = platform;
    }

    protected void ElementInteractableFoundMethod()
    {
        ElementInteractableFound?.Invoke();
    }
}
