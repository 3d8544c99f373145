// Stand-in for UnityEngine.UI.LayoutRebuilder (Unity UI): a small layout pass. Under the given rectangle, every
// Horizontal/VerticalLayoutGroup places its active children in a row or column (padding, spacing, alignment, the
// heights it controls taken from LayoutElement preferred sizes), and a ContentSizeFitter set to PreferredSize sizes
// its object to the group's content. Children are laid out before their parents.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null)
            {
                return;
            }
            Rebuild(layoutRoot);
        }

        private static void Rebuild(RectTransform rect)
        {
            if (!rect.gameObject.activeInHierarchy)
            {
                return;
            }
            foreach (Transform child in rect)
            {
                if (child is RectTransform childRect)
                {
                    // Children are placed before their parent and not placed again, so a child
                    // that the parent's group resizes afterwards keeps the layout its own children
                    // got at the old size; Unity works out every size bottom-up before setting any
                    // top-down.
                    Rebuild(childRect);
                }
            }
            var group = ActiveGroup(rect);
            var fitter = rect.GetComponent<ContentSizeFitter>();
            // Unity's ContentSizeFitter sizes an object from whatever layout element is on it (a
            // Text's preferred size, say); this stub fits only objects carrying an active row or
            // column group.
            if (fitter != null && fitter.isActiveAndEnabled && group != null)
            {
                Fit(rect, group, 0, fitter.horizontalFit);
                Fit(rect, group, 1, fitter.verticalFit);
            }
            if (group != null)
            {
                Place(rect, group);
            }
        }

        private static HorizontalOrVerticalLayoutGroup ActiveGroup(RectTransform rect)
        {
            var group = rect.GetComponent<HorizontalOrVerticalLayoutGroup>();
            return group != null && group.isActiveAndEnabled ? group : null;
        }

        private static void Fit(RectTransform rect, HorizontalOrVerticalLayoutGroup group, int axis, ContentSizeFitter.FitMode mode)
        {
            if (mode == ContentSizeFitter.FitMode.Unconstrained)
            {
                return;
            }
            float size = TotalSize(rect, group, axis);
            rect.SetSizeWithCurrentAnchors(axis == 0 ? RectTransform.Axis.Horizontal : RectTransform.Axis.Vertical, size);
        }

        /// <summary>The size the group's content needs on an axis: padding plus children (and spacing along the main axis).</summary>
        private static float TotalSize(RectTransform rect, HorizontalOrVerticalLayoutGroup group, int axis)
        {
            var children = LayoutChildren(rect);
            float padding = axis == 0 ? group.padding.horizontal : group.padding.vertical;
            bool controls = axis == 0 ? group.childControlWidth : group.childControlHeight;
            float total = 0f;
            foreach (var child in children)
            {
                float size = ChildSize(child, axis, controls);
                total = axis == group.MainAxis ? total + size : Mathf.Max(total, size);
            }
            if (axis == group.MainAxis && children.Count > 1)
            {
                total += group.spacing * (children.Count - 1);
            }
            return total + padding;
        }

        private static void Place(RectTransform rect, HorizontalOrVerticalLayoutGroup group)
        {
            var children = LayoutChildren(rect);
            Rect area = rect.rect;
            int main = group.MainAxis;
            int cross = 1 - main;
            float innerMain = (main == 0 ? area.width - group.padding.horizontal : area.height - group.padding.vertical);
            float innerCross = (cross == 0 ? area.width - group.padding.horizontal : area.height - group.padding.vertical);
            bool controlMain = main == 0 ? group.childControlWidth : group.childControlHeight;
            bool controlCross = cross == 0 ? group.childControlWidth : group.childControlHeight;
            bool expandMain = main == 0 ? group.childForceExpandWidth : group.childForceExpandHeight;
            bool expandCross = cross == 0 ? group.childForceExpandWidth : group.childForceExpandHeight;

            var sizes = new List<float>();
            float used = 0f;
            foreach (var child in children)
            {
                float size = ChildSize(child, main, controlMain);
                sizes.Add(size);
                used += size;
            }
            if (children.Count > 1)
            {
                used += group.spacing * (children.Count - 1);
            }
            float extra = innerMain - used;
            float offset = 0f;
            // Unity shares spare space by each child's flexible size (at least 1 under force
            // expand); here it is split evenly and flexibleHeight is never read.
            if (extra > 0f && expandMain && controlMain && children.Count > 0)
            {
                for (int i = 0; i < sizes.Count; i++)
                {
                    sizes[i] += extra / children.Count;
                }
            }
            else if (extra > 0f)
            {
                offset = extra * group.GetAlignmentOnAxis(main);
            }

            // Positions are measured from the top-left corner of the area, x to the right and y downwards.
            float position = (main == 0 ? group.padding.left : group.padding.top) + offset;
            for (int i = 0; i < children.Count; i++)
            {
                var child = children[i];
                float crossSize = ChildSize(child, cross, controlCross);
                if (controlCross && expandCross)
                {
                    crossSize = Mathf.Max(crossSize, innerCross);
                }
                else if (controlCross)
                {
                    crossSize = Mathf.Min(crossSize, innerCross);
                }
                float crossStart = (cross == 0 ? group.padding.left : group.padding.top) + (innerCross - crossSize) * group.GetAlignmentOnAxis(cross);
                float x = main == 0 ? position : crossStart;
                float y = main == 0 ? crossStart : position;
                float width = main == 0 ? sizes[i] : crossSize;
                float height = main == 0 ? crossSize : sizes[i];
                if ((main == 0 && controlMain) || (cross == 0 && controlCross))
                {
                    child.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
                }
                if ((main == 1 && controlMain) || (cross == 1 && controlCross))
                {
                    child.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
                }
                Vector2 childSize = child.rect.size;
                Vector2 pivot = child.pivot;
                float localX = area.xMin + x + childSize.x * pivot.x;
                float localY = area.yMax - y - childSize.y * (1f - pivot.y);
                child.localPosition = new Vector3(localX, localY, child.localPosition.z);
                position += sizes[i] + group.spacing;
            }
        }

        private static List<RectTransform> LayoutChildren(RectTransform rect)
        {
            var result = new List<RectTransform>();
            foreach (Transform child in rect)
            {
                // Unity also leaves out children whose LayoutElement has ignoreLayout set; this
                // stub has no such flag.
                if (!(child is RectTransform childRect) || !child.gameObject.activeSelf)
                {
                    continue;
                }
                result.Add(childRect);
            }
            return result;
        }

        /// <summary>
        /// A child's size on an axis: when the group controls it, the LayoutElement's preferred (else minimum) height
        /// if set, else the content size of the child's own group; otherwise, and as a fallback, its current size.
        /// </summary>
        private static float ChildSize(RectTransform child, int axis, bool controlled)
        {
            float current = axis == 0 ? child.rect.width : child.rect.height;
            if (!controlled)
            {
                return current;
            }
            var element = child.GetComponent<LayoutElement>();
            // Only heights come from a LayoutElement, and a child with neither one nor a group (a
            // Text or Image, say) keeps its current size, where Unity would use its preferred
            // size.
            if (axis == 1 && element != null && element.enabled)
            {
                if (element.preferredHeight >= 0f)
                {
                    return Mathf.Max(element.preferredHeight, element.minHeight);
                }
                if (element.minHeight >= 0f)
                {
                    return element.minHeight;
                }
            }
            var group = ActiveGroup(child);
            if (group != null)
            {
                return TotalSize(child, group, axis);
            }
            return current;
        }
    }
}
