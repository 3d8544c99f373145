// Stand-in for UnityEngine.CanvasRenderer (Unity engine UI module): the renderer of a UI graphic; holds its colour and
// alpha and whether it is culled. Nothing is drawn.
namespace UnityEngine
{
    public sealed class CanvasRenderer : Component
    {
        private Color _color = Color.white;

        public bool cull { get; set; }

        public bool cullTransparentMesh { get; set; }

        public int absoluteDepth => -1;

        public void SetColor(Color color)
        {
            _color = color;
        }

        public Color GetColor()
        {
            return _color;
        }

        public void SetAlpha(float alpha)
        {
            _color.a = alpha;
        }

        public float GetAlpha()
        {
            return _color.a;
        }

        public void Clear()
        {
        }
    }
}
