// Stand-in for Unity's legacy Animation and WrapMode (UnityEngine): Play starts the default clip (or a named one); it
// plays for its length (placeholder clips have none, so they end on the next frame) unless it loops. Nothing is animated.
namespace UnityEngine
{
    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }

    public sealed class Animation : Behaviour
    {
        private AnimationClip playing;
        private float startTime;
        private int startFrame;

        public AnimationClip clip { get; set; }
        public WrapMode wrapMode { get; set; }
        public bool playAutomatically { get; set; } = true;

        public bool isPlaying
        {
            get
            {
                if (playing == null) return false;
                var mode = playing.wrapMode != WrapMode.Default ? playing.wrapMode : wrapMode;
                if (mode == WrapMode.Loop || mode == WrapMode.PingPong || mode == WrapMode.ClampForever) return true;
                if (Time.frameCount > startFrame && Time.time - startTime >= playing.length) playing = null;
                return playing != null;
            }
        }

        public bool Play() => Play(clip);

        public bool Play(string animation) => Play(clip != null && clip.name == animation ? clip : new AnimationClip { name = animation });

        private bool Play(AnimationClip c)
        {
            if (c == null) c = new AnimationClip { name = string.Empty };
            playing = c;
            startTime = Time.time;
            startFrame = Time.frameCount;
            return true;
        }

        public void Rewind()
        {
            if (playing != null) { startTime = Time.time; startFrame = Time.frameCount; }
        }

        public void Stop() => playing = null;
    }
}
