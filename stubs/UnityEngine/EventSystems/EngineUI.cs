// Stand-in for the Unity engine's input module (Unity UI): the engine's entry points for pointer and keyboard input on
// the UI, for the host and tests (src/ never calls them). A tap is sent as the input module sends it: pointer down
// (which selects a Selectable), then click on the object that handles it; CanvasGroups that do not block
// raycasts let the tap through, and non-interactable ones make Selectables ignore it.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static partial class Engine
    {
        private static readonly List<GameObject> s_hovered = new List<GameObject>();

        /// <summary>
        /// Taps the object, as a tap on its centre would if it were on top: OnPointerDown and OnPointerClick go to the object or
        /// the nearest parent that handles them. False (nothing sent) when the object is inactive or a CanvasGroup
        /// above it does not block raycasts; otherwise true if a click handler got the click.
        /// </summary>
        public static bool Click(GameObject target)
        {
            if (target == null || !target.activeInHierarchy || !CanvasGroup.AllowsRaycasts(target))
            {
                return false;
            }
            return Tap(target, ScreenCentre(target));
        }

        /// <summary>
        /// Taps the screen point: the topmost raycast-target graphic under it (on a canvas with a GraphicRaycaster,
        /// by sorting order and then hierarchy order, each graphic's Raycast deciding) gets the tap. Returns the
        /// object hit, or null.
        /// </summary>
        public static GameObject ClickAt(Vector2 screenPosition)
        {
            Graphic best = null;
            int bestOrder = int.MinValue;
            List<int> bestPath = null;
            foreach (var graphic in Object.FindObjectsOfType<Graphic>())
            {
                if (!graphic.raycastTarget || !graphic.isActiveAndEnabled)
                {
                    continue;
                }
                var canvas = graphic.canvas;
                if (canvas == null)
                {
                    continue;
                }
                var raycaster = canvas.GetComponent<GraphicRaycaster>();
                if (raycaster == null || !raycaster.isActiveAndEnabled)
                {
                    continue;
                }
                Camera eventCamera = canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
                var rect = graphic.rectTransform;
                if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, screenPosition, eventCamera, out var local) || !rect.rect.Contains(local))
                {
                    continue;
                }
                if (!graphic.Raycast(screenPosition, eventCamera))
                {
                    continue;
                }
                int order = canvas.renderOrder;
                var path = HierarchyPath(graphic.transform);
                if (best == null || order > bestOrder || (order == bestOrder && ComparePaths(path, bestPath) > 0))
                {
                    best = graphic;
                    bestOrder = order;
                    bestPath = path;
                }
            }
            if (best == null)
            {
                return null;
            }
            Tap(best.gameObject, screenPosition);
            return best.gameObject;
        }

        /// <summary>
        /// The pointer moves onto the object: OnPointerEnter goes to it and its parents that were not hovered yet,
        /// OnPointerExit to the hovered objects it left. False when inactive or not reachable by raycasts.
        /// </summary>
        public static bool PointerEnter(GameObject target)
        {
            s_hovered.RemoveAll(g => g == null);
            if (target == null || !target.activeInHierarchy || !CanvasGroup.AllowsRaycasts(target))
            {
                return false;
            }
            var data = new PointerEventData { position = ScreenCentre(target) };
            var chain = Chain(target);
            foreach (var left in s_hovered.Where(g => !chain.Contains(g)).ToList())
            {
                ExecuteEvents.Execute<IPointerExitHandler>(left, data, (h, d) => h.OnPointerExit((PointerEventData)d));
                s_hovered.Remove(left);
            }
            foreach (var entered in chain.Where(g => !s_hovered.Contains(g)).ToList())
            {
                ExecuteEvents.Execute<IPointerEnterHandler>(entered, data, (h, d) => h.OnPointerEnter((PointerEventData)d));
                s_hovered.Add(entered);
            }
            return true;
        }

        /// <summary>The pointer leaves the object (to nothing): OnPointerExit goes to it and its parents.</summary>
        public static bool PointerExit(GameObject target)
        {
            s_hovered.RemoveAll(g => g == null);
            if (target == null)
            {
                return false;
            }
            var data = new PointerEventData { position = ScreenCentre(target) };
            foreach (var left in Chain(target))
            {
                ExecuteEvents.Execute<IPointerExitHandler>(left, data, (h, d) => h.OnPointerExit((PointerEventData)d));
                s_hovered.Remove(left);
            }
            return true;
        }

        /// <summary>
        /// Types into the field as a user would: the field takes the focus, its text is cleared, then each printable
        /// character is added (onValueChanged is raised for each change). False when the field cannot take input.
        /// </summary>
        public static bool TypeText(TMP_InputField field, string text)
        {
            if (field == null || !field.IsActive() || !field.IsInteractable() || !CanvasGroup.AllowsRaycasts(field.gameObject))
            {
                return false;
            }
            if (!field.isFocused)
            {
                field.ActivateInputField();
            }
            if (!field.isFocused)
            {
                return false;
            }
            field.text = string.Empty;
            foreach (char c in text ?? string.Empty)
            {
                if (!char.IsControl(c))
                {
                    field.text = field.text + c;
                }
            }
            return true;
        }

        /// <summary>Builds the graphic's mesh now (its OnPopulateMesh) and returns the vertex positions and triangle indices.</summary>
        public static (Vector3[] positions, int[] indices) BuildMesh(Graphic graphic)
        {
            var vh = graphic.Rebuild();
            return (vh.positions.ToArray(), vh.indices.ToArray());
        }

        private static bool Tap(GameObject target, Vector2 position)
        {
            var eventSystem = EventSystem.current;
            var data = new PointerEventData { position = position };

            // A press on something that cannot be selected clears the selection.
            var selectHandler = ExecuteEvents.GetEventHandler<ISelectHandler>(target);
            if (eventSystem != null && selectHandler != eventSystem.currentSelectedGameObject)
            {
                eventSystem.SetSelectedGameObject(null);
            }

            // The press goes to the nearest object that handles presses; the click counts only when it lands on
            // that same object (or when nothing handles presses).
            var pressed = ExecuteEvents.GetEventHandler<IPointerDownHandler>(target);
            if (pressed != null)
            {
                ExecuteEvents.Execute<IPointerDownHandler>(pressed, data, (h, d) => h.OnPointerDown((PointerEventData)d));
            }
            var clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            if (clickHandler == null || (pressed != null && clickHandler != pressed))
            {
                return false;
            }
            return ExecuteEvents.Execute<IPointerClickHandler>(clickHandler, data, (h, d) => h.OnPointerClick((PointerEventData)d));
        }

        /// <summary>Where the object's centre shows on the screen (through its canvas camera, if any).</summary>
        private static Vector2 ScreenCentre(GameObject target)
        {
            Vector3 world = target.transform.position;
            if (target.transform is RectTransform rect)
            {
                world = rect.TransformPoint(rect.rect.center);
            }
            Camera camera = null;
            var canvas = target.GetComponentInParent<Canvas>();
            if (canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay)
            {
                camera = canvas.worldCamera;
            }
            return RectTransformUtility.WorldToScreenPoint(camera, world);
        }

        private static List<GameObject> Chain(GameObject target)
        {
            var chain = new List<GameObject>();
            for (var t = target.transform; t != null; t = t.parent)
            {
                chain.Add(t.gameObject);
            }
            return chain;
        }

        private static List<int> HierarchyPath(Transform t)
        {
            var path = new List<int>();
            for (; t != null; t = t.parent)
            {
                path.Insert(0, t.GetSiblingIndex());
            }
            return path;
        }

        /// <summary>Positive when a comes later in the hierarchy (drawn over b).</summary>
        private static int ComparePaths(List<int> a, List<int> b)
        {
            for (int i = 0; i < Math.Min(a.Count, b.Count); i++)
            {
                if (a[i] != b[i])
                {
                    return a[i].CompareTo(b[i]);
                }
            }
            return a.Count.CompareTo(b.Count);
        }
    }
}
