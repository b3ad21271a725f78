/*
 * Keeps a player's league state in step with a remote service. A chain of coroutine requests loads
 * the league configuration, the scheduled league leaderboard, the global top-players leaderboard
 * and its top 100 scores, the player's current league, the player's group scores and the incoming
 * league-reward messages, and each success callback starts the next step. AllInitialized turns
 * true only at the end of that chain, or when the player has no league. Update acts only after
 * that: it restarts the chain once the season has expired and opens the rewards modal for a league
 * change or for unclaimed end-of-season rewards. Score submission changes the local profile first
 * and the server afterwards.
 */
using UnityEngine;
using System.Collections;
using Selrolor.Belvinia;
using Selrolor.Belvinia.Entities;
using System.Collections.Generic;
using System.Linq;
using System;
using Selrolor.Belvinia.Services;
using FenvaLin.Player;
using FenvaLin.Localization;

public class BelviniaLeaguesManager
{

	/// <summary>
	/// Scheduled leaderboard whose Expires time gives the season end; until it is fetched,
	/// GetLeagueSeasonEndTime returns a fixed positive fallback.
	/// </summary>
	private LeagueLeaderboard leaguesMainScheduledLeaderboard;

	/// <summary>
	/// Scores of the player's group in server order; GetPlayerLeagueRank derives the rank from the
	/// player's index in this list.
	/// </summary>
	private List<Score> playerGroupScores;

	private Leaderboard bestPlayersGlobalLeaderboard;

	private List<Score> bestPlayersGlobalScores;

	/// <summary>
	/// Set when a claim starts and cleared when its messages are deleted, its currency grant
	/// finishes or it fails. While set, AreThereLeagueRewardsToClaim and WasLeagueChanged report
	/// false, so Update does not reopen the modal in the middle of a claim.
	/// </summary>
	private bool rewardsClaimingInProgress;

	/// <summary>
	/// Starts empty so the Count checks work before any messages arrive. Only the first message is
	/// read and claimed, but every stored message is deleted after a successful claim.
	/// </summary>
	private List<Message> leagueRewardMessages = new List<Message>();

	public BelviniaLeaguesManager()
	{
	}

	public League PlayerLeague { get; private set; }

	public bool PlayerAssignedToLeague { get; private set; }

	public bool AllInitialized { get; private set; }

	/// <summary>
	/// Raises any stored league score of 200 or less to exactly 200, then starts the fetch chain.
	/// Update calls this again once the season has expired.
	/// </summary>
	public void Setup()
	{
		if (Singleton<PlayerProfile>.Instance.GetLeagueScore() <= 200)
		{
			Singleton<PlayerProfile>.Instance.SetLeagueScore(200, true);
		}
		Coroutiner.StartCoroutine(RequestLeaguesStaticConfig());
	}

	private IEnumerator RequestLeaguesStaticConfig()
	{
		// Cleared at the start of every run, so Update stops acting while the data is being
		// refetched.
		this.AllInitialized = false;
		IRequest<LeaguesConfiguration> request = Registry.LeaguesRequestFactory.PrepareGetLeaguesConfigurationRequest(null);
		yield return request.Send();
		if (request.IsSuccessful)
		{
			this.LeagueStaticInfoFetched(request.Result);
		}
		else
		{
			// Within this class nothing restarts the chain after this failure or sets
			// AllInitialized, so Update stays idle.
			Singleton<BelviniaManager>.Instance.HandleErrors(request.Error, new Action<Exception>(this.LeagueStaticInfoFetchError));
		}
		yield break;
	}

	/// <summary>
	/// Used when the fetched season has already ended, and when the league can no longer be fetched
	/// although one is already known.
	/// </summary>
	private IEnumerator RequestLeaguesStaticConfigWithWait()
	{
		yield return new WaitForSeconds(3f);
		yield return this.RequestLeaguesStaticConfig();
		yield break;
	}

	private void LeagueStaticInfoFetched(LeaguesConfiguration leagueResource)
	{
		if (leagueResource != null)
		{
			// Replaces the league list that the promotion, demotion and top-league checks all
			// search by Name and MinRating.
			Singleton<GameDataManager>.Instance.LeagueInfoList = leagueResource.Content.Leagues.ToList();
			Coroutiner.StartCoroutine(this.GetLeagueLeaderboard("LEAGUES", new Action<LeagueLeaderboard>(this.LeaguesMainScheduledLeaderboardFetched), new Action<Exception>(this.LeaguesMainScheduledLeaderboardFetchError)));
		}
		else
		{
			Debug.LogError("BelviniaLeaguesManager::LeagueStaticInfoFetched - league resource is null!");
		}
	}

	private void LeagueStaticInfoFetchError(Exception ex)
	{
		Debug.LogError("BelviniaLeaguesManager::LeagueInfoFetchError - exception: " + ex);
	}

	private void LeaguesMainScheduledLeaderboardFetched(LeagueLeaderboard leaderboard)
	{
		this.leaguesMainScheduledLeaderboard = leaderboard;
		// A season end at or before now makes the chain restart from the configuration after 3
		// seconds instead of going on.
		if (this.GetLeagueSeasonEndTime().TotalSeconds <= 0.0)
		{
			Coroutiner.StartCoroutine(this.RequestLeaguesStaticConfigWithWait());
		}
		else if (this.bestPlayersGlobalLeaderboard == null || this.bestPlayersGlobalScores == null)
		{
			// The global leaderboard and its scores are fetched only while either one is missing;
			// on later runs both are kept and the chain goes straight to the player's league.
			BelviniaLeaderboardsRequests.GetLeaderboard("BestPlayersLeagues", new Action<Leaderboard>(this.BestPlayersGlobalsLeaderboardFetched), new Action<Exception>(this.BestPlayersGlobalsLeaderboardFetchError));
		}
		else
		{
			Coroutiner.StartCoroutine(this.GetCurrentLeague(new Action<League>(this.PlayerLeagueInfoFetched), new Action<Exception>(this.PlayerLeagueInfoFetchError)));
		}
	}

	private void LeaguesMainScheduledLeaderboardFetchError(Exception ex)
	{
		Debug.LogError("BelviniaLeaguesManager::LeaguesMainScheduledLeaderboardFetchError - exception: " + ex);
	}

	private void BestPlayersGlobalsLeaderboardFetched(Leaderboard leaderboard)
	{
		this.bestPlayersGlobalLeaderboard = leaderboard;
		// Profile fields attached to each of the top 100 scores; the same field list is requested
		// for the group scores.
		List<string> withProfileData = new List<string>
		{
			"UniqueTeamName",
			"FacebookId",
			"Nationality",
			"LeagueInternalName",
			"Jersey",
			"BikeLevel",
			"TeamRating",
			"TeamForTournaments",
			"LeagueLevel"
		};
		BelviniaLeaderboardsRequests.GetLeaderboardScores(new ScoreFilteringParameters
		{
			LeaderboardId = this.bestPlayersGlobalLeaderboard.Id,
			Limit = new uint?(100u),
			WithProfileData = withProfileData
		}, new Action<List<Score>>(this.BestPlayersGlobalsLeaderboardScoresFetched), new Action<Exception>(this.BestPlayersGlobalsLeaderboardScoresFetchError));
	}

	private void BestPlayersGlobalsLeaderboardFetchError(Exception ex)
	{
		Debug.LogError("BelviniaLeaguesManager::BestPlayersGlobalsLeaderboardFetchError - exception: " + ex);
	}

	private void BestPlayersGlobalsLeaderboardScoresFetched(List<Score> scores)
	{
		this.bestPlayersGlobalScores = scores.ToList();
		Coroutiner.StartCoroutine(this.GetCurrentLeague(new Action<League>(this.PlayerLeagueInfoFetched), new Action<Exception>(this.PlayerLeagueInfoFetchError)));
	}

	private void BestPlayersGlobalsLeaderboardScoresFetchError(Exception ex)
	{
		Debug.LogError("BelviniaLeaguesManager::BestPlayersGlobalsLeaderboardScoresFetchError - exception: " + ex);
	}

	private void PlayerLeagueInfoFetched(League info)
	{
		this.PlayerAssignedToLeague = true;
		this.PlayerLeague = info;
		List<string> profileDataNeeded = new List<string>
		{
			"UniqueTeamName",
			"FacebookId",
			"Nationality",
			"LeagueInternalName",
			"Jersey",
			"BikeLevel",
			"TeamRating",
			"TeamForTournaments",
			"LeagueLevel"
		};
		Coroutiner.StartCoroutine(this.GetLeagueScores(profileDataNeeded, new Action<List<Score>>(this.PlayerLeagueGroupScoresFetchedCallback), new Action<Exception>(this.PlayerLeagueGroupScoresFetchError)));
	}

	private void PlayerLeagueInfoFetchError(Exception ex)
	{
		// These two exception types are not logged, unlike any other failure; both still go
		// through the branches below.
		if (!(ex is NotQualifiedException) && !(ex is UndefinedObjectException))
		{
			Debug.LogError("BelviniaLeaguesManager::PlayerLeagueInfoFetchError - exception: " + ex);
		}
		// With a league already known from an earlier run, the failure retries the whole chain
		// after 3 seconds. With none, the player is marked unassigned and initialization completes
		// so that Update can run.
		if (this.PlayerLeague != null)
		{
			Coroutiner.StartCoroutine(this.RequestLeaguesStaticConfigWithWait());
		}
		else
		{
			this.PlayerLeague = null;
			this.PlayerAssignedToLeague = false;
			this.AllInitialized = true;
		}
	}

	private void PlayerLeagueGroupScoresFetchedCallback(List<Score> scores)
	{
		this.playerGroupScores = scores.ToList();
		Coroutiner.StartCoroutine(this.GetPlayerMessagesRelatedToLeagues(new Action<List<Message>>(this.PlayerLeagueRewardsFetchedCallback), new Action<Exception>(this.PlayerLeagueRewardsFetchError)));
	}

	private void PlayerLeagueGroupScoresFetchError(Exception ex)
	{
		Debug.LogError("BelviniaLeaguesManager::PlayerLeagueGroupScoresFetchError - exception: " + ex);
	}

	private void PlayerLeagueRewardsFetchedCallback(List<Message> messages)
	{
		// A null or empty result keeps the messages stored earlier, so a refetch does not drop
		// rewards that are still unclaimed.
		if (messages != null && messages.Count > 0)
		{
			this.leagueRewardMessages = messages.ToList();
		}
		// Last step of the chain; the error path below also completes initialization, only without
		// rewards.
		this.AllInitialized = true;
	}

	private void PlayerLeagueRewardsFetchError(Exception ex)
	{
		Debug.LogError("BelviniaLeaguesManager::PlayerLeagueRewardsFetchError - exception: " + ex);
		this.AllInitialized = true;
	}

	public bool AreThereLeagueRewardsToClaim()
	{
		return this.leagueRewardMessages.Count > 0 && !this.rewardsClaimingInProgress;
	}

	/// <summary>
	/// Reads only the first stored message: its "rank" property and the "C_SOFT" and "C_HARD"
	/// entries of its "attachments" dictionary. Returns null when no message is stored.
	/// </summary>
	public BelviniaLeagueReward GetLeagueRewards()
	{
		if (this.leagueRewardMessages.Count > 0)
		{
			// Stays int.MaxValue only when the message has no "rank" key. int.TryParse writes 0
			// when a value is present but does not parse, and the same holds for both currency
			// amounts.
			int rank = int.MaxValue;
			int softRankReward = 0;
			int hardRankReward = 0;
			foreach (KeyValuePair<string, object> property in this.leagueRewardMessages[0].Properties)
			{
				if (property.Key.Equals("rank"))
				{
					int.TryParse(property.Value.ToString(), out rank);
				}
				if (property.Key.Equals("attachments"))
				{
					Dictionary<string, object> attachments = property.Value as Dictionary<string, object>;
					foreach (KeyValuePair<string, object> attachment in attachments)
					{
						if (attachment.Key.Equals("C_SOFT"))
						{
							int.TryParse(attachment.Value.ToString(), out softRankReward);
						}
						else if (attachment.Key.Equals("C_HARD"))
						{
							int.TryParse(attachment.Value.ToString(), out hardRankReward);
						}
					}
				}
			}
			return new BelviniaLeagueReward(rank, softRankReward, hardRankReward);
		}
		return null;
	}

	/// <summary>
	/// Does nothing when no reward message is stored. Otherwise it shows the waiting popup, records
	/// both amounts as analytics source events and claims the first message by its id; the
	/// callbacks finish the claim.
	/// </summary>
	public void ClaimLeagueRewards()
	{
		if (this.leagueRewardMessages.Count > 0)
		{
			this.rewardsClaimingInProgress = true;
			Helpers.ShowWaitingPopup(true);
			BelviniaLeagueReward leagueRewards = this.GetLeagueRewards();
			// Removing the underscores turns "C_SOFT" into the analytics currency name "CSOFT";
			// the next line does the same for "C_HARD".
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "C_SOFT".Replace("_", string.Empty), leagueRewards.SoftCurrencyReward, "Reward", "LeagueEndReward");
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "C_HARD".Replace("_", string.Empty), leagueRewards.HardCurrencyReward, "Reward", "LeagueEndReward");
			Coroutiner.StartCoroutine(this.ClaimLeagueReward(this.leagueRewardMessages[0].Id, new Action(this.PlayerLeagueRewardMessageAttachementFetchedCallback), new Action<Exception>(this.PlayerLeagueRewardMessageAttachementFetchError)));
		}
	}

	private void PlayerLeagueRewardMessageAttachementFetchedCallback()
	{
		// Deletion runs in its own coroutine alongside the inventory reload. The waiting popup
		// closes when the reload ends, while the claiming flag is cleared only when deletion ends.
		Coroutiner.StartCoroutine(this.DeleteAllLeagueRewardsMessages());
		Singleton<PlayerInventory>.Instance.LoadPlayerInventory(delegate
		{
			if (ScreenManager.Instance != null)
			{
				((FENVALINScreenManager)ScreenManager.Instance).refreshUI();
			}
			Helpers.ShowWaitingPopup(false);
		}, delegate(Exception ex)
		{
			Debug.LogError("BelviniaLeaguesManager::PlayerLeagueRewardMessageAttachementFetchedCallback::LoadPlayerInventory - exception: " + ex);
			Helpers.ShowWaitingPopup(false);
		});
	}

	private void PlayerLeagueRewardMessageAttachementFetchError(Exception ex)
	{
		Debug.LogError("BelviniaLeaguesManager::PlayerLeagueRewardMessageAttachementFetchError - exception: " + ex);
		this.rewardsClaimingInProgress = false;
		Helpers.ShowWaitingPopup(false);
	}

	private IEnumerator DeleteAllLeagueRewardsMessages()
	{
		// Deletes every stored message, not only the claimed one. A message whose request cannot
		// be prepared, or whose deletion fails, is logged and skipped, and the loop goes on.
		for (int i = 0; i < this.leagueRewardMessages.Count; i++)
		{
			IRequest<bool?> request = null;
			try
			{
				request = Registry.MessageRequestFactory.PrepareDeleteMessageRequest(this.leagueRewardMessages[i].Id);
			}
			catch (Exception arg)
			{
				Singleton<BelviniaManager>.Instance.HandleErrors(arg, null);
			}
			if (request != null)
			{
				yield return request.Send();
				if (!request.IsSuccessful)
				{
					Debug.LogError("BelviniaLeaguesManager::DeleteAllLeagueRewardsMessages - error: " + ((request.Error != null) ? request.Error.ToString() : "NULL"));
				}
			}
		}
		// Cleared whatever the deletions returned, so no message is offered again until the next
		// fetch.
		this.leagueRewardMessages.Clear();
		this.rewardsClaimingInProgress = false;
		yield break;
	}

	/// <summary>
	/// True when the server league's Name differs from the profile's stored league name, or the
	/// profile has none, and no claim is running. ClaimLeagueLevelUpRewards stores the new name,
	/// which makes this false again and stops Update from reopening the modal.
	/// </summary>
	private bool WasLeagueChanged()
	{
		return this.PlayerLeague != null && (Singleton<PlayerProfile>.Instance.GetLeagueInternalName() == null || !Singleton<PlayerProfile>.Instance.GetLeagueInternalName().Equals(this.PlayerLeague.Name)) && !this.rewardsClaimingInProgress;
	}

	/// <summary>
	/// Reports a demotion only when both names are known and differ, and the stored league is found
	/// in the configuration with a higher MinRating than the server league. A first assignment with
	/// no stored name, or a stored name not in the configuration, gives false.
	/// </summary>
	private bool WasLeagueChangedToLower()
	{
		if (this.PlayerLeague != null && Singleton<PlayerProfile>.Instance.GetLeagueInternalName() != null && !Singleton<PlayerProfile>.Instance.GetLeagueInternalName().Equals(this.PlayerLeague.Name))
		{
			League y = Singleton<GameDataManager>.Instance.LeagueInfoList.Find((League l) => l.Name.Equals(Singleton<PlayerProfile>.Instance.GetLeagueInternalName()));
			if (y != null && this.PlayerLeague.MinRating < y.MinRating)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Runs as the level-up modal's confirm action. The callback stores the server league as the
	/// profile's league, refreshes the UI and logs analytics. It runs after the currency grant
	/// succeeds, or at once when both amounts are zero, as they are after a demotion.
	/// </summary>
	private void ClaimLeagueLevelUpRewards()
	{
		this.rewardsClaimingInProgress = true;
		Helpers.ShowWaitingPopup(true);
		BelviniaLeagueReward leagueLevelUpRewards = this.GetLeagueLevelUpRewards();
		int softCurrencyReward = leagueLevelUpRewards.SoftCurrencyReward;
		int hardCurrencyReward = leagueLevelUpRewards.HardCurrencyReward;
		Action<bool> callback = delegate(bool success)
		{
			Singleton<PlayerProfile>.Instance.SetLeagueInternalName(this.PlayerLeague.Name);
			League y = Singleton<GameDataManager>.Instance.LeagueInfoList.Find((League l) => l.Name.Equals(Singleton<PlayerProfile>.Instance.GetHighestEverLeagueInternalName()));
			// A highest-ever name that is unset or missing from the configuration leaves y null,
			// so the current league becomes the highest-ever one; an equal MinRating also
			// overwrites it.
			if (y == null || y.MinRating <= this.PlayerLeague.MinRating)
			{
				Singleton<PlayerProfile>.Instance.SetHighestEverLeagueInternalName(this.PlayerLeague.Name);
			}
			if (ScreenManager.Instance != null)
			{
				((FENVALINScreenManager)ScreenManager.Instance).refreshUI();
			}
			this.rewardsClaimingInProgress = false;
			Helpers.ShowWaitingPopup(false);
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "C_SOFT".Replace("_", string.Empty), softCurrencyReward, "Reward", "LeagueLevelUpReward");
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "C_HARD".Replace("_", string.Empty), hardCurrencyReward, "Reward", "LeagueLevelUpReward");
		};
		if (softCurrencyReward > 0 || hardCurrencyReward > 0)
		{
			// On failure only the flag and the popup are reset, not the stored league name.
			// WasLeagueChanged therefore stays true, and Update can open the modal again once it
			// is closed.
			Singleton<PlayerInventory>.Instance.AddCurrencies(softCurrencyReward, hardCurrencyReward, callback, delegate(Exception ex)
			{
				Debug.LogError("BelviniaLeaguesManager::ClaimLeagueLevelUpRewards::AddCurrencies - exception: " + ex);
				this.rewardsClaimingInProgress = false;
				Helpers.ShowWaitingPopup(false);
			}, null);
		}
		else
		{
			callback(true);
		}
	}

	/// <summary>
	/// Sums the promotion rewards of every league whose MinRating is above the highest-ever
	/// league's and at most the current league's. With leagues at 0, 500 and 1000: highest-ever 500
	/// and current 1000 count only the 1000 league; current below highest-ever counts none. Rank is
	/// always -1 here.
	/// </summary>
	private BelviniaLeagueReward GetLeagueLevelUpRewards()
	{
		if (this.PlayerLeague != null)
		{
			string previousLeagueName = Singleton<PlayerProfile>.Instance.GetHighestEverLeagueInternalName();
			string currentLeagueName = this.PlayerLeague.Name;
			League previousLeague = (previousLeagueName != null) ? Singleton<GameDataManager>.Instance.LeagueInfoList.Find((League l) => l.Name.Equals(previousLeagueName)) : null;
			// With no known highest-ever league, -1 lets every league up to the current one count,
			// including one at MinRating 0.
			int previousLeagueMinRating = (previousLeague != null) ? previousLeague.MinRating : -1;
			List<League> leagueGainedPromotionRewards = Singleton<GameDataManager>.Instance.LeagueInfoList.FindAll((League l) => l.MinRating > previousLeagueMinRating && l.MinRating <= this.PlayerLeague.MinRating);
			int softCurrencyReward = 0;
			int hardCurrencyReward = 0;
			for (int i = 0; i < leagueGainedPromotionRewards.Count; i++)
			{
				League leagueConfig = leagueGainedPromotionRewards[i];
				// Each counted league is matched by name to the static-data entry that holds its
				// promotion amounts.
				BelviniaLeagueStaticData staticLeagueData = Singleton<GameDataManager>.Instance.LeagueStaticDataList.Find((BelviniaLeagueStaticData l) => l.LeagueInternalName.Equals(leagueConfig.Name));
				softCurrencyReward += staticLeagueData.SoftCurrencyLeaguePromotionReward;
				hardCurrencyReward += staticLeagueData.HardCurrencyLeaguePromotionReward;
			}
			return new BelviniaLeagueReward(-1, softCurrencyReward, hardCurrencyReward);
		}
		return new BelviniaLeagueReward(-1, 0, 0);
	}

	/// <summary>
	/// Applies the change to the local profile at once, then sends the same delta to the server.
	/// The caller's callback gets the server score, or null on failure.
	/// </summary>
	public void SubmitLeagueScore(int score, Action<Score> callback, bool save = true)
	{
		int leagueScore = Singleton<PlayerProfile>.Instance.GetLeagueScore();
		// A loss larger than the stored score is replaced. For example, a stored score of 150 with
		// a delta of -300 gives 150 < 300, so the delta becomes -150 + 200 = 50, and the server
		// receives this replaced delta too.
		if (score < 0 && leagueScore < Mathf.Abs(score))
		{
			score = -leagueScore + 200;
		}
		Singleton<PlayerProfile>.Instance.AddLeagueScore(score, save);
		Coroutiner.StartCoroutine(this.SubmitLeagueScoreInternal(score, delegate(Score s)
		{
			if (callback != null)
			{
				callback(s);
			}
			this.ScoreSubmitedCallback(s);
		}, delegate(Exception ex)
		{
			if (callback != null)
			{
				callback(null);
			}
			this.ScoreSubmitErrorCallback(ex);
		}));
		// The first entry after sorting by MinRating in descending order has the highest MinRating
		// in the configuration. Only players in that league also send their total score, read
		// after AddLeagueScore, to the global leaderboard.
		if (this.PlayerLeague != null && this.PlayerLeague.MinRating == Singleton<GameDataManager>.Instance.LeagueInfoList.OrderByDescending((League l) => l.MinRating).ToList()[0].MinRating)
		{
			BelviniaLeaderboardsRequests.SubmitLeaderboardScore(this.bestPlayersGlobalLeaderboard, Singleton<PlayerProfile>.Instance.GetLeagueScore(), Singleton<PlayerProfile>.Instance.GetProfile().Id, new Action<Score>(this.ScoreSubmitedToGlobalRankingCallback), new Action<Exception>(this.ScoreSubmitToGlobalRankingErrorCallback));
		}
	}

	private void ScoreSubmitedCallback(Score score)
	{
	}

	private void ScoreSubmitErrorCallback(Exception ex)
	{
	}

	private void ScoreSubmitedToGlobalRankingCallback(Score score)
	{
	}

	private void ScoreSubmitToGlobalRankingErrorCallback(Exception ex)
	{
	}

	/// <summary>
	/// Nothing happens until initialization completes. Both modal checks are skipped while the
	/// modal is active, and the level-up check runs first in each call.
	/// </summary>
	public void Update()
	{
		if (this.AllInitialized)
		{
			// Negative time left means the season has ended, so Setup reruns the whole chain.
			if (this.GetLeagueSeasonEndTime().TotalSeconds < 0.0)
			{
				this.Setup();
			}
		}
		if (this.AllInitialized && this.WasLeagueChanged() && ScreenManager.Instance != null && !((FENVALINScreenManager)ScreenManager.Instance).LeagueRewardsModal.gameObject.activeSelf)
		{
			((FENVALINScreenManager)ScreenManager.Instance).LeagueRewardsModal.Setup(new Action(this.ClaimLeagueLevelUpRewards), this.PlayerLeague, this.GetLeagueLevelUpRewards(), true, this.WasLeagueChangedToLower(), Singleton<PlayerProfile>.Instance.GetLeagueInternalName() == null);
		}
		if (this.AllInitialized && this.AreThereLeagueRewardsToClaim() && ScreenManager.Instance != null && !((FENVALINScreenManager)ScreenManager.Instance).LeagueRewardsModal.gameObject.activeSelf)
		{
			((FENVALINScreenManager)ScreenManager.Instance).LeagueRewardsModal.Setup(new Action(this.ClaimLeagueRewards), this.PlayerLeague, this.GetLeagueRewards(), false, false, false);
		}
	}

	/// <summary>
	/// Turns one request into a call of either the success or the error callback; the request
	/// coroutines below follow the same pattern.
	/// </summary>
	private IEnumerator GetLeagueLeaderboard(string name, Action<LeagueLeaderboard> callback, Action<Exception> errorCallback)
	{
		IRequest<LeagueLeaderboard> request = Registry.LeaguesRequestFactory.PrepareGetLeagueLeaderboardRequest();
		yield return request.Send();
		if (request.IsSuccessful)
		{
			callback(request.Result);
		}
		else
		{
			errorCallback(request.Error);
		}
		yield break;
	}

	private IEnumerator GetCurrentLeague(Action<League> callback, Action<Exception> errorCallback)
	{
		// A successful request with a null result goes to the error callback as a plain Exception,
		// which PlayerLeagueInfoFetchError logs.
		IRequest<PlayerLeagueInfo> request = Registry.LeaguesRequestFactory.PrepareGetCurrentLeagueRequest(Singleton<PlayerProfile>.Instance.GetProfile().Id);
		yield return request.Send();
		if (request.IsSuccessful)
		{
			if (request.Result != null)
			{
				callback(request.Result);
			}
			else
			{
				errorCallback(new Exception("League result is null!"));
			}
		}
		else
		{
			errorCallback(request.Error);
		}
		yield break;
	}

	private IEnumerator GetLeagueScores(List<string> profileDataNeeded, Action<List<Score>> callback, Action<Exception> errorCallback)
	{
		IRequest<IList<Score>> request = Registry.LeaguesRequestFactory.PrepareGetScoresRequest(Singleton<PlayerProfile>.Instance.GetProfile().Id, profileDataNeeded);
		yield return request.Send();
		if (request.IsSuccessful)
		{
			if (request.Result != null)
			{
				callback(request.Result.ToList());
			}
			else
			{
				errorCallback(new Exception("Scores result is null"));
			}
		}
		else
		{
			errorCallback(request.Error);
		}
		yield break;
	}

	private IEnumerator GetPlayerMessagesRelatedToLeagues(Action<List<Message>> callback, Action<Exception> errorCallback)
	{
		// Asks for incoming messages addressed to the player's profile id whose "type" property is
		// "league_reward".
		Criteria criteria = new Criteria();
		criteria.SetFieldFilter(MessageFields.Destination, Singleton<PlayerProfile>.Instance.GetProfile().Id, null);
		criteria.SetPropertyFilter("type", "league_reward", null, null);
		IRequest<IList<Message>> request = Registry.MessageRequestFactory.PrepareGetIncomingMessagesRequest(criteria);
		yield return request.Send();
		if (request.IsSuccessful)
		{
			if (request.Result != null)
			{
				callback(request.Result.ToList());
			}
			else
			{
				errorCallback(new Exception("Messages result is null"));
			}
		}
		else
		{
			errorCallback(request.Error);
		}
		yield break;
	}

	private IEnumerator ClaimLeagueReward(string messageId, Action callback, Action<Exception> errorCallback)
	{
		IRequest<bool?> request = null;
		try
		{
			// If preparing the request throws, the error callback and the shared error handler
			// both run and nothing is sent. The success callback runs only after the server
			// accepts the claim.
			request = Registry.InventoryRequestFactory.PrepareClaimRewardRequest(messageId, Singleton<PlayerProfile>.Instance.GetProfile().Id);
		}
		catch (Exception arg)
		{
			if (errorCallback != null)
			{
				errorCallback(arg);
			}
			Singleton<BelviniaManager>.Instance.HandleErrors(arg, null);
		}
		if (request != null)
		{
			yield return request.Send();
			if (request.IsSuccessful)
			{
				callback();
			}
			else
			{
				errorCallback(request.Error);
			}
		}
		yield break;
	}

	private IEnumerator SubmitLeagueScoreInternal(int score, Action<Score> callback, Action<Exception> errorCallback)
	{
		IRequest<Score> request = null;
		try
		{
			// Same preparation handling as the claim; the callback gets the server's score, and a
			// null result counts as an error.
			request = Registry.LeaguesRequestFactory.PrepareSubmitScoreChangeRequest(Singleton<PlayerProfile>.Instance.GetProfile().Id, score);
		}
		catch (Exception arg)
		{
			if (errorCallback != null)
			{
				errorCallback(arg);
			}
			Singleton<BelviniaManager>.Instance.HandleErrors(arg, null);
		}
		if (request != null)
		{
			yield return request.Send();
			if (request.IsSuccessful)
			{
				if (request.Result != null)
				{
					callback(request.Result);
				}
				else
				{
					errorCallback(new Exception("Score result is null"));
				}
			}
			else
			{
				errorCallback(request.Error);
			}
		}
		yield break;
	}

	/// <summary>
	/// Time left until the scheduled leaderboard expires, measured by server time. Without the
	/// leaderboard, its expiry or updated server time, it returns a fixed positive span, so neither
	/// season-end check fires.
	/// </summary>
	public TimeSpan GetLeagueSeasonEndTime()
	{
		if (this.leaguesMainScheduledLeaderboard != null && this.leaguesMainScheduledLeaderboard.Expires != null && this.leaguesMainScheduledLeaderboard.Expires != null && ServerTime.IsUpdated)
		{
			return this.leaguesMainScheduledLeaderboard.Expires.Value.Subtract(ServerTime.Now);
		}
		return new TimeSpan(3, 15, 34, 48);
	}

	public List<Score> GetPlayerLeagueScores()
	{
		return this.playerGroupScores;
	}

	public List<Score> GetBestPlayersScores()
	{
		return this.bestPlayersGlobalScores;
	}

	public LeagueLeaderboard GetMainLeagueLeaderboard()
	{
		return this.leaguesMainScheduledLeaderboard;
	}

	/// <summary>
	/// One-based position of the player's profile in the group scores, so index 0 gives 1. A player
	/// missing from a non-empty list gives 0 (FindIndex -1 plus 1), and a null or empty list gives
	/// -1.
	/// </summary>
	public int GetPlayerLeagueRank()
	{
		if (this.playerGroupScores != null && this.playerGroupScores.Count > 0)
		{
			return this.playerGroupScores.FindIndex((Score s) => s.ProfileId == Singleton<PlayerProfile>.Instance.GetProfile().Id) + 1;
		}
		return -1;
	}

	/// <summary>
	/// Builds the key from the upper-cased name with hyphens removed, so "gold-1" gives
	/// "ID_LEAGUE_GOLD1". A null name uses the not-defined key.
	/// </summary>
	public static string GetLeagueLocalizedName(string leagueInternalName)
	{
		if (leagueInternalName != null)
		{
			return Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_LEAGUE_" + leagueInternalName.ToUpper().Replace("-", string.Empty));
		}
		return Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_LEAGUE_NOT_DEFINED");
	}

	/// <summary>
	/// Returns the first reward whose key matches exactly, cast from uint to int, or 0 when no key
	/// matches.
	/// </summary>
	public static int GetCurrencyReward(RewardConfiguration rewardInfo, string key)
	{
		foreach (KeyValuePair<string, uint> reward in rewardInfo.Rewards)
		{
			if (reward.Key.Equals(key))
			{
				return (int)reward.Value;
			}
		}
		return 0;
	}

	/// <summary>
	/// Picks the league with the lowest MinRating strictly above the points. With leagues at 0, 500
	/// and 1000, 500 points give the 1000 league, and 1000 or more points give null.
	/// </summary>
	public static League GetNextPlayerLeagueToReach(List<League> leaguesConfig, int playerPoints)
	{
		League result = null;
		List<League> higherLeagues = leaguesConfig.FindAll((League l) => l.MinRating > playerPoints);
		if (higherLeagues != null && higherLeagues.Count > 0)
		{
			higherLeagues = higherLeagues.OrderBy((League l) => l.MinRating).ToList();
			result = higherLeagues[0];
		}
		return result;
	}

	/// <summary>
	/// Picks the league with the highest MinRating at or below the points. With leagues at 0, 500
	/// and 1000, 499 points give the 0 league, and points below every MinRating give null.
	/// </summary>
	public static League GetPlayerLeagueNextSeason(List<League> leaguesConfig, int playerPoints)
	{
		League result = null;
		List<League> reachedLeagues = leaguesConfig.FindAll((League l) => l.MinRating <= playerPoints);
		if (reachedLeagues != null && reachedLeagues.Count > 0)
		{
			reachedLeagues = reachedLeagues.OrderByDescending((League l) => l.MinRating).ToList();
			result = reachedLeagues[0];
		}
		return result;
	}

}
