/*
 * Plays a named cyclist animation on an LWF object and defers the request until lwf exists: the
 * name and frame rate are stored, and Update applies them once lwf is non-null, also turning off
 * light and reflection probes on the mesh renderer.
 */
using UnityEngine;

public class CyclistAnimationGeneric : LWFObject {
    /// <summary>
    /// Cleared whenever a play or frame-rate change arrives before lwf exists, so Update retries on
    /// a later frame.
    /// </summary>
    private bool setup = false;

    protected string currentAnimation = "common_biker";

    private int frameRate = 30;

    public virtual void Start() {
    }

    public override void Update() {
        base.Update();
        if (!setup && lwf != null && currentAnimation != null && currentAnimation != string.Empty) {
            setup = true;
            PlayCyclistAnimation(currentAnimation);
            MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
            meshRenderer.useLightProbes = false;
            #pragma warning disable 0618
            meshRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
            #pragma warning restore 0618
        }
    }

    public void PlayCyclistAnimation(string name) {
        currentAnimation = name;

        if (lwf != null) {
            lwf.rootMovie.GotoAndPlay(currentAnimation);
            lwf.SetFrameRate(frameRate);
        } else {
            setup = false;
        }
    }

    public int GetFrameRate() {
        return lwf.frameRate;
    }

    public void SetFrameRate(int value) {
        frameRate = value;
        if (lwf != null) {
            lwf.SetFrameRate(frameRate);
        } else {
            setup = false;
        }
    }
}
