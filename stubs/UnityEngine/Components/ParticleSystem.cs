// Stand-in for Unity's ParticleSystem (UnityEngine): keeps whether it plays and its emission settings; no particles.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public float emissionRate { get; set; } = 10f;
        public float startRotation { get; set; }

        public void Play() => Play(true);
        public void Play(bool withChildren)
        {
            isPlaying = true;
            if (withChildren) foreach (var p in GetComponentsInChildren<ParticleSystem>()) if (p != this) p.isPlaying = true;
        }

        public void Stop() => Stop(true);
        public void Stop(bool withChildren)
        {
            isPlaying = false;
            if (withChildren) foreach (var p in GetComponentsInChildren<ParticleSystem>()) if (p != this) p.isPlaying = false;
        }
    }
}
