// Stand-in for TMPro (TextMesh Pro): TMP_Text and TextMeshProUGUI, plain text labels; nothing is drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] private string m_text = "";
        [SerializeField] private float m_fontSize = 36f;

        public virtual string text { get => m_text; set => m_text = value ?? ""; }
        public float fontSize { get => m_fontSize; set => m_fontSize = value; }
        public bool enableAutoSizing { get; set; }
        public bool richText { get; set; } = true;
        /// <summary>
        /// A rough estimate from character count and font size; TMP measures real glyph layout.
        /// </summary>
        public float preferredWidth => m_text.Length * m_fontSize * 0.5f;
        public float preferredHeight => m_text.Split('\n').Length * m_fontSize * 1.2f;

        public void SetText(string sourceText) => text = sourceText;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
