using TMPro;
using UnityEngine;

// Speech box of a data-driven tutorial (the one-on-one): the current step's text, at the place the step gives.
public class TutorialTextBox : MonoBehaviour
{
    public TextMeshProUGUI TextLabel;
    public RectTransform[] Positions;

    public void Setup(TutorialData tutorialData)
    {
        TutorialStepStaticData step = tutorialData.StaticData.Steps.Find(s => s.StepNumber == tutorialData.CurrentStep);
        gameObject.SetActive(step != null);
        if (step == null)
        {
            return;
        }

        TextLabel.text = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString(step.TextLocalizationId);
        if (Positions != null && step.PositionIndex >= 0 && step.PositionIndex < Positions.Length)
        {
            transform.position = Positions[step.PositionIndex].position;
        }
    }
}
