/*
 * Plays a hint animation while the active tutorial matches a configured type and step. Start hides
 * every listed element. Update checks TutorialController every 2 seconds of unscaled time, so it
 * keeps working while Time.timeScale is 0. On a match it starts the animation; otherwise it stops
 * it and hides the elements again. SetNewValues changes the target and zeroes the timer, so the
 * next frame checks at once.
 */
using System.Collections.Generic;
using UnityEngine;
using Tutorial;

public class TutorialHandUI : MonoBehaviour
{
    #region Serialized Fields
    [SerializeField]
    private TutorialType tutorialTypeToActivate;
    [SerializeField]
    private int tutorialStepToActivate;
    [SerializeField]
    private Animation animationComponent;
    [SerializeField]
    private List<GameObject> elementsToActivate;
    #endregion

    #region Private Fields
    private float checkTimer = 2f;
    #endregion

    #region Mono Behaviour
    void Start()
    {
        for(int i = 0; i < elementsToActivate.Count; i++)
        {
            elementsToActivate[i].SetActive(false);
        }
    }

    void Update()
    {
        checkTimer -= Time.unscaledDeltaTime;
        if(checkTimer <= 0f)
        {
            // Resetting to 2 instead of adding 2 means a long frame triggers one check, not
            // several catch-up checks.
            checkTimer = 2f;

            TutorialData data = Tutorial.TutorialController.Instance.CurrentTutorialData;
            // Both type and step must match. Example: target step 2 while the tutorial is on step
            // 3 stops the animation and hides the elements.
            if(data != null && data.StaticData.TutorialType == tutorialTypeToActivate && data.CurrentStep == tutorialStepToActivate)
            {
                if(!animationComponent.isPlaying)
                {
                    animationComponent.Play();
                }
            }
            else
            {
                if(animationComponent.isPlaying)
                {
                    animationComponent.Stop();
                }
                for(int i = 0; i < elementsToActivate.Count; i++)
                {
                    elementsToActivate[i].SetActive(false);
                }
            }
        }
    }
    #endregion

    #region functions
    public void SetNewValues(TutorialType type, int step)
    {
        tutorialTypeToActivate = type;
        tutorialStepToActivate = step;
        // A zero timer makes the next Update check right away instead of waiting up to 2 seconds.
        checkTimer = 0f;
    }
    #endregion
}
