// Stand-in for TextMesh Pro (TMPro): TMP_Text and its UI/world components — the text and its settings are kept,
// links are parsed from <link> tags, and the preferred size is estimated from the characters and font size.
// Nothing is drawn.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public struct VertexGradient
    {
        public Color topLeft;
        public Color topRight;
        public Color bottomLeft;
        public Color bottomRight;

        public VertexGradient(Color color0, Color color1, Color color2, Color color3)
        {
            topLeft = color0;
            topRight = color1;
            bottomLeft = color2;
            bottomRight = color3;
        }
    }

    /// <summary>A &lt;link="id"&gt;text&lt;/link&gt; found in the text.</summary>
    public struct TMP_LinkInfo
    {
        internal string linkId;

        public string GetLinkID()
        {
            return linkId;
        }
    }

    public class TMP_TextInfo
    {
        public int characterCount;
        public int linkCount;
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
    }

    public abstract class TMP_Text : MaskableGraphic, ILayoutElement
    {
        private static readonly Regex s_Tag = new Regex("<[^<>]*>");
        private static readonly Regex s_Link = new Regex("<link=\"?([^\">]*)\"?>", RegexOptions.Singleline);
        private static readonly Regex s_Sprite = new Regex("<sprite[^<>]*>");

        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected bool m_enableVertexGradient;
        [SerializeField] protected VertexGradient m_fontColorGradient = new VertexGradient(Color.white, Color.white, Color.white, Color.white);
        [SerializeField] protected bool m_overrideHtmlColors;
        [SerializeField] protected int m_maxVisibleCharacters = 99999;

        private TMP_TextInfo m_TextInfo;
        private string m_TextInfoSource;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? string.Empty; }
        }

        public TMP_FontAsset font { get { return m_fontAsset; } set { m_fontAsset = value; } }
        public float fontSize { get { return m_fontSize; } set { m_fontSize = value; } }
        public bool enableVertexGradient { get { return m_enableVertexGradient; } set { m_enableVertexGradient = value; } }
        public VertexGradient colorGradient { get { return m_fontColorGradient; } set { m_fontColorGradient = value; } }
        public bool overrideColorTags { get { return m_overrideHtmlColors; } set { m_overrideHtmlColors = value; } }

        /// <summary>How many of the text's characters are shown (a typewriter reveals them one by one).</summary>
        public int maxVisibleCharacters { get { return m_maxVisibleCharacters; } set { m_maxVisibleCharacters = value; } }

        /// <summary>The parsed text: visible character count and links (refreshed when the text changed).</summary>
        public TMP_TextInfo textInfo
        {
            get
            {
                if (m_TextInfo == null || m_TextInfoSource != m_text)
                {
                    ForceMeshUpdate();
                }

                return m_TextInfo;
            }
        }

        public void ForceMeshUpdate()
        {
            var info = new TMP_TextInfo();
            var links = new List<TMP_LinkInfo>();
            foreach (Match match in s_Link.Matches(m_text))
            {
                links.Add(new TMP_LinkInfo { linkId = match.Groups[1].Value });
            }

            info.linkInfo = links.ToArray();
            info.linkCount = links.Count;
            info.characterCount = GetParsedText().Length;
            m_TextInfo = info;
            m_TextInfoSource = m_text;
        }

        /// <summary>The text without its rich text tags (a sprite tag counts as one character).</summary>
        public string GetParsedText()
        {
            return s_Tag.Replace(s_Sprite.Replace(m_text, "\u25A1"), string.Empty);
        }

        // Rough metrics: half an em for a Latin character, a full em for a wide (CJK/Hangul) one, 1.2 em a line.
        private static float CharWidth(char c)
        {
            return c >= 0x1100 ? 1f : 0.5f;
        }

        /// <summary>The width of the longest line, unwrapped.</summary>
        public virtual float preferredWidth
        {
            get
            {
                float widest = 0f;
                foreach (string line in GetParsedText().Split('\n'))
                {
                    float width = 0f;
                    foreach (char c in line)
                    {
                        width += CharWidth(c) * m_fontSize;
                    }

                    widest = Mathf.Max(widest, width);
                }

                return widest;
            }
        }

        /// <summary>The height of the lines, each wrapped at the RectTransform's width.</summary>
        public virtual float preferredHeight
        {
            get
            {
                float wrapWidth = transform is RectTransform rt ? rt.rect.width : 0f;
                int lines = 0;
                foreach (string line in GetParsedText().Split('\n'))
                {
                    float width = 0f;
                    foreach (char c in line)
                    {
                        width += CharWidth(c) * m_fontSize;
                    }

                    lines += wrapWidth > 0f ? Mathf.Max(1, Mathf.CeilToInt(width / wrapWidth)) : 1;
                }

                return m_text.Length == 0 ? 0f : lines * m_fontSize * 1.2f;
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
