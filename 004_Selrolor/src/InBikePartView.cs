using UnityEngine;
using UnityEngine.UI;

// A part on the drawing of the rider's bike: tapped to open the part's list, highlighted while that list is open.
public class InBikePartView : MonoBehaviour
{
    public Button button;
    public Image Highlight;

    public void Active()
    {
        Highlight.gameObject.SetActive(true);
    }

    public void Deactive()
    {
        Highlight.gameObject.SetActive(false);
    }
}
