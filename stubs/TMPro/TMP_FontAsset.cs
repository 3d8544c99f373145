// Stand-in for TMPro.TMP_FontAsset (TextMesh Pro): a font asset; holds how its atlas is filled. No glyph is rendered,
// so there is no glyph data to clear or rebuild.
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
        public AtlasPopulationMode atlasPopulationMode { get; set; } = AtlasPopulationMode.Static;

        public void ClearFontAssetData()
        {
        }

        public void ReadFontAssetDefinition()
        {
        }
    }
}
