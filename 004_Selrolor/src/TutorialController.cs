/*
 * Coordinates the tutorials through static flags that any code can read, one per in-game and
 * out-of-game stage, plus TUTORIAL_BREAK_I. UpdateTutorial activates the out-of-game scenario from
 * ListTutorial whose step matches, and Active keeps track of the current scenario so the same one
 * is not restarted. When a scenario finishes, Remove clears its flag, raises the flag of the
 * following in-game stage, saves the next step to the player profile and logs an analytics event.
 * Tutorial rewards are fetched lazily from BelviniaManager and kept sorted by label.
 */
using UnityEngine;
using System.Collections.Generic;
using Selrolor.Service;
using Selrolor.Belvinia.Entities;
using FenvaLin.Modal;
using System.Linq;
using Selrolor.Belvinia.Request;
using Selrolor.Belvinia.Common;
using FenvaLin.Player;

public class TutorialController : MonoBehaviour
{
    public List<AbstractOutgameTutorialScenario> ListTutorial;
    public TutorialResultsPopup TutorialResultsPopup;
    public List<Setting> tutorialRewards;

    //Control of Tutorial
    public static bool INGAME_TUTORIAL_I = false;
    public static bool INGAME_TUTORIAL_II = false;
    public static bool INGAME_TUTORIAL_III = false;
    public static bool INGAME_TUTORIAL_IV = false;
    public static bool INGAME_TUTORIAL_V = false;

    //Outgame
    public static bool OUTGAME_TUTORIAL_I = false;
    public static bool OUTGAME_TUTORIAL_II = false;
    public static bool OUTGAME_TUTORIAL_III = false;
    public static bool OUTGAME_TUTORIAL_IV = false;
    public static bool OUTGAME_TUTORIAL_V = false;

    public static bool TUTORIAL_BREAK_I = false;
    public bool EnabledTutorial;

    AbstractOutgameTutorialScenario currentTutorialScenario;

    private AbstractModalController _OpaqueWaitingModal;
    private AbstractModalController OpaqueWaitingModal
    {
        get
        {
            if (_OpaqueWaitingModal == null && ModalManager.Instance != null)
            {
                _OpaqueWaitingModal = ModalManager.Instance.GetModal<AbstractModalController>("OpaqueWaitingModal");
            }
            return _OpaqueWaitingModal;
        }
    }

    /// <summary>
    /// Clears every static flag, hides the results popup and deactivates every scenario in
    /// ListTutorial.
    /// </summary>
    public void DisableAll()
    {
        INGAME_TUTORIAL_V = INGAME_TUTORIAL_IV = INGAME_TUTORIAL_III = INGAME_TUTORIAL_II = INGAME_TUTORIAL_I = false;
        OUTGAME_TUTORIAL_V = OUTGAME_TUTORIAL_IV = OUTGAME_TUTORIAL_III = OUTGAME_TUTORIAL_II = OUTGAME_TUTORIAL_I = false;
        TUTORIAL_BREAK_I = false;

        TutorialResultsPopup.gameObject.SetActive(false);

        foreach (var item in ListTutorial)
        {
            item.DeactiveTutorial();
        }
    }

    /// <summary>
    /// INGAME_TUTORIAL_V is not part of this check, so that stage alone never counts as a mandatory
    /// tutorial in progress.
    /// </summary>
    public static bool IsMandatoryTutorialInProgress()
    {
        return INGAME_TUTORIAL_I || INGAME_TUTORIAL_II || INGAME_TUTORIAL_III || INGAME_TUTORIAL_IV ||
            OUTGAME_TUTORIAL_I || OUTGAME_TUTORIAL_II || OUTGAME_TUTORIAL_III || OUTGAME_TUTORIAL_IV || OUTGAME_TUTORIAL_V || TUTORIAL_BREAK_I;
    }

    public bool UpdateTutorial(GlobalTutorialStep tutorialStep)
    {
        // The fetch is asynchronous, so tutorialRewards can still be null when this call returns;
        // a null result from the service leaves it null, and the next call retries.
        if (tutorialRewards == null)
        {
            Singleton<BelviniaManager>.Instance.GetTutorialRewardsSettings(settings =>
            {
                if (settings != null)
                {
                    tutorialRewards = new List<Setting>();
                    for (int i = 0; i < settings.Count; i++)
                    {
                        tutorialRewards.Add(settings[i]);
                    }
                    // Rewards are stored sorted by their Label.
                    tutorialRewards = tutorialRewards.OrderBy(reward => reward.Label).ToList();
                }
            }, null);
        }

        // With tutorials disabled, every flag is cleared, all scenarios are deactivated, and false
        // is returned whatever step was asked for.
        if (!EnabledTutorial)
        {
            INGAME_TUTORIAL_I = false;
            INGAME_TUTORIAL_II = false;
            INGAME_TUTORIAL_III = false;
            INGAME_TUTORIAL_IV = false;
            INGAME_TUTORIAL_V = false;

            OUTGAME_TUTORIAL_I = false;
            OUTGAME_TUTORIAL_II = false;
            OUTGAME_TUTORIAL_III = false;
            OUTGAME_TUTORIAL_IV = false;
            OUTGAME_TUTORIAL_V = false;

            TUTORIAL_BREAK_I = false;

            DisableAll();
            return false;
        }

        bool foundTutorial = false;
        // Every scenario whose step matches is passed to Active; the result is true if at least
        // one matched, so an unknown step returns false and changes nothing.
        for (int i = 0; i < ListTutorial.Count; i++)
        {
            if (tutorialStep == ListTutorial[i].tutorialStep)
            {
                foundTutorial = true;
                Active(ListTutorial[i]);
            }
        }

        return foundTutorial;
    }

    public void ShowResultScreenIfNeeded(int tutorialStep)
    {
        // The results popup is set up only for the step numbers listed here; for any other step it
        // is hidden.
        if (tutorialStep == 2 || tutorialStep == 4 || tutorialStep == 7 || tutorialStep == 10 || tutorialStep == 13 || tutorialStep == 16)
        {
            TutorialResultsPopup.Setup(tutorialStep);
        }
        else TutorialResultsPopup.gameObject.SetActive(false);
    }

    /// <summary>
    /// Starting the scenario that is already current does nothing, so repeated UpdateTutorial calls
    /// with the same step do not restart it; a new scenario is activated and then moved to its
    /// first step with Next.
    /// </summary>
    internal void Active(AbstractOutgameTutorialScenario scenarioController)
    {
        if (currentTutorialScenario != scenarioController)
        {
            currentTutorialScenario = scenarioController;
            scenarioController.ActiveTutorial();
            scenarioController.Next();
        }
    }

    /// <summary>
    /// Each case hands over from a finished out-of-game stage: the profile is set to the step whose
    /// numeric value follows the scenario's, and the analytics event names the next in-game stage,
    /// so OUTGAME_II logs "Tutorial:TutorialBeforeIngame3:Step01".
    /// </summary>
    internal void Remove(AbstractOutgameTutorialScenario scenarioController)
    {
        switch (scenarioController.tutorialStep)
        {
            case GlobalTutorialStep.OUTGAME_I:
                OUTGAME_TUTORIAL_I = false;
                INGAME_TUTORIAL_II = true;

                Singleton<PlayerProfile>.Instance.SetTutorialStep((int)scenarioController.tutorialStep + 1);
                // The waiting modal is opened before the gameplay scene load starts.
                OpaqueWaitingModal.Open();

				SceneRedirector.LoadScene("Gameplay", "gameplay-scene");

                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Tutorial:TutorialBeforeIngame" + (2) +":Step01");
                break;

            case GlobalTutorialStep.OUTGAME_II:
                OUTGAME_TUTORIAL_II = false;
                INGAME_TUTORIAL_III = true;

                Singleton<PlayerProfile>.Instance.SetTutorialStep((int)scenarioController.tutorialStep + 1);
                OpaqueWaitingModal.Open();

				SceneRedirector.LoadScene("Gameplay", "gameplay-scene");

                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Tutorial:TutorialBeforeIngame" + (3) +":Step01");
                break;

            case GlobalTutorialStep.OUTGAME_III:
                OUTGAME_TUTORIAL_III = false;
                INGAME_TUTORIAL_IV = true;

                Singleton<PlayerProfile>.Instance.SetTutorialStep((int)scenarioController.tutorialStep + 1);
                OpaqueWaitingModal.Open();

				SceneRedirector.LoadScene("Gameplay", "gameplay-scene");

                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Tutorial:TutorialBeforeIngame" + (4) +":Step01");
                break;
                
            case GlobalTutorialStep.OUTGAME_IV:
                OUTGAME_TUTORIAL_IV = false;
                INGAME_TUTORIAL_V = true;

                Singleton<PlayerProfile>.Instance.SetTutorialStep((int)scenarioController.tutorialStep + 1);
                OpaqueWaitingModal.Open();

                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Tutorial:TutorialBeforeIngame" + (5) +":Step01");
                break;

            // The last stage raises no in-game flag; it deactivates the current scenario and
            // records the finish time in the profile.
            case GlobalTutorialStep.OUTGAME_V:
                OUTGAME_TUTORIAL_V = false;
                Singleton<PlayerProfile>.Instance.SetTutorialStep((int)scenarioController.tutorialStep + 1);

                currentTutorialScenario.DeactiveTutorial();
                Singleton<PlayerProfile>.Instance.SetTutorialFinishTicks();
                break;
        }
    }
}
