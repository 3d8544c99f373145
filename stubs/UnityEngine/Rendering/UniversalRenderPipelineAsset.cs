// Stand-in for UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset (URP): pipeline settings, held.
namespace UnityEngine.Rendering.Universal
{
    public class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        [SerializeField]
        private float m_RenderScale = 1f;

        /// <summary>Kept within 0.1..2, as URP does.</summary>
        public float renderScale
        {
            get { return m_RenderScale; }
            set { m_RenderScale = Mathf.Clamp(value, 0.1f, 2f); }
        }
    }
}
