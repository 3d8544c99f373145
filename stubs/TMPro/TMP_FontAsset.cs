// Stand-in for TMPro.TMP_FontAsset (TextMesh Pro): a font asset; a dynamic one collects the glyphs it meets, which
// ClearFontAssetData empties. No glyph is rendered.
using System.Collections.Generic;

namespace TMPro
{
    public class TMP_FontAsset : TMP_Asset
    {
        private readonly HashSet<char> _glyphs = new HashSet<char>();

        public AtlasPopulationMode atlasPopulationMode { get; set; } = AtlasPopulationMode.Static;

        /// <summary>Number of characters the asset holds glyphs for.</summary>
        internal int glyphCount => _glyphs.Count;

        internal void AddGlyphs(string text)
        {
            if (atlasPopulationMode == AtlasPopulationMode.Static || text == null)
            {
                return;
            }
            foreach (char c in text)
            {
                _glyphs.Add(c);
            }
        }

        /// <summary>Drops the glyphs a dynamic asset collected.</summary>
        public void ClearFontAssetData(bool setAtlasSizeToZero = false)
        {
            _glyphs.Clear();
        }

        /// <summary>Rebuilds the asset's lookup tables; nothing to rebuild here.</summary>
        public void ReadFontAssetDefinition()
        {
        }
    }
}
