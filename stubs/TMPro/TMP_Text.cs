// Stand-in for TMPro's TMP_Text: keeps the text (rich text as given) and its settings; sizes and bounds are estimates from the character count and font size.
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        const float CharWidth = 0.5f, LineHeight = 1.2f;
        static readonly Regex Tags = new Regex("<[^>]*>");

        string m_text = string.Empty;

        /// <summary>
        /// Only stores the string, unlike the library, which also marks the text for re-layout and
        /// re-meshing.
        /// </summary>
        public virtual string text { get => m_text; set => m_text = value; }
        public float fontSize { get; set; } = 36f;
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public bool enableAutoSizing { get; set; }
        public bool enableWordWrapping { get; set; } = true;
        public float lineSpacing { get; set; }
        public Vector4 margin { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public bool enableVertexGradient { get; set; }
        public VertexGradient colorGradient { get; set; } = new VertexGradient(Color.white);
        public TMP_ColorGradient colorGradientPreset { get; set; }
        public TMP_SpriteAsset spriteAsset { get; set; }

        internal virtual float UnitScale => 1f;

        string[] VisibleLines(string source) => Tags.Replace(source, string.Empty).Replace("\r", string.Empty).Split('\n');

        Rect Area => rectTransform != null ? rectTransform.rect : default;

        Vector2 Measure(string source, float size, float wrapWidth)
        {
            if (string.IsNullOrEmpty(source)) return Vector2.zero;
            float charW = size * CharWidth * UnitScale, lineH = size * LineHeight * UnitScale, widest = 0;
            int lines = 0;
            foreach (string line in VisibleLines(source))
            {
                float w = line.Length * charW;
                int n = enableWordWrapping && wrapWidth > 0 && w > wrapWidth ? Mathf.CeilToInt(w / wrapWidth) : 1;
                widest = Mathf.Max(widest, n > 1 ? wrapWidth : w);
                lines += n;
            }
            float h = lines * lineH + (lines - 1) * lineSpacing * 0.01f * size * UnitScale;
            return new Vector2(widest + margin.x + margin.z, h + margin.y + margin.w);
        }

        public Vector2 GetPreferredValues() => GetPreferredValues(m_text, Area.width, 0f);
        public Vector2 GetPreferredValues(string text, float width, float height) => Measure(text, fontSize, width - margin.x - margin.z);

        public float preferredWidth => Measure(m_text, fontSize, 0f).x;

        public Bounds textBounds
        {
            get
            {
                Vector2 size = Measure(m_text, fontSize, Area.width - margin.x - margin.z) - new Vector2(margin.x + margin.z, margin.y + margin.w);
                return string.IsNullOrEmpty(m_text) ? new Bounds(Vector3.zero, Vector3.zero) : new Bounds(Vector3.zero, new Vector3(Mathf.Max(size.x, 0f), Mathf.Max(size.y, 0f), 0f));
            }
        }

        /// <summary>
        /// Only the auto-size step is imitated, and fontSize is solved in one step from a linear
        /// estimate; no mesh, text info or bounds are rebuilt, unlike the library, which
        /// regenerates the text geometry.
        /// </summary>
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            if (enableAutoSizing)
            {
                Rect area = Area;
                float size = fontSizeMax;
                Vector2 atOne = Measure(m_text, 1f, 0f);
                if (atOne.x > 0 && area.width > 0) size = Mathf.Min(size, (area.width - margin.x - margin.z) / (atOne.x - margin.x - margin.z));
                if (atOne.y > 0 && area.height > 0) size = Mathf.Min(size, (area.height - margin.y - margin.w) / (atOne.y - margin.y - margin.w));
                fontSize = Mathf.Clamp(size, fontSizeMin, fontSizeMax);
            }
        }
    }
}
