// Stand-in for Unity's AudioSource and AudioClip (UnityEngine): a source keeps its clip and settings and whether it
// plays; a clip plays for its length (placeholder clips are silent and have none) unless looping. No sound is made.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; set; }
    }

    public sealed class AudioSource : Behaviour
    {
        private bool playing;
        private bool paused;
        private float startTime;
        private int startFrame;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }

        public bool isPlaying
        {
            get
            {
                if (!playing || paused) return false;
                if (loop) return true;
                float len = clip != null ? clip.length : 0f;
                if (Time.frameCount > startFrame && (Time.time - startTime) * System.Math.Abs(pitch) >= len) playing = false;
                return playing;
            }
        }

        public void Play()
        {
            playing = true;
            paused = false;
            startTime = Time.time;
            startFrame = Time.frameCount;
        }

        public void Stop() { playing = false; paused = false; }
        public void Pause() => paused = true;
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }
}
