/*
 * Aims a spotlight overlay at a UI element or a world transform; because of ExecuteAlways it also
 * runs in edit mode. Refresh finds an overlay if none is assigned, activates it and calls the
 * ShowHole overload that matches the target mode. It runs on enable, on every LateUpdate while
 * following, on inspector changes when previewing, and from a context menu. Disabling can
 * deactivate the overlay and clear its hole.
 */
using UnityEngine;

[ExecuteAlways]
public class TutorialSpotlightStep : MonoBehaviour
{
    private enum TargetMode
    {
        None,
        RectTransform,
        WorldTransform
    }

    [SerializeField]
    private TutorialSpotlightOverlay overlay;

    [SerializeField]
    private TargetMode targetMode = TargetMode.RectTransform;

    [SerializeField]
    private RectTransform rectTarget;

    [SerializeField]
    private Transform worldTarget;

    [SerializeField]
    private Camera worldCamera;

    [SerializeField]
    private Vector2 worldTargetScreenSize = new Vector2(160f, 160f);

    [SerializeField]
    private float padding = 24f;

    [SerializeField]
    private bool followTarget = true;

    [SerializeField]
    private bool previewInEditMode = true;

    [SerializeField]
    private bool hideOverlayWhenDisabled = true;

    private void OnEnable()
    {
        Refresh();
    }

    private void LateUpdate()
    {
        // In edit mode nothing updates unless preview is on; Refresh checks the same condition
        // again itself.
        if (!Application.isPlaying && !previewInEditMode)
            return;

        if (followTarget)
            Refresh();
    }

    private void OnDisable()
    {
        if (hideOverlayWhenDisabled && overlay != null)
        {
            overlay.gameObject.SetActive(false);
            overlay.HideHole();
        }
    }

    private void OnValidate()
    {
        if (!Application.isPlaying && previewInEditMode && isActiveAndEnabled)
            Refresh();
    }

    [ContextMenu("Preview Spotlight")]
    private void PreviewSpotlight()
    {
        Refresh();
    }

    [ContextMenu("Clear Spotlight Preview")]
    private void ClearSpotlightPreview()
    {
        // Passing true also finds an inactive overlay, which matters because OnDisable and the
        // clear command deactivate it.
        if (overlay == null)
            overlay = FindObjectOfType<TutorialSpotlightOverlay>(true);

        if (overlay == null)
            return;

        overlay.HideHole();
        overlay.gameObject.SetActive(false);
    }

    public void Refresh()
    {
        if (!Application.isPlaying && !previewInEditMode)
            return;

        if (overlay == null)
            overlay = FindObjectOfType<TutorialSpotlightOverlay>(true);

        if (overlay == null)
            return;

        overlay.gameObject.SetActive(true);

        switch (targetMode)
        {
            case TargetMode.RectTransform:
                // A null rectTarget makes ShowHole hide the hole instead of failing.
                overlay.ShowHole(rectTarget, padding);
                break;
            case TargetMode.WorldTransform:
                if (worldTarget != null)
                    overlay.ShowHole(worldTarget.position, worldCamera, worldTargetScreenSize, padding);
                else
                    overlay.HideHole();
                break;
            default:
                overlay.HideHole();
                break;
        }
    }
}
