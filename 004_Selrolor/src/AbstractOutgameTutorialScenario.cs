/*
 * Shows a tutorial as a sequence of parts, one at a time, and reports each step to GameAnalytics.
 * ActiveTutorial resets the position to -1 and hides every part. Next or GoToStep then hides the
 * current part, shows the new one and sends a design event. Moving past the last part sets
 * finished and removes the scenario from TutorialController. After that, all three ignore further
 * calls. Subclasses override tutorialStep to pick which outgame tutorial number the analytics
 * events carry.
 */
using System.Collections.Generic;
using GameAnalyticsSDK;
using FenvaLin.Player;
using UnityEngine;
using UnityEngine.UI;

public abstract class AbstractOutgameTutorialScenario : MonoBehaviour
{
    protected const float ANIMATION_TIME_FACTOR = 0.5f;

    private const string TUTORIAL_CATEGORY_NAME = "Tutorial";
    private const string TUTORIAL_STEP_NAME = "Step";
    private const string TUTORIAL_OUTGAME_NAME = "OutgameTutorial_";

    public List<OutgameTutorialPart> ListTutorialSteps;
    [SerializeField]
    protected Image tutorialOverlay;

    public TutorialController TutorialController;

    protected bool finished;
    protected bool isAnimationEnd;

    protected FENVALINScreenManager screenManager { get { return ScreenManager.Instance as FENVALINScreenManager; } }

    /// <summary>
    /// The base value END falls through to tutorial number 5 in SendAnalyticsEvent.
    /// </summary>
    public virtual GlobalTutorialStep tutorialStep { get { return GlobalTutorialStep.END; } }
    public int CurrentStep { get; protected set; }
    
    public bool TutorialActive { get; protected set; }

    // Use this for initialization
    protected void Start()
    {
        // Keeps the object hidden at startup unless ActiveTutorial already ran before Start.
        gameObject.SetActive(TutorialActive);
    }

    public virtual void ActiveTutorial()
    {
        if (finished)
        {
            return;
        }

        // -1 means no part is shown yet, so the first Next shows part 0.
        CurrentStep = -1;
        TutorialActive = true;

        for (int i = 0; i < ListTutorialSteps.Count; i++)
        {
            ListTutorialSteps[i].PartGameObject.SetActive(false);
        }

        gameObject.SetActive(TutorialActive);
    }

    public virtual void DeactiveTutorial()
    {
        TutorialActive = false;
        gameObject.SetActive(TutorialActive);
    }

    public virtual void Next()
    {
        if (finished)
        {
            return;
        }

        // Example with 3 parts: Next shows parts 0, 1 and 2 in turn, and a Next while on part 2
        // finishes the scenario.
        if (CurrentStep < ListTutorialSteps.Count - 1)
        {
            if(CurrentStep >= 0)
            {
                ListTutorialSteps[CurrentStep].PartGameObject.SetActive(false);
            }

            CurrentStep++;
            ListTutorialSteps[CurrentStep].PartGameObject.SetActive(true);

            SendAnalyticsEvent();
        }
        else
        {
            finished = true;
            this.TutorialController.Remove(this);
        }
    }

    public virtual void GoToStep(int nextStep)
    {
        if (finished)
        {
            return;
        }

        // A negative nextStep does nothing, while any nextStep at or past Count finishes the
        // scenario the same way Next does after the last part.
        if (nextStep >= 0 && nextStep < ListTutorialSteps.Count)
        {
            // CurrentStep is -1 before the first step, so it is range-checked before hiding.
            if (CurrentStep >= 0 && CurrentStep < ListTutorialSteps.Count)
            {
                ListTutorialSteps[CurrentStep].PartGameObject.SetActive(false);
            }

            CurrentStep = nextStep;
            ListTutorialSteps[CurrentStep].PartGameObject.SetActive(true);

            SendAnalyticsEvent();
        }
        else if (nextStep >= ListTutorialSteps.Count)
        {
            finished = true;
            this.TutorialController.Remove(this);
        }
    }

    protected virtual void SendAnalyticsEvent()
    {
        // Maps OUTGAME_I to OUTGAME_IV onto 1 to 4, and any other value onto 5.
        int globalStep = (tutorialStep == GlobalTutorialStep.OUTGAME_I ? 1 :
            tutorialStep == GlobalTutorialStep.OUTGAME_II ? 2 :
            tutorialStep == GlobalTutorialStep.OUTGAME_III ? 3 :
            tutorialStep == GlobalTutorialStep.OUTGAME_IV ? 4 :
            5);

        string str = string.Empty;
        // Zero-pads the 1-based step to two digits. CurrentStep 2 gives "Step03" and CurrentStep 9
        // gives "Step10", so an event reads like "Tutorial:OutgameTutorial_2:Step03".
        if (CurrentStep + 1 < 10)
        {
            str = "0";
        }

        GameAnalytics.NewDesignEvent(TUTORIAL_CATEGORY_NAME + ":" + TUTORIAL_OUTGAME_NAME + globalStep + ":" + TUTORIAL_STEP_NAME + str + (CurrentStep + 1));
    }
}
