/*
 * Holds a player's progress state in memory and converts it to and from JSON: teams, XP and level
 * rewards, purchase history, tour tickets, last played events, promotions and a win/loss streak.
 * The constructor captures the level thresholds and calls Reset, which sets defaults and five
 * empty team slots. LoadFromJSON or LoadFromJSONObject then overwrites each field whose key is
 * present and finishes with RefreshPlayerType. Most property setters raise ShouldBeSaved, while
 * many methods call PlayerProfile.Instance.SavePlayerStateData themselves. Tour tickets refill
 * lazily: CheckTourTicketRefill credits elapsed refill periods against server time before the
 * remaining time is computed and before a ticket is consumed.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Selrolor.Belvinia.Entities;
using System;
using Selrolor.FenvaLin;
using FenvaLin.Player;

namespace FenvaLin.Player
{
	/// <summary>
	/// Contains temporary data of the player's profile.
	/// </summary>
	public class PlayerStateData
	{
		#region Variables
		
		/// <summary>
		/// Dirty flag raised by most property setters and mutating methods. Reset clears it, since
		/// Reset writes backing fields directly and a freshly reset object has nothing new to
		/// persist.
		/// </summary>
		public bool ShouldBeSaved;
		
		/// <summary>
		/// Always five entries after InitIfNeeded; the loader indexes slots 0 to 4 without a bounds
		/// check, so the list must not be shortened.
		/// </summary>
		public List<TeamData> TeamDataList;
		public List<int> BusyCyclistsList;
		
		
		/// <summary>
		/// Not written by SaveToJSONInternal, so it only lives for the session unless stored
		/// elsewhere.
		/// </summary>
		public Dictionary<int, string> PlayerDefinedCustomCyclistNames = new Dictionary<int, string>();
		
		/// <summary>
		/// Saved under the PTypeDate key; RefreshPlayerType uses it to derive DaysNotPlayed and
		/// then moves it to the current server time.
		/// </summary>
		private DateTime? lastPlayerTypeCheckDate = null;
		/// <summary>
		/// -1 means not computed yet this session; RefreshPlayerType fills it only while it still
		/// holds -1.
		/// </summary>
		public int DaysNotPlayed = -1;
		public PlayerTypeForPromotions PlayerType = PlayerTypeForPromotions.NON_PAYER;
		public TestGroupType TestGroupType=TestGroupType.None;
		public int AmountOfPromosBoughtWithoutLeavingOutgame=0;
		public int AmountOfBikePromosBoughtWithoutLeavingOutgame = 0;
		/// <summary>
		/// Streak counter kept by HandleGameplay: positive counts wins in a row, negative counts
		/// losses in a row. Saved as Plays only when non-zero.
		/// </summary>
		public int GameplaysInARow;

		/// <summary>
		/// Colleciton describing last rewards player got (from competition, promotion, trainings etc.)
		/// </summary>
		public ItemsCollection lastRewards = new ItemsCollection();

		#region Private variables

		private bool _pushNotificationsOn = true;
		private int _totalTrainingsDone = 0;
		private bool _everTrained5CyclistsAtOnce = false;
		
		/// <summary>
		/// Threshold and reward tables used by Level, LevelProgress, the XP-needed properties and
		/// GrantXP; captured once in the constructor.
		/// </summary>
		private LevelStaticData levelData;
		
		public bool BoughtStaminaRefill = false;
		#endregion

		#region FENVALIN 2.0

		/// <summary>
		/// XP value of the player.
		/// </summary>
		private int _xp = 0;
		#region Level

		public delegate void UpdateProfileLevelCallback();
		public UpdateProfileLevelCallback updateProfileLevelCallback;
		/// <summary>
		/// Number of entries of RewardsForLevels already granted, so it is also the index of the
		/// next reward to hand out.
		/// </summary>
		private int highestLevelRewardClaimed = 0;

		#endregion

		#region Credit card purchase

		private int _inAppPurchasesMade = 0;
		private DateTime? _lastIAPDate = null;
		private bool _is1stTimeOfferBought = false;

		#endregion

		#region Career

		private int _lastPlayedCompetitionId = 0;
		
		#endregion
		#region Weekly events
		public TournamentType _lastPlayedMultiEventType = TournamentType.STANDARD;		// Tells what type of tournament it is. See TournamentType for more details.
		public string _lastPlayedMultiEventId = null;

		#endregion

		#region Tour

		private int _tourTickets = 0;						// Contains value of the player's tour "tickets".
		/// <summary>
		/// Default DateTime.MinValue is treated by CheckTourTicketRefill as never started and
		/// replaced with the current server time.
		/// </summary>
		private DateTime _tourTokenLastRefillTime;			// Last refill time of the tour tokens, used for displaying countdown in Stick section.

		#endregion
        #endregion

        #endregion

        #region Properties

        public string Timestamp { get; set; }

		public string PlayerDefinedTeamName
		{
			// Read-only here; the name is owned by PlayerProfile and not stored in this object.
			get { return PlayerProfile.Instance.UniqueTeamName; }
		}

		public string PlayerDefinedTeamNationality
		{
			// Nationality and jersey are forwarded to PlayerProfile both ways and are not part of
			// this object's JSON.
			get { return PlayerProfile.Instance.GetNationality(); }
			set { PlayerProfile.Instance.SetNationality(value); }
		}

		public JerseyStaticData PlayerDefinedTeamJersey
		{
			get { return PlayerProfile.Instance.GetJersey(); }
			set { PlayerProfile.Instance.SetJersey(value); }
		}

		public bool PushNotificationsOn
		{
			get
			{
				return _pushNotificationsOn;
			}
			set
			{
				_pushNotificationsOn = value;
                ShouldBeSaved = true;
			}
		}
		
		public int TotalTrainingsDone
		{
			get
			{
				return _totalTrainingsDone;
			}
			set
			{
				_totalTrainingsDone = value;
                ShouldBeSaved = true;
            }
		}
		
		public bool EverTrained5CyclistsAtOnce
		{
			get
			{
				return _everTrained5CyclistsAtOnce;
			}
			set
			{
				_everTrained5CyclistsAtOnce = value;
                ShouldBeSaved = true;
			}
		}
		
		#region FENVALIN 2.0

		/// <summary>
		/// Gets or sets value of the player XP.
		/// Rule: getter always returns highest value, whether loaded from profile or following exception occured.
		/// Note: loading from profile has to happen to eliminate scenario when firstly it is loaded from AN PLUS and then from profile value would decrease.
		/// </summary>
		public int XP
		{
			// Pulls the profile's XP and keeps the larger of the two, so the cached _xp can only
			// grow through reads.
			get 
			{
				int xp = PlayerProfile.Instance.GetXP();
				if (xp > _xp)
				{
					_xp = xp;
				}
				return _xp; 
			}
			// Example: _xp is 500 and the profile holds 800; setting 600 stores 800, writes 800
			// back to the profile, and marks the state dirty.
			set 
			{ 
				_xp = value; 
				int xp = PlayerProfile.Instance.GetXP();
				if (xp > _xp)
				{
					_xp = xp;
				}
				PlayerProfile.Instance.SetXP(_xp);
				ShouldBeSaved = true;
			}
		}
		
		/// <summary>
		/// Counts how many thresholds the current XP meets or passes. Example: thresholds 100, 300
		/// and 600 with XP 350 pass the first two, so result is 2 and the level is 3. Reading XP
		/// here also refreshes _xp from the profile, and the level caps at the table length plus
		/// one.
		/// </summary>
		public int Level
		{
			get
			{
				int result = 0;
				while (result < levelData.ExpRequiredForNextLevel.Length && XP >= levelData.ExpRequiredForNextLevel[result])
				{
					result++;
				}
				return result + 1;
			} 
		}
		
		/// <summary>
		/// Gets value of the current level progress. Returns a value in range from 0 to 1
		/// </summary>
		public float LevelProgress
		{
			get
			{
				
				// Calling Level first refreshes _xp through the XP getter, which the raw _xp read
				// below depends on. At the top level (index equal to the table length) progress is
				// reported as full.
				int currentLevel = this.Level - 1;
				if (currentLevel >= levelData.ExpRequiredForNextLevel.Length)
				{
					return 1.0f;
				}
				else
				{
					// Example with thresholds 100, 300, 600 and XP 350: index 2 gives a span of
					// 600 - 300 = 300 and an offset of 350 - 300 = 50, so progress is 50 / 300,
					// about 0.17. On level 1 the span starts at 0 instead.
					int levelDifference = levelData.ExpRequiredForNextLevel[currentLevel];
					int xp = _xp;
					if (currentLevel > 0)
					{
						levelDifference -= levelData.ExpRequiredForNextLevel[currentLevel - 1];
						xp -= levelData.ExpRequiredForNextLevel[currentLevel - 1];
					}
					return (float)xp / (float)levelDifference;
				}
			}
		}
		
		
		public int XPNeededForPreviousLevel
		{
			get
			{
				
				
				// Index of the threshold for reaching the current level, clamped into the table.
				// With thresholds 100, 300, 600: level 3 gives index 1 (300), and level 1 clamps
				// to index 0 (100) instead of 0 XP.
				int currentLevel = this.Level - 2;
				if (currentLevel < 0)
				{
					currentLevel = 0;
				}
				else if (currentLevel >= levelData.ExpRequiredForNextLevel.Length)
				{
					currentLevel = levelData.ExpRequiredForNextLevel.Length - 1;;
				}
				return levelData.ExpRequiredForNextLevel[currentLevel];
			}
		}

		public int XPNeededForNextLevel
		{
			get 
			{

				// Threshold for leaving the current level. At the top level, index 3 clamps to the
				// last entry, so thresholds 100, 300, 600 return 600 at both level 3 and level 4.
				int currentLevel = this.Level - 1;
				if (currentLevel < 0)
				{
					currentLevel = 0;
				}
				else if (currentLevel >= levelData.ExpRequiredForNextLevel.Length)
				{
					currentLevel = levelData.ExpRequiredForNextLevel.Length - 1;;
				}
				return levelData.ExpRequiredForNextLevel[currentLevel];
			}
		}
		#endregion
		
		#region Credit card purchase
		
		/// <summary>
		/// Gets true if user has already bought any IAP. 
		/// </summary>
		public bool IsIAPAlreadyMade
		{
			get
			{
				if (InAppPurchasesMade > 0)
				{
					return true;
				}
				return false;
			}
		}
		
		/// <summary>
		/// Gets or sets the amount of made IAPs.
		/// </summary>
		public int InAppPurchasesMade
		{
			get
			{
				return _inAppPurchasesMade;
			}
			set
			{
				_inAppPurchasesMade = value;
                ShouldBeSaved = true;
			}
		}
		
		/// <summary>
		/// Gets or sets the last IAP date. 
		/// </summary>
		public DateTime? LastIAPDate
		{
			get
			{
				return _lastIAPDate;
			}
			set
			{
				_lastIAPDate = value;
                ShouldBeSaved = true;
			}
		}

		/// <summary>
		/// Gets the list of (date + prize) of last IAPs made (negative values).
		/// </summary>
		public List<string> IAPsHistory { get; private set; }
		
		/// <summary>
		/// Gets sum of all prizes that were involved in IAPs (negative value). <para />
		/// To increase the sum use AddNewIAPToHistory method instead;
		/// </summary>
		public float totalMoneySpentOnIAPs { get; private set; }
		
		
		/// <summary>
		/// If set to true, disables the very first chance for the player to see 50% offer in the shop.
		/// </summary>
		public bool Is1stTimeOfferBought
		{
			get
			{
				return _is1stTimeOfferBought;
			}
			set
			{
				_is1stTimeOfferBought = value;
                ShouldBeSaved = true;
			}
		}
		
		#endregion
		
		#region Career

		/// <summary>
		/// Gets or sets the last played normal competition ID.
		/// </summary>
		public int LastPlayedCompetitionId
		{
			get
			{
				return _lastPlayedCompetitionId;
			}
			set
			{
				_lastPlayedCompetitionId = value;
                ShouldBeSaved = true;
			}
		}
		
		/// <summary>
		/// Returns localization ID of player's last played competition.
		/// </summary>
		public string LastPlayedCompetitionLocId
		{
			get
			{
				if (LastPlayedCompetitionId > 0)
				{
					// Looks the ID up in the career static data; an unknown ID or an ID of 0 or
					// below falls back to the literal "None".
					CompetitionStaticData lastPlayedCompStaticData = GameDataManager.Instance.CareerStateData.FindCompetitionStaticData(LastPlayedCompetitionId);
					if (lastPlayedCompStaticData != null)
					{
						return lastPlayedCompStaticData.NameLocalizationId;
					}
				}
				return "None";
			}
		}
		
		#endregion
		
		#region Weekly & bike events

		/// <summary>
		/// Gets or sets the type of the last played auto-challenge containing TourDeFrance or OneDayRace.
		/// </summary>
		public TournamentType LastPlayedMultiEventType
		{
			get
			{
				return _lastPlayedMultiEventType;
			}
			set
			{
				_lastPlayedMultiEventType = value;
                ShouldBeSaved = true;
			}
		}

		/// <summary>
		/// Gets or sets last played automatic challenge ID.
		/// </summary>
		public string LastPlayedMultiEventId
		{
			get
			{
				return _lastPlayedMultiEventId;
			}
			set
			{
				_lastPlayedMultiEventId = value;
                ShouldBeSaved = true;
			}
		}

		/// <summary>
		/// Gets localization ID of player's last played automatic challenge.
		/// </summary>
		public string LastPlayedMultiEventLocId
		{
			get
			{
				List<MultiEventStaticData> evStatDataList = GameDataManager.Instance.WeeklyEventStaticDataList;
				// Picks the static list that matches the stored tournament type. Any type without
				// its own case, STANDARD included, searches the weekly list.
				switch (_lastPlayedMultiEventType)
				{
				case TournamentType.BRONZE_ONLY :
					evStatDataList = GameDataManager.Instance.BronzeEventsStaticDataList;
					break;
				case TournamentType.SILVER_ONLY :
					evStatDataList = GameDataManager.Instance.SilverEventsStaticDataList;
					break;
				case TournamentType.GOLD_ONLY :
					evStatDataList = GameDataManager.Instance.GoldEventsStaticDataList;
					break;
				case TournamentType.ONE_DAY_EVENT :
					evStatDataList = GameDataManager.Instance.OneDayEventsStaticDataList;
					break;
				default :
					evStatDataList = GameDataManager.Instance.WeeklyEventStaticDataList;
					break;
				}

				// Matches on the stored ID; a null ID or an ID missing from the chosen list
				// returns "None".
				MultiEventStaticData evData = evStatDataList.Find(e => e.EventID == _lastPlayedMultiEventId);
				if (evData != null)
				{
					return evData.EventName;
				}
				else
				{
					return "None";
				}
			}
		}

		#endregion

		#region Tour

		/// <summary>
		/// Current number of available tour tickets.<para />
		/// Do not set directly - use ConsumeTourTicket or RefillTourTickets instead.
		/// </summary>
		public int TourTickets
		{
			get
			{
				return _tourTickets;
			}
			private set
			{
				_tourTickets = value;
				ShouldBeSaved = true;
			}
		}

		/// <summary>
		/// Last refill time of the tour tokens, used for displaying countdown in Stick section.
		/// </summary>
		public DateTime TourTokenLastRefillTime
		{
			get
			{
				return _tourTokenLastRefillTime;
			}
			private set
			{
				_tourTokenLastRefillTime = value;
				ShouldBeSaved = true;
			}
		}

		#endregion

		#region Promotions

		public List<PromotionData> CurrentPlayerPromotions = new List<PromotionData>();
		#endregion

		#endregion

		#region Methods
		/// <summary>
		/// GameDataManager.Instance must already hold LevelStaticData and TourTicketStaticData
		/// here, because Reset reads the ticket maximum.
		/// </summary>
		public PlayerStateData()
		{
			levelData = GameDataManager.Instance.LevelStaticData;
			Reset();
		}

		/// <summary>
		/// Wraps the dictionary in a Hashtable for MiniJSON, so nested teams and promotions end up
		/// as JSON strings inside the outer JSON.
		/// </summary>
		public string SaveToJSON()
		{
			return MiniJSON.JsonEncode(new Hashtable(SaveToJSONInternal(false)));
		}

		/// <summary>
		/// Same content as SaveToJSON, but teams and promotions are nested as objects instead of
		/// serialized strings.
		/// </summary>
		public Dictionary<string, object> SaveToJSONObject()
		{
			return SaveToJSONInternal(true);
		}

		/// <summary>
		/// Writes a fixed set of keys plus optional ones that are left out when they hold their
		/// default, such as zero purchases, false flags or null dates. The loader keeps the current
		/// value for any absent key, so a default never needs to be stored.
		/// </summary>
		public Dictionary<string, object> SaveToJSONInternal(bool asObject)
		{
			Dictionary<string, object> dict = new Dictionary<string, object>();

			dict.Add("Timestamp", Timestamp);

			// Only slots up to the count of unlocked team slots are written, so locked slots keep
			// their reset state after a reload.
			for (int i = 0; i < TeamDataList.Count && i < LastUnlockedTeamSlot(); i++)
			{
				if (asObject)
				{
					dict.Add("PlayerTeamData_" + i, TeamDataList[i].SaveToJsonObject(false));
				}
				else
				{
					dict.Add("PlayerTeamData_" + i, TeamDataList[i].SaveToJson(false, false));	// don't save to player profile
				}
			}
			// Busy entries use the same unlocked-slot bound and are numbered from 0 without gaps,
			// which the loader relies on because it stops at the first missing index.
			for (int i = 0; i < BusyCyclistsList.Count && i < LastUnlockedTeamSlot() ; i++)
			{
				dict.Add("BusyCyclistsList_" + i, BusyCyclistsList[i]);
			}
			dict.Add("TotalTrainingsDone", TotalTrainingsDone);
			if (EverTrained5CyclistsAtOnce)
			{
				dict.Add("EverTrained5CyclistsAtOnce", EverTrained5CyclistsAtOnce);
			}

			dict.Add("XP", XP);

			if (highestLevelRewardClaimed > 0)
			{
				dict.Add("HighestLevelRewardClaimed", highestLevelRewardClaimed);
			}
			
			if (InAppPurchasesMade > 0)
			{
				dict.Add("InAppPurchasesMade", InAppPurchasesMade);
			}
			if (LastIAPDate != null)
			{
				// Dates are written with DateTime.ToString and read back with DateTime.Parse, so
				// both sides depend on the same culture format.
				dict.Add("LastIAPDate", LastIAPDate.Value.ToString());
			}
			if(Is1stTimeOfferBought != false)
			{
				dict.Add("Is1stTimeOfferBought", Is1stTimeOfferBought);
			}
			if (IAPsHistory != null)
			{
				dict.Add("iapHistory", IAPsHistory);
			}
			
			dict.Add("totalMoneySpentOnIAPs", totalMoneySpentOnIAPs);
			
			dict.Add("PushNotificationsOn", PushNotificationsOn);

			dict.Add("TourTickets", TourTickets);
			dict.Add("TourTokenLastRefillTime", TourTokenLastRefillTime.ToString());
			
			// The version literal written here is also the value RefreshPlayerType compares
			// against when deciding test-group eligibility.
			dict.Add("GameVersion", "2.3.3");

			if (GameplaysInARow != 0)
			{
				dict.Add("Plays", GameplaysInARow);
			}
			
			// IDs and the enum are stored as strings; the loader parses them back with int.Parse,
			// and for the enum it then casts the number.
			dict.Add("LastPlayedCompetitionId", LastPlayedCompetitionId.ToString());
			dict.Add("LastPlayedMultiEventType", ((int)LastPlayedMultiEventType).ToString());
			if (LastPlayedMultiEventId != null)
			{
				dict.Add("LastPlayedMultiEventId", LastPlayedMultiEventId.ToString());
			}
			
			if (CurrentPlayerPromotions != null)
			{
				for (int i = 0; i < CurrentPlayerPromotions.Count; i++)
				{
					if (asObject)
					{
						dict.Add("CurrPromo"+i, CurrentPlayerPromotions[i].SaveToJsonObject());
					}
					else
					{
						dict.Add("CurrPromo"+i, CurrentPlayerPromotions[i].SaveToJson());
					}
				}
			}

			if (lastPlayerTypeCheckDate != null)
			{
				dict.Add("PTypeDate", lastPlayerTypeCheckDate.ToString());
			}

			if (TestGroupType != TestGroupType.None)
			{
				// Only two non-None groups exist, so a single letter is stored; the loader maps
				// "A" to group A and any other value to group B.
				dict.Add("PTG", TestGroupType == TestGroupType.TEST_GROUP_A ? "A" : "B");
			}
			
			return dict;
		}
		
		/// <summary>
		/// A null string or a payload that does not decode into a Hashtable is ignored, and
		/// RefreshPlayerType is then skipped as well.
		/// </summary>
		public void LoadFromJSON(string json)
		{
			if (json == null)
			{
				return;
			}
			Hashtable data = (Hashtable)MiniJSON.JsonDecode(json);
			if (data != null)
			{
				LoadFromJSONInternal(data);
			}
		}
		
		/// <summary>
		/// Only a Dictionary&lt;string, object&gt; is accepted; any other object is silently
		/// ignored.
		/// </summary>
		public void LoadFromJSONObject(object json)
		{
			if (json == null)
			{
				return;
			}
			if (json is Dictionary<string, object>)
			{
				Dictionary<string, object> dict = json as Dictionary<string, object>;
				LoadFromJSONInternal(new Hashtable(dict));
			}
		}
		
		/// <summary>
		/// Each field is overwritten only when its key exists, so absent keys keep whatever the
		/// object already held. Malformed values make the int, bool, float or DateTime Parse calls
		/// throw, which stops the load partway through.
		/// </summary>
		private void LoadFromJSONInternal(Hashtable data)
		{
			if (data != null)
			{ 
				if (data.ContainsKey("Timestamp")) Timestamp = (String)data["Timestamp"];
				#region WithoutCareer
				// Reads the five fixed slots. A string value comes from the SaveToJSON path and an
				// object value from SaveToJSONObject, so both formats load.
				for (int i = 0; i < 2+3; i++)
				{
					string key = "PlayerTeamData_" + i;
					if (data.ContainsKey(key))
					{
						if (data[key] is string)
						{
							TeamDataList[i].LoadFromJson((String)data[key]);
						}
						else
						{
							TeamDataList[i].LoadFromJsonObject(data[key]);
						}
					}
				}
				// The list is rebuilt from consecutive indices and stops at the first missing key.
				BusyCyclistsList.Clear();
				for (int i = 0; ; i++)
				{
					string key = "BusyCyclistsList_" + i;
					if (data.ContainsKey(key))
					{
						BusyCyclistsList.Add(int.Parse(data[key].ToString()));
					}
					else
					{
						break;
					}
				}
				if (data.ContainsKey("TotalTrainingsDone")) _totalTrainingsDone = int.Parse(data["TotalTrainingsDone"].ToString());
				if (data.ContainsKey("EverTrained5CyclistsAtOnce")) _everTrained5CyclistsAtOnce = bool.Parse(data["EverTrained5CyclistsAtOnce"].ToString());

				// Raw load into the field; the XP getter later raises it to the profile's value if
				// that is higher.
				if (data.ContainsKey("XP")) _xp = int.Parse(data["XP"].ToString());
				if (data.ContainsKey("HighestLevelRewardClaimed")) highestLevelRewardClaimed = int.Parse(data["HighestLevelRewardClaimed"].ToString());
				
				if (data.ContainsKey("InAppPurchasesMade")) _inAppPurchasesMade = int.Parse(data["InAppPurchasesMade"].ToString());
				if (data.ContainsKey("LastIAPDate")) _lastIAPDate = DateTime.Parse(data["LastIAPDate"].ToString());
				if (data.ContainsKey("iapHistory"))
				{
					// The "as" cast yields null when the decoded value is not a List<string>,
					// which leaves the history empty.
					IAPsHistory = data["iapHistory"] as List<string>;
				}
				
				if (data.ContainsKey("Is1stTimeOfferBought")) _is1stTimeOfferBought = bool.Parse(data["Is1stTimeOfferBought"].ToString());
				if (data.ContainsKey("totalMoneySpentOnIAPs")) totalMoneySpentOnIAPs = float.Parse(data["totalMoneySpentOnIAPs"].ToString());
				
				if (data.ContainsKey("PushNotificationsOn")) _pushNotificationsOn = bool.Parse(data["PushNotificationsOn"].ToString());

				if (data.ContainsKey("TourTickets")) _tourTickets = int.Parse(data["TourTickets"].ToString());
				if (data.ContainsKey("TourTokenLastRefillTime")) _tourTokenLastRefillTime = DateTime.Parse(data["TourTokenLastRefillTime"].ToString());

				if (data.ContainsKey("Plays")) GameplaysInARow = int.Parse(data["Plays"].ToString());

				#region Career
				if (data.ContainsKey("LastPlayedCompetitionId")) _lastPlayedCompetitionId = int.Parse(data["LastPlayedCompetitionId"].ToString());
				#endregion
				
				#region Weekly events
				if (data.ContainsKey("LastPlayedMultiEventType")) _lastPlayedMultiEventType = (TournamentType)int.Parse(data["LastPlayedMultiEventType"].ToString());
				if (data.ContainsKey("LastPlayedMultiEventId")) _lastPlayedMultiEventId = data["LastPlayedMultiEventId"].ToString();
				#endregion

				// Promotions are rebuilt from CurrPromo0 upward, for at most 100 entries and until
				// the first gap. Entries whose static data cannot be resolved, or that
				// PromotionStillOngoing reports as finished, are dropped instead of restored.
				if (CurrentPlayerPromotions == null)
				{
					CurrentPlayerPromotions = new List<PromotionData>();
				}
				CurrentPlayerPromotions.Clear();
				for (int i = 0; i < 100; i++)
				{
					string promoId = "CurrPromo" + i;
					if (data.ContainsKey(promoId))
					{
						PromotionData pd = new PromotionData();
						if (data[promoId] is string)
						{
							pd.LoadFromJson((String)data[promoId]);
						}
						else
						{
							pd.LoadFromJsonObject(data[promoId]);
						}
						if (pd != null && pd.StaticData != null && pd.PromotionStillOngoing())
						{
							CurrentPlayerPromotions.Add(pd);
						}
					}
					else
					{
						break;
					}
				}

				if (data.ContainsKey("PTypeDate")) lastPlayerTypeCheckDate = DateTime.Parse(data["PTypeDate"].ToString());
				if (data.ContainsKey("PTG")) TestGroupType = data["PTG"].ToString().Equals("A") ? TestGroupType.TEST_GROUP_A : TestGroupType.TEST_GROUP_B;
				#endregion
			}
			// Runs even when data is null, so the player-type date and test group are refreshed
			// after every load call that reaches this method.
			RefreshPlayerType();
		}

		/// <summary>
		/// Writes backing fields directly, so no setter raises ShouldBeSaved. Tour tickets start
		/// full, and the team and busy lists are replaced with fresh ones.
		/// </summary>
		public void Reset()
		{
			_totalTrainingsDone = 0;
			_everTrained5CyclistsAtOnce = false;
			
			#region FENVALIN 2.0
			_xp = 0;
			highestLevelRewardClaimed = 0;
			
			#region Credit card purchase

			_inAppPurchasesMade = 0;
			_lastIAPDate = null;
			IAPsHistory = null;
			totalMoneySpentOnIAPs = 0.0f;
			_is1stTimeOfferBought = false;

			#endregion

			_pushNotificationsOn = true;

			_tourTickets = GameDataManager.Instance.TourTicketStaticData.MaxTickets;

			#region Career
			_lastPlayedCompetitionId = 0;
			#endregion

			#region Weekly challenges
			_lastPlayedMultiEventType = TournamentType.STANDARD;
			_lastPlayedMultiEventId = null;
			#endregion
			#endregion
			
			InitIfNeeded();
			ShouldBeSaved = false;
		}
		
		/// <summary>
		/// Replaces the team list with five new TeamData instances and the busy list with an empty
		/// one on every call, discarding any existing entries.
		/// </summary>
		private void InitIfNeeded()
		{
			TeamDataList = new List<TeamData>();
			for (int i=0; i<5; i++)
			{
				TeamDataList.Add(new TeamData());
			}
			BusyCyclistsList = new List<int>();
		}
		#endregion

		#region TEAM METHODS

		public bool IsNextTeamSlotAffordable()
		{
			return PlayerInventory.Instance.IsNextTeamSlotAffordable();
		}

		public int LastUnlockedTeamSlot()
		{
			return PlayerInventory.Instance.LastUnlockedTeamSlot();
		}

		/// <summary>
		/// On success, the new unlocked slot count is 1-based, so slot count 3 resets
		/// TeamDataList[2]. The state is saved before the caller's callback runs, and failures go
		/// straight to errorCallback.
		/// </summary>
		public void BuyNextTeamSlot(Action callback, Action<Exception> errorCallback)
		{
			PlayerInventory.Instance.BuyNextTeamSlot(() =>
			                                         {
				int unlocked = PlayerInventory.Instance.LastUnlockedTeamSlot();
				TeamDataList[unlocked - 1].Reset();
				PlayerProfile.Instance.SavePlayerStateData(null);
				if (callback != null)
				{
					callback();
				}
			}, errorCallback);
		}

		/// <summary>
		/// Only succeeds when newCyclist is non-null and its ID is among the bought cyclists. If it
		/// is already in this team, the two cyclists swap places: team A, B, C with C placed at
		/// index 0 becomes C, B, A. Otherwise the new cyclist takes the old one's index, is linked
		/// to the team, and the team cache is reset.
		/// </summary>
		public bool ReplaceCyclist(int currentTeamID, int currentSelectedID, CyclistData newCyclist)
		{
			Helpers.AssertError(currentSelectedID >= 0 && currentSelectedID < TeamDataList[currentTeamID].Cyclists.Count, 
			                    "PlayerStateData::ReplaceCyclist - wrong selected ID: " + currentSelectedID + ", cyclists count in the team: " + TeamDataList[currentTeamID].Cyclists.Count);
			CyclistData oldCyclist = TeamDataList[currentTeamID].Cyclists[currentSelectedID];
			if (newCyclist != null)
			{
				if (PlayerInventory.Instance.BoughtCyclistsIds.Contains(newCyclist.StaticData.CyclistId))
				{
					CyclistData test = TeamDataList[currentTeamID].Cyclists.Find(c => c.StaticData.CyclistId == newCyclist.StaticData.CyclistId);
					if (test != null)
					{
						int index = TeamDataList[currentTeamID].Cyclists.IndexOf(test);
						int oldId = TeamDataList[currentTeamID].Cyclists.IndexOf(oldCyclist);
						TeamDataList[currentTeamID].Cyclists[index] = oldCyclist;
						TeamDataList[currentTeamID].Cyclists[oldId] = newCyclist;
						ShouldBeSaved = true;
					}
					else
					{
						int index = TeamDataList[currentTeamID].Cyclists.IndexOf(oldCyclist);
						TeamDataList[currentTeamID].Cyclists.Remove(oldCyclist);
						newCyclist.TeamData = TeamDataList[currentTeamID];
						TeamDataList[currentTeamID].Cyclists.Insert(index, newCyclist);
						TeamDataList[currentTeamID].ResetCache();
						ShouldBeSaved = true;
					}
					return true;
				}
			}
			return false;
		}
		
		public bool IsCyclistBusy(int cyclistId)
		{
			return false;
		}

		public bool IsCyclistBusyWithTour(int cyclistId)
		{
			return false;
		}

		public void SetCyclistsBusy(List<CyclistData> cyclists, bool isBusy)
		{
		}

		public void SetCyclistBusy(int cyclistId, bool isBusy, bool forceSave = true)
		{
		}

		#endregion

		#region Credit card purchase
		
		/// <summary>
		/// Adds new IAP to the history.
		/// </summary>
		/// <param name='prize'>
		/// Value in money, float, negative.
		/// </param>
		public void AddNewIAPToHistory(float prize, DateTime time)
		{
			// Entries are stored newest first as price, an asterisk, then the DateTime tick count.
			if (IAPsHistory == null)
			{
				IAPsHistory = new List<string>();
			}
			IAPsHistory.Insert(0, prize + "*" + time.Ticks);
			
			// Keeps only the ten newest entries, while the total below still includes every price
			// ever added, trimmed ones too.
			if (IAPsHistory.Count > 10)
			{
				IAPsHistory = IAPsHistory.GetRange(0,10);
			}			
			totalMoneySpentOnIAPs += prize;
            ShouldBeSaved = true;
		}
		
		/// <summary>
		/// Resets whole the IAPs history and the sum of spent money on IAPs.
		/// </summary>
		public void ResetIAPHistory()
		{
			IAPsHistory = null;
			totalMoneySpentOnIAPs = 0.0f;
            ShouldBeSaved = true;
		}
		#endregion

		#region Level
		/// <summary>
		/// Records the level before the grant, adds xp, raises the result to the profile's value if
		/// that is higher, and writes it back, passing save on.
		/// </summary>
		public void GrantXP(int xp, Action callback, bool save = true)
		{
			int lvl = Level;
			
			_xp = _xp + xp;
			int playerProfileXp = PlayerProfile.Instance.GetXP();
			if (playerProfileXp > _xp)
			{
				_xp = playerProfileXp;
			}
			PlayerProfile.Instance.SetXP(_xp, save);

			#region Rewards

			// Replaced on every grant, so lastRewards only holds what this call awarded.
			lastRewards = new ItemsCollection();

			int numberOfRewardedLevels = levelData.RewardsForLevels.Length;
			
			// RewardsForLevels[k] is granted for reaching level k + 2. Example:
			// highestLevelRewardClaimed 0 and a new level of 3 loop over k = 0 and 1, granting
			// both entries and leaving the counter at 2. The loop also stops at the end of the
			// reward table.
			for (int levelToReward = highestLevelRewardClaimed; levelToReward < Level - 1 && levelToReward < numberOfRewardedLevels; levelToReward++)
			{
				Helpers.AddItemsToItemCollection(ref lastRewards, levelData.RewardsForLevels[levelToReward]);
				highestLevelRewardClaimed = levelToReward + 1;
			}
			#endregion

			int currentLevel = Level;
			if (currentLevel > lvl)
			{
				Debug.Log("New level unlocked!");
				if (PlayerProfile.Instance.LevelUpCallback != null)
				{
					PlayerProfile.Instance.LevelUpCallback(currentLevel, lastRewards, callback);
				}
			}

			// Saving and the callback are passed to SavePlayerStateData only when this grant
			// produced no rewards; the callback is handed in as both the success and the error
			// handler.
			if (lastRewards.Count == 0)
			{
				PlayerProfile.Instance.SavePlayerStateData(callback, save, callback, false);
			}

			// Fires after every grant, whether or not the level changed.
			if (updateProfileLevelCallback != null)
			{
				updateProfileLevelCallback();
			}
		}
		#endregion
		
		#region Bikes
		
		/// <summary>
		/// Returns the largest TeamData value, or 0 when no team value is positive.
		/// </summary>
		public int GetBestTeamLevel()
		{
			int max = 0;
			for (int i = 0; i < TeamDataList.Count; i++)
			{
				int currentTeamBikesValue = TeamDataList[i].GetValueAsInteger();
				if (currentTeamBikesValue > max)
				{
					max = currentTeamBikesValue;
				}
			}
			return max;
		}
		
		/// <summary>
		/// Picks the first team with the strictly highest value. If no team value exceeds 0,
		/// bestTeamData stays null and that null is what gets passed to GetAverageBikeLevelOfTeam.
		/// </summary>
		public int GetBestTeamBikeLevel()
		{
			int max = 0;
			TeamData bestTeamData = null;
			for (int i = 0; i < TeamDataList.Count; i++)
			{
				int currentTeamBikesValue = TeamDataList[i].GetValueAsInteger();
				if (currentTeamBikesValue > max)
				{
					bestTeamData = TeamDataList[i];
					max = currentTeamBikesValue;
				}
			}
			return BikeManager.GetAverageBikeLevelOfTeam(bestTeamData);
		}
		
		#endregion
		
		#region Tour
		
		/// <summary>
		/// Applies pending refills first. A full stock reports zero; otherwise the time left is
		/// MinutesToRefill minus the minutes since the last refill, floored at zero. Example: a
		/// 30-minute period with 12 minutes elapsed leaves 18 minutes.
		/// </summary>
		private TimeSpan GetTimeLeftForNextTourTicketTimeSpan()
		{
			CheckTourTicketRefill();
			if (_tourTickets == GameDataManager.Instance.TourTicketStaticData.MaxTickets)
			{
				return TimeSpan.Zero;
			}
			else
			{
				TimeSpan timeSpan = TimeSpan.FromMinutes(GameDataManager.Instance.TourTicketStaticData.MinutesToRefill - ServerTime.Now.Subtract(TourTokenLastRefillTime).TotalMinutes);
				if (timeSpan < TimeSpan.Zero) timeSpan = TimeSpan.Zero;
				return timeSpan;
			}
		}
		
		public bool IsTickesFull()
		{
			return _tourTickets >= GameDataManager.Instance.TourTicketStaticData.MaxTickets;
		}
		
		public string GetTimeLeftForNextTourTicket()
		{
			TimeSpan ts = GetTimeLeftForNextTourTicketTimeSpan();
			// Uses only the Hours, Minutes and Seconds components, so any whole days in the span
			// are not shown.
			return string.Format("{0:00}:{1:00}:{2:00}", ts.Hours, ts.Minutes, ts.Seconds);
		}
		
		public float GetTicketsRefillTimePercentage()
		{
			// A refill period of 0 or less is treated as 1 minute to avoid dividing by zero.
			// Example: 18 minutes left of 30 gives (30 - 18) / 30 = 0.4, and a full stock gives 1.
			double minutesLeft = GetTimeLeftForNextTourTicketTimeSpan().TotalMinutes;
			int minutesMax = GameDataManager.Instance.TourTicketStaticData.MinutesToRefill;
			if (minutesMax <= 0)
			{
				minutesMax = 1;
			}
			return (float)((minutesMax - minutesLeft) / minutesMax);
		}
		
		/// <summary>
		/// Does nothing until ServerTime reports an update, so tickets are never credited against
		/// local time.
		/// </summary>
		public void CheckTourTicketRefill()
		{
			if (ServerTime.IsUpdated)
			{
				if (TourTokenLastRefillTime == DateTime.MinValue)
				{
					TourTokenLastRefillTime = ServerTime.Now;
				}

				double minutesPassed = ServerTime.Now.Subtract(TourTokenLastRefillTime).TotalMinutes;
				// Whole refill periods elapsed, truncated. Example: a 30-minute period with 75
				// minutes elapsed and 2 of 5 tickets credits 2 tickets, giving 4. The refill time
				// moves ahead by 60 minutes, so the leftover 15 minutes count toward the next
				// ticket.
				int refillTokensAmount = (int)(minutesPassed / GameDataManager.Instance.TourTicketStaticData.MinutesToRefill);
				// While tickets are full, the refill time is not advanced here; ConsumeTourTicket
				// restarts it when the first ticket is spent.
				if (refillTokensAmount > 0 && _tourTickets < GameDataManager.Instance.TourTicketStaticData.MaxTickets)
				{
					TourTokenLastRefillTime = TourTokenLastRefillTime.AddMinutes(GameDataManager.Instance.TourTicketStaticData.MinutesToRefill * refillTokensAmount);
					_tourTickets += refillTokensAmount;
					if (_tourTickets > GameDataManager.Instance.TourTicketStaticData.MaxTickets)
					{
						_tourTickets = GameDataManager.Instance.TourTicketStaticData.MaxTickets;
					}
				}
				else if (refillTokensAmount < 0)
				{
					TourTokenLastRefillTime = ServerTime.Now;
				}
			}
		}
		
		/// <summary>
		/// Only acts once server time is updated. Spending from a full stock restarts the refill
		/// timer at that moment. The amount is not deducted while
		/// TutorialController.TUTORIAL_BREAK_I is set, and the count is floored at 0 before saving.
		/// </summary>
		public void ConsumeTourTicket(int toConsume = 1, bool save = true)
		{
			CheckTourTicketRefill();
			int maxTickets = GameDataManager.Instance.TourTicketStaticData.MaxTickets;
			if (ServerTime.IsUpdated)
			{
				if (_tourTickets == maxTickets)
				{
					TourTokenLastRefillTime = ServerTime.Now;
				}
				if (!TutorialController.TUTORIAL_BREAK_I)
				{
					_tourTickets -= toConsume;
				}
				if (_tourTickets < 0)
				{
					_tourTickets = 0;
				}
				PlayerProfile.Instance.SavePlayerStateData(null, save);
			}
		}
		
		public bool CanAffordBuyingTourTickets()
		{
			Price price = new Price();
			// Checks the refill price under the C_HARD currency key against the player's
			// inventory.
			price.Add("C_HARD", GameDataManager.Instance.TourTicketStaticData.RefillPrice);
			return PlayerInventory.Instance.HasEnoughResourcesForPrice(price);
		}
		
		public void RefillTourTickets()
		{			
			_tourTickets = GameDataManager.Instance.TourTicketStaticData.MaxTickets;
			BoughtStaminaRefill = true;

			// The currency is removed only inside the save callback, after the full ticket count
			// has been stored. The UI refresh is skipped when no ScreenManager instance exists.
			PlayerProfile.Instance.SavePlayerStateData(() => 
		    { PlayerInventory.Instance.RemoveCurrencies(0, GameDataManager.Instance.TourTicketStaticData.RefillPrice, (result) => 
		                                                {
		                                                	if(ScreenManager.Instance!=null)
		                                                	{
		                                                		(ScreenManager.Instance as FENVALINScreenManager).refreshUI();
		                                                	}
		                                                }); 
		    });
			// The analytics resource name is the currency key without underscores. A second sink
			// event is logged when IAPManager.LastIAPMade30MinsAgoIngame returns true.
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "C_HARD".Replace("_", string.Empty), GameDataManager.Instance.TourTicketStaticData.RefillPrice, "Refill", "StaminaRefill");
			if (FenvaLin.Shop.IAPManager.Instance.LastIAPMade30MinsAgoIngame())
			{
				GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "C_HARD".Replace("_", string.Empty), GameDataManager.Instance.TourTicketStaticData.RefillPrice, "AfterIAP", "Refill");
			}
		}
		
		public void RefillTourTickets(int amountOfTours)
		{
			// Adds tickets with no charge, capped at the maximum; the UI refresh after saving
			// casts ScreenManager.Instance without a null check.
			_tourTickets = Mathf.Min(_tourTickets + amountOfTours, GameDataManager.Instance.TourTicketStaticData.MaxTickets);
			
			PlayerProfile.Instance.SavePlayerStateData(() => 
			                                           {
				(ScreenManager.Instance as FENVALINScreenManager).refreshUI();
			});
		}
		
		public void RefillTourTickets(int amountOfTours, bool clampToMax, Action callback, Action errorCallback)
		{
			// With clampToMax, the result is capped at the maximum; without it, the result may
			// exceed the maximum but is floored at 0. Example: 4 tickets plus 3 with a maximum of
			// 5 gives 5 or 7.
			_tourTickets = clampToMax ? Mathf.Min(_tourTickets + amountOfTours, GameDataManager.Instance.TourTicketStaticData.MaxTickets) : Mathf.Max(_tourTickets + amountOfTours, 0);
			
			PlayerProfile.Instance.SavePlayerStateData(callback, true, errorCallback, false);
		}
		#endregion

		#region Promotions
		public void RefreshPlayerType()
		{
			if (PlayerProfile.Instance != null && PlayerProfile.Instance.GetProfile()!=null)
			{
				if (PlayerProfile.Instance.GetProfile().Updated != null)
				{
					if (lastPlayerTypeCheckDate == null)	// this is for profiles created before the introduction of daysNotPlayed
					{
						lastPlayerTypeCheckDate = PlayerProfile.Instance.GetProfile().Updated;
					}
					if (DaysNotPlayed == -1)				// asign it only once when the game starts, not when user keeps the game opened for long, and switches between screens
					{
						// Whole days between the previous check and now; the fractional part is
						// dropped by the int cast.
						DaysNotPlayed = (lastPlayerTypeCheckDate != null) ? (int)(ServerTime.Now - (DateTime)lastPlayerTypeCheckDate).TotalDays : 0;
					}
				}
			}
			// Moved to now on every call, so the next session measures days not played from this
			// point.
			lastPlayerTypeCheckDate = ServerTime.Now;
			// The group is assigned once, only for profiles whose creation version is unknown or
			// equals the same literal written as GameVersion. A 50/50 random draw picks A or B,
			// and the choice is reported as an analytics design event.
			if (TestGroupType == TestGroupType.None)
			{
				string firstPlayedsVersion = PlayerProfile.Instance.GetGameVersionOnWhichProfileWasCreated();
				if (firstPlayedsVersion == null || firstPlayedsVersion.Equals("2.3.3"))			// consider users who have no clue on which version they started
				{
					if (UnityEngine.Random.Range(0f,1f) < 0.5f)
					{
						TestGroupType = TestGroupType.TEST_GROUP_A;
						GameAnalyticsSDK.GameAnalytics.NewDesignEvent("ABTests:NewPlayerEnteringGroup:A");
					}
					else
					{
						TestGroupType = TestGroupType.TEST_GROUP_B;
						GameAnalyticsSDK.GameAnalytics.NewDesignEvent("ABTests:NewPlayerEnteringGroup:B");
					}
				}
			}
			PlayerProfile.Instance.SavePlayerStateData(null);
		}

		/// <summary>
		/// Does nothing while a mandatory tutorial runs. Every promotion is still checked with
		/// ShouldPromotionBeStarted, but at most one is started per call, and only when
		/// StartPromotion succeeds. That one is added, passed to the seen and not-bought profile
		/// setters with false, shown in the popup, and saved.
		/// </summary>
		public void CheckForPromotions(string exitingScreenName, PromotionWhenToStart when, bool playedCareer = false, bool debug = false)
		{
			if (!TutorialController.IsMandatoryTutorialInProgress())
			{
				bool newPromoStarted = false;
				for (int i = 0; i < GameDataManager.Instance.PromotionsStaticDataList.Count; i++)
				{
					PromotionStaticData psd = GameDataManager.Instance.PromotionsStaticDataList[i];
					DateTime lastPromoDate = PlayerProfile.Instance.GetLastPromotionDate(psd.Id, psd.Type);
					if (PromotionStaticData.ShouldPromotionBeStarted(psd, exitingScreenName, when, lastPromoDate, playedCareer, debug))
					{
						if (!newPromoStarted)
						{
							PromotionData pd = new PromotionData();
							if (pd.StartPromotion(psd.Id, false, false, false, debug))
							{
								CurrentPlayerPromotions.Add(pd);
								PlayerProfile.Instance.SetGenericPromotionSeen(psd.Id, false);
								PlayerProfile.Instance.SetAmountOfTimePromotionNotBought(psd.Id, psd.Type, false);
								ScreenManager.Instance.GenericPromotionPopup.Setup(pd, false, false);
								(ScreenManager.Instance as FENVALINScreenManager).topUI.ShowShopNotificationIfNeeded(false);
								PlayerProfile.Instance.SavePlayerStateData(null);
								newPromoStarted = true;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns true at the first current promotion whose static data exists and which the
		/// profile does not mark as seen; promotions without static data are skipped.
		/// </summary>
		public bool WasAnyGenericPromotionNotSeen()
		{
			for (int i = 0; i < CurrentPlayerPromotions.Count; i++)
			{
				if (CurrentPlayerPromotions[i].StaticData != null)
				{
					bool seen = PlayerProfile.Instance.WasGenericPromotionSeen(CurrentPlayerPromotions[i].StaticData.Id);
					if (!seen)
					{
						return true;
					}
				}
			}
			return false;
		}
		#endregion

		/// <summary>
		/// The sign carries the streak direction: a win after losses or at 0 restarts at 1, and a
		/// loss after wins or at 0 restarts at -1. Example: -3 then a win gives 1. It updates
		/// GameDataManager.Instance.PlayerStateData, so it affects this object only when that is
		/// the instance registered there.
		/// </summary>
		public void HandleGameplay(bool won)
		{
			if (won)
			{
				if (GameDataManager.Instance.PlayerStateData.GameplaysInARow >= 0)
				{
					GameDataManager.Instance.PlayerStateData.GameplaysInARow++;
				}
				else
				{
					GameDataManager.Instance.PlayerStateData.GameplaysInARow = 1;
				}
			}
			else
			{
				if (GameDataManager.Instance.PlayerStateData.GameplaysInARow <= 0)
				{
					GameDataManager.Instance.PlayerStateData.GameplaysInARow--;
				}
				else
				{
					GameDataManager.Instance.PlayerStateData.GameplaysInARow = -1;
				}
			}
		}
	}
}
