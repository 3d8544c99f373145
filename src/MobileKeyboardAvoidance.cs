/*
 * Registers input fields against a UI root whose anchored position is recorded at registration,
 * and every LateUpdate eases each registered root back toward that position. It also holds the
 * steps for lifting a root above the on-screen keyboard: finding the focused visible field,
 * estimating the keyboard's top edge, measuring screen-space bottoms and converting a screen shift
 * into anchored units. Each field gets its own entry, so a root registered with several fields
 * appears once per field.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class MobileKeyboardAvoidance : MonoBehaviour
{
    /// <summary>
    /// Screen-pixel gap kept between the keyboard's top edge and the bottom of the field or root.
    /// </summary>
    [SerializeField] private float padding = 24f;
    /// <summary>
    /// Fraction of the screen height used as the keyboard top when no keyboard area is reported, in
    /// portrait only.
    /// </summary>
    [SerializeField] private float fallbackKeyboardHeightRatio = 0.55f;
    /// <summary>
    /// Upper limit, in screen pixels, on how far a root is lifted.
    /// </summary>
    [SerializeField] private float maxShift = 760f;
    [SerializeField] private float smoothSpeed = 20f;

    private readonly List<Entry> entries = new List<Entry>();
    /// <summary>
    /// Reused buffer so the visibility check does not allocate a list on each call.
    /// </summary>
    private readonly List<CanvasGroup> canvasGroups = new List<CanvasGroup>();

    public void Register(RectTransform root, params TMP_InputField[] inputFields)
    {
        if (root == null || inputFields == null)
        {
            return;
        }

        for (int i = 0; i < inputFields.Length; i++)
        {
            TMP_InputField inputField = inputFields[i];
            if (inputField == null)
            {
                continue;
            }

            // The original position is the root's position at this call, so registration should
            // happen while the root is at rest.
            entries.Add(new Entry
            {
                Root = root,
                InputField = inputField,
                OriginalPosition = root.anchoredPosition,
                HasOriginalPosition = true
            });
        }
    }

    public void RegisterCommonRoot(params TMP_InputField[] inputFields)
    {
        // A null root results when no field is non-null, and Register then ignores the call.
        RectTransform root = FindCommonRoot(inputFields);
        Register(root, inputFields);
    }

    private void LateUpdate()
    {
        RestoreAll();
    }
    private Entry GetActiveEntry()
    {
        // A field counts as active when it is focused or is the event system's selection; hidden
        // or non-interactable fields are skipped, and the first match in registration order wins.
        GameObject currentSelected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;

        for (int i = 0; i < entries.Count; i++)
        {
            Entry entry = entries[i];
            if (entry == null || entry.InputField == null || !IsInputVisibleAndInteractable(entry.InputField))
            {
                continue;
            }

            if (entry.InputField.isFocused ||
                (currentSelected != null && currentSelected == entry.InputField.gameObject))
            {
                return entry;
            }
        }

        return null;
    }

    private void MoveRootForKeyboard(Entry entry, float keyboardTop)
    {
        if (entry.Root == null || entry.InputField == null)
        {
            return;
        }

        // Fills in an original position only for entries that lack one; entries made by Register
        // already have it.
        EnsureOriginalPosition(entry);

        RectTransform inputRect = entry.InputField.transform as RectTransform;
        if (inputRect == null)
        {
            return;
        }

        Canvas canvas = entry.Root.GetComponentInParent<Canvas>();
        // Overlay canvases need a null camera for RectTransformUtility, while other render modes
        // use the canvas's world camera.
        Camera cameraToUse = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay
            ? canvas.worldCamera
            : null;

        float inputScreenBottom = GetScreenBottom(inputRect, cameraToUse);
        float rootScreenBottom = GetScreenBottom(entry.Root, cameraToUse);

        // Screen y grows upward. For example, a keyboard top of 600 with padding 24 and an input
        // bottom of 500 needs 124, a root bottom of 300 needs 324, and the larger value of 324,
        // capped at maxShift, is used so both clear the keyboard.
        float requiredForInput = Mathf.Max(0f, (keyboardTop + padding) - inputScreenBottom);
        float requiredForRoot = Mathf.Max(0f, (keyboardTop + padding) - rootScreenBottom);
        float safetyShift = Mathf.Min(Mathf.Max(requiredForInput, requiredForRoot), maxShift);

        // The target is offset from the recorded original rather than from the current position,
        // so repeated frames do not stack the shift.
        Vector2 targetPosition = entry.OriginalPosition + GetAnchoredDelta(entry.Root, cameraToUse, safetyShift);
        entry.Root.anchoredPosition = Vector2.Lerp(
            entry.Root.anchoredPosition,
            targetPosition,
            Time.unscaledDeltaTime * smoothSpeed);
    }

    private bool TryGetKeyboardTop(out float keyboardTop)
    {
        // A reported area with zero height means no keyboard area is known; otherwise the top edge
        // is y plus height.
        Rect keyboardArea = TouchScreenKeyboard.area;
        if (keyboardArea.height > 0f)
        {
            keyboardTop = keyboardArea.y + keyboardArea.height;
            return true;
        }

        if (!ShouldUseFallbackKeyboardHeight())
        {
            keyboardTop = 0f;
            return false;
        }

        // For example, a screen 1920 pixels tall gives a keyboard top of 1056 with the default
        // ratio.
        keyboardTop = Screen.height * fallbackKeyboardHeightRatio;
        return true;
    }

    private static bool ShouldUseFallbackKeyboardHeight()
    {
        // Square screens count as portrait.
        return Screen.height >= Screen.width;
    }

    private bool IsInputVisibleAndInteractable(TMP_InputField inputField)
    {
        if (inputField == null || !inputField.gameObject.activeInHierarchy || !inputField.interactable)
        {
            return false;
        }

        canvasGroups.Clear();
        // Groups are walked from the field outward, including inactive ones. A near-zero alpha or
        // a non-interactable group hides the field, and a group that ignores parent groups ends
        // the walk because outer groups no longer apply.
        inputField.GetComponentsInParent(true, canvasGroups);

        for (int i = 0; i < canvasGroups.Count; i++)
        {
            CanvasGroup group = canvasGroups[i];
            if (group == null)
            {
                continue;
            }

            if (group.alpha <= 0.001f || !group.interactable)
            {
                canvasGroups.Clear();
                return false;
            }

            if (group.ignoreParentGroups)
            {
                break;
            }
        }

        canvasGroups.Clear();
        return true;
    }

    private static float GetScreenBottom(RectTransform rectTransform, Camera camera)
    {
        Vector3[] corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);

        // The lowest y among the four projected corners is used, which still holds for rotated or
        // scaled rects.
        float screenBottom = float.MaxValue;

        for (int i = 0; i < corners.Length; i++)
        {
            Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(camera, corners[i]);
            screenBottom = Mathf.Min(screenBottom, screenPoint.y);
        }

        return screenBottom;
    }

    private static Vector2 GetAnchoredDelta(RectTransform root, Camera camera, float screenShift)
    {
        RectTransform parent = root.parent as RectTransform;
        // Without a RectTransform parent or a positive shift, the root does not move.
        if (parent == null || screenShift <= 0f)
        {
            return Vector2.zero;
        }

        // The screen centre and a point shiftedup by the shift are projected into the parent's
        // local space; their difference is the anchored delta and reflects canvas scaling, so 324
        // pixels on a canvas scaled by 2 gives 162 units.
        Vector2 screenAnchor = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
        Vector2 currentLocal;
        Vector2 shiftedLocal;

        RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, screenAnchor, camera, out currentLocal);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            parent,
            screenAnchor + Vector2.up * screenShift,
            camera,
            out shiftedLocal);

        return shiftedLocal - currentLocal;
    }

    private void RestoreExcept(RectTransform activeRoot)
    {
        for (int i = 0; i < entries.Count; i++)
        {
            Entry entry = entries[i];
            // Eases every other root back while leaving the active root where it is.
            if (entry == null || entry.Root == null || entry.Root == activeRoot)
            {
                continue;
            }

            Restore(entry);
        }
    }

    private void RestoreAll()
    {
        for (int i = 0; i < entries.Count; i++)
        {
            Restore(entries[i]);
        }
    }

    private void Restore(Entry entry)
    {
        // Entries without a root or a recorded position are left as they are.
        if (entry == null || entry.Root == null || !entry.HasOriginalPosition)
        {
            return;
        }

        // Lerp clamps its factor at 1; at 60 fps with a speed of 20, each frame covers about a
        // third of the remaining distance.
        entry.Root.anchoredPosition = Vector2.Lerp(
            entry.Root.anchoredPosition,
            entry.OriginalPosition,
            Time.unscaledDeltaTime * smoothSpeed);
    }

    private static void EnsureOriginalPosition(Entry entry)
    {
        if (entry.HasOriginalPosition || entry.Root == null)
        {
            return;
        }

        entry.OriginalPosition = entry.Root.anchoredPosition;
        entry.HasOriginalPosition = true;
    }

    private static RectTransform FindCommonRoot(TMP_InputField[] inputFields)
    {
        TMP_InputField firstInput = GetFirstInputField(inputFields);
        if (firstInput == null)
        {
            return null;
        }

        // Climbs from the first field's parent to the nearest RectTransform holding every non-null
        // field, and falls back to the first field's own RectTransform if none is found.
        Transform candidate = firstInput.transform.parent;
        while (candidate != null)
        {
            RectTransform rect = candidate as RectTransform;
            if (rect != null && ContainsAll(candidate, inputFields))
            {
                return rect;
            }

            candidate = candidate.parent;
        }

        return firstInput.transform as RectTransform;
    }

    private static TMP_InputField GetFirstInputField(TMP_InputField[] inputFields)
    {
        if (inputFields == null)
        {
            return null;
        }

        for (int i = 0; i < inputFields.Length; i++)
        {
            if (inputFields[i] != null)
            {
                return inputFields[i];
            }
        }

        return null;
    }

    private static bool ContainsAll(Transform root, TMP_InputField[] inputFields)
    {
        // Null fields are ignored and cannot make the check fail.
        for (int i = 0; i < inputFields.Length; i++)
        {
            TMP_InputField input = inputFields[i];
            if (input != null && !input.transform.IsChildOf(root))
            {
                return false;
            }
        }

        return true;
    }

    private sealed class Entry
    {
        public RectTransform Root;
        public TMP_InputField InputField;
        public Vector2 OriginalPosition;
        public bool HasOriginalPosition;
    }
}
