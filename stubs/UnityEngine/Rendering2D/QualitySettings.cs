// Stand-in for UnityEngine.QualitySettings (Unity engine): the quality levels (names), the current level, vSync and
// each level's render pipeline asset, held.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class QualitySettings
    {
        private static readonly string[] s_names = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        private static int s_level = 5;
        private static readonly Dictionary<int, RenderPipelineAsset> s_pipelines = new Dictionary<int, RenderPipelineAsset>();

        public static string[] names => (string[])s_names.Clone();

        public static int vSyncCount { get; set; } = 1;

        public static RenderPipelineAsset renderPipeline
        {
            get { return s_pipelines.TryGetValue(s_level, out var asset) ? asset : null; }
            set { s_pipelines[s_level] = value; }
        }

        public static int GetQualityLevel()
        {
            return s_level;
        }

        /// <summary>
        /// applyExpensiveChanges is ignored. In Unity, false may skip costly changes such as
        /// anti-aliasing; here only the level number changes.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            s_level = Math.Clamp(index, 0, s_names.Length - 1);
        }

        internal static void ResetToDefaults()
        {
            s_level = 5;
            s_pipelines.Clear();
            vSyncCount = 1;
        }
    }
}
