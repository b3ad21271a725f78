using UnityEngine;
using UnityEngine.UI;

// A part drawn on the bike: tapping it picks the part, and it is lit while picked
public class InBikePartView : MonoBehaviour
{
    public Button button;
    public GameObject activeHighlight;

    public void Active()
    {
        activeHighlight.SetActive(true);
    }

    public void Deactive()
    {
        activeHighlight.SetActive(false);
    }
}
