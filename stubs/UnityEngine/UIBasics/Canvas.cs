// Stand-in for UnityEngine.Canvas (Unity engine UI module): the root of a UI tree, holding its render mode, sorting and
// camera. ForceUpdateCanvases rebuilds the meshes of the graphics marked dirty. Nothing is drawn.
using System;
using UnityEngine.UI;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    public sealed class Canvas : Behaviour
    {
        [SerializeField] private RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        [SerializeField] private Camera m_Camera;
        [SerializeField] private float m_PlaneDistance = 100f;
        [SerializeField] private bool m_OverrideSorting;
        [SerializeField] private int m_SortingOrder;
        [SerializeField] private int m_TargetDisplay;

        public RenderMode renderMode
        {
            get { return m_RenderMode; }
            set { m_RenderMode = value; }
        }

        public Camera worldCamera
        {
            get { return m_Camera; }
            set { m_Camera = value; }
        }

        public float planeDistance
        {
            get { return m_PlaneDistance; }
            set { m_PlaneDistance = value; }
        }

        public bool overrideSorting
        {
            get { return m_OverrideSorting; }
            set { m_OverrideSorting = value; }
        }

        public int sortingOrder
        {
            get { return m_SortingOrder; }
            set { m_SortingOrder = value; }
        }

        public int targetDisplay
        {
            get { return m_TargetDisplay; }
            set { m_TargetDisplay = value; }
        }

        /// <summary>True when no enabled canvas sits above this one.</summary>
        public bool isRootCanvas => FindParentCanvas() == null;

        /// <summary>The top canvas of the tree this canvas belongs to.</summary>
        public Canvas rootCanvas
        {
            get
            {
                var root = this;
                for (var parent = FindParentCanvas(); parent != null; parent = parent.FindParentCanvas())
                {
                    root = parent;
                }
                return root;
            }
        }

        /// <summary>The order the canvas is sorted by: its own when root or overriding, else its root's.</summary>
        public int renderOrder => isRootCanvas || overrideSorting ? sortingOrder : rootCanvas.sortingOrder;

        private Canvas FindParentCanvas()
        {
            for (var t = transform.parent; t != null; t = t.parent)
            {
                var canvas = t.GetComponent<Canvas>();
                if (canvas != null && canvas.enabled)
                {
                    return canvas;
                }
            }
            return null;
        }

        /// <summary>Rebuilds the meshes of every dirty graphic on an active object, as the engine does before drawing.</summary>
        public static void ForceUpdateCanvases()
        {
            foreach (var graphic in Object.FindObjectsOfType<Graphic>())
            {
                try
                {
                    graphic.RebuildIfDirty();
                }
                catch (Exception e)
                {
                    Engine.Report(e);
                }
            }
        }
    }
}
