// Part of the engine stand-in's host entry points: puts the static state of the rendering, audio and quality
// stand-ins back to their defaults; Engine.Reset() calls it.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static partial class Engine
    {
        internal static void ResetRenderingState()
        {
            Screen.ResetToDefaults();
            QualitySettings.ResetToDefaults();
            GraphicsSettings.defaultRenderPipeline = null;
            Shader.ResetGlobals();
            Gizmos.ResetToDefaults();
            AudioListener.pause = false;
        }
    }
}
