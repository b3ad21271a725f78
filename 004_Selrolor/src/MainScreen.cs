using FenvaLin.Player;
using Selrolor.FenvaLin;
using UnityEngine;

// The main hub: its windows (career, multi-events, daily challenge, home...) side by side in a dragged panel,
// brought into view on entering as the screen manager's focus flags ask
public class MainScreen : AbstractScreen
{
	public DraggedPanel DraggedPanel;

	public CareersCardsList CareerCardList;

	[SerializeField]
	private DailyRewardsContainer dailyRewardsContainer;

	[SerializeField]
	private GameObject dailyChallengeWindow;

	[SerializeField]
	private int packEventContentID;

	public bool ScrollToPackEventWindow;

	[SerializeField]
	private MainHubLeaguesButton leaguesButton;

	[SerializeField]
	private MainHubMultiplayerButton multiplayerButton;

	public bool DailyChallengeWindowInitialized
	{
		get
		{
			return dailyChallengeWindow != null && dailyChallengeWindow.activeSelf;
		}
	}

	public DailyRewardsContainer GetDailyRewardsContainer()
	{
		return dailyRewardsContainer;
	}

	// the hub's buttons lead to the leagues screen and to a multi-event; the leagues' data is asked for as the hub opens
	public override void Start()
	{
		base.Start();
		Singleton<BelviniaManager>.Instance.SetupLeagues();
		leaguesButton.Setup(GoToLeagues);
		multiplayerButton.Setup(GoToMultiEvent, () => DraggedPanel.GoTo(packEventContentID, 0, false));
		RefreshEvents();
		// the pack event's window while one runs or the player's ended one is to claim (else its setup reloads the menu),
		// the new pack event popup, and a survey in its window that the player has not filled
		MultiplayerStateData multiplayer = Singleton<GameDataManager>.Instance.MultiplayerStateData;
		if (multiplayer.IsPackEventOngoing() || multiplayer.CurrentPackEventData != null)
			DraggedPanel.contents[packEventContentID].GetComponentInChildren<PackEventController>(true).Setup();
		multiplayer.CheckForNewAvailableEvents();
		SurveyStaticData survey = Singleton<GameDataManager>.Instance.Surveys.Find(s => s.StartDate < ServerTime.Now && ServerTime.Now < s.EndDate && !Singleton<PlayerProfile>.Instance.WasSurveyFilled(s.Id));
		if (survey != null)
			(ScreenManager.Instance as FENVALINScreenManager).SurveyQuestionModal.Setup(survey);
	}

	// Each multi-event's and today's challenge's data made or refreshed as the hub opens. One that has ended, its 15
	// minutes of grace over, gives the rewards of the player's ranks on its leaderboards of its dates, and the next one
	// starts. The daily challenge window's start page calls it too once its challenge has ended (its
	// changeToRewardsScreenDelegate): the window is closed while the challenge's rewards are claimed.
	public void RefreshEvents()
	{
		MultiplayerStateData multiplayer = Singleton<GameDataManager>.Instance.MultiplayerStateData;
		foreach (TournamentType type in System.Enum.GetValues(typeof(TournamentType)))
		{
			MultiEventData data = multiplayer.IsPlayerEventOutdatedAndReadyToClaim(type) ? multiplayer.GetMultiEventData(type) : null;
			if (data != null)
				data.FetchLeaderboardsFromStaticData(() => data.FetchCurrentLeaderboardsRanks(() => { multiplayer.ClaimRewardsAndFinish(type, null); multiplayer.IsPlayerEventOutdated(type); }), null);
		}
		DailyChallengeData challenge = multiplayer.IsDailyChallengeOutdatedAndReadyToClaim() ? multiplayer.CurrentDailyChallengeData : null;
		if (challenge != null)
		{
			dailyChallengeWindow.SetActive(false);
			challenge.FetchLeaderboardsFromStaticData(() => challenge.FetchCurrentLeaderboardsRanks(() => { multiplayer.ClaimDailyChallengeRewardsAndFinish(null); multiplayer.IsDailyChallengeOutdated(); dailyChallengeWindow.SetActive(true); }), null);
		}
	}

	// a played head-to-head match's result popup, once the matches are known, while the hub shows
	private void Update()
	{
		Singleton<BelviniaManager>.Instance.SetupHeadToHeadResultPopupIfNeeded();
	}

	private void GoToLeagues()
	{
		FENVALINScreenManager manager = ScreenManager.Instance as FENVALINScreenManager;
		(manager.LeaguesScreen as HeadToHeadLeaguesScreen).Refresh();
		manager.Change(manager.LeaguesScreen);
	}

	private void GoToMultiEvent(TournamentType type)
	{
		FENVALINScreenManager manager = ScreenManager.Instance as FENVALINScreenManager;
		(manager.WeeklyEventScreen as WeeklyScreen).Setup(type);
		manager.Change(manager.WeeklyEventScreen);
	}

	public override void TransitionIn()
	{
		base.TransitionIn();
		dailyRewardsContainer.OfferDailyRewardIfAvailable();
		if (ScrollToPackEventWindow)
		{
			ScrollToPackEventWindow = false;
			DraggedPanel.GoTo(packEventContentID, 0, false);
		}
		else if (screenManager.FocusOnCurrentCareerStep)
		{
			screenManager.FocusOnCurrentCareerStep = false;
			CareerCardList.Redirect(Singleton<PlayerProfile>.Instance.GetSeasonCurrentCompetitionId());
		}
		else if (screenManager.FocusOnDefaultMultiEvent)
		{
			screenManager.FocusOnDefaultMultiEvent = false;
			DraggedPanel.GoTo(DailyChallengeWindowInitialized ? DraggedPanel.initContentID - 2 : DraggedPanel.initContentID - 1, 0, false);
		}
		else if (screenManager.FocusOnDailyChallenge)
		{
			screenManager.FocusOnDailyChallenge = false;
			DraggedPanel.GoTo(DraggedPanel.initContentID - 1, 0, false);
		}
		else if (screenManager.FocusOnMainHub)
		{
			DraggedPanel.GoTo(DraggedPanel.initContentID, 0, false);
		}
	}
}
