using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Selrolor.Belvinia;
using Selrolor.Belvinia.Entities;
using Selrolor.Belvinia.Services;
using FenvaLin.Player;
using System;
using System.Linq;

public class MultiplayerStateData
{
    private const string MULTIPLAYER_STATE_SAVE_TAG = "MultiplayerStateData";

    /// <summary>
    /// Keyed by tournament type. A key can map to null: several methods add a null entry first and
    /// only create the data when a current event exists, and claiming rewards sets the entry back
    /// to null.
    /// </summary>
    public Dictionary<TournamentType, MultiEventData> MultiEventsData = new Dictionary<TournamentType, MultiEventData>();
    public DailyChallengeData CurrentDailyChallengeData;
    public Selrolor.FenvaLin.PackEventData CurrentPackEventData;
    public string Timestamp { get; set; }

    /// <summary>
    /// Cached static event for each tournament type, filled by GetCurrentEvent. A cached value is
    /// returned until its EndTime passes, and only then is the schedule list searched again.
    /// </summary>
    private MultiEventStaticData _currentStandardEvent, _currentBronzeEvent, _currentSilverEvent, _currentGoldEvent, _currentOneDayEvent;
    private DailyChallengeStaticData _currentDailyChallenge;
    private Selrolor.FenvaLin.PackEventStaticData _currentPackEvent;

    /// <summary>
    /// Set by LaunchStage to the tournament entry being played.
    /// GetCurrentMultiplayerModeCompetitionType reads its competition type when neither
    /// head-to-head nor daily challenge mode is active.
    /// </summary>
    public MultiEventData SelectedMultiEventData = null;
    public bool IsPlayingHeadToHeadMode;
    public bool IsPlayingDailyChallengeMode;
    public bool IsPlayingPackEvent;
    public bool MultiplayerGameStarted;
    
    /// <summary>
    /// -1 means no selection for SelectedEtapeId and CompetitionTypeId.
    /// </summary>
    public int SelectedEtapeId = -1;
    public int CompetitionTypeId = -1;
    /// <summary>
    /// Only SelectedTeamNumber is persisted, under "SelectedTeam". SelectedTeam itself is rebuilt
    /// by SetSelectedTeam each time a stage is launched.
    /// </summary>
    public int SelectedTeamNumber = 0;
    public TeamData SelectedTeam = null;
    /// <summary>
    /// Cleared as soon as opponents are requested and refilled when the profile request calls back,
    /// so it can be empty for a short time after a launch.
    /// </summary>
    public List<TeamData> CurrentMultiplayerOpponents = new List<TeamData>();

    #region Serialization
    /// <summary>
    /// Produces the string form: every non-null tournament entry, the daily challenge and the pack
    /// event are each written as an embedded JSON string before the whole dictionary is encoded.
    /// </summary>
    public string SaveToJSON()
    {
        return MiniJSON.JsonEncode(new Hashtable(SaveToJSONInternal(false)));
    }

    /// <summary>
    /// Object form, used by LoadFromJSONObject callers. The pack event goes in as a nested object
    /// rather than a string.
    /// </summary>
    public Dictionary<string, object> SaveToJSONObject()
    {
        return SaveToJSONInternal(true);
    }

    /// <summary>
    /// Keys written: "Timestamp", "SelectedTeam" (the team number as a string), one key per
    /// tournament type from GetMultiEventSaveKey, "DailyChallenge" and "PackEvent".
    /// LoadFromJSONInternal reads back exactly these keys.
    /// </summary>
    public Dictionary<string, object> SaveToJSONInternal(bool asObject)
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("Timestamp", Timestamp);
		// Stored as a string because the loader parses it back with int.Parse; a value that is not
		// numeric would throw on load.
		dict.Add("SelectedTeam", SelectedTeamNumber.ToString());
        

        // Null entries are skipped, so a tournament whose rewards were just claimed leaves no key
        // in the saved data.
        foreach (MultiEventData multiEventData in MultiEventsData.Values)
        {
            if (multiEventData != null)
            {
                if (!asObject)
                    dict.Add(GetMultiEventSaveKey(multiEventData.TournamentType), multiEventData.SaveToJSON());
            }
        }

        if (CurrentDailyChallengeData != null)
        {
            if (!asObject)
                dict.Add("DailyChallenge", CurrentDailyChallengeData.SaveToJSON());
        }

        if (CurrentPackEventData != null)
        {
            if (asObject)
                dict.Add("PackEvent", CurrentPackEventData.SaveToJsonObject());
            else
                dict.Add("PackEvent", CurrentPackEventData.SaveToJson());
        }

        return dict;
    }

    /// <summary>
    /// Decodes with MiniJSON; a null string or a decode result that is not a table leaves the
    /// current state unchanged.
    /// </summary>
    public void LoadFromJSON(string json)
    {
        if ((json != null))
        {
            Hashtable data = (Hashtable)MiniJSON.JsonDecode(json);
            if (data != null)
                LoadFromJSONInternal(data);
        }
    }

    /// <summary>
    /// Accepts only a Dictionary&lt;string, object&gt;; anything else, including null, is ignored
    /// without error. The dictionary is copied into a Hashtable so that both load paths share one
    /// reader.
    /// </summary>
    public void LoadFromJSONObject(object json)
    {
        if ((json != null) && (json is Dictionary<string, object>))
        {
            Dictionary<string, object> data = json as Dictionary<string, object>;

            LoadFromJSONInternal(new Hashtable(data));
        }
    }

    /// <summary>
    /// Merges saved values into the existing state instead of replacing it: missing keys leave
    /// fields as they are, and missing containers are created before they are loaded into.
    /// </summary>
    void LoadFromJSONInternal(Hashtable data)
    {
        bool collectedData = false;

        if (data != null)
        {
            if (data.ContainsKey("Timestamp"))
                Timestamp = (string)data["Timestamp"];

			if(data.ContainsKey("SelectedTeam"))
				SelectedTeamNumber = int.Parse((string)data["SelectedTeam"]);

            // Checks every TournamentType value, so a type added to the enum is loaded
            // automatically as long as its save key is present.
            foreach (TournamentType type in Enum.GetValues(typeof(TournamentType)))
            {
                if (data.ContainsKey(GetMultiEventSaveKey(type)))
                {
                    // An entry can exist with a null value, so the entry is created if the key is
                    // missing and then replaced if its value is null before LoadFromJSON is called
                    // on it.
                    if (!MultiEventsData.ContainsKey(type))
                        MultiEventsData.Add(type, new MultiEventData());

                    if (MultiEventsData[type] == null)
                        MultiEventsData[type] = new MultiEventData();

                    // Only the string form is loaded for tournaments; an object value here creates
                    // the entry but leaves it empty.
                    if (data[GetMultiEventSaveKey(type)] is string)
                        MultiEventsData[type].LoadFromJSON(data[GetMultiEventSaveKey(type)].ToString());
                }
            }

            if (data.ContainsKey("DailyChallenge"))
            {
                if (CurrentDailyChallengeData == null)
                    CurrentDailyChallengeData = new DailyChallengeData();

                if (data["DailyChallenge"] is string)
                    CurrentDailyChallengeData.LoadFromJSON((string)data["DailyChallenge"]);
            }

            if (data.ContainsKey("PackEvent"))
            {
                if (CurrentPackEventData == null)
                    CurrentPackEventData = new Selrolor.FenvaLin.PackEventData();

                // The pack event can arrive in either form, because the object save path writes it
                // as a nested object and the string path writes it as a string.
                if (data["PackEvent"] is string)
                    CurrentPackEventData.LoadFromJson((string)data["PackEvent"]);
                else
                    CurrentPackEventData.LoadFromJsonObject(data["PackEvent"]);

                // A loaded pack event that has ended without a won pack is reported through
                // SendEventAnalytics with null, then replaced by whatever pack event runs now (or
                // cleared if none runs), and marked for saving.
                if (CurrentPackEventData != null && IsPlayerPackEventOutdated())
                {
                    if (CurrentPackEventData.GetWonPack() == null)
                    {
                        CurrentPackEventData.SendEventAnalytics(null); // fail
                        UpdatePlayerPackEventData(); //start a new one
                        collectedData = true;
                    }
                }
            }
        }

        // Saves only when the outdated pack event was replaced, so that the new state is written
        // at once; an ordinary load does not write anything.
        if (collectedData)
            Save(true);
    }
    #endregion

    /// <summary>
    /// STANDARD keeps the key "PlayerWeeklyEvent"; every other type uses its enum name, so
    /// BRONZE_ONLY is saved under "BRONZE_ONLY_SAVE_DATA".
    /// </summary>
    private string GetMultiEventSaveKey(TournamentType type)
    {
        switch (type)
        {
            case TournamentType.STANDARD: return "PlayerWeeklyEvent";
            default: return type.ToString() + "_SAVE_DATA";
        }
    }

    /// <summary>
    /// The parameter is passed on to PlayerProfile.SaveMultiplayerStateData unchanged; the null
    /// first argument goes with it.
    /// </summary>
    public void Save(bool save = true)
    {
        PlayerProfile.Instance.SaveMultiplayerStateData(null, save);
    }

    /// <summary>
    /// Negative once the end date has passed; zero when no event is known, because
    /// TournamentEndDate then falls back to ServerTime.Now.
    /// </summary>
    public TimeSpan TournamentTimeLeft(TournamentType type)
    {
        return TournamentEndDate(type).Subtract(ServerTime.Now);
    }
    
    //MULTI EVENT
    public DateTime TournamentEndDate(TournamentType type)
    {
        // Prefers the end time stored in the player's own entry, so an event the player joined
        // keeps its end date even after the schedule has moved on. Otherwise it uses the scheduled
        // current event, or now if there is none.
        DateTime result = ServerTime.Now;

        if (MultiEventsData.ContainsKey(type) && MultiEventsData[type] != null && MultiEventsData[type].StaticData != null)
        {
            result = MultiEventsData[type].StaticData.EndTime;
        }
        else
        {
            var currEvent = GetCurrentEvent(type);
            result = (currEvent != null ? currEvent.EndTime : ServerTime.Now);
        }

        return result;
    }
    
    /// <summary>
    /// Starts player's active event
    /// </summary>
    public void StartEvent(TournamentType type)
    {
        // UpdatePlayerEventData must find a current event; otherwise the entry for this type stays
        // null and the StartEvent call on it would fail.
        UpdatePlayerEventData(type);
        MultiEventsData[type].StartEvent();
        Save(true);
    }

    /// <summary>
    /// Update current active event
    /// </summary>
    public void UpdatePlayerEventData(TournamentType type)
    {
        // Makes sure the key exists so the indexer below does not throw. The value stays null when
        // no event is running.
        if (!MultiEventsData.ContainsKey(type))
        {
            MultiEventsData.Add(type, null);
        }

        MultiEventStaticData data = GetCurrentEvent(type);

        if (data != null)
        {
            if(MultiEventsData[type] == null)
            {
                MultiEventsData[type] = new MultiEventData();
            }
            
            // Init runs again on an existing entry, so an entry left from an earlier event is
            // reused and filled with the current event's static data.
            MultiEventsData[type].Init(data, type);
        }
    }

    /// <summary>
    /// Claim rewards and finish player's weekly event
    /// </summary>
    /// <param name="callback"></param>
    public void ClaimRewardsAndFinish(TournamentType type, Action<bool> callback)
    {
        // The entry is set to null once the claim starts. The callback gets the result later, and
        // the next IsPlayerEventOutdated call creates a fresh entry from the current schedule.
        MultiEventsData[type].ClaimRewardsAndFinish(callback);
        MultiEventsData[type] = null;
        Save(true);
    }

    /// <summary>
    /// Launch weekly challenge stage
    /// </summary>
    /// <param name="selectedTeamId"></param>
    public void LaunchStage(TournamentType type, int selectedTeamId)
    {
        MultiEventsData[type].LaunchStage();
        StartMultiplayerWithCorrectTeam(selectedTeamId, false, false);

        // Read after LaunchStage so that the event ID recorded is the one of the entry being
        // played.
        Singleton<GameDataManager>.Instance.PlayerStateData.LastPlayedMultiEventId = MultiEventsData[type].StaticData.EventID;
        Singleton<GameDataManager>.Instance.PlayerStateData.LastPlayedMultiEventType = type;
        // The ticket is taken without saving the player state here; Save at the end only writes
        // this object through PlayerProfile.
        Singleton<GameDataManager>.Instance.PlayerStateData.ConsumeTourTicket(toConsume: 1,save: false); // hack

        IsPlayingDailyChallengeMode = false;
        IsPlayingPackEvent = false;
        IsPlayingHeadToHeadMode = false;
        SelectedMultiEventData = MultiEventsData[type];
        MultiplayerGameStarted = true;

        Save(true);
    }

    /// <summary>
    /// Is player's running weekly event outdated ?
    /// </summary>
    /// <returns></returns>
    public bool IsPlayerEventOutdated(TournamentType type)
    {
        if (!MultiEventsData.ContainsKey(type))
        {
            MultiEventsData.Add(type, null);
        }

        if (MultiEventsData.ContainsKey(type) && MultiEventsData[type] == null)
        {
            UpdatePlayerEventData(type);
        }

        if (MultiEventsData.ContainsKey(type) && (MultiEventsData[type] == null || MultiEventsData[type].StaticData == null))
        {
            return true;
        }
        else
        {
            return MultiEventsData[type].StaticData.EndTime < ServerTime.Now;
        }
    }

    /// <summary>
    /// Adds a 15-minute grace period after the end. For example, with EndTime 12:00 a check at
    /// 12:10 reports outdated but not ready, and a check at 12:16 reports ready to claim.
    /// </summary>
    public bool IsPlayerEventOutdatedAndReadyToClaim(TournamentType type)
    {
        if (IsPlayerEventOutdated(type) && MultiEventsData.ContainsKey(type) && MultiEventsData[type] != null && MultiEventsData[type].StaticData != null)
        {
            return MultiEventsData[type].StaticData.EndTime + new TimeSpan(0, 15, 0) < ServerTime.Now;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Get multiplayer etape data
    /// </summary>
    /// <returns></returns>
    public EtapeStaticData FindMultiplayerEtapeData(TournamentType type)
    {
        // Looks up the stage through the StageEtapeId of the entry's static data; an entry whose
        // StaticData is null is not caught by this check.
        if (MultiEventsData.ContainsKey(type) && MultiEventsData[type] != null)
            return Singleton<GameDataManager>.Instance.CareerStaticData.FindEtapeStaticData(MultiEventsData[type].StaticData.StageEtapeId);
        else
            return null;
    }

    /// <summary>
    /// Returns the max gained points in the current stage 
    /// </summary>
    /// <returns></returns>
    public int MaxGainedPointsInStage(MultiEventData weeklyEventData, JerseyType jersey)
    {
        // Career state is set up first, before the stage and gate static data are read.
        Singleton<GameDataManager>.Instance.CareerStateData.InitInside();
        EtapeStaticData etapeData = FindMultiplayerEtapeData(weeklyEventData.TournamentType);

        int maxGainedPoints = 0;
        for (int i = 0; i < etapeData.EtapeGatesStaticData.Length; i++)
        {
            EtapeGateStaticData gateData = etapeData.EtapeGatesStaticData[i];
            // j is the finishing position at the gate, so only the top five places score here.
            for (int j = 1; j <= 5; j++)
            {
                if (jersey == JerseyType.SPRINT_RANKING_JERSEY)
                {
                    // The event's competition type is passed as an int so that the points follow
                    // that competition's table.
                    maxGainedPoints += StatisticsHelper.SprintPointForGate(etapeData, gateData, j, (int)weeklyEventData.StaticData.Type);
                }
                else if (jersey == JerseyType.MOUNTAIN_RANKING_JERSEY)
                {
                    maxGainedPoints += StatisticsHelper.MountainPointForGate(etapeData, gateData, j, (int)weeklyEventData.StaticData.Type);
                }
            }
        }
        return maxGainedPoints;
    }

    /// <summary>
    /// Get current weekly event static data
    /// </summary>
    /// <returns></returns>
    public MultiEventStaticData GetCurrentEvent(TournamentType type)
    {
        // Each type has its own cache field and schedule list. The default case shares the
        // STANDARD cache and list, so an unlisted type reads and writes the standard event.
        MultiEventStaticData result = null;
        List<MultiEventStaticData> events = null;
        switch (type)
        {
            case TournamentType.STANDARD:
            default:
                result = _currentStandardEvent;
                events = Singleton<GameDataManager>.Instance.WeeklyEventStaticDataList;
                break;
            case TournamentType.BRONZE_ONLY:
                result = _currentBronzeEvent;
                events = Singleton<GameDataManager>.Instance.BronzeEventsStaticDataList;
                break;
            case TournamentType.SILVER_ONLY:
                result = _currentSilverEvent;
                events = Singleton<GameDataManager>.Instance.SilverEventsStaticDataList;
                break;
            case TournamentType.GOLD_ONLY:
                result = _currentGoldEvent;
                events = Singleton<GameDataManager>.Instance.GoldEventsStaticDataList;
                break;
            case TournamentType.ONE_DAY_EVENT:
                result = _currentOneDayEvent;
                events = Singleton<GameDataManager>.Instance.OneDayEventsStaticDataList;
                break;
        }

        // Searches the list again only when nothing is cached or the cached event has ended. A
        // cached event that has not ended is returned even if the list has since changed.
        if (result == null || result.EndTime < ServerTime.Now)
        {
            if (events != null)
            {
                foreach (MultiEventStaticData item in events)
                {
                    // Strict comparisons on both sides: an event whose StartTime equals now does
                    // not count yet. When windows overlap, the first match in list order wins.
                    if (item.StartTime < ServerTime.Now && ServerTime.Now < item.EndTime)
                    {
                        switch (type)
                        {
                            case TournamentType.STANDARD:
                            default:
                                _currentStandardEvent = item;
                                break;
                            case TournamentType.BRONZE_ONLY:
                                _currentBronzeEvent = item;
                                break;
                            case TournamentType.SILVER_ONLY:
                                _currentSilverEvent = item;
                                break;
                            case TournamentType.GOLD_ONLY:
                                _currentGoldEvent = item;
                                break;
                            case TournamentType.ONE_DAY_EVENT:
                                _currentOneDayEvent = item;
                                break;
                        }
                        // The match is written to the same cache field that was read above, so the
                        // next call returns it without searching.
                        return item;
                    }
                }
            }

            // No running event: null is returned and the expired cache value stays as it is, so
            // the next call searches again.
            return null;
        }
        else
        {
            return result;
        }
    }

    /// <summary>
    ///  Is the weekly event ongoing?
    /// </summary>
    /// <returns></returns>
    public bool TournamentIsOngoing(TournamentType type)
    {
        List<MultiEventStaticData> eventData = null;
        switch (type)
        {
            case TournamentType.STANDARD:
            default:
                eventData = Singleton<GameDataManager>.Instance.WeeklyEventStaticDataList;
                break;
            case TournamentType.BRONZE_ONLY:
                eventData = Singleton<GameDataManager>.Instance.BronzeEventsStaticDataList;
                break;
            case TournamentType.SILVER_ONLY:
                eventData = Singleton<GameDataManager>.Instance.SilverEventsStaticDataList;
                break;
            case TournamentType.GOLD_ONLY:
                eventData = Singleton<GameDataManager>.Instance.GoldEventsStaticDataList;
                break;
            case TournamentType.ONE_DAY_EVENT:
                eventData = Singleton<GameDataManager>.Instance.OneDayEventsStaticDataList;
                break;
        }

        if (eventData != null)
        {
            foreach (MultiEventStaticData item in eventData)
            {
                if (item.StartTime < ServerTime.Now && ServerTime.Now < item.EndTime)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Returns null both when the key is missing and when the entry was cleared, so callers need
    /// only one check.
    /// </summary>
    public MultiEventData GetMultiEventData(TournamentType type)
    {
        if (MultiEventsData.ContainsKey(type) && MultiEventsData[type] != null)
            return MultiEventsData[type];

        return null;
    }
    #region Daily challenge
    /// <summary>
    /// Like IsPlayerEventOutdated: a missing challenge is first created from the current schedule,
    /// and true is returned when none could be created or it has no static data.
    /// </summary>
    public bool IsDailyChallengeOutdated()
    {
        if (CurrentDailyChallengeData == null)
        {
            UpdateDailyChallengeData();
        }

        if(CurrentDailyChallengeData == null || CurrentDailyChallengeData.StaticData == null)
        {
            return true;
        }
        else
        {
            return CurrentDailyChallengeData.StaticData.EndTime < ServerTime.Now;
        }
    }

    /// <summary>
    /// Same 15-minute grace after EndTime as the tournament version before a claim is allowed.
    /// </summary>
    public bool IsDailyChallengeOutdatedAndReadyToClaim()
    {
        if (IsDailyChallengeOutdated() && CurrentDailyChallengeData != null && CurrentDailyChallengeData.StaticData != null)
        {
            return CurrentDailyChallengeData.StaticData.EndTime + new TimeSpan(0, 15, 0) < ServerTime.Now;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Update or start current daily challenge
    /// </summary>
    public void UpdateDailyChallengeData()
    {
        // Leaves an existing challenge untouched when no challenge is running now; otherwise the
        // existing object is reused and Init is called with the current static data.
        DailyChallengeStaticData data = GetCurrentDailyChallenge();

        if (data != null)
        {
            if (CurrentDailyChallengeData == null)
            {
                CurrentDailyChallengeData = new DailyChallengeData();
            }

            CurrentDailyChallengeData.Init(data);
        }
    }

    /// <summary>
    /// Get current player's daily challenge data
    /// </summary>
    /// <returns></returns>
    public DailyChallengeStaticData GetCurrentDailyChallenge()
    {
        // Cached the same way as the tournament events: the list is searched only when the cache
        // is empty or has expired, and the first window that strictly contains now is kept.
        if (_currentDailyChallenge == null || _currentDailyChallenge.EndTime < ServerTime.Now)
        {
            if (Singleton<GameDataManager>.Instance.DailyChallengesStaticDataList != null)
            {
                foreach (DailyChallengeStaticData item in Singleton<GameDataManager>.Instance.DailyChallengesStaticDataList)
                {
                    if (item.StartTime < ServerTime.Now && ServerTime.Now < item.EndTime)
                    {
                        _currentDailyChallenge = (DailyChallengeStaticData)item;
                        return _currentDailyChallenge;
                    }
                }
            }

            return null;
        }
        else
        {
            return _currentDailyChallenge;
        }
    }

    public void StartDailyChallenge()
    {
        // Needs a running challenge, or an existing challenge object from earlier, because
        // StartChallenge is called without a null check.
        UpdateDailyChallengeData();
        CurrentDailyChallengeData.StartChallenge();
        Save(true);
    }

    public DateTime DailyChallengeEndDate()
    {
        // Takes the end time stored in the player's challenge first, then the scheduled one, and
        // falls back to now, which makes DailyChallengeTimeLeft zero.
        DateTime result = ServerTime.Now;
        if (CurrentDailyChallengeData != null && CurrentDailyChallengeData.StaticData != null)
        {
            result = CurrentDailyChallengeData.StaticData.EndTime;
        }
        else
        {
            var d = GetCurrentDailyChallenge();
            result = (d != null ? d.EndTime : ServerTime.Now);
        }
        return result;
    }
    
    public TimeSpan DailyChallengeTimeLeft()
    {
        return DailyChallengeEndDate().Subtract(ServerTime.Now);
    }

    /// <summary>
    /// The team selection passes forDailyChallenge as true, which sets the opponent count to a
    /// random 1 to 5 in OnGetOpponents; daily challenge mode is the only flag left set.
    /// </summary>
    public void LaunchDailyChallenge(int selectedTeamId)
    {
        CurrentDailyChallengeData.LaunchStage();
        StartMultiplayerWithCorrectTeam(selectedTeamId, false, true);
        Singleton<GameDataManager>.Instance.PlayerStateData.ConsumeTourTicket(toConsume: 1, save: false); // hack

        IsPlayingDailyChallengeMode = true;
        IsPlayingPackEvent = false;
        IsPlayingHeadToHeadMode = false;
        MultiplayerGameStarted = true;
        Save(true);
    }

    /// <summary>
    /// Only checks the schedule for a window that contains now; it does not change the cache or the
    /// player's challenge.
    /// </summary>
    public bool DailyChallengeIsOngoing()
    {
        if (Singleton<GameDataManager>.Instance.DailyChallengesStaticDataList != null)
        {
            foreach (DailyChallengeStaticData item in Singleton<GameDataManager>.Instance.DailyChallengesStaticDataList)
            {
                if (item.StartTime < ServerTime.Now && ServerTime.Now < item.EndTime)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Cleared right after the claim starts, as with tournaments, so the next outdated check
    /// creates a new challenge from the schedule.
    /// </summary>
    public void ClaimDailyChallengeRewardsAndFinish(Action<bool> callback)
    {
        CurrentDailyChallengeData.ClaimRewardsAndFinish(callback);
        CurrentDailyChallengeData = null;
        Save(true);
    }
    #endregion

    #region Pack Event
    public TimeSpan GetPackEventTimeLeft()
    {
        return PackEventEndDate().Subtract(ServerTime.Now);
    }

    //PACK EVENT
    public DateTime PackEventEndDate()
    {
        // Same order of fallbacks as the other end-date methods: the player's pack event, then the
        // scheduled one, then now.
        DateTime result = ServerTime.Now;
        if (CurrentPackEventData != null && CurrentPackEventData.StaticData != null)
        {
            result = CurrentPackEventData.StaticData.EndTime;
        }
        else
        {
            var t = GetCurrentPackEvent();
            result = (t != null ? t.EndTime : ServerTime.Now);
        }

        return result;
    }

    /// <summary>
    /// Starts player's active event
    /// </summary>
    public void StartPackEvent()
    {
        // Only initialises and saves; unlike StartEvent there is no separate start call on the
        // pack event data.
        UpdatePlayerPackEventData();
        Save(true);
    }

    /// <summary>
    /// Update current active event
    /// </summary>
    public void UpdatePlayerPackEventData()
    {
        // Unlike the tournament and daily versions, this clears CurrentPackEventData when no pack
        // event is running, so an old pack event does not stay after its schedule is gone.
        var data = GetCurrentPackEvent();

        if (data != null)
        {
            if (CurrentPackEventData == null)
            {
                CurrentPackEventData = new Selrolor.FenvaLin.PackEventData();
            }

            CurrentPackEventData.Init(data);
        }
        else
        {
            CurrentPackEventData = null;
        }
    }

    /// <summary>
    /// Claim rewards and finish player's current event
    /// </summary>
    /// <param name="callback"></param>
    public void ClaimPackEventsRewardsAndFinish(Action<bool> callback, PackOpenModalController popup)
    {
        // A null pack event is logged as an error and nothing is saved; the callback is not
        // invoked in that case.
        if (CurrentPackEventData != null)
        {
            CurrentPackEventData.ClaimPackEventsRewardsAndFinish(callback, popup);
            CurrentPackEventData = null;
            Save(true);
        }
        else
        {
            Debug.LogError("MultiplayerStateData::ClaimPackEventsRewardsAndFinish - CurrentPackEventData is null!");
        }
    }

    /// <summary>
    /// Launch player's active pack event stage
    /// </summary>
    /// <param name="selectedTeamId"></param>
    public void LaunchPackEventStage(int selectedTeamId)
    {
        // No per-event launch call is made for pack events; this picks the team and requests
        // opponents, takes a ticket and sets pack-event mode as the only flag.
        StartMultiplayerWithCorrectTeam(selectedTeamId, false, false);
        Singleton<GameDataManager>.Instance.PlayerStateData.ConsumeTourTicket(toConsume: 1, save: false); // hack

        IsPlayingDailyChallengeMode = false;
        IsPlayingPackEvent = true;
        IsPlayingHeadToHeadMode = false;
        MultiplayerGameStarted = true;

        Save(true);
    }

    /// <summary>
    /// Is player's active pack event outdated ?
    /// </summary>
    /// <returns></returns>
    public bool IsPlayerPackEventOutdated()
    {
        // May replace a null pack event with the current one first. The result is true when
        // nothing is running, when static data is missing, or when its EndTime is in the past.
        if (CurrentPackEventData == null)
        {
            UpdatePlayerPackEventData();
        }

        if (CurrentPackEventData != null && CurrentPackEventData.StaticData == null)
        {
            return true;
        }
        else
        {
            return (CurrentPackEventData == null || CurrentPackEventData.StaticData.EndTime < ServerTime.Now);
        }
    }

    public bool IsPlayerPackEventOutdatedAndReadyToClaim()
    {
        // For pack events no grace period is added, so an event becomes claimable as soon as its
        // EndTime has passed.
        if (IsPlayerPackEventOutdated() && CurrentPackEventData != null && CurrentPackEventData.StaticData != null)
        {
            return CurrentPackEventData.StaticData.EndTime < ServerTime.Now;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Get pack event stage data
    /// </summary>
    /// <returns></returns>
    public EtapeStaticData FindPackEventEtapeData()
    {
        // Depends on StaticData being set on a non-null pack event to read the stage ID.
        if (CurrentPackEventData != null)
            return Singleton<GameDataManager>.Instance.CareerStaticData.FindEtapeStaticData(CurrentPackEventData.StaticData.StageEtapeId);
        else
            return null;
    }

    /// <summary>
    /// Get current pack event static data
    /// </summary>
    /// <returns></returns>
    public Selrolor.FenvaLin.PackEventStaticData GetCurrentPackEvent()
    {
        // Read into a local first, then the same rule as the other getters: search again only when
        // there is no cache or it has expired, and keep the first window that contains now.
        Selrolor.FenvaLin.PackEventStaticData current = _currentPackEvent;

        if (current == null || current.EndTime < ServerTime.Now)
        {
            if (Singleton<GameDataManager>.Instance.PackEventsStaticDataList != null)
            {
                foreach (Selrolor.FenvaLin.PackEventStaticData item in Singleton<GameDataManager>.Instance.PackEventsStaticDataList)
                {
                    if (item.StartTime < ServerTime.Now && ServerTime.Now < item.EndTime)
                    {
                        _currentPackEvent = item;
                        return _currentPackEvent;
                    }
                }
            }

            return null;
        }
        else
        {
            return current;
        }
    }

    /// <summary>
    ///  Is the pack event ongoing?
    /// </summary>
    /// <returns></returns>
    public bool IsPackEventOngoing()
    {
        // Reports only whether any scheduled pack event contains now; the cache and the player's
        // data are left as they are.
        if (Singleton<GameDataManager>.Instance.PackEventsStaticDataList != null)
        {
            foreach (Selrolor.FenvaLin.PackEventStaticData item in Singleton<GameDataManager>.Instance.PackEventsStaticDataList)
            {
                if (item.StartTime < ServerTime.Now && ServerTime.Now < item.EndTime)
                {
                    return true;
                }
            }
        }

        return false;
    }
    #endregion

    public CompetitionType GetCurrentMultiplayerModeCompetitionType()
    {
        // Reads the flags through the GameDataManager singleton's instance. Pack event mode uses
        // the pack event's type; tournament mode (neither head-to-head nor daily) uses the
        // selected event's type; every other case gives TOUR_DE_FRANCE_RULES_COMPETITION.
        if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingPackEvent && Singleton<GameDataManager>.Instance.MultiplayerStateData.CurrentPackEventData != null)
            return Singleton<GameDataManager>.Instance.MultiplayerStateData.CurrentPackEventData.StaticData.Type;
        else if (!Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode && !Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingDailyChallengeMode)
            return Singleton<GameDataManager>.Instance.MultiplayerStateData.SelectedMultiEventData.StaticData.Type;
        else
            return CompetitionType.TOUR_DE_FRANCE_RULES_COMPETITION;
    }

    public void SetSelectedTeam(int selectedTeamId)
    {
        // Any out-of-range ID falls back to slot 0: negative, past the team list, or past the last
        // unlocked slot. For example, with 3 teams and slot 1 the last unlocked, ID 2 becomes 0.
        selectedTeamId = (selectedTeamId < 0 || selectedTeamId >= Singleton<GameDataManager>.Instance.PlayerStateData.TeamDataList.Count || selectedTeamId > Singleton<FenvaLin.Player.PlayerInventory>.Instance.LastUnlockedTeamSlot()) ? 0 : selectedTeamId;

        // A new TeamData is built from the chosen team's cyclist IDs, so changes to SelectedTeam
        // do not reach the stored team list.
        Singleton<GameDataManager>.Instance.MultiplayerStateData.SelectedTeam =
            new TeamData(null, true, true, Singleton<GameDataManager>.Instance.PlayerStateData.TeamDataList[selectedTeamId].GetCyclistIdsArray());
    }

    /// <summary>
    /// The team must be chosen first, because the average bike level and the team value read
    /// SelectedTeam. The same two values are then used for the opponent search and stored on the
    /// profile together with the serialised team.
    /// </summary>
    public void StartMultiplayerWithCorrectTeam(int selectedTeamId, bool forHeadToHead, bool forDailyChallenge)
    {
        SetSelectedTeam(selectedTeamId);

        int bikeLevel = Selrolor.FenvaLin.BikeManager.GetAverageBikeLevelOfTeam(Singleton<GameDataManager>.Instance.MultiplayerStateData.SelectedTeam);

        // Starts an asynchronous request; the opponent list is filled later in OnGetOpponents, not
        // before this method returns.
        Singleton<GameDataManager>.Instance.MultiplayerStateData.GetOpponents((int)Singleton<GameDataManager>.Instance.MultiplayerStateData.SelectedTeam.GetValue(),
            bikeLevel, forHeadToHead, forDailyChallenge);

        WeeklyEventPlayer player = new WeeklyEventPlayer();
        player.BikeLevel = bikeLevel;
        player.TeamRating = (int)Singleton<GameDataManager>.Instance.MultiplayerStateData.SelectedTeam.GetValue();
        player.Name = PlayerProfile.Instance.UniqueTeamName;
        player.Team = Singleton<GameDataManager>.Instance.MultiplayerStateData.SelectedTeam;

        PlayerProfile.Instance.SetBikeLevel(player.BikeLevel);
        PlayerProfile.Instance.SetTeamRating(player.TeamRating);
        PlayerProfile.Instance.SetPlayerTournamentsTeam(player.Team.SaveToJson(skipMultiNationality: false, saveTrainingAndBikeForMultiplayer: true));
    }

    public void GetOpponents(int teamRating, int bikeLevel, bool forHeadtoHead = false, bool isForDailyChallenge = false)
    {
        // The search window is the team rating plus or minus 15; for example, a rating of 100 asks
        // for profiles rated 85 to 115. whereBikeIsMoreOrLess is not part of the criteria.
        int whereBikeIsMoreOrLess = 10;
        int whereRatingIsMoreOrLess = 15;

        var profileCriteria = new ProfileCriteria();
        profileCriteria.SetPropertyFilterBetween("TeamRating", teamRating - whereRatingIsMoreOrLess, teamRating + whereRatingIsMoreOrLess, Selrolor.Belvinia.PropertyCastTypes.Integer);
        profileCriteria.IncludeInventories = false;

        CurrentMultiplayerOpponents.Clear();
        // Both success and failure go to OnGetOpponents; on failure the response is null, so only
        // league, rival and fake opponents are used.
        BelviniaProfileRequests.GetProfiles(profileCriteria, response =>
        {
            OnGetOpponents(response, teamRating, forHeadtoHead, isForDailyChallenge);
        },
        exc =>
        {
            OnGetOpponents(null, teamRating, forHeadtoHead, isForDailyChallenge);
        }
        );
    }

    /// <summary>
    /// Builds the opponent list in a fixed order: the head-to-head rival, then league group
    /// members, then profiles from the search, then fake players from static data to fill the
    /// count. Each source is used only while fewer than setupAmount opponents have been collected.
    /// </summary>
    private void OnGetOpponents(List<Selrolor.Belvinia.Entities.Profile> response, int playerTeamRating, bool forHeadtoHead = false, bool isForDailyChallenge = false)
    {
        List<WeeklyEventPlayer> opponents = new List<WeeklyEventPlayer>();

        if (forHeadtoHead)
        {
            opponents.Add(new WeeklyEventPlayer(Singleton<BelviniaManager>.Instance.GetCurrentHeadToHeadRival()));
        }

        // 20 opponents by default. Head-to-head takes the side-opponent count from the rival's
        // match data, and the daily challenge draws from Random.Range(1, 6), which gives 1 to 5
        // because the upper bound is exclusive for ints.
        int setupAmount = 20;

        if (forHeadtoHead)
        {
            setupAmount = Singleton<BelviniaManager>.Instance.GetCurrentHeadToHeadRival().MatchData.GameplaySetupSideOpponentsCount;
        }
        else if (isForDailyChallenge)
        {
            setupAmount = UnityEngine.Random.Range(1, 6);
        }

        var leagueGroupData = Singleton<BelviniaManager>.Instance.GetPlayerLeagueGroupScores();

        if (leagueGroupData != null)
        {
            // Skips the player's own profile, members missing any of the four required properties,
            // the player's own team name, and in head-to-head the rival's name, because the rival
            // is already first in the list.
            for (int i = 0; i < leagueGroupData.Count; i++)
            {
                if ((leagueGroupData[i].Profile != null) && (leagueGroupData[i].Profile.Id != PlayerProfile.Instance.GetProfile().Id)) // hack
                {
                    if ((leagueGroupData[i] == null) || (leagueGroupData[i].Profile == null) || (leagueGroupData[i].Profile.Properties == null)
                    || (!leagueGroupData[i].Profile.Properties.ContainsKey("UniqueTeamName")) || (!leagueGroupData[i].Profile.Properties.ContainsKey("BikeLevel")) || (!leagueGroupData[i].Profile.Properties.ContainsKey("TeamRating")) || (!leagueGroupData[i].Profile.Properties.ContainsKey("TeamForTournaments"))
                    || (leagueGroupData[i].Profile.Properties["UniqueTeamName"] == null) || (leagueGroupData[i].Profile.Properties["BikeLevel"] == null) || (leagueGroupData[i].Profile.Properties["TeamRating"] == null) || (leagueGroupData[i].Profile.Properties["TeamForTournaments"] == null))
                    {
                        continue;
                    }

                    // oponent player was me, so he cant be opponent to me
                    if ((leagueGroupData[i].Profile.Properties.ContainsKey("UniqueTeamName")) && (leagueGroupData[i].Profile.Properties["UniqueTeamName"] != null) && (leagueGroupData[i].Profile.Properties["UniqueTeamName"].ToString() == PlayerProfile.Instance.UniqueTeamName))
                    {
                        continue;
                    }

                    if ((forHeadtoHead) && (Singleton<BelviniaManager>.Instance.GetCurrentHeadToHeadRival() != null) && (leagueGroupData[i].Profile.Properties.ContainsKey("UniqueTeamName")) && (leagueGroupData[i].Profile.Properties["UniqueTeamName"] != null) && (leagueGroupData[i].Profile.Properties["UniqueTeamName"].ToString() == Singleton<BelviniaManager>.Instance.GetCurrentHeadToHeadRival().Name))
                    {
                        continue;
                    }

                    int bikeLevel = Convert.ToInt32(leagueGroupData[i].Profile.Properties["BikeLevel"]);
                    int teamRating = Convert.ToInt32(leagueGroupData[i].Profile.Properties["TeamRating"]);

                    // Keeps only members whose rating lies strictly inside 15 of the profile's
                    // stored rating: with 100, ratings 86 to 114 are accepted.
                    if (teamRating > (PlayerProfile.Instance.GetTeamRating() - 15) && teamRating < (PlayerProfile.Instance.GetTeamRating() + 15))
                    {
                        WeeklyEventPlayer player = new WeeklyEventPlayer();
                        player.BikeLevel = bikeLevel;
                        player.TeamRating = teamRating;
                        player.Name = leagueGroupData[i].Profile.Properties.ContainsKey("UniqueTeamName") && leagueGroupData[i].Profile.Properties["UniqueTeamName"] != null ? leagueGroupData[i].Profile.Properties["UniqueTeamName"].ToString() : "NoName";
                        // convert team string to data
                        player.Team.LoadFromJson(leagueGroupData[i].Profile.Properties["TeamForTournaments"].ToString(), JerseyStaticData.GetJerseyIdForMultiplayerPlayerWithName(leagueGroupData[i].Profile.Properties["UniqueTeamName"].ToString()));
                        player.Team.IsMultiplayer = true;
                        player.Team.IsPlayerTeam = false;

                        opponents.Add(player);
                    }
                }

                // The count check runs for every member, including skipped ones, so the loop stops
                // as soon as the target is reached.
                if (opponents.Count >= setupAmount)
                {
                    break;
                }
            }
        }

        if (response != null)
        {
            for (int i = 0; i < response.Count; i++)
            {
                // Checked before each profile, so search results fill only the places left after
                // league members. Unlike the league pass, there is no rating filter here beyond
                // the one the request already used.
                if (opponents.Count >= setupAmount)
                {
                    break;
                }

                if (response[i].Id != PlayerProfile.Instance.GetProfile().Id)
                {
                    if (!response[i].Properties.ContainsKey("UniqueTeamName") || !response[i].Properties.ContainsKey("BikeLevel") || !response[i].Properties.ContainsKey("TeamRating") || !response[i].Properties.ContainsKey("TeamForTournaments"))
                    {
                        continue;
                    }

                    if (response[i].Properties["UniqueTeamName"].ToString() == PlayerProfile.Instance.UniqueTeamName)
                    {
                        continue;
                    }

                    if ((forHeadtoHead) && (Singleton<BelviniaManager>.Instance.GetCurrentHeadToHeadRival() != null) && (response[i].Properties.ContainsKey("UniqueTeamName")) && (response[i].Properties["UniqueTeamName"].ToString() == Singleton<BelviniaManager>.Instance.GetCurrentHeadToHeadRival().Name))
                    {
                        continue;
                    }

                    WeeklyEventPlayer player = new WeeklyEventPlayer();
                    player.BikeLevel = Convert.ToInt32(response[i].Properties["BikeLevel"]);
                    player.TeamRating = Convert.ToInt32(response[i].Properties["TeamRating"]);
                    player.Name = response[i].Properties.ContainsKey("UniqueTeamName") ? response[i].Properties["UniqueTeamName"].ToString() : "NoName";
                    player.Team.LoadFromJson(response[i].Properties["TeamForTournaments"].ToString(), JerseyStaticData.GetJerseyIdForMultiplayerPlayerWithName(response[i].Properties["UniqueTeamName"].ToString()));
                    player.Team.IsMultiplayer = true;
                    player.Team.IsPlayerTeam = false;

                    opponents.Add(player);
                }
            }
        }

        // Negative or zero when the real players already fill the target, in which case no fake
        // players are added.
        int opponentsToAdd = setupAmount - opponents.Count;
        List<MultiplayerPlayerStaticData> fakePlayers = new List<MultiplayerPlayerStaticData>();

        int playerBikeLevel = Selrolor.FenvaLin.BikeManager.GetAverageBikeLevelOfTeam(SelectedTeam);
        int playerTeamValue = playerTeamRating;

        // Fake players are considered close when their five bike part levels add up to within 10
        // of the team's average bike level and their team value is within 15. For example, bike
        // level 40 accepts parts 8+9+8+9+8 = 42.
        List<MultiplayerPlayerStaticData> defaultOpponents = Singleton<GameDataManager>.Instance.TournamentsFakePlayerList.FindAll(
                p => Mathf.Abs((p.BikePart1UpgradeLevel + p.BikePart2UpgradeLevel + p.BikePart3UpgradeLevel + p.BikePart4UpgradeLevel + p.BikePart5UpgradeLevel) - playerBikeLevel) <= 10
                && Mathf.Abs(p.GetTeamValue() - playerTeamValue) <= 15f).ToList();

        // When too few close matches exist, the whole fake list is used instead, in its stored
        // order, so filling up takes priority over closeness.
        if (opponentsToAdd > defaultOpponents.Count)
        {
            defaultOpponents = Singleton<GameDataManager>.Instance.TournamentsFakePlayerList.GetRange(0, Singleton<GameDataManager>.Instance.TournamentsFakePlayerList.Count);
        }

        // Takes entries from the front. The loop runs only while enough candidates remain for all
        // missing places, so a list shorter than the shortfall adds no fake players.
        while (opponentsToAdd > 0 && defaultOpponents.Count >= opponentsToAdd)
        {
            opponentsToAdd--;
            MultiplayerPlayerStaticData opponent = defaultOpponents[0];
            fakePlayers.Add(opponent);
            defaultOpponents.Remove(opponent);
        }

        while (fakePlayers.Count > 0)
        {
            MultiplayerPlayerStaticData fakePlayer = fakePlayers[0];
            fakePlayers.Remove(fakePlayer);
            WeeklyEventPlayer player = new WeeklyEventPlayer();
            // A fake player's bike level is the sum of its five part levels, the same sum the
            // filter above compares.
            player.BikeLevel = fakePlayer.BikePart1UpgradeLevel
                + fakePlayer.BikePart2UpgradeLevel
                + fakePlayer.BikePart3UpgradeLevel
                + fakePlayer.BikePart4UpgradeLevel
                + fakePlayer.BikePart5UpgradeLevel;
            player.TeamRating = (int)fakePlayer.GetTeamValue();
            player.Name = fakePlayer.Name;
            player.Team = new TeamData(null, false, true, new int[] { fakePlayer.Cyclist1Id, fakePlayer.Cyclist2Id, fakePlayer.Cyclist3Id, fakePlayer.Cyclist4Id, fakePlayer.Cyclist5Id }, JerseyStaticData.GetJerseyIdForMultiplayerPlayerWithName(fakePlayer.Name));
            player.Team.IsMultiplayer = true;
            player.Team.IsPlayerTeam = false;
            opponents.Add(player);
        }

        // Cleared again before filling, because GetOpponents also cleared it when the request was
        // sent. Each team gets its opponent name and rival flag, and teams not owned by the player
        // get the rating and bike level they were chosen with.
        CurrentMultiplayerOpponents.Clear();
        foreach (var item in opponents)
        {
            item.Team.MultiplayerOpponentName = item.Name;
            item.Team.IsHeadToHeadRival = item.HeadToHeadRival;
            if (!item.Team.IsPlayerTeam)
            {
                item.Team.SetOverridenTeamValue(item.TeamRating);
                item.Team.SetOverridenBikeUpgradeLevels(item.BikeLevel);
            }
            CurrentMultiplayerOpponents.Add(item.Team);
        }

        // The player's own team is given the unique team name so that it can be shown next to the
        // opponents.
        SelectedTeam.MultiplayerOpponentName = PlayerProfile.Instance.UniqueTeamName;
    }

    public void CheckForNewAvailableEvents()
    {
        // Nothing is shown while the mandatory tutorial runs. A pack event running now is checked
        // first; only if no popup was shown for it is an event starting 12 to 24 hours from now
        // checked.
        if (!TutorialController.IsMandatoryTutorialInProgress())
        {
            //esemény kijelzés
            Selrolor.FenvaLin.PackEventStaticData data = Singleton<GameDataManager>.Instance.PackEventsStaticDataList.Find(e => (e.StartTime < ServerTime.Now && e.EndTime > ServerTime.Now));
            bool hasShown = DecideIfPopupShouldBeShown(data, false);
            if (!hasShown)
            {
                //hamarosan kezdodik
                data = Singleton<GameDataManager>.Instance.PackEventsStaticDataList.Find(e => (e.StartTime > (ServerTime.Now + new TimeSpan(12, 0, 0)) && e.StartTime < (ServerTime.Now + new TimeSpan(24, 0, 0))));
                hasShown = DecideIfPopupShouldBeShown(data, true);
            }
        }
    }

    /// <summary>
    /// Returns true and opens the info modal when this event should be announced. The last
    /// announced ID is stored separately for running and for upcoming events, chosen by the
    /// !comingSoon flag.
    /// </summary>
    private bool DecideIfPopupShouldBeShown(Selrolor.FenvaLin.PackEventStaticData packEventData, bool comingSoon)
    {
        bool result = false;

        if (packEventData != null)
        {
            // ReSharper disable once JoinDeclarationAndInitializer
            bool shouldBeShownWhateverItTakes;
            int piEventDataAsInt = Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetLastShownInfoIdAboutNewPackEvent(!comingSoon);
            int eventDataAitsInt = 0;
            // An EventID that does not parse leaves 0, which is never greater than a stored
            // non-negative ID, so such an event is not announced the first time.
            int.TryParse(packEventData.EventID, out eventDataAitsInt);

            if (comingSoon)
            {
                // The same upcoming event is announced again while the counter is below
                // AmountOfComingSoonNotifications. With an amount of 2 and a counter of 1 it is
                // shown; with a counter of 2 it is not.
                if (eventDataAitsInt == piEventDataAsInt)
                {
                    // ugyanaz az esemény, még nem indult el, számolgatjuk hogy hánnyazor próbáltuk kijelezni
                    int piNumberOfTimes = Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetLastShownInfoIdAboutNewPackEventCounter();
                    if (piNumberOfTimes < packEventData.AmountOfComingSoonNotifications)
                    {
                        shouldBeShownWhateverItTakes = true;
                    }
                    else
                    {
                        shouldBeShownWhateverItTakes = false;
                    }
                }
                else
                {
                    // A different upcoming event is announced only if its ID is higher than the
                    // last stored one and it allows at least one notification.
                    shouldBeShownWhateverItTakes = (packEventData.AmountOfComingSoonNotifications > 0 && eventDataAitsInt > piEventDataAsInt);
                }
            }
            else
            {
                // ha elindult akkor biztos nem próbáltunk kijelezni mostanáig
                shouldBeShownWhateverItTakes = eventDataAitsInt > piEventDataAsInt;
            }

            result = shouldBeShownWhateverItTakes;
            
            if (shouldBeShownWhateverItTakes)
            {
                // The ID is stored before the modal opens, so the same running event is not
                // announced twice.
                Singleton<FenvaLin.Player.PlayerProfile>.Instance.SetLastShownInfoIdAboutNewPackEvent(!comingSoon, eventDataAitsInt);
                ScreenManager.Instance.NewEventStartedInfoModal.Setup(packEventData, comingSoon, () =>
                {
                    // Confirming a running-event popup opens the TOURS item of the burger menu;
                    // for an upcoming event the confirm action does nothing.
                    if (comingSoon) return;
                    ((FENVALINScreenManager)ScreenManager.Instance).topUI.BurgerMenuItemTapped((int)BurgerMenuItemType.TOURS);
                }, () => { });
            }
        }

        return result;
    }
}
