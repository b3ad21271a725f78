/*
 * Jersey animation layer: on Start it loads the jersey animation data for playback.
 */
using UnityEngine;

public class CyclistAnimationJersey : CyclistAnimationGeneric
{
    public override void Start()
    {
        base.Start();
        Load("LWF/FenvaLin_Biker_All_jersey", "LWF/", string.Empty, 0f, 1f, 0, null, true, null, null, null, null, null, null);
    }
}
