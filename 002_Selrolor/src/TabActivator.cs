/*
 * Enables or disables a tab button and dims its label to match: alpha 1 when active, 0.25 when
 * inactive, keeping the label's RGB.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TabActivator : MonoBehaviour {

    [SerializeField] private Button buttonToActivate;
    [SerializeField] private TextMeshProUGUI text;

    public void SetActivenes(bool active)
    {
        buttonToActivate.interactable = active;
        if (active)
            text.color = new Color(text.color.r, text.color.g, text.color.b, 1.0f);
        else
            text.color = new Color(text.color.r, text.color.g, text.color.b, 0.25f);
        
    }
}
