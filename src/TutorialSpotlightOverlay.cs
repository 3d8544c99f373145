/*
 * Draws a colored overlay over its whole rect, optionally leaving one rectangular hole as a
 * spotlight. Each ShowHole overload maps a target into the overlay's local space, pads it and
 * passes it to SetHoleLocalRect. That method marks the vertices dirty, so OnPopulateMesh rebuilds
 * the mesh as up to four quads around the clipped hole. Raycast lets pointer input pass only
 * inside the hole, and only when pass-through is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasRenderer))]
public class TutorialSpotlightOverlay : MaskableGraphic
{
    [SerializeField]
    private bool showHole;

    [SerializeField]
    private Rect holeLocalRect;

    [SerializeField]
    private bool allowRaycastsThroughHole = true;

    public bool HasHole
    {
        get
        {
            return showHole;
        }
    }

    public Rect HoleLocalRect
    {
        get
        {
            return holeLocalRect;
        }
    }

    public void ShowHole(RectTransform target, float padding = 20f)
    {
        if (target == null)
        {
            HideHole();
            return;
        }

        Vector3[] worldCorners = new Vector3[4];
        Vector2[] localCorners = new Vector2[4];
        target.GetWorldCorners(worldCorners);

        // Each canvas uses its own camera: the target's camera for world to screen, and the
        // overlay's camera for screen to local.
        Camera targetCamera = GetCanvasCamera(target.GetComponentInParent<Canvas>());
        Camera overlayCamera = GetCanvasCamera(canvas);

        // Routing through screen space lets the target sit on a different canvas or camera than
        // the overlay.
        for (int i = 0; i < worldCorners.Length; i++)
        {
            Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(targetCamera, worldCorners[i]);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, screenPoint, overlayCamera, out localCorners[i]);
        }

        // The bounding box of the four mapped corners grows by padding on each side; a 100x40
        // target with padding 20 gives a 140x80 hole.
        Rect localRect = RectFromPoints(localCorners);
        localRect.xMin -= padding;
        localRect.yMin -= padding;
        localRect.xMax += padding;
        localRect.yMax += padding;
        SetHoleLocalRect(localRect);
    }

    public void ShowHole(Vector3 worldPosition, Camera worldCamera, Vector2 screenSize, float padding = 20f)
    {
        // If no camera is given, Camera.main is used; with no camera at all the hole is hidden.
        Camera cameraToUse = worldCamera != null ? worldCamera : Camera.main;
        if (cameraToUse == null)
        {
            HideHole();
            return;
        }

        Vector2 center = RectTransformUtility.WorldToScreenPoint(cameraToUse, worldPosition);
        // screenSize is in pixels and centered on the projected point: 160x160 at (500,300) spans
        // (420,220) to (580,380) before mapping to local space.
        Vector2 halfSize = screenSize * 0.5f;
        Vector2 min;
        Vector2 max;
        Camera overlayCamera = GetCanvasCamera(canvas);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, center - halfSize, overlayCamera, out min);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, center + halfSize, overlayCamera, out max);

        // Taking min and max keeps the rect valid whichever mapped corner ends up smaller.
        Rect localRect = Rect.MinMaxRect(
            Mathf.Min(min.x, max.x) - padding,
            Mathf.Min(min.y, max.y) - padding,
            Mathf.Max(min.x, max.x) + padding,
            Mathf.Max(min.y, max.y) + padding);
        SetHoleLocalRect(localRect);
    }

    public void SetHoleLocalRect(Rect rect)
    {
        holeLocalRect = rect;
        showHole = true;
        SetVerticesDirty();
    }

    public void HideHole()
    {
        showHole = false;
        SetVerticesDirty();
    }

    public override bool Raycast(Vector2 screenPoint, Camera eventCamera)
    {
        if (!base.Raycast(screenPoint, eventCamera))
            return false;

        // With no hole, or with pass-through turned off, the whole graphic blocks input.
        if (!allowRaycastsThroughHole || !showHole)
            return true;

        Vector2 localPoint;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, screenPoint, eventCamera, out localPoint);
        // Returning false inside the hole lets the click reach whatever lies beneath the overlay.
        return !holeLocalRect.Contains(localPoint);
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();

        Rect fullRect = rectTransform.rect;
        if (!showHole)
        {
            AddQuad(vh, fullRect);
            return;
        }

        // A hole lying fully outside the overlay clips to zero width or height, so the plain full
        // quad is drawn instead.
        Rect hole = ClipRect(holeLocalRect, fullRect);
        if (hole.width <= 0f || hole.height <= 0f)
        {
            AddQuad(vh, fullRect);
            return;
        }

        // The top and bottom bands span the full width, while the left and right bands cover only
        // the hole's height, so no area is drawn twice.
        AddQuad(vh, Rect.MinMaxRect(fullRect.xMin, hole.yMax, fullRect.xMax, fullRect.yMax));
        AddQuad(vh, Rect.MinMaxRect(fullRect.xMin, fullRect.yMin, fullRect.xMax, hole.yMin));
        AddQuad(vh, Rect.MinMaxRect(fullRect.xMin, hole.yMin, hole.xMin, hole.yMax));
        AddQuad(vh, Rect.MinMaxRect(hole.xMax, hole.yMin, fullRect.xMax, hole.yMax));
    }

    private static Rect RectFromPoints(Vector2[] points)
    {
        float minX = points[0].x;
        float maxX = points[0].x;
        float minY = points[0].y;
        float maxY = points[0].y;

        for (int i = 1; i < points.Length; i++)
        {
            minX = Mathf.Min(minX, points[i].x);
            maxX = Mathf.Max(maxX, points[i].x);
            minY = Mathf.Min(minY, points[i].y);
            maxY = Mathf.Max(maxY, points[i].y);
        }

        return Rect.MinMaxRect(minX, minY, maxX, maxY);
    }

    private static Rect ClipRect(Rect rect, Rect bounds)
    {
        // Each edge is clamped separately, so a hole partly off the overlay keeps only its inside
        // part.
        float xMin = Mathf.Clamp(rect.xMin, bounds.xMin, bounds.xMax);
        float yMin = Mathf.Clamp(rect.yMin, bounds.yMin, bounds.yMax);
        float xMax = Mathf.Clamp(rect.xMax, bounds.xMin, bounds.xMax);
        float yMax = Mathf.Clamp(rect.yMax, bounds.yMin, bounds.yMax);
        return Rect.MinMaxRect(xMin, yMin, xMax, yMax);
    }

    private static Camera GetCanvasCamera(Canvas canvasToCheck)
    {
        // Screen-space-overlay canvases, and a missing canvas, use a null camera in
        // RectTransformUtility calls.
        if (canvasToCheck == null || canvasToCheck.renderMode == RenderMode.ScreenSpaceOverlay)
            return null;

        return canvasToCheck.worldCamera;
    }

    private void AddQuad(VertexHelper vh, Rect rect)
    {
        // Empty bands are skipped, for example when the hole touches an overlay edge.
        if (rect.width <= 0f || rect.height <= 0f)
            return;

        int startIndex = vh.currentVertCount;
        Vector3 bottomLeft = new Vector3(rect.xMin, rect.yMin);
        Vector3 topLeft = new Vector3(rect.xMin, rect.yMax);
        Vector3 topRight = new Vector3(rect.xMax, rect.yMax);
        Vector3 bottomRight = new Vector3(rect.xMax, rect.yMin);
        Color32 vertexColor = color;

        vh.AddVert(bottomLeft, vertexColor, Vector2.zero);
        vh.AddVert(topLeft, vertexColor, Vector2.up);
        vh.AddVert(topRight, vertexColor, Vector2.one);
        vh.AddVert(bottomRight, vertexColor, Vector2.right);

        // Vertices run bottom-left, top-left, top-right, bottom-right, so these two triangles
        // cover the quad.
        vh.AddTriangle(startIndex, startIndex + 1, startIndex + 2);
        vh.AddTriangle(startIndex, startIndex + 2, startIndex + 3);
    }
}
