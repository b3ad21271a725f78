// Stand-in for Unity's Camera (UnityEngine): holds background colour and orthographic size; nothing is rendered headless.
namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public float orthographicSize { get; set; } = 5f;
    }
}
