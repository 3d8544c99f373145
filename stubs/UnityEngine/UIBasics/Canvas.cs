// Stand-in for UnityEngine.Canvas (Unity engine UI module): the root of a UI tree, holding its render mode, sorting and
// camera. ForceUpdateCanvases rebuilds the meshes of the graphics marked dirty. Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public delegate void WillRenderCanvases();

        public static event WillRenderCanvases preWillRenderCanvases;

        public static event WillRenderCanvases willRenderCanvases;

        [SerializeField] private RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        [SerializeField] private Camera m_Camera;
        [SerializeField] private float m_PlaneDistance = 100f;
        [SerializeField] private bool m_OverrideSorting;
        [SerializeField] private int m_SortingOrder;
        [SerializeField] private int m_SortingLayerID;
        [SerializeField] private string m_SortingLayerName = "Default";
        [SerializeField] private int m_TargetDisplay;
        [SerializeField] private float m_ScaleFactor = 1f;
        [SerializeField] private float m_ReferencePixelsPerUnit = 100f;
        [SerializeField] private bool m_PixelPerfect;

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

        public int sortingLayerID
        {
            get { return m_SortingLayerID; }
            set { m_SortingLayerID = value; }
        }

        public string sortingLayerName
        {
            get { return m_SortingLayerName; }
            set { m_SortingLayerName = value; }
        }

        public int targetDisplay
        {
            get { return m_TargetDisplay; }
            set { m_TargetDisplay = value; }
        }

        public float scaleFactor
        {
            get { return m_ScaleFactor; }
            set { m_ScaleFactor = value; }
        }

        public float referencePixelsPerUnit
        {
            get { return m_ReferencePixelsPerUnit; }
            set { m_ReferencePixelsPerUnit = value; }
        }

        public bool pixelPerfect
        {
            get { return m_PixelPerfect; }
            set { m_PixelPerfect = value; }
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
            preWillRenderCanvases?.Invoke();
            willRenderCanvases?.Invoke();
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
