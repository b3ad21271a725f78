// Stand-in for Unity's Renderer, SpriteRenderer and MeshRenderer (UnityEngine) and Rendering.ReflectionProbeUsage:
// they hold material, sprite, colour and sorting. isVisible is true while the renderer is enabled in an active object
// (there is no camera culling headless).
namespace UnityEngine.Rendering
{
    public enum ReflectionProbeUsage { Off, BlendProbes, BlendProbesAndSkybox, Simple }
}

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material m_SharedMaterial;
        private bool m_MaterialInstanced;

        public bool enabled { get; set; } = true;
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        public int sortingOrder { get; set; }
        public Rendering.ReflectionProbeUsage reflectionProbeUsage { get; set; } = Rendering.ReflectionProbeUsage.BlendProbes;
        public bool useLightProbes { get; set; } = true;

        public Material sharedMaterial
        {
            get => m_SharedMaterial;
            set { m_SharedMaterial = value; m_MaterialInstanced = false; }
        }

        // As in Unity, reading material gives this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (!m_MaterialInstanced)
                {
                    m_SharedMaterial = m_SharedMaterial != null ? new Material(m_SharedMaterial) : new Material((Shader)null);
                    m_MaterialInstanced = true;
                }
                return m_SharedMaterial;
            }
            set { m_SharedMaterial = value; m_MaterialInstanced = true; }
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class MeshRenderer : Renderer { }
}
