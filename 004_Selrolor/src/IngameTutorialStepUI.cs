/*
 * Base tutorial step: holds its text and forwards taps to TutorialUI.
 */
using TMPro;
using UnityEngine;

public class IngameTutorialStepUI : MonoBehaviour
{
    public TextMeshProUGUI tutorialText;

    public virtual void Tapped()
    {
        TutorialUI.Instance.Tapped();
    }
}
