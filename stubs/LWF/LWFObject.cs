// Stand-in for the LWF Flash-animation player for Unity (global LWFObject, namespace LWF): Load reads the animation
// data as a TextAsset from Resources (none is shipped, so Load answers false and lwf stays null, as in LWF when the
// data is missing); a loaded LWF holds the label its root movie plays and its frame rate, and nothing is drawn.
// shouldUpdate (set by the game from the renderer's visibility) is held; there is no playback for it to pause.
using UnityEngine;

public class LWFObject : MonoBehaviour
{
    public LWF.LWF lwf;
    public bool shouldUpdate = true;

    public virtual bool Load(string path, string texturePrefix = "", string fontPrefix = "", float zOffset = 0, float zRate = 1, int renderQueueOffset = 0, Camera camera = null, bool autoUpdate = true, object lwfDataCallback = null, object lwfLoadCallback = null, object lwfDestroyCallback = null, object lwfDataLoader = null, object textureLoader = null, object textureUnloader = null)
    {
        TextAsset data = Resources.Load<TextAsset>(path);
        if (data == null)
        {
            return false;
        }
        if (GetComponent<MeshRenderer>() == null)
        {
            gameObject.AddComponent<MeshRenderer>();
        }
        lwf = new LWF.LWF();
        return true;
    }

    public virtual void Update()
    {
    }
}

namespace LWF
{
    public class LWF
    {
        public Movie rootMovie = new Movie();
        public int frameRate { get; private set; } = 30;

        public void SetFrameRate(int rate)
        {
            frameRate = rate;
        }
    }

    public class Movie
    {
        public string currentLabel { get; private set; }

        public void GotoAndPlay(string label)
        {
            currentLabel = label;
        }
    }
}
