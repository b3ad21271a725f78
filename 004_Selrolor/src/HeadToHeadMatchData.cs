using UnityEngine;
using System;
using System.Collections;
using System.Globalization;
using Selrolor.Belvinia.Entities;

public class HeadToHeadMatchData
{
	// stats of the two opponents
	public int MatchId;
	public string PlayerIdThatStarted;
	public string PlayerIdThatWasChallenged;
	
	public bool GameplayStartedButNotFinished;

	// local to player
	public bool LastMatchWonByPlayerThatStarted;
	public int MatchesPlayedByPlayerThatStarted;
	public int MatchesPlayedByPlayerThatWasChallenged;
	public int MatchesWonByPlayerThatStarted;
	public int MatchesWonByPlayerThatWasChallenged;
	
	public bool SeenAndClaimedByPlayer; // set to true when player was informed of tournament result and claimed it (saw result)
	
	public int FansWonOrLostByPlayerThatStarted; // number of fans player gained (if player won) or lost (if player lost), it can be positive or negative
	public int FansWonOrLostByPlayerThatWasChallenged; // number of fans player gained (if player won) or lost (if player lost), it can be positive or negative
	
	public DateTime LastTurnDate; // turn ends after some time (1 day), if this date is reached player has to defeat other opponent
	
	public DateTime ExpirationDate; // when challenge request expires, delete it if is no sense anymore (too many rematches)
	public bool ExpirationShown; // flag which represents that expired challenge popup was shown for user to inform about challenge termination

	public int GameplaySetupStageLength;
	public int GameplaySetupSideOpponentsCount;
	public string GameplaySetupEnvironmentUsed;

	// messageId is not saved in json in HeadToHeadMatchData - the job is done by body of Messsage
	private string messageId;


	// constructor to load from server message
	public HeadToHeadMatchData(Message message)
	{
		if ((message != null) && (message.Body != null))
		{
			messageId = message.Id;
			LoadFromJson(message.Body);
		}
		else
		{
			Debug.LogError("HeadToHeadMatchData::HeadToHeadMatchData - message or its properties are null or dont contain hth_state json!");
		}
	}

	// constructor to create new match between players
	public HeadToHeadMatchData(string playerProfileId, string rivalProfileId, bool forceMoreSideOpponents = false, bool forceShortStage = false)
	{
		MatchId = (ServerTime.Now.DayOfYear * 100000) + ((ServerTime.Now.Hour % 24) * 1000) + UnityEngine.Random.Range(1, 100);
		PlayerIdThatStarted = playerProfileId;
		PlayerIdThatWasChallenged = rivalProfileId;
	
		GameplayStartedButNotFinished = false;

		// local to player
		LastMatchWonByPlayerThatStarted = false;
		MatchesPlayedByPlayerThatStarted = 0;
		MatchesPlayedByPlayerThatWasChallenged = 0;
		MatchesWonByPlayerThatStarted = 0;
		MatchesWonByPlayerThatWasChallenged = 0;
		
		SeenAndClaimedByPlayer = false;
		
		FansWonOrLostByPlayerThatStarted = 0;
		FansWonOrLostByPlayerThatWasChallenged = 0;
		
		LastTurnDate = ServerTime.Now;
		
		ExpirationDate = ServerTime.Now + new TimeSpan(Singleton<GameDataManager>.Instance.HeadToHeadStaticData.ExpirationTime, 0, 0);
		ExpirationShown = false;

		bool allowShortStage = forceMoreSideOpponents && !forceShortStage;
		if (forceShortStage)
		{
			GameplaySetupStageLength = 80;
		}
		else
		{
			GameplaySetupStageLength = UnityEngine.Random.Range(allowShortStage ? 248 : 128, 250);
		}

		GameplaySetupSideOpponentsCount = UnityEngine.Random.Range(forceMoreSideOpponents ? 3 : 1, 6);
		GameplaySetupEnvironmentUsed = Singleton<GameDataManager>.Instance.AvailableEnvironments[UnityEngine.Random.Range(0, Singleton<GameDataManager>.Instance.AvailableEnvironments.Count)];
	}

	// function to indicate that some tournament gameplay was played (this is counter filled when any opponent played any of the tournament matches)
	public void AfterMatchHandling(int matchNumber, bool playerWon, HeadToHeadRivalData rivalData, bool simulateRivalPlaying = false)
	{		
		simulateRivalPlaying = false;
		
		GameplayStartedButNotFinished = false;
		
		SeenAndClaimedByPlayer = false;


		bool isLocalProfileStarting = PlayerIdThatStarted.Equals(Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetProfile().Id);
		
		if (simulateRivalPlaying)
		{
			if (isLocalProfileStarting)
			{
				MatchesPlayedByPlayerThatWasChallenged ++;
			}
			else
			{
				MatchesPlayedByPlayerThatStarted ++;
			}
		}
		else
		{
			if (isLocalProfileStarting)
			{
				MatchesPlayedByPlayerThatStarted ++;
			}
			else
			{
				MatchesPlayedByPlayerThatWasChallenged ++;
			}
		}

		if (isLocalProfileStarting)
		{
			LastMatchWonByPlayerThatStarted = playerWon;
			MatchesWonByPlayerThatStarted += playerWon ? 1 : 0;
			MatchesWonByPlayerThatWasChallenged += playerWon ? 0 : 1;
		}
		else
		{
			LastMatchWonByPlayerThatStarted = !playerWon;
			MatchesWonByPlayerThatStarted += playerWon ? 0 : 1;
			MatchesWonByPlayerThatWasChallenged += playerWon ? 1 : 0;
		}
		
		int fansWonOrLostByLocalPlayer = (playerWon ? 1 : -1) * BelviniaHeadToHeadManager.GetFansAtStakeInHeadToHeadMatchInLeague(Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetLeagueInternalName());
		int fansWonOrLostByRival = (playerWon ? -1 : 1) * BelviniaHeadToHeadManager.GetFansAtStakeInHeadToHeadMatchInLeague(rivalData.LeagueInternalName);

		if (Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetLeagueScore() + fansWonOrLostByLocalPlayer < 200)
		{
			fansWonOrLostByLocalPlayer = 200 - Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetLeagueScore();
		}
		
		if (rivalData.FansCount + fansWonOrLostByRival < 200)
		{
			fansWonOrLostByRival = 200 - rivalData.FansCount;
		}

		if (isLocalProfileStarting)
		{
			FansWonOrLostByPlayerThatStarted += fansWonOrLostByLocalPlayer;
			FansWonOrLostByPlayerThatWasChallenged += fansWonOrLostByRival;
		}
		else
		{
			FansWonOrLostByPlayerThatStarted += fansWonOrLostByRival;
			FansWonOrLostByPlayerThatWasChallenged += fansWonOrLostByLocalPlayer;
		}

		LastTurnDate = ServerTime.Now;
	}
	
	// returns information is tournament gameplay was started but not finished
	public bool DidPlayerStartedButNotFinishedGameplay()
	{
		if (GameplayStartedButNotFinished && IsPlayerTurn())
		{
			return true;
		}
		return false;
	}
	
	// returns struct with informations about last played gameplay
	public HeadToHeadMatchResults GetResultsOfLastMatch()
	{		
		HeadToHeadMatchResults results = new HeadToHeadMatchResults();
		results.PlayerPlayedGame = false;
		results.PlayerToPlayNextRound = true;
		results.PlayerWon = false;
		results.MatchNumber = 0;
		
		bool resultsLocal = PlayerIdThatStarted.Equals(Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetProfile().Id);
		results.PlayerToPlayNextRound = resultsLocal ? (MatchesPlayedByPlayerThatStarted <= MatchesPlayedByPlayerThatWasChallenged) : (MatchesPlayedByPlayerThatWasChallenged < MatchesPlayedByPlayerThatStarted);
		results.PlayerPlayedGame = !results.PlayerToPlayNextRound;
		results.MatchNumber = MatchesPlayedByPlayerThatStarted + MatchesPlayedByPlayerThatWasChallenged;
		results.PlayerWon = resultsLocal ? LastMatchWonByPlayerThatStarted : !LastMatchWonByPlayerThatStarted;

		return results;
	}
	
	// returns information is player has to play next tournament gameplay or his rival
	public bool IsPlayerTurn()
	{
		HeadToHeadMatchResults lastMatchResults = GetResultsOfLastMatch();
		return lastMatchResults.PlayerToPlayNextRound;
	}

	// return is results for player or his rival must be presented
	public bool AreResultsFromPlayerGame()
	{
		return !IsPlayerTurn();
	}
	
	// return information did player won last tournament game or not
	public bool DidPlayerWonLastGame()
	{		
		HeadToHeadMatchResults lastMatchResults = GetResultsOfLastMatch();
		return lastMatchResults.PlayerWon;
	}

	// returns information if map or list scene must show tournament result popup
	public bool IsResultPopupToShow()
	{
		return !SeenAndClaimedByPlayer;
	}
	
	// returns information if match is expired (time to play is out)
	public bool IsExpired()
	{
		return ExpirationDate <= ServerTime.Now;
	}

	// returns message id corresponding with this match state
	public string GetMessageIdRelatedToThisMatchState()
	{
		return messageId;
	}

	// returns json for sending from this structure
	public string GetJson()
	{
		return MiniJSON.JsonEncode(new Hashtable
		{
			{ "ID", MatchId.ToString() },
			{ "PSId", PlayerIdThatStarted },
			{ "PCId", PlayerIdThatWasChallenged },
			{ "NotFinished", GameplayStartedButNotFinished ? "1" : "0" },
			{ "LastWonByPS", LastMatchWonByPlayerThatStarted ? "1" : "0" },
			{ "PSPlayed", MatchesPlayedByPlayerThatStarted.ToString() },
			{ "PCPlayed", MatchesPlayedByPlayerThatWasChallenged.ToString() },
			{ "PSWon", MatchesWonByPlayerThatStarted.ToString() },
			{ "PCWon", MatchesWonByPlayerThatWasChallenged.ToString() },
			{ "Claimed", SeenAndClaimedByPlayer ? "1" : "0" },
			{ "PSFans", FansWonOrLostByPlayerThatStarted.ToString() },
			{ "PCFans", FansWonOrLostByPlayerThatWasChallenged.ToString() },
			{ "LastTurn", LastTurnDate.ToString(CultureInfo.InvariantCulture) },
			{ "Expire", ExpirationDate.ToString(CultureInfo.InvariantCulture) },
			{ "ExpireShown", ExpirationShown ? "1" : "0" },
			{ "StageLength", GameplaySetupStageLength.ToString() },
			{ "SideOpp", GameplaySetupSideOpponentsCount.ToString() },
			{ "Env", GameplaySetupEnvironmentUsed }
		});
	}

	// load values from json and parse them
	public void LoadFromJson(string json)
	{
		if (json != null)
		{
			Hashtable hash = (Hashtable)MiniJSON.JsonDecode(json);
			if (hash != null)
			{
				if (hash.ContainsKey("ID"))
				{
					MatchId = int.Parse((string)hash["ID"]);
				}
				PlayerIdThatStarted = (string)hash["PSId"];
				PlayerIdThatWasChallenged = (string)hash["PCId"];
				GameplayStartedButNotFinished = (int.Parse((string)hash["NotFinished"]) == 1) ? true : false;
				LastMatchWonByPlayerThatStarted = (int.Parse((string)hash["LastWonByPS"]) == 1) ? true : false;
				MatchesPlayedByPlayerThatStarted = int.Parse((string)hash["PSPlayed"]);
				MatchesPlayedByPlayerThatWasChallenged = int.Parse((string)hash["PCPlayed"]);
				MatchesWonByPlayerThatStarted = int.Parse((string)hash["PSWon"]);
				MatchesWonByPlayerThatWasChallenged = int.Parse((string)hash["PCWon"]);
				SeenAndClaimedByPlayer = (int.Parse((string)hash["Claimed"]) == 1) ? true : false;
				FansWonOrLostByPlayerThatStarted = int.Parse((string)hash["PSFans"]);
				FansWonOrLostByPlayerThatWasChallenged = int.Parse((string)hash["PCFans"]);
				LastTurnDate = DateTime.Parse((string)hash["LastTurn"], CultureInfo.InvariantCulture);
				ExpirationDate = DateTime.Parse((string)hash["Expire"], CultureInfo.InvariantCulture);

                if (hash.ContainsKey("ExpireShown"))
                {
                    ExpirationShown = int.Parse((string)hash["ExpireShown"]) == 1 ? true : false;
                }

				GameplaySetupStageLength = int.Parse((string)hash["StageLength"]);
				GameplaySetupSideOpponentsCount = int.Parse((string)hash["SideOpp"]);
				GameplaySetupEnvironmentUsed = (string)hash["Env"];
			}
			else
			{
				Debug.LogError("HeadToHeadMatchData::LoadFromJson - hash is NULL - something went wrong");
			}
		}
		else
		{
			Debug.LogError("HeadToHeadMatchData::LoadFromJson - json is NULL!");
		}
	}

	// returns match id from match state json (to know which message to delete)
	public static int GetMatchIdFromJson(string json)
	{	
		int result = 0;
		if (json != null)
		{
			Hashtable hash = (Hashtable)MiniJSON.JsonDecode(json);
			if ((hash != null) && hash.ContainsKey("ID"))
			{
				result = int.Parse((string)hash["ID"]);
			}
		}
		return result;
	}
	
	// returns profile id of player that we are playing with
	public static string GetOtherPlayerProfileIdFromJson(string json)
	{
		string result = null;
		string profileId = Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetProfile().Id;
		if (json != null)
		{
			Hashtable hash = (Hashtable)MiniJSON.JsonDecode(json);
			if (hash != null)
			{
				string psId = (string)hash["PSId"];
				string pcId = (string)hash["PCId"];
				
				result = profileId.Equals(psId) ? pcId : psId;
			}
		}
		return result;
	}

	// returns true if all conditions are met:
	// tournment is after rematches count and so its ended
	// client claimed result (showed popup)
	public static bool IsMatchEndedAndClaimedFromJson(string json)
	{
		if (json != null)
		{
			Hashtable hash = (Hashtable)MiniJSON.JsonDecode(json);
			if (hash != null)
			{
				int matchesPlayedByPlayerThatStarted = int.Parse((string)hash["PSPlayed"]);
				int matchesPlayedByPlayerThatWasChallenged = int.Parse((string)hash["PCPlayed"]);
				bool seenAndClaimedByPlayer = (int.Parse((string)hash["Claimed"]) == 1) ? true : false;
				
				return (((matchesPlayedByPlayerThatStarted + matchesPlayedByPlayerThatWasChallenged) >= Singleton<GameDataManager>.Instance.HeadToHeadStaticData.RemachesCount) && seenAndClaimedByPlayer);
			}
		}
		return false;
	}
	
	// returns true if all conditions are met:
	// hth challenge was expired
	// popup was shown to user to inform him about challenge expiration
	public static bool IsMatchExpiredAndShownFromJson(string json)
	{
		if (json != null)
		{
			Hashtable hash = (Hashtable)MiniJSON.JsonDecode(json);
			if (hash != null)
			{
				DateTime expirationDate = DateTime.Parse((string)hash["Expire"], CultureInfo.InvariantCulture);
				bool expirationShown = hash.ContainsKey("ExpireShown") ? (int.Parse((string)hash["ExpireShown"]) == 1 ? true : false) : false;
				return (expirationDate <= ServerTime.Now) && expirationShown;
			}
		}
		return false;
	}

	// read expiration time from match state json
	public static DateTime GetExpirationTimeFromJson(string json)
	{
		DateTime result = ServerTime.Now;
		if (json != null)
		{
			Hashtable hash = (Hashtable)MiniJSON.JsonDecode(json);
			if (hash != null)
			{
				result = DateTime.Parse((string)hash["Expire"], CultureInfo.InvariantCulture);
			}
		}
		return result;
	}

	
	// struct to describe results of match of two opponents
	public struct HeadToHeadMatchResults
	{
		public bool PlayerPlayedGame;
		public bool PlayerToPlayNextRound;
		public bool PlayerWon;
		public int MatchNumber;
	};
}
