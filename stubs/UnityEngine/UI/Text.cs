// Stand-in for Unity's legacy Text (UnityEngine.UI) with TextAnchor (UnityEngine): holds the string and its settings.
namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
}

namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        private string m_Text = string.Empty;

        public virtual string text { get => m_Text; set => m_Text = value ?? string.Empty; }
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; }
    }
}
