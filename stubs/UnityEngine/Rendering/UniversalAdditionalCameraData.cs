// Stand-in for UnityEngine.Rendering.Universal.UniversalAdditionalCameraData (URP): per-camera pipeline settings,
// held; SetRenderer records the renderer index (-1 = the pipeline's default).
namespace UnityEngine.Rendering.Universal
{
    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        [SerializeField]
        private int m_RendererIndex = -1;
        [SerializeField]
        private bool m_RenderShadows = true;

        public bool renderShadows
        {
            get { return m_RenderShadows; }
            set { m_RenderShadows = value; }
        }

        /// <summary>The index given to SetRenderer (the stand-in's way to read it back).</summary>
        public int rendererIndex => m_RendererIndex;

        public void SetRenderer(int index)
        {
            m_RendererIndex = index;
        }
    }
}
