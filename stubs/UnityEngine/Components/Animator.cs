// Stand-in for Unity's Animator (UnityEngine) with RuntimeAnimatorController, AnimationClip and AnimatorClipInfo.
// Headless there is no state machine: the animator keeps its parameters and the state last played. A played state's
// clip (from the controller's clips by name, else a blank clip of no length) runs for its length at `speed` while the
// animator is enabled; once it has ended (at the earliest on the next frame), the layer is back in its default state
// (the controller's first clip, or a nameless one). isInitialized is true when a controller is set and the object is
// active, as in Unity.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public AnimationClip() { }
        public float length { get; set; }
        public WrapMode wrapMode { get; set; }
        public bool isLooping => wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong;
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public struct AnimatorClipInfo
    {
        public AnimatorClipInfo(AnimationClip clip, float weight) { this.clip = clip; this.weight = weight; }
        public AnimationClip clip { get; }
        public float weight { get; }
    }

    public class Animator : Behaviour
    {
        // Made on first use, so copies of an animator whose parameters were never set do not share them.
        private Dictionary<string, object> parameters;

        private AnimationClip stateClip;
        private float stateStartTime;
        private int stateStartFrame;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public bool isInitialized => runtimeAnimatorController != null && gameObject.activeInHierarchy;

        private Dictionary<string, object> Parameters => parameters ?? (parameters = new Dictionary<string, object>());
        public void SetFloat(string name, float value) => Parameters[name] = value;
        public void SetInteger(string name, int value) => Parameters[name] = value;
        public void SetBool(string name, bool value) => Parameters[name] = value;
        public bool GetBool(string name) => parameters != null && parameters.TryGetValue(name, out var v) && v is bool b && b;
        public void SetTrigger(string name) => Parameters[name] = true;

        public void Play(string stateName) => Play(stateName, -1, 0f);
        public void Play(string stateName, int layer) => Play(stateName, layer, 0f);

        public void Play(string stateName, int layer, float normalizedTime)
        {
            stateClip = ClipOf(stateName);
            stateStartTime = Time.time - normalizedTime * stateClip.length;
            stateStartFrame = Time.frameCount;
        }

        public void CrossFade(string stateName, float normalizedTransitionDuration) => Play(stateName, -1, 0f);
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer) => Play(stateName, layer, 0f);

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            if (stateClip != null && !stateClip.isLooping && isActiveAndEnabled && Time.frameCount > stateStartFrame && speed != 0f
                && (Time.time - stateStartTime) * speed >= stateClip.length)
                stateClip = DefaultClip();
            var clip = stateClip ?? (runtimeAnimatorController != null ? DefaultClip() : null);
            return clip == null ? new AnimatorClipInfo[0] : new[] { new AnimatorClipInfo(clip, 1f) };
        }

        private AnimationClip ClipOf(string stateName)
        {
            if (runtimeAnimatorController != null)
                foreach (var c in runtimeAnimatorController.animationClips)
                    if (c != null && c.name == stateName) return c;
            return new AnimationClip { name = stateName };
        }

        private AnimationClip DefaultClip()
        {
            if (runtimeAnimatorController != null && runtimeAnimatorController.animationClips.Length > 0)
                return runtimeAnimatorController.animationClips[0];
            return new AnimationClip { name = string.Empty };
        }
    }
}
