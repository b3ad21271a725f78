// Stand-in for TextMesh Pro's text components (TMPro): TMP_Text holds the text, font size, colour gradient and font
// material; TextMeshProUGUI is its UI form. Nothing is drawn headless.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [System.Serializable]
    public struct VertexGradient
    {
        public Color topLeft, topRight, bottomLeft, bottomRight;

        public VertexGradient(Color color) { topLeft = topRight = bottomLeft = bottomRight = color; }

        public VertexGradient(Color color0, Color color1, Color color2, Color color3)
        {
            topLeft = color0; topRight = color1; bottomLeft = color2; bottomRight = color3;
        }
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        private string m_text = string.Empty;

        public virtual string text { get => m_text; set => m_text = value ?? string.Empty; }
        public float fontSize { get; set; } = 36f;
        public bool enableVertexGradient { get; set; }
        public VertexGradient colorGradient { get; set; } = new VertexGradient(Color.white);
        public virtual Material fontMaterial { get; set; }
        public int maxVisibleCharacters { get; set; } = 99999;
    }

    public class TextMeshProUGUI : TMP_Text { }
}
