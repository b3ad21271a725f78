/*
 * Hosts the daily-challenge flow as a two-page dragged panel with dragging turned off, so the
 * pages at index 0 and 1 are reached only through the prev and next buttons. It passes building,
 * leaving and back navigation on to the team selection child and allows a game to start only when
 * the player has tour tickets. Setup makes both child screens refresh on their next update.
 */
using GameAnalyticsSDK;
using System;
using System.Collections.Generic;
using FenvaLin.UserMessages;
using UnityEngine;
using UnityEngine.UI;

public class DailyChallengeScreen : AbstractScreen
{
    [SerializeField] private DraggedPanel draggedPanel;
    [SerializeField] private DailyChallengeMyRankScreen myRanksAndLeaderboards;
    [SerializeField] private DailyChallengeTeamSelectionScreen teamSelectionWithParticipationRewards;
    public Button nextButton;
    public Button prevButton;

    private bool resultsShown;

    public override void Build()
    {
        base.Build();
        teamSelectionWithParticipationRewards.Build();
    }

    public override void TransitionIn()
    {
        this.Enable();
        this.screenManager.FocusOnMainHub = true;

        draggedPanel.DestroyContents();
        draggedPanel.Init();
        draggedPanel.Build();
        draggedPanel.Reset();
        draggedPanel.Fade(0, 1, 0.8f, 0.5f);
        draggedPanel.DeativeDrag();

        // Listeners are cleared first because TransitionIn runs on every entry; without this, each
        // visit would add another handler and one click would fire several times.
        nextButton.onClick.RemoveAllListeners();
        nextButton.onClick.AddListener(() =>
        {
            SoundManager.Instance.PlaySound("MENU_SELECT");
            GoToNext();
        });

        prevButton.onClick.RemoveAllListeners();
        prevButton.onClick.AddListener(() =>
        {
            SoundManager.Instance.PlaySound("MENU_SELECT");
            GoToPrev();
        });

        // On entry only the next button is shown, the same state GoToPrev leaves.
        base.TransitionIn();
        nextButton.gameObject.SetActive(true);
        prevButton.gameObject.SetActive(false);

        GameAnalytics.NewDesignEvent("DailyChallenge:Enter");
    }

    public override void TransitionOut(UIManager.IInteractiveElement _nextScreen, List<Action> callbacks=null)
    {
        teamSelectionWithParticipationRewards.ToTeamManagement();
        base.TransitionOut(_nextScreen, callbacks);
    }

    public override void endTransitionOut()
    {
        draggedPanel.DestroyContents();
        draggedPanel.Reset();
        this.Disable();
        base.endTransitionOut();
    }

    /// <summary>
    /// While the team selection reports InReplace, back calls BackToTeamManagement and returns this
    /// screen, so navigation stays here.
    /// </summary>
    public override AbstractScreen CustomPrevScreen()
    {
        if (teamSelectionWithParticipationRewards.InReplace)
        {
            teamSelectionWithParticipationRewards.BackToTeamManagement();
            return this;
        }

        return base.CustomPrevScreen();
    }

    /// <summary>
    /// With no tour tickets, the playpass modal opens and the method returns false without loading.
    /// Otherwise it loads the gameplay scene and returns true.
    /// </summary>
    public bool ToGame()
    {
        if (GameDataManager.Instance.PlayerStateData.TourTickets <= 0)
        {
            teamSelectionWithParticipationRewards.OpenPlaypassModal();
            return false;
        }

        GameAnalytics.NewDesignEvent("DailyChallenge:Play");
        SceneRedirector.LoadScene("Gameplay", "gameplay-scene");
        return true;
    }

    /// <summary>
    /// A button is shown only when show and its own flag are both true.
    /// </summary>
    public void ShowButtons(bool show = true, bool previous = true, bool next = true)
    {
        prevButton.gameObject.SetActive(show && previous);
        nextButton.gameObject.SetActive(show && next);
    }

    private void GoToPrev()
    {
        ShowButtons(true, false, true);
        draggedPanel.GoTo(0);
    }

    private void GoToNext()
    {
        ShowButtons(true, true, false);
        draggedPanel.GoTo(1);
    }

    public void Setup()
    {
        myRanksAndLeaderboards.ForceRefresh();
        teamSelectionWithParticipationRewards.ForceRefresh();
    }
}
