// Stand-in for TextMeshPro's TMP_Text, TextMeshProUGUI and TextMeshPro: text, font and options, with sizes estimated from the visible characters.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract partial class TMP_Text : MaskableGraphic
    {
        /// <summary>Average advance of a character, in font sizes (an honest estimate: no glyph metrics exist here).</summary>
        internal const float CharWidth = 0.5f;
        /// <summary>Height of one line, in font sizes.</summary>
        internal const float LineHeight = 1.2f;

        private static readonly Regex Tags = new Regex(@"<(/?[A-Za-z#][^<>]*|/)>", RegexOptions.Compiled);

        [SerializeField] private string m_text = "";
        [SerializeField] private TMP_FontAsset m_fontAsset;
        [SerializeField] private Material m_sharedMaterial;
        [SerializeField] private float m_fontSize = 36f;
        [SerializeField] private float m_fontSizeMin = 18f;
        [SerializeField] private float m_fontSizeMax = 72f;
        [SerializeField] private bool m_enableAutoSizing;
        [SerializeField] private FontStyles m_fontStyle = FontStyles.Normal;
        [SerializeField] private TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] private TextWrappingModes m_TextWrappingMode = TextWrappingModes.Normal;
        [SerializeField] private TextOverflowModes m_overflowMode = TextOverflowModes.Overflow;
        [SerializeField] private bool m_isRichText = true;
        [SerializeField] private float m_lineSpacing;
        [SerializeField] private float m_outlineWidth;
        [SerializeField] private Color32 m_outlineColor = new Color32(0, 0, 0, 255);

        public virtual string text
        {
            get => m_text;
            set => m_text = value ?? "";
        }

        /// <summary>The font; setting it makes the text share that font's material, as TextMeshPro does.</summary>
        public TMP_FontAsset font
        {
            get => m_fontAsset;
            set
            {
                m_fontAsset = value;
                if (value != null) m_sharedMaterial = value.material;
            }
        }

        public virtual Material fontSharedMaterial
        {
            get => m_sharedMaterial;
            set => m_sharedMaterial = value;
        }

        public float fontSize { get => m_fontSize; set => m_fontSize = value; }
        public float fontSizeMin { get => m_fontSizeMin; set => m_fontSizeMin = value; }
        public float fontSizeMax { get => m_fontSizeMax; set => m_fontSizeMax = value; }
        public bool enableAutoSizing { get => m_enableAutoSizing; set => m_enableAutoSizing = value; }
        public FontStyles fontStyle { get => m_fontStyle; set => m_fontStyle = value; }
        public TextAlignmentOptions alignment { get => m_textAlignment; set => m_textAlignment = value; }
        public TextWrappingModes textWrappingMode { get => m_TextWrappingMode; set => m_TextWrappingMode = value; }
        public TextOverflowModes overflowMode { get => m_overflowMode; set => m_overflowMode = value; }
        public bool richText { get => m_isRichText; set => m_isRichText = value; }
        /// <summary>Extra space between lines, in hundredths of the font size.</summary>
        public float lineSpacing { get => m_lineSpacing; set => m_lineSpacing = value; }
        public float outlineWidth { get => m_outlineWidth; set => m_outlineWidth = Mathf.Clamp01(value); }
        public Color32 outlineColor { get => m_outlineColor; set => m_outlineColor = value; }

        /// <summary>Width of the longest line, unwrapped.</summary>
        public float preferredWidth => Measure(m_text, float.PositiveInfinity).x;

        /// <summary>Height of the text, wrapped to the rectangle's width when wrapping is on.</summary>
        public float preferredHeight => Measure(m_text, Wraps ? rectTransform.rect.width : float.PositiveInfinity).y;

        /// <summary>Size this text would need to show the given text (unwrapped).</summary>
        public Vector2 GetPreferredValues(string text) => Measure(text, float.PositiveInfinity);

        private bool Wraps => m_TextWrappingMode == TextWrappingModes.Normal || m_TextWrappingMode == TextWrappingModes.PreserveWhitespace;

        /// <summary>The characters that show: rich-text tags removed (line-break tags become line breaks).</summary>
        internal string VisibleText(string source)
        {
            if (string.IsNullOrEmpty(source)) return "";
            string s = source;
            if (m_isRichText)
            {
                s = Regex.Replace(s, @"<br\s*/?>", "\n", RegexOptions.IgnoreCase);
                s = Tags.Replace(s, "");
            }
            return s.Replace("\r", "");
        }

        /// <summary>
        /// Estimated size of a text: each visible character advances half the font size, each line is 1.2 font sizes
        /// high plus the line spacing; with a finite width, lines break between words to fit it.
        /// </summary>
        internal Vector2 Measure(string source, float wrapWidth)
        {
            string visible = VisibleText(source);
            if (visible.Length == 0) return Vector2.zero;
            float advance = m_fontSize * CharWidth;
            var lines = new List<int>();
            foreach (string line in visible.Split('\n'))
            {
                if (float.IsInfinity(wrapWidth) || wrapWidth <= 0f || line.Length * advance <= wrapWidth)
                {
                    lines.Add(line.Length);
                    continue;
                }
                int perLine = Mathf.Max(1, Mathf.FloorToInt(wrapWidth / advance));
                int current = 0;
                foreach (string word in line.Split(' '))
                {
                    int w = word.Length;
                    if (current > 0 && current + 1 + w > perLine)
                    {
                        lines.Add(current);
                        current = 0;
                    }
                    current += current > 0 ? 1 + w : w;
                    while (current > perLine)
                    {
                        lines.Add(perLine);
                        current -= perLine;
                    }
                }
                lines.Add(current);
            }
            int longest = 0;
            foreach (int n in lines) longest = Mathf.Max(longest, n);
            float height = lines.Count * m_fontSize * LineHeight + (lines.Count - 1) * m_lineSpacing * 0.01f * m_fontSize;
            return new Vector2(longest * advance, height);
        }
    }

    public partial class TextMeshProUGUI : TMP_Text
    {
    }

    /// <summary>A text placed in the world (not on a canvas), drawn in a sorting order.</summary>
    public partial class TextMeshPro : TMP_Text
    {
        [SerializeField] private int m_SortingOrder;

        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }
    }
}
