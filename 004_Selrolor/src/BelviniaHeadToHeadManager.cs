/*
 * Keeps the player's head-to-head matches in server messages and drives their result popups. Setup
 * fetches the player's incoming head_to_head messages, prunes duplicate, finished and stale ones,
 * and resolves each rival to a server profile or a fake player. Interrupted games are then closed
 * out, and a queue is built of matches whose result popup should show. Counters and
 * resultsHandlingInProgress track outstanding async work, and Update restarts loading only when
 * all are idle and AllInitialized is false. Match state is saved by sending the match JSON as a
 * message to the rival or to the player's own profile, after which the message for the old state
 * is deleted.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

using UnityEngine;

using Selrolor.Belvinia;
using Selrolor.Belvinia.Entities;
using Selrolor.Belvinia.Services;

using DG.Tweening;

using FenvaLin.Localization;
using FenvaLin.Player;

using Selrolor.Belvinia.Request.BestHttp;

public class BelviniaHeadToHeadManager
{
	/// <summary>
	/// Number of RemoveMessage coroutines in flight; each one increments this at its start and
	/// decrements it on every exit path, so Update waits for deletes to finish.
	/// </summary>
	private int messagesStillToRemove = 0;
	/// <summary>
	/// Set to the number of kept messages before rivals are resolved; each success or error
	/// decrements it, and reaching zero triggers the match-state check.
	/// </summary>
	private int messagesStillToHandle = 0;
	/// <summary>
	/// Interrupted matches being re-saved through PlayRivalFinished during loading; each callback
	/// decrements it.
	/// </summary>
	private int matchStateUpdatesStillToHandle = 0;
	/// <summary>
	/// True while SetupResultPopupIfNeeded is working through matchesToShowResultsFor; it blocks
	/// Setup until the queue is empty.
	/// </summary>
	private bool resultsHandlingInProgress = false;
	/// <summary>
	/// Self-addressed state messages whose send has not yet called back; the callback runs on both
	/// success and error, so it returns to zero.
	/// </summary>
	private int messagesSentToYourselfAwaitingCallback = 0;
	/// <summary>
	/// Stops a second fetch chain from starting while one runs; cleared when loading completes or
	/// when an interrupted match forces a reload.
	/// </summary>
	private bool initializationProcessInitialized = false;
	/// <summary>
	/// Match whose popup is on screen; once the popup is hidden it is marked seen and re-saved,
	/// then cleared.
	/// </summary>
	private HeadToHeadRivalData showingResultsForMatch = null;
	private HeadToHeadMatchResultsData showingResultsForMatchData = null;
	private List<Message> messages = new List<Message>();
	private List<HeadToHeadRivalData> matchesToShowResultsFor = new List<HeadToHeadRivalData>();
	/// <summary>
	/// Seconds left before the rivals list is rescanned for popups while the queue is empty;
	/// counted down with Time.deltaTime and reset to 2.
	/// </summary>
	private float showExpiredMatchesResultsTimer = 2.0f;
	/// <summary>
	/// Page size for matchmaking profile queries; the next page is requested at offset plus this
	/// value.
	/// </summary>
	private const int MATCHMAKING_PLAYERS_FETCHED_AT_ONE_TIME = 50;
	/// <summary>
	/// With a page size of 50, more pages are fetched while offset is at most 150. A search from
	/// offset 0 can therefore request offsets 0, 50, 100, 150 and 200 before falling back to a fake
	/// player.
	/// </summary>
	private const int MATCHMAKING_PLAYERS_FETCHING_MAX_TRIES = 3;

	public BelviniaHeadToHeadManager()
	{
		CurrentHeadToHeadRival = null;
		HeadToHeadRivals = new List<HeadToHeadRivalData>();
	}

	/// <summary>
	/// False whenever async work is started, which lets Update call Setup again once every counter
	/// is idle; set true when the popup queue has been built.
	/// </summary>
	public bool AllInitialized { get; private set; }
	public HeadToHeadRivalData CurrentHeadToHeadRival { get; private set; }
	public List<HeadToHeadRivalData> HeadToHeadRivals { get; private set; }

	/// <summary>
	/// Always clears AllInitialized, but starts the fetch chain only when no fetch is running and
	/// no counter or flag shows outstanding work.
	/// </summary>
	public void Setup()
	{
		AllInitialized = false;
		if (!initializationProcessInitialized &&
			messagesStillToHandle == 0 &&
			messagesStillToRemove == 0 &&
			matchStateUpdatesStillToHandle == 0 &&
			!resultsHandlingInProgress &&
			messagesSentToYourselfAwaitingCallback == 0)
		{
			initializationProcessInitialized = true;
			Coroutiner.StartCoroutine(FetchAllHeadToHeadMessages());
		}
	}

	/// <summary>
	/// Requests up to 100 newest messages addressed to the player with me_type head_to_head. On
	/// failure or an empty result it continues with an empty list, so the loading chain still
	/// completes.
	/// </summary>
	private IEnumerator FetchAllHeadToHeadMessages()
	{
		Criteria criteria = new Criteria();

		criteria.SetFieldFilter(MessageFields.Destination, Singleton<PlayerProfile>.Instance.GetProfile().Id);
		criteria.SetPropertyFilter("me_type", "head_to_head");
		criteria.OrderBy = new OrderBy(MessageFields.Created, SortOrders.Descending);
		criteria.Limit = 100;

		IRequest<IList<Message>> request = Registry.MessageRequestFactory.PrepareGetIncomingMessagesRequest(criteria);
		yield return request.Send();

		if (request.IsSuccessful)
		{
			if (request.Result != null && request.Result.Count > 0)
			{
				messages = request.Result.ToList();
			}
			else
			{
				messages = new List<Message>();
			}
		}
		else
		{
			Debug.LogError("BelviniaHeadToHeadManager::FetchAllHeadToHeadMessages - NOT SUCCESSFUL, error: " + (request.Error != null ? request.Error.ToString() : "NULL"));
			messages = new List<Message>();
		}

		FetchAllRivalsDataUsingMessages();
	}

	/// <summary>
	/// Rebuilds HeadToHeadRivals from scratch and starts one rival lookup per kept message; lookups
	/// may finish synchronously or in coroutines.
	/// </summary>
	private void FetchAllRivalsDataUsingMessages()
	{
		HeadToHeadRivals = new List<HeadToHeadRivalData>();

		// Pruning must happen before the count is taken, so only kept messages are awaited.
		messages = RemoveOldMessages(messages);

		messagesStillToHandle = messages.Count;

		for (int i = 0; i < messages.Count; ++i)
		{
			HeadToHeadMatchData matchData = new HeadToHeadMatchData(messages[i]);
			// The rival is whichever participant is not the local player.
			string rivalId = matchData.PlayerIdThatStarted.Equals(Singleton<PlayerProfile>.Instance.GetProfile().Id) ?
								matchData.PlayerIdThatWasChallenged : matchData.PlayerIdThatStarted;

			// Ids shorter than 15 characters are not looked up on the server; they resolve
			// synchronously to a fake player.
			if (rivalId.Length < 15)
			{
				RivalDataFetched(null, matchData);
			}
			else
			{
				Coroutiner.StartCoroutine(FetchRivalProfile(rivalId, matchData));
			}
		}

		// With no messages nothing would decrement the counter, so the next step is called
		// directly.
		if (messages.Count == 0)
		{
			CheckIfAnythingToDoWithCurrentStateOfMatches();
		}
	}

	/// <summary>
	/// Any failure, including a null profile, goes to RivalDataFetchError. That drops the match
	/// from HeadToHeadRivals but still counts it as handled.
	/// </summary>
	private IEnumerator FetchRivalProfile(string rivalProfileId, HeadToHeadMatchData matchData)
	{
		IRequest<Profile> request = Registry.ProfileRequestFactory.PrepareGetProfileRequest(rivalProfileId);
		yield return request.Send();

		if (request.IsSuccessful)
		{
			if (request.Result != null)
			{
				RivalDataFetched(request.Result, matchData);
			}
			else
			{
				RivalDataFetchError(new Exception("Player profile is null"));
			}
		}
		else
		{
			RivalDataFetchError(request.Error);
		}
	}

	/// <summary>
	/// A null profile means a fake rival. Its index comes from the number before the first '_' in
	/// the challenged player's id: "7_x" gives 7, or 0 if that index is outside the fake player
	/// list or the number does not parse.
	/// </summary>
	private void RivalDataFetched(Profile profile, HeadToHeadMatchData matchData)
	{
		if (profile != null)
		{
			HeadToHeadRivals.Add(new HeadToHeadRivalData(profile, matchData, false, false));
		}
		else
		{
			int indexFromBaseAttributes = 0;
			string[] baseAttributes = matchData.PlayerIdThatWasChallenged.Split(new char[] { '_' });
			if (baseAttributes != null && baseAttributes.Length > 0)
			{
				int.TryParse(baseAttributes[0], out indexFromBaseAttributes);
			}

			indexFromBaseAttributes = indexFromBaseAttributes >= 0 &&
						indexFromBaseAttributes < Singleton<GameDataManager>.Instance.TournamentsFakePlayerList.Count ? indexFromBaseAttributes : 0;
			HeadToHeadRivals.Add(new HeadToHeadRivalData(Singleton<GameDataManager>.Instance.TournamentsFakePlayerList[indexFromBaseAttributes], matchData, false, false));
		}

		messagesStillToHandle--;
		// Uses <= 0 so the check still runs if the counter goes below zero.
		if (messagesStillToHandle <= 0)
		{
			CheckIfAnythingToDoWithCurrentStateOfMatches();
		}
	}

	/// <summary>
	/// Logs the error and counts the message as handled, so one failed lookup does not stall
	/// loading.
	/// </summary>
	private void RivalDataFetchError(Exception ex)
	{
		Debug.LogError("BelviniaHeadToHeadManager::RivalDataFetchError - exception: " + ex.ToString());

		messagesStillToHandle--;
		if (messagesStillToHandle <= 0)
		{
			CheckIfAnythingToDoWithCurrentStateOfMatches();
		}
	}

	/// <summary>
	/// Each match whose gameplay was started but not finished is closed out as a loss. Clearing
	/// both flags makes Update rerun Setup after those saves finish, instead of building the popup
	/// queue now.
	/// </summary>
	private void CheckIfAnythingToDoWithCurrentStateOfMatches()
	{
		matchStateUpdatesStillToHandle = 0;
		for (int i = 0; i < HeadToHeadRivals.Count; ++i)
		{
			HeadToHeadRivalData rival = HeadToHeadRivals[i];
			if (rival.MatchData.DidPlayerStartedButNotFinishedGameplay())
			{
				matchStateUpdatesStillToHandle++;
				AllInitialized = false;
				initializationProcessInitialized = false;
				PlayRivalFinished(rival, false, () => 
					{
						matchStateUpdatesStillToHandle--;
					}, false);
			}
		}

		// Only when no interrupted match was found does loading finish here.
		if (matchStateUpdatesStillToHandle == 0)
		{
			CheckIfAnyResultPopupToShow();
		}
	}

	private void CheckIfAnyResultPopupToShow()
	{
		// Queues matches that have a result popup pending or that are expired, in HeadToHeadRivals
		// order, then marks loading complete.
		matchesToShowResultsFor = HeadToHeadRivals.FindAll(r => r.MatchData.IsResultPopupToShow() || r.MatchData.IsExpired());
		AllInitialized = true;
		initializationProcessInitialized = false;
	}

	/// <summary>
	/// Uses Time.deltaTime, so it expects to be called once per frame; it works only while the
	/// result popup is hidden.
	/// </summary>
	public void SetupResultPopupIfNeeded()
	{
		if (!ScreenManager.Instance.ResultPopup.gameObject.activeSelf)
		{
			// A popup was shown and is now closed: the match is marked seen (and expiration shown
			// if expired) and saved to the player's own messages.
			if (showingResultsForMatch != null)
			{
				showingResultsForMatch.MatchData.SeenAndClaimedByPlayer = true;

				if (showingResultsForMatch.MatchData.IsExpired())
				{
					showingResultsForMatch.MatchData.ExpirationShown = true;
				}
				
				messagesSentToYourselfAwaitingCallback++;
				AllInitialized = false;
				SendMessageWithUpdatedMatchState(showingResultsForMatch, () =>
					{
						messagesSentToYourselfAwaitingCallback--;
					}, true);

				showingResultsForMatch = null;
			}

			// A non-empty queue starts handling. Otherwise the list is rescanned every 2 seconds,
			// for example about every 120 calls at 60 frames per second.
			if (resultsHandlingInProgress == false && AllInitialized == true)
			{
				if (matchesToShowResultsFor.Count > 0)
				{
					resultsHandlingInProgress = true;
				}
				else
				{
					showExpiredMatchesResultsTimer -= Time.deltaTime;
					if (showExpiredMatchesResultsTimer <= 0f)
					{
						showExpiredMatchesResultsTimer = 2.0f;
						CheckIfAnyResultPopupToShow();
					}
				}
			}
			if (resultsHandlingInProgress == true)
			{
				// Pops the first queued match and opens its popup; the next call after it closes
				// saves it and moves on.
				if (matchesToShowResultsFor.Count > 0)
				{
					showingResultsForMatch = matchesToShowResultsFor[0];
					matchesToShowResultsFor.Remove(showingResultsForMatch);
					SetupResultsPopup();
				}
				else
				{
					// Clearing AllInitialized once the queue empties makes Update reload from the
					// server when everything is idle.
					resultsHandlingInProgress = false;
					AllInitialized = false;
				}
			}
		}

		// Runs on every call, whether or not the popup is visible.
		Update();
	}

	public void Update()
	{
		if (!AllInitialized &&
			messagesStillToHandle == 0 &&
			messagesStillToRemove == 0 &&
			matchStateUpdatesStillToHandle == 0 &&
			!resultsHandlingInProgress &&
			messagesSentToYourselfAwaitingCallback == 0)
		{
			Setup();
		}
	}

	/// <summary>
	/// Fills the popup for showingResultsForMatch: match counts seen from the player's side, a
	/// title and description, and the reward amounts.
	/// </summary>
	private void SetupResultsPopup()
	{
		HeadToHeadMatchResultsData matchResultsData = new HeadToHeadMatchResultsData();
		matchResultsData.RivalReference = showingResultsForMatch;
		matchResultsData.MatchResults = showingResultsForMatch.MatchData.GetResultsOfLastMatch();
		bool playerWasTheStarterForThisMatch = showingResultsForMatch.MatchData.PlayerIdThatStarted.Equals(Singleton<PlayerProfile>.Instance.GetProfile().Id);

		// The player's and rival's counts are swapped depending on whether the local player
		// started the match.
		matchResultsData.PlayerMatchNumber = playerWasTheStarterForThisMatch ?
				showingResultsForMatch.MatchData.MatchesPlayedByPlayerThatStarted : showingResultsForMatch.MatchData.MatchesPlayedByPlayerThatWasChallenged;
		matchResultsData.RivalMatchNumber = !playerWasTheStarterForThisMatch ?
				showingResultsForMatch.MatchData.MatchesPlayedByPlayerThatStarted : showingResultsForMatch.MatchData.MatchesPlayedByPlayerThatWasChallenged;

		matchResultsData.IsExpired = showingResultsForMatch.MatchData.IsExpired();

		// The rematch series counts as finished when the two players' match counts add up exactly
		// to RemachesCount.
		bool rematchFinished = (showingResultsForMatch.MatchData.MatchesPlayedByPlayerThatStarted +
							showingResultsForMatch.MatchData.MatchesPlayedByPlayerThatWasChallenged == Singleton<GameDataManager>.Instance.HeadToHeadStaticData.RemachesCount);
		bool shortStageResultsFromRealGame = showingResultsForMatch.MatchData.AreResultsFromPlayerGame();
		// Title priority is expired, then finished series, then ongoing. Each branch picks a
		// description variant by AreResultsFromPlayerGame and replaces {1} with the rival's name.
		if (matchResultsData.IsExpired == true)
		{
			matchResultsData.Title = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_HEAD_TO_HEAD_RESULT_POPUP_TITLE_EXPIRED");
			if (!shortStageResultsFromRealGame)
			{
				matchResultsData.Description = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_HEAD_TO_HEAD_RESULT_POPUP_DESCRIPTION_5").Replace("{1}", showingResultsForMatch.Name);
			}
			else
			{
				matchResultsData.Description = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_HEAD_TO_HEAD_RESULT_POPUP_DESCRIPTION_6").Replace("{1}", showingResultsForMatch.Name);
			}
		}
		else if (rematchFinished == true)
		{
			matchResultsData.Title = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_HEAD_TO_HEAD_RESULT_POPUP_TITLE_FINISHED");
			if (shortStageResultsFromRealGame)
			{
				matchResultsData.Description = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_HEAD_TO_HEAD_RESULT_POPUP_DESCRIPTION_3").Replace("{1}", showingResultsForMatch.Name);
			}
			else
			{
				matchResultsData.Description = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_HEAD_TO_HEAD_RESULT_POPUP_DESCRIPTION_4").Replace("{1}", showingResultsForMatch.Name);
			}
		}
		else
		{
			matchResultsData.Title = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_HEAD_TO_HEAD_RESULT_POPUP_TITLE");
			if (shortStageResultsFromRealGame)
			{
				matchResultsData.Description = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_HEAD_TO_HEAD_RESULT_POPUP_DESCRIPTION_1").Replace("{1}", showingResultsForMatch.Name);
			}
			else
			{
				matchResultsData.Description = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_HEAD_TO_HEAD_RESULT_POPUP_DESCRIPTION_2").Replace("{1}", showingResultsForMatch.Name);
			}
		}

		BelviniaLeagueStaticData currentLeagueData = HeadToHeadLeaguesScreen.GetPlayerLeagueStaticData();

		matchResultsData.RewardFans = 0;
		matchResultsData.RewardSoftCurrency = 0;
		matchResultsData.RewardXp = 0;

		// Rewards stay zero if the league data is missing or the match was already claimed.
		if (currentLeagueData != null && showingResultsForMatch.MatchData.SeenAndClaimedByPlayer == false)
		{
			if (matchResultsData.MatchResults.PlayerWon == true)
			{
				matchResultsData.RewardFans = currentLeagueData.HeadToHeadMatchFansReward;
				matchResultsData.RewardSoftCurrency = currentLeagueData.HeadToHeadMatchSoftReward;
				matchResultsData.RewardXp = currentLeagueData.HeadToHeadMatchXpReward;
			}
			else
			{
				matchResultsData.RewardFans = -currentLeagueData.HeadToHeadMatchFansReward;

				// A loss cannot take the league score below 200. With a score of 230 and a reward
				// of 50, 230 - 50 = 180 < 200, so RewardFans becomes 200 - 230 = -30.
				if (Singleton<PlayerProfile>.Instance.GetLeagueScore() - currentLeagueData.HeadToHeadMatchFansReward < 200)
				{
					matchResultsData.RewardFans = 200 - Singleton<PlayerProfile>.Instance.GetLeagueScore();
				}
			}
		}

		showingResultsForMatchData = matchResultsData;
		ScreenManager.Instance.ResultPopup.Setup(matchResultsData, showingResultsForMatch.MatchData.MatchId);
	}

	/// <summary>
	/// New rivals are blocked once 100 matches are held.
	/// </summary>
	public bool ShouldBlockNewHeadToHeadRivals()
	{
		return (HeadToHeadRivals.Count >= 100);
	}

	/// <summary>
	/// Saves the current match count to the profile, then requests one page of profiles, filtered
	/// by league when a name is given, most recently updated first.
	/// </summary>
	public IEnumerator SelectNewRival(Action<HeadToHeadRivalData> callback, string playerLeagueInternalName, int offset,
			bool shouldSelectFakePlayerAndMoreSideOpponents = false, bool shouldSelectShortStage = false)
	{
		if (HeadToHeadRivals != null)
		{
			Singleton<PlayerProfile>.Instance.SetCurrentHeadToHeadMatches(HeadToHeadRivals.Count);
		}
		ProfileCriteria criteria = new ProfileCriteria();
		if (playerLeagueInternalName != null)
		{
			criteria.Filters.SetPropertyFilter("LeagueInternalName", playerLeagueInternalName);
		}
		criteria.OrderBy = new OrderBy(ProfileFields.Updated, SortOrders.Descending);
		criteria.Offset = (uint)offset;
		criteria.Limit = (uint)MATCHMAKING_PLAYERS_FETCHED_AT_ONE_TIME;

		IRequest<IList<Profile>> request = Registry.ProfileRequestFactory.PrepareGetProfilesRequest(criteria);
		yield return request.Send();
		if (request.IsSuccessful)
		{
			SelectNewRivalCallback(request.Result.ToList(), callback, playerLeagueInternalName, offset, shouldSelectFakePlayerAndMoreSideOpponents, shouldSelectShortStage);
		}
		else
		{
			SelectNewRivalCallback(null, callback, playerLeagueInternalName, offset, shouldSelectFakePlayerAndMoreSideOpponents, shouldSelectShortStage);
		}
	}

	/// <summary>
	/// Takes the first profile that is not the player, has no "Matches" property or fewer than 20,
	/// and is not already a rival. Otherwise it requests the next page without the league filter,
	/// or picks a fake player.
	/// </summary>
	private void SelectNewRivalCallback(List<Profile> profiles, Action<HeadToHeadRivalData> callback, string playerLeagueInternalName, int offset,
			bool shouldSelectFakePlayerAndMoreSideOpponents = false, bool shouldSelectShortStage = false)
	{
		bool selection = false;
		if (!shouldSelectFakePlayerAndMoreSideOpponents && profiles != null)
		{
			for (int i = 0; i < profiles.Count; ++i)
			{
				if (!profiles[i].Id.Equals(Singleton<PlayerProfile>.Instance.GetProfile().Id))
				{
					if (!profiles[i].Properties.ContainsKey("Matches") ||
						Convert.ToInt32(profiles[i].Properties["Matches"]) < 20)
					{
						if (HeadToHeadRivals.Find(r => r.ProfileId.Equals(profiles[i].Id)) == null)
						{
							callback(new HeadToHeadRivalData(profiles[i], null, shouldSelectFakePlayerAndMoreSideOpponents, shouldSelectShortStage));
							selection = true;
							break;
						}
					}
				}
			}
		}

		if (!selection)
		{
			if (offset <= MATCHMAKING_PLAYERS_FETCHED_AT_ONE_TIME * MATCHMAKING_PLAYERS_FETCHING_MAX_TRIES && !shouldSelectFakePlayerAndMoreSideOpponents)
			{
				Coroutiner.StartCoroutine(SelectNewRival(callback, null, offset + MATCHMAKING_PLAYERS_FETCHED_AT_ONE_TIME,
					shouldSelectFakePlayerAndMoreSideOpponents, shouldSelectShortStage));
			}
			else
			{
				// Fake players are excluded when a current rival has the same name; without
				// current rivals no one is excluded.
				List<MultiplayerPlayerStaticData> fakePlayersToChooseFrom = new List<MultiplayerPlayerStaticData>();
				List<HeadToHeadRivalData> currentRivals = Singleton<BelviniaManager>.Instance.GetCurrentRivalsData();
				if (currentRivals != null && currentRivals.Count > 0)
				{
					for (int i = 0; i < Singleton<GameDataManager>.Instance.TournamentsFakePlayerList.Count; ++i)
					{
						MultiplayerPlayerStaticData fakePlayer = Singleton<GameDataManager>.Instance.TournamentsFakePlayerList[i];
						if (currentRivals.Find(r => r.Name != null && r.Name.Equals(fakePlayer.Name)) == null)
						{
							fakePlayersToChooseFrom.Add(fakePlayer);
						}
					}
				}

				// If one or fewer candidates remain, the whole fake list is used. Random.Range
				// with int bounds excludes the upper bound, so any index is valid.
				if (fakePlayersToChooseFrom == null || fakePlayersToChooseFrom.Count <= 1)
				{
					fakePlayersToChooseFrom = Singleton<GameDataManager>.Instance.TournamentsFakePlayerList.ToList();
				}
				callback(new HeadToHeadRivalData(fakePlayersToChooseFrom[UnityEngine.Random.Range(0, fakePlayersToChooseFrom.Count)], null,
					shouldSelectFakePlayerAndMoreSideOpponents, shouldSelectShortStage));
			}
		}
	}

	/// <summary>
	/// Saves the started flag to the player's own messages before play begins, so the saved state
	/// carries GameplayStartedButNotFinished.
	/// </summary>
	public void PlayRivalStarted(HeadToHeadRivalData rival)
	{
		rival.MatchData.GameplayStartedButNotFinished = true;
		if (!HeadToHeadRivals.Contains(rival))
		{
			HeadToHeadRivals.Add(rival);
		}
		messagesSentToYourselfAwaitingCallback++;
		AllInitialized = false;
		SendMessageWithUpdatedMatchState(rival, () =>
			{
				messagesSentToYourselfAwaitingCallback--;
			}, true);
	}

	public void HeadToHeadSimulateRivalPlaying(HeadToHeadRivalData rival)
	{
	}

	/// <summary>
	/// Records the result as the match number after the last one, adds the rival if it is new, and
	/// saves the state.
	/// </summary>
	public void PlayRivalFinished(HeadToHeadRivalData rival, bool playerWon, Action callback = null, bool simulateRivalPlaying = false)
	{
		simulateRivalPlaying = false;
		rival.MatchData.AfterMatchHandling(rival.MatchData.GetResultsOfLastMatch().MatchNumber + 1, playerWon, rival, simulateRivalPlaying);

		if (!HeadToHeadRivals.Contains(rival))
		{
			HeadToHeadRivals.Add(rival);
		}

		// The rival is sent the new state only while the match has not expired. The self-addressed
		// copy is always sent, and the caller's callback runs after it completes.
		if (rival.MatchData.ExpirationDate > ServerTime.Now)
		{
			SendMessageWithUpdatedMatchState(rival, null);
		}

		messagesSentToYourselfAwaitingCallback++;
		AllInitialized = false;
		SendMessageWithUpdatedMatchState(rival, () =>
			{
				messagesSentToYourselfAwaitingCallback--;
				if (callback != null)
				{
					callback();
				}
			}, true);
	}

	/// <summary>
	/// Rivals whose series has not reached RemachesCount combined matches.
	/// </summary>
	public List<HeadToHeadRivalData> GetCurrentRivalsData()
	{
		return HeadToHeadRivals.FindAll(r => (r.MatchData.MatchesPlayedByPlayerThatStarted + r.MatchData.MatchesPlayedByPlayerThatWasChallenged <
							Singleton<GameDataManager>.Instance.HeadToHeadStaticData.RemachesCount));
	}

	/// <summary>
	/// Counts the matches where IsPlayerTurn is true.
	/// </summary>
	public int GetHeadToHeadMatchesAwaiting()
	{
		if (HeadToHeadRivals != null)
		{
			List<HeadToHeadRivalData> matches = HeadToHeadRivals.FindAll(r => r.MatchData.IsPlayerTurn());
			if (matches != null)
			{
				return matches.Count;
			}
		}
		return 0;
	}

	public void SetCurrentHeadToHeadRival(HeadToHeadRivalData rival)
	{
		CurrentHeadToHeadRival = rival;
	}

	/// <summary>
	/// Sends the match JSON as a head_to_head message to the rival or to the player.
	/// </summary>
	private void SendMessageWithUpdatedMatchState(HeadToHeadRivalData rival, Action callback, bool toPlayerHimself = false)
	{
		Dictionary<string, object> properties = new Dictionary<string, object>();
		properties.Add("me_type", "head_to_head");

		string sendProfileId = toPlayerHimself ? Singleton<PlayerProfile>.Instance.GetProfile().Id : rival.ProfileId;

		// Destinations shorter than 15 characters skip the network but still call back, so the
		// callers' counters stay balanced.
		if (sendProfileId.Length < 15)
		{
			if (callback != null)
			{
				callback();
			}
			return;
		}

		MessageCreation message = new MessageCreation();
		message.SenderProfileId = Singleton<PlayerProfile>.Instance.GetProfile().Id;
		message.Destination = sendProfileId;
		message.Body = rival.MatchData.GetJson();
		message.DeliveryMode = MessageDeliveryModes.Message;
		message.Properties = properties;

		Coroutiner.StartCoroutine(SendMessage(message, () =>
			{
				// After a successful self-send, the message holding the previous state is deleted,
				// leaving one current state message.
				if (toPlayerHimself)
				{
					string idOfMessageToRemove = rival.MatchData.GetMessageIdRelatedToThisMatchState();
					if (idOfMessageToRemove != null)
					{
						Coroutiner.StartCoroutine(RemoveMessage(idOfMessageToRemove));
					}
				}

				if (callback != null)
				{
					callback();
				}
			}, (Exception error) =>
			{
				Debug.LogError("BelviniaHeadToHeadManager::SendMessageWithUpdatedMatchState - error: " + (error != null ? error.ToString() : "NULL"));
				if (callback != null)
				{
					callback();
				}
			}));
	}

	/// <summary>
	/// If preparing the request throws, errorCallback and HandleErrors run and nothing is sent.
	/// </summary>
	private IEnumerator SendMessage(MessageCreation message, Action callback, Action<Exception> errorCallback)
	{
		IRequest<Message> request = null;
		try
		{
			request = Registry.MessageRequestFactory.PrepareSendMessageRequest(message);
		}
		catch (Exception ex)
		{
			if (errorCallback != null)
			{
				errorCallback(ex);
			}
			Singleton<BelviniaManager>.Instance.HandleErrors(ex, null);
		}

		if (request != null)
		{
			yield return request.Send();

			if (request.IsSuccessful)
			{
				if (callback != null)
				{
					callback();
				}
			}
			else
			{
				if (errorCallback != null)
				{
					errorCallback(request.Error);
				}
			}
		}
	}

	/// <summary>
	/// Sorted newest first, so the first message for each key is kept and older duplicates are
	/// removed.
	/// </summary>
	private List<Message> RemoveOldMessages(List<Message> _messages)
	{
		List<Message> messages = _messages.OrderByDescending(m => m.Created).ToList();
		List<Message> messagesToRemove = new List<Message>();

		List<string> sentProfileIds = new List<string>();

		DateTime currentTime = ServerTime.Now;
		DateTime timeTooOld = currentTime - new TimeSpan(120, 0, 0);
		for (int i = 0; i < messages.Count; ++i)
		{
			string messageBody = messages[i].Body;
			if (messageBody != null)
			{
				bool removed = false;

				int matchId = HeadToHeadMatchData.GetMatchIdFromJson(messageBody);
				string otherPlayerId = HeadToHeadMatchData.GetOtherPlayerProfileIdFromJson(messageBody);
				if (otherPlayerId != null)
				{
					// The key is the match id, if positive, followed by the other player's id:
					// match 3 with "abc" gives "3abc", match 0 gives "abc".
					string otherPlayerIdWithMatchId = (matchId > 0 ? matchId.ToString() : string.Empty) + otherPlayerId;
					if (sentProfileIds.Contains(otherPlayerIdWithMatchId))
					{
						messagesToRemove.Add(messages[i]);
						removed = true;
					}
					else
					{
						sentProfileIds.Add(otherPlayerIdWithMatchId);
					}
				}

				if (!removed)
				{
					// Ended-and-claimed or expired-and-shown states need no further handling, so
					// they are removed.
					if (HeadToHeadMatchData.IsMatchEndedAndClaimedFromJson(messageBody))
					{
						messagesToRemove.Add(messages[i]);
						removed = true;
					}
					if (HeadToHeadMatchData.IsMatchExpiredAndShownFromJson(messageBody))
					{
						messagesToRemove.Add(messages[i]);
						removed = true;
					}
				}

				if (!removed)
				{
					// Also removes messages whose expiration is more than 120 hours (5 days)
					// before the current server time. Messages with a null body are always kept.
					if (HeadToHeadMatchData.GetExpirationTimeFromJson(messageBody) < timeTooOld)
					{
						messagesToRemove.Add(messages[i]);
						removed = true;
					}
				}
			}
		}

		// Removed messages are deleted on the server in the background; the returned list stays in
		// newest-first order.
		for (int i = 0; i < messagesToRemove.Count; ++i)
		{
			messages.Remove(messagesToRemove[i]);
			Coroutiner.StartCoroutine(RemoveMessage(messagesToRemove[i].Id));
		}

		return messages;
	}

	/// <summary>
	/// Increments messagesStillToRemove at its start and decrements it on every path, including a
	/// failed or unprepared request.
	/// </summary>
	private IEnumerator RemoveMessage(string id)
	{
		messagesStillToRemove++;

		IRequest<bool?> request = null;
		try
		{
			request = Registry.MessageRequestFactory.PrepareDeleteMessageRequest(id);
		}
		catch (Exception ex)
		{
			Singleton<BelviniaManager>.Instance.HandleErrors(ex, null);
		}

		if (request != null)
		{
			yield return request.Send();

			if (request.IsSuccessful)
			{
				messagesStillToRemove--;
			}
			else
			{
				Debug.LogError("BelviniaHeadtoHeadManager::RemoveMessage - error: " + (request.Error != null ? request.Error.ToString() : "NULL"));
				messagesStillToRemove--;
			}
		}
		else
		{
			messagesStillToRemove--;
		}
	}

	/// <summary>
	/// Fans at stake for a league by internal name; an unknown name falls back to the first entry
	/// of LeagueStaticDataList.
	/// </summary>
	public static int GetFansAtStakeInHeadToHeadMatchInLeague(string leagueInternalName)
	{
		BelviniaLeagueStaticData leagueData = Singleton<GameDataManager>.Instance.LeagueStaticDataList.Find(l => l.LeagueInternalName.Equals(leagueInternalName));
		if (leagueData == null)
		{
			leagueData = Singleton<GameDataManager>.Instance.LeagueStaticDataList[0];
		}
		return leagueData.HeadToHeadMatchFansReward;
	}
}


/// <summary>
/// Rank and the soft and hard currency amounts given for it.
/// </summary>
public class BelviniaLeagueReward
{
	public int Rank;
	public int SoftCurrencyReward;
	public int HardCurrencyReward;

	public BelviniaLeagueReward(int rank, int softCurrencyReward, int hardCurrencyReward)
	{
		Rank = rank;
		SoftCurrencyReward = softCurrencyReward;
		HardCurrencyReward = hardCurrencyReward;
	}
}

/// <summary>
/// Per-league configuration. The HeadToHeadMatch* amounts are the per-match rewards read by
/// SetupResultsPopup and GetFansAtStakeInHeadToHeadMatchInLeague.
/// </summary>
public class BelviniaLeagueStaticData
{
	public string LeagueInternalName;
	public int SoftCurrencyLeaguePromotionReward;
	public int HardCurrencyLeaguePromotionReward;
	public int HeadToHeadMatchSoftReward;
	public int HeadToHeadMatchXpReward;
	public int HeadToHeadMatchFansReward;

	public BelviniaLeagueStaticData(string leagueInternalName, int softCurrencyReward, int hardCurrencyReward,
					int headToHeadMatchSoftReward, int headToHeadMatchXpReward, int headToHeadMatchFansReward)
	{
		LeagueInternalName = leagueInternalName;
		SoftCurrencyLeaguePromotionReward = softCurrencyReward;
		HardCurrencyLeaguePromotionReward = hardCurrencyReward;
		HeadToHeadMatchSoftReward = headToHeadMatchSoftReward;
		HeadToHeadMatchXpReward = headToHeadMatchXpReward;
		HeadToHeadMatchFansReward = headToHeadMatchFansReward;
	}
}
