// Stand-in for TMPro.TMP_Text (TextMesh Pro): base of the TextMesh Pro texts. Holds the string and the style settings;
// setting the text parses its rich-text tags into textInfo (visible characters and <link> ranges). Nothing is drawn.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected Material m_sharedMaterial;
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;
        [SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] protected bool m_enableAutoSizing;
        [SerializeField] protected bool m_enableWordWrapping = true;
        [SerializeField] protected Vector4 m_margin;
        [SerializeField] protected TextOverflowModes m_overflowMode = TextOverflowModes.Overflow;
        [SerializeField] protected TMP_SpriteAsset m_spriteAsset;

        private TMP_TextInfo _textInfo;
        private Material _instanceMaterial;

        public string text
        {
            get { return m_text; }
            set
            {
                string newText = value ?? string.Empty;
                if (m_text == newText)
                {
                    return;
                }
                m_text = newText;
                _textInfo = null;
            }
        }

        public TMP_FontAsset font
        {
            get { return m_fontAsset; }
            set { m_fontAsset = value; }
        }

        /// <summary>The material shared with other texts of the same look.</summary>
        public Material fontSharedMaterial
        {
            get { return m_sharedMaterial; }
            set
            {
                m_sharedMaterial = value;
                _instanceMaterial = null;
            }
        }

        /// <summary>This text's own material (a copy of the shared one, made on first use).</summary>
        public Material fontMaterial
        {
            get
            {
                if (_instanceMaterial == null && m_sharedMaterial != null)
                {
                    _instanceMaterial = Object.Instantiate(m_sharedMaterial);
                }
                return _instanceMaterial;
            }
            set { _instanceMaterial = value; }
        }

        public float fontSize
        {
            get { return m_fontSize; }
            set { m_fontSize = value; }
        }

        public FontStyles fontStyle
        {
            get { return m_fontStyle; }
            set { m_fontStyle = value; }
        }

        public TextAlignmentOptions alignment
        {
            get { return m_textAlignment; }
            set { m_textAlignment = value; }
        }

        public bool enableAutoSizing
        {
            get { return m_enableAutoSizing; }
            set { m_enableAutoSizing = value; }
        }

        public bool enableWordWrapping
        {
            get { return m_enableWordWrapping; }
            set { m_enableWordWrapping = value; }
        }

        public Vector4 margin
        {
            get { return m_margin; }
            set { m_margin = value; }
        }

        public TextOverflowModes overflowMode
        {
            get { return m_overflowMode; }
            set { m_overflowMode = value; }
        }

        public TMP_SpriteAsset spriteAsset
        {
            get { return m_spriteAsset; }
            set { m_spriteAsset = value; }
        }

        /// <summary>The parsed text: visible characters and links, rebuilt after the text changes.</summary>
        public TMP_TextInfo textInfo
        {
            // This stub parses on the first read after a change, so reading textInfo right after
            // setting text already gives the new counts and links; in TextMesh Pro, textInfo is
            // refreshed only when the text is regenerated, for example by ForceMeshUpdate.
            get
            {
                if (_textInfo == null)
                {
                    _textInfo = Parse();
                }
                return _textInfo;
            }
        }

        private TMP_TextInfo Parse()
        {
            var info = new TMP_TextInfo();
            int visible = 0;
            var links = new List<TMP_LinkInfo>();
            TMP_LinkInfo? open = null;
            string source = m_text ?? string.Empty;
            int i = 0;
            while (i < source.Length)
            {
                char c = source[i];
                int close = c == '<' ? source.IndexOf('>', i + 1) : -1;
                if (close < 0)
                {
                    visible++;
                    i++;
                    continue;
                }
                // Every <...> pair is dropped here whatever it holds, and only link and sprite
                // tags take effect; TextMesh Pro shows a tag it does not recognise as plain text,
                // so characterCount here can be lower for such text.
                string tag = source.Substring(i + 1, close - i - 1);
                if (tag.StartsWith("link=") || tag.StartsWith("link ="))
                {
                    string id = tag.Substring(tag.IndexOf('=') + 1).Trim().Trim('"', '\'');
                    open = new TMP_LinkInfo
                    {
                        linkId = id,
                        linkTextfirstCharacterIndex = visible
                    };
                }
                else if (tag == "/link" && open.HasValue)
                {
                    var link = open.Value;
                    link.linkTextLength = visible - link.linkTextfirstCharacterIndex;
                    links.Add(link);
                    open = null;
                }
                else if (tag.StartsWith("sprite"))
                {
                    // An inline sprite shows as one character.
                    visible++;
                }
                i = close + 1;
            }
            info.characterCount = visible;
            info.linkInfo = links.ToArray();
            info.linkCount = links.Count;
            return info;
        }
    }
}
