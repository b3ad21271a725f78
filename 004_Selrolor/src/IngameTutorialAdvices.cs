/*
 * Shows a list of localized advice texts one per tap and slows gameplay while they are visible.
 * Setup shows the first text, sets fast-forward speed to 0 and nearly stops time. Each Tapped
 * shows the next text, and after the last one the object hides and speed and time scale return to
 * 1. Update hides Alert and Blocker while the game is paused and shows them again otherwise.
 */
using System.Collections.Generic;
using FenvaLin.Localization;
using TMPro;
using UnityEngine;

public class IngameTutorialAdvices : IngameTutorialStepUI
{
    [SerializeField]
    GameObject Alert;

    [SerializeField]
    GameObject Blocker;

    List<string> localizationIds;
    int currentId;

    private void Update()
    {
        if (GameplayController.Instance.IsPaused() && Alert.gameObject.activeInHierarchy)
        {
            Alert.SetActive(false);
            Blocker.SetActive(false);
        }
        else if(!GameplayController.Instance.IsPaused() && !Alert.gameObject.activeInHierarchy)
        {
            Alert.SetActive(true);
            Blocker.SetActive(true);
        }
    }

    public override void Tapped()
    {

        currentId++;

        if (currentId < localizationIds.Count)
        {
            tutorialText.text = LocalizationManager.Instance.GetLocalizedString(localizationIds[currentId]);
        }
        else
        {
            gameObject.SetActive(false);
            GameplayController.Instance.SetFastForwardingSpeed(1);
            Time.timeScale = 1;
        }
    }

    public void Setup(List<string> _localizationIds)
    {
        localizationIds = _localizationIds;
        currentId = 0;

        // A null or empty list only hides the object; time scale and speed are left as they were.
        if (localizationIds != null && localizationIds.Count > 0)
        {
            gameObject.SetActive(true);
            tutorialText.text = LocalizationManager.Instance.GetLocalizedString(localizationIds[currentId]);
            GameplayController.Instance.SetFastForwardingSpeed(0);

            Time.timeScale =  0.00001f;
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
}
