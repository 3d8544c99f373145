// Stand-in for UnityEngine.Rendering.GraphicsSettings (Unity engine): the default pipeline asset; the current one is
// the active quality level's pipeline when it has one, else the default.
namespace UnityEngine.Rendering
{
    public static class GraphicsSettings
    {
        public static RenderPipelineAsset defaultRenderPipeline { get; set; }

        public static RenderPipelineAsset currentRenderPipeline
        {
            get
            {
                RenderPipelineAsset fromQuality = QualitySettings.renderPipeline;
                return fromQuality != null ? fromQuality : defaultRenderPipeline;
            }
        }
    }
}
