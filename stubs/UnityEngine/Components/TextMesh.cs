// Stand-in for Unity's TextMesh (UnityEngine): a world-space text holding its string and colour.
namespace UnityEngine
{
    public sealed class TextMesh : Component
    {
        public string text { get; set; } = string.Empty;
        public Color color { get; set; } = Color.white;
    }
}
