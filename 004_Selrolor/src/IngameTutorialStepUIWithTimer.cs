/*
 * Auto-advances a tutorial step after waitingTime seconds of scaled game time, showing a localized
 * countdown when a label is assigned.
 */
using FenvaLin.Localization;
using TMPro;
using UnityEngine;

public class IngameTutorialStepUIWithTimer : IngameTutorialStepUI
{
    [SerializeField]
    private TextMeshProUGUI timeToEndLabel = null;
    [SerializeField]
    private float waitingTime;

    private float timer;

    void Update()
    {
        timer += Time.deltaTime;
        if (timer >= waitingTime)
        {
            // Once the timer reaches waitingTime, Tapped runs on every frame until ResetTimer
            // restarts the count.
            Tapped();
        }

        if (timeToEndLabel != null)
        {
            timeToEndLabel.text = GetTimeLeft();
        }
    }

    public void ResetTimer()
    {
        timer = 0;

        if (timeToEndLabel != null)
        {
            timeToEndLabel.text = GetTimeLeft();
        }
    }

    private string GetTimeLeft()
    {
        // With waitingTime 5 and timer 3.456 the number reads 1.54; it never drops below 0.
        return LocalizationManager.Instance.GetLocalizedString("ID_INGAME_TUTORIAL_DISAPPEAR_IN") + " " + Mathf.Max(0, waitingTime - timer).ToString("F2") + " s";
    }

}
