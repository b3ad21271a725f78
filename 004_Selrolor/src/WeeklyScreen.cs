/*
 * Runs the weekly tournament flow as pages of a DraggedPanel, indexed by EWeeklyScreen. Setup
 * passes the tournament type to the three sub-screens and fills the list of accepted leagues.
 * TransitionIn rebuilds the panel, disables dragging and wires the next and previous buttons.
 * goToNext checks the chosen team before stage selection and opens a confirmation modal instead of
 * moving on when the team is rejected. The team controller's callbacks switch between team and
 * replacement modes. Replacement hides navigation and sends Back to team management. Modals are
 * fetched from ModalManager on first use.
 */
using DG.Tweening;
using GameAnalyticsSDK;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WeeklyScreen : AbstractScreen
{
    public DraggedPanel draggedPanel;
    public TeamController teamController;
    public WeeklyEventMyRanksScreen WeeklyEventMyRanksScreen;
    public WeeklyEventMultiplayerRanking WeeklyEventMultiplayerRanking;
    public WeeklyEventLaunchStage WeeklyEventLaunchStage;

    public UnityEngine.UI.Button nextButton;
    public UnityEngine.UI.Button prevButton;

    private ConfirmTeamModalController _ConfirmTeamModal;
    /// <summary>
    /// Looks the modal up on first access and caches it; it returns null while ModalManager is
    /// missing.
    /// </summary>
    private ConfirmTeamModalController ConfirmTeamModal
    {
        get
        {
            if (_ConfirmTeamModal == null && ModalManager.Instance != null)
            {
                _ConfirmTeamModal = ModalManager.Instance.GetModal<ConfirmTeamModalController>("ConfirmTeamModal");
            }
            return _ConfirmTeamModal;
        }
    }

    public ReplacementController replacementController;

    public List<LeagueCategory> accepteds;
    public List<GameObject> AcceptedLeaguesNotifications;


    /// <summary>
    /// Set by toggleReplacement; while true, Back leaves the replacement view instead of the
    /// screen.
    /// </summary>
    public bool InReplace = false;
    private TeamController currentTeamController = null;

    public override AbstractScreen CustomPrevScreen()
    {
        if (InReplace)
        {
            // Switches the controller back to team management and returns this screen, so
            // navigation stays here.
            currentTeamController.ToTeamManagment(false);
            return this;
        }

        return base.CustomPrevScreen();
    }


    /// <summary>
    /// Called through the team controller's environment callback and mirrors the controller's
    /// inReplace flag.
    /// </summary>
    public void toggleReplacement(TeamController _currentTeamController)
    {
        currentTeamController = _currentTeamController;
        if (currentTeamController.inReplace)
        {
            toReplace();
            InReplace = true;
        }
        else
        {
            toTeam();
            InReplace = false;
        }
        // Allowed states are refreshed now and again after 0.55 s. Invoke finds the method by its
        // string name, so renaming updateAlloweds would silently stop the delayed call.
        Invoke("updateAlloweds", 0.55f);
        updateAlloweds();
        replacementController.teamController = currentTeamController;
    }

    public override void Build()
    {
        base.Build();
        // Build connects the team controller so that mode switches and team changes refresh this
        // screen.
        teamController.changeEnvironmentCallback = toggleReplacement;
        teamController.changeTeamSetCallback = updateAlloweds;
    }

    private NotEnoughStaminaModalController _NotEnoughStaminaModal;
    private NotEnoughStaminaModalController NotEnoughStaminaModal
    {
        get
        {
            if (_NotEnoughStaminaModal == null && ModalManager.Instance != null)
            {
                _NotEnoughStaminaModal = ModalManager.Instance.GetModal<NotEnoughStaminaModalController>("NotEnoughStaminaModal");
            }
            return _NotEnoughStaminaModal;
        }
    }

    public void OpenPlaypassModal()
    {
        print(NotEnoughStaminaModal);
        NotEnoughStaminaModal.SetModalType();
        // Replaces any earlier confirm callback with one that does nothing.
        NotEnoughStaminaModal.confirmCallback = () =>
        {
          
        };
        screenManager.OpenInteractiveElement(NotEnoughStaminaModal);
    }

    public bool toGame()
    {
        // With zero or fewer tickets the play-pass modal opens and false is returned; otherwise
        // the gameplay scene loads.
        if (Singleton<GameDataManager>.Instance.PlayerStateData.TourTickets <= 0)
        {
            OpenPlaypassModal();
            return false;
        }

        SceneRedirector.LoadScene("Gameplay", "gameplay-scene");
        return true;
    }

    private List<int> toRemoveAfter;

    public override void endTransitionOut()
    {
        // The panel contents are destroyed and reset after the outgoing transition, and
        // TransitionIn builds them again.
        draggedPanel.DestroyContents();
        draggedPanel.Reset(-1);
        Disable();
        base.endTransitionOut();
    }

    public override void TransitionOut(UIManager.IInteractiveElement _nextScreen, List<System.Action> callbacks = null)
    {
        // Forces the team controller out of replacement before the screen leaves.
        teamController.ToTeamManagment(true);
        base.TransitionOut(_nextScreen, callbacks);
    }

    public void toReplace()
    {
        prevButton.gameObject.SetActive(false);
        nextButton.gameObject.SetActive(false);
    }

    public void toTeam()
    {
        prevButton.gameObject.SetActive(true);
        nextButton.gameObject.SetActive(true);
        updateAlloweds();
    }


    /// <summary>
    /// The values are the page indices compared with draggedPanel IDs, so their order must match
    /// the page order.
    /// </summary>
    private enum EWeeklyScreen
    {
        MY_RANKS,
        LEADERBOARDS,
        TEAM_SELECTION,
        STAGE_SELECTION
    }

    public override void TransitionIn()
    {
        Enable();
        screenManager.FocusOnMainHub = true;

        draggedPanel.DestroyContents();

        if (toRemoveAfter != null)
        {
            // Indices are removed in list order, so each removal shifts the later entries down;
            // indices past the end are skipped.
            foreach (var a in toRemoveAfter)
            {
                if (draggedPanel.starterContents != null)
                {
                    if (draggedPanel.starterContents.Count > a)
                    {
                        draggedPanel.starterContents.RemoveAt(a);
                    }
                }
            }
        }

        // The panel is cleared again after the removals, then initialised, built, reset and faded
        // in.
        draggedPanel.DestroyContents();
        draggedPanel.Init();
        draggedPanel.Build();
        draggedPanel.Reset(-1);
        draggedPanel.Fade(0, 1, 0.8f, 0.5f);

        // With dragging off, pages change only through the buttons, which is where the team check
        // happens.
        draggedPanel.DeativeDrag();

        // Listeners are removed first so that repeated TransitionIn calls do not stack duplicate
        // handlers.
        nextButton.onClick.RemoveAllListeners();
        nextButton.onClick.AddListener(() =>
        {
            Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
            goToNext();
        });

        prevButton.onClick.RemoveAllListeners();
        prevButton.onClick.AddListener(() =>
        {
            Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
            goToPrev();
        });
        prevButton.gameObject.SetActive(false);

        base.TransitionIn();
        // The flow starts on the first page, so only Next is shown.
        nextButton.gameObject.SetActive(true);
        prevButton.gameObject.SetActive(false);
        currentTeamController = teamController;

        replacementController.ShowCyclistsInBusy();
        replacementController.teamController = currentTeamController;

        // Analytics
        GameAnalytics.NewDesignEvent("MultiEvent:" + tournamentType.ToString());
    }

    /// <summary>
    /// For example, from page 2 this goes to page 1 and keeps Previous visible. From page 1 it goes
    /// to page 0 and hides Previous.
    /// </summary>
    private void goToPrev()
    {
        nextButton.gameObject.SetActive(true);
        int cur = draggedPanel.GetCurrentID();
        int dist = cur - 1;
        if (dist >= 0)
        {
            draggedPanel.GoTo(dist);
        }
        if (dist <= 0)
        {
            prevButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Marks each cyclist's card. Cards in leagues that are not accepted are flagged as not
    /// allowed. Busy cards show as busy and switch the controller to busy mode, which is never
    /// switched off here. Accepted cards that are not busy are cleared. The card list must be at
    /// least as long as the cyclist list.
    /// </summary>
    private void updateAlloweds()
    {
        if (currentTeamController != null)
        {
            if (currentTeamController.cardList != null && currentTeamController.cardList.Length > 0)
            {
                var clist = currentTeamController.GetCurrentCyclists();
                for (int i = 0; i < clist.Count; i++)
                {
                    currentTeamController.cardList[i].updateState();
                    if (!accepteds.Contains(clist[i].StaticData.LeagueLevel)) currentTeamController.cardList[i].notAllowedState();
                    if (currentTeamController.cardList[i].cyclistModel.IsBusyWithTour())
                    {
                        currentTeamController.cardList[i].ShowBusy();
                        currentTeamController.isBusyMode = true;
                    }
                    else if (accepteds.Contains(clist[i].StaticData.LeagueLevel))
                    {
                        currentTeamController.cardList[i].removeNotAllowedState();

                    }
                }
            }
        }
    }

    private void goToNext()
    {
        prevButton.gameObject.SetActive(true);
        nextButton.gameObject.SetActive(true);
        int cur = draggedPanel.GetCurrentID();
        int dist = cur + 1;
        bool sgo = false;
        // For example, moving from page 1 to page 2 refreshes the card states. Moving from page 2
        // to page 3 first checks the team.
        if (dist == (int)EWeeklyScreen.TEAM_SELECTION)
        {
            updateAlloweds();
        }
        else if (dist == (int)EWeeklyScreen.STAGE_SELECTION)
        {
            var allowed = true;
            var clist = currentTeamController.GetCurrentCyclists();
            // Any busy cyclist, or any cyclist from a league that is not accepted, rejects the
            // team.
            foreach (var c in clist)
            {
                if (c.IsBusyWithTour())
                {
                    allowed = false;
                }
                if (!accepteds.Contains(c.StaticData.LeagueLevel))
                {
                    allowed = false;
                }
            }

            // The current team index must be below the last unlocked slot; an equal or higher
            // index rejects the team.
            if (Singleton<FenvaLin.Player.PlayerInventory>.Instance.LastUnlockedTeamSlot() <= teamController.currentTeamID)
            {
                allowed = false;
            }

            if (!allowed)
            {

                ConfirmTeamModal.confirmCallback = null;
                ConfirmTeamModal.setAccepteds(accepteds);
                ConfirmTeamModal.SetWrong();
                // sgo stops the page change so the player stays on team selection behind the
                // modal.
                sgo = true;
                screenManager.OpenInteractiveElement(ConfirmTeamModal);
            }
            else
            {
                // Stage selection is the last page, so Next is hidden.
                nextButton.gameObject.SetActive(false);
            }
        }
        if (!sgo) draggedPanel.GoTo(dist);
    }

    private void buildStageContent(GameObject content, EtapeData etapeModel, bool locked, bool completed, CompetitionType competitionType, int competitionRawType)
    {
    }

    /// <summary>
    /// STANDARD, ONE_DAY_EVENT and any other value accept all three leagues and show every notice.
    /// Each single-league type shows only the notice at index 0, 1 or 2.
    /// </summary>
    public void Setup(TournamentType type)
    {
        tournamentType = type;
        WeeklyEventMyRanksScreen.TournamentType = type;
        WeeklyEventMultiplayerRanking.TournamentType = type;
        WeeklyEventLaunchStage.TournamentType = type;

        accepteds.Clear();
        switch (type)
        {
            case TournamentType.STANDARD:
            default:
                accepteds.Add(LeagueCategory.BRONZE);
                accepteds.Add(LeagueCategory.SILVER);
                accepteds.Add(LeagueCategory.GOLD);
                for (int i = 0; i < AcceptedLeaguesNotifications.Count; i++) AcceptedLeaguesNotifications[i].SetActive(true);
                break;
            case TournamentType.BRONZE_ONLY:
                accepteds.Add(LeagueCategory.BRONZE);
                for (int i = 0; i < AcceptedLeaguesNotifications.Count; i++) AcceptedLeaguesNotifications[i].SetActive((i == 0));
                break;
            case TournamentType.SILVER_ONLY:
                accepteds.Add(LeagueCategory.SILVER);
                for (int i = 0; i < AcceptedLeaguesNotifications.Count; i++) AcceptedLeaguesNotifications[i].SetActive((i == 1));
                break;
            case TournamentType.GOLD_ONLY:
                accepteds.Add(LeagueCategory.GOLD);
                for (int i = 0; i < AcceptedLeaguesNotifications.Count; i++) AcceptedLeaguesNotifications[i].SetActive((i == 2));
                break;
            case TournamentType.ONE_DAY_EVENT:
                accepteds.Add(LeagueCategory.BRONZE);
                accepteds.Add(LeagueCategory.SILVER);
                accepteds.Add(LeagueCategory.GOLD);
                for (int i = 0; i < AcceptedLeaguesNotifications.Count; i++) AcceptedLeaguesNotifications[i].SetActive(true);
                break;
        }

        // The sub-screens are refreshed after the type and the accepted leagues are set.
        WeeklyEventMyRanksScreen.ForceRefresh();
        WeeklyEventMultiplayerRanking.ForceRefresh();
        WeeklyEventLaunchStage.ForceRefresh();
    }

    /// <summary>
    /// Read by TransitionIn for its analytics event; it holds the enum default until Setup runs.
    /// </summary>
    private TournamentType tournamentType;
}
