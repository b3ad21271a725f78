/*
 * Keeps the current player's list of clan goals; a goal is active while its CurrentSprintEndTime
 * is later than ServerTime.Now. GetCurrentClanGoal returns the active goal or creates one from the
 * static reward list, member stakes and the static clan total. LoadFromJSON adopts a newer member
 * history while keeping personal fields, recomputes clan-wide fans and drops goals that ended over
 * 30 days ago. It also fills the static total; until it runs with member profiles, that total
 * stays 0.
 */
using System.Linq;
using Selrolor.Belvinia.Entities;
using System.Collections.Generic;
using System.Collections;
using System;
using FenvaLin.Player;
using GameAnalyticsSDK;
using UnityEngine;
using Selrolor.Extensions;

namespace Selrolor.FenvaLin
{
    /**
     * Clan goals history class.
     */
    public class ClanGoalHistory
    {
        // ------------------
        // Members
        // ------------------

        public List<ClanGoalData> History = new List<ClanGoalData>();
        /// <summary>
        /// SaveToJSON refreshes this to ServerTime.Now whenever the list is non-empty. LoadFromJSON
        /// compares it across members and adopts the history with the latest value.
        /// </summary>
        public DateTime LastUpdateTime;        
       
        /// <summary>
        /// Shared by all instances. LoadFromJSON resets it when given member profiles and adds up
        /// each member's LeagueLevel property. GetCurrentClanGoal passes it to SelectNewGoal as the
        /// clan total compared with RequiredClanFans.
        /// </summary>
        public static int CurrentPlayerCurrentClanOverallFansCount = 0;


        //---------------
        // Public Methods
        //---------------
        public void AddFansToCurrentClanGoal(int fans)
        {
            // we are going to add fanw to the one currently active (there should be only active one at the time)
            if (History != null && History.Count > 0)
            {
                // The first goal in list order whose end time is still in the future is taken as
                // active.
                ClanGoalData currentClanGoal = History.Find(g => g.CurrentSprintEndTime > ServerTime.Now);
                if (currentClanGoal != null)
                {
                    currentClanGoal.AddFans(fans);
                    // Passes false as the save flag, while SelectNewGoal saves with the default
                    // true.
                    Save(null, false);
                }
                else
                {
                    UnityEngine.Debug.LogWarning("ClanGoalHistory::AddFansToCurrentClanGoal - current goal is null!");
                }
            }
            else
            {
                UnityEngine.Debug.LogWarning("ClanGoalHistory::AddFansToCurrentClanGoal - history is: " + (History != null ? History.Count.ToString() : "NULL"));
            }
        }

        public ClanGoalData GetClanGoalWhereThereIsSomethingToClaim()
        {
            if (History != null && History.Count > 0)
            {
                // Ordered newest first, so when several goals are reached and unclaimed the most
                // recent one is returned. Goals marked JoinedClanAfterGoalDefined are never
                // offered.
                List<ClanGoalData> histOrdered = History.OrderByDescending(g => g.CurrentSprintEndTime).ToList();
                for (int i = 0; i < histOrdered.Count; i++)
                {
                    if (histOrdered[i].IsGoalReached() && !histOrdered[i].RewardClaimed && !histOrdered[i].JoinedClanAfterGoalDefined)
                    {
                        return histOrdered[i];
                    }
                }
            }

            return null;
        }

        /**
         * Get Currently active goal.
         * Passed clanMembersList must have all profiles loaded.
         * */
        public ClanGoalData GetCurrentClanGoal(List<Profile> clanMembersList)
        {
            ClanGoalData currentClanGoal = null;
            if (History != null && History.Count > 0)
            {
                currentClanGoal = History.Find(g => g.CurrentSprintEndTime > ServerTime.Now);
            }

            // means - current goal has expired, we need to select new one
            if (currentClanGoal == null)
            {
                DateTime lastDate = ServerTime.Now;
                if (History != null && History.Count > 0)
                {
                    // The latest end time in the history becomes the anchor date for the new goal;
                    // with no history the anchor is the current server time.
                    lastDate = History.OrderByDescending(g => g.CurrentSprintEndTime).ToList()[0].CurrentSprintEndTime;
                }

                // Takes the goal length of the first static reward for every goal, so
                // ClanRewardStaticDataList must be non-empty. It then subtracts one goal length
                // from the date GetCurrentClanGoalDate returns.
                DateTime currentGoalDate = ClanGoalData.GetCurrentClanGoalDate(
                    GameDataManager.Instance.ClanRewardStaticDataList[0].ClanRewardLengthInMinutes,
                     lastDate) - ClanGoalData.GetLengthAsTimeSpan( GameDataManager.Instance.ClanRewardStaticDataList[0].ClanRewardLengthInMinutes);

                // goal is selected, now select reward to achieve (it cannot be claimed before any of clan members reaches 'required fans count reward presented to players')
                // 'GoalFansPersonal' will be assigned to personal clanGoal properties when loading!
                DateTime clanJoinDate = PlayerProfile.Instance.GetClanJoinDate();
                const bool BEFORE_CLAN_GAOL_EXPLAIN_WAS_INTRODUCED = true;

                // With the constant true, this reduces to excluding the player when they joined
                // the clan after currentGoalDate. For example, a join date one day after it
                // excludes them, while a join date on or before it keeps them in.
                bool excludeSelfFromBeingClanGoalParticipant = !(BEFORE_CLAN_GAOL_EXPLAIN_WAS_INTRODUCED && clanJoinDate <= currentGoalDate);
               
                // This removes entries from the caller's list object itself, not from a copy.
                clanMembersList = ExludeKickedOutFromMembersList(clanMembersList, excludeSelfFromBeingClanGoalParticipant);              

                List<int> allClanMembersSingleMatchFansStake = new List<int>();
                for (int i = 0; i < clanMembersList.Count; i++)
                {
                    // Members without a LeagueInternalName property are counted at the Trainee
                    // league stake.
                    int matchReward = BelviniaHeadToHeadManager.GetFansAtStakeInHeadToHeadMatchInLeague("Trainee");
                    if (clanMembersList[i].Properties != null && clanMembersList[i].Properties.ContainsKey("LeagueInternalName"))
                    {
                        matchReward = BelviniaHeadToHeadManager.GetFansAtStakeInHeadToHeadMatchInLeague(clanMembersList[i].Properties["LeagueInternalName"].ToString());
                    }

                    allClanMembersSingleMatchFansStake.Add(matchReward);
                }
                // One stake per remaining member, in list order, is passed on to the new
                // ClanGoalData.
                currentClanGoal = SelectNewGoal(ClanGoalHistory.CurrentPlayerCurrentClanOverallFansCount, allClanMembersSingleMatchFansStake, lastDate, excludeSelfFromBeingClanGoalParticipant);

                GameAnalytics.NewDesignEvent("Club:ClubGoal:Defined");
            }

            return currentClanGoal;
        }

        private List<Profile> ExludeKickedOutFromMembersList(List<Profile> clanMembersList, bool excludeCurrentPlayer)
        {
            List<string> ids = null;
            string strIds = string.Empty;
            // Each member's ClansKickedOutList is appended with comma separators, then split once.
            // For example, lists "a,b" and "c" give the ids a, b and c. Members without the
            // property add nothing.
            for (int i = 0; i < clanMembersList.Count; i++)
            {
                if (clanMembersList[i].Properties != null && clanMembersList[i].Properties.ContainsKey("ClansKickedOutList"))
                {
                    string clanKickedOutList = clanMembersList[i].Properties["ClansKickedOutList"].ToString();
                    strIds += clanKickedOutList;
                    if (i + 1 < clanMembersList.Count)
                    {
                        strIds += ",";
                    }
                }
            }
            ids = strIds.Split(',').ToList();

            // remove kicked out ids from 'clanMembersList' to avoid counting his fans then
            int count = clanMembersList.Count;
            // Walks backwards so RemoveAt does not shift the indexes still to be visited.
            for (int i = count - 1; i >= 0; i--)
            {
                if (ids.Contains(clanMembersList[i].Id))
                {
                    UnityEngine.Debug.Log("Removed member: " + clanMembersList[i].Name);
                    clanMembersList.RemoveAt(i);
                }
            }
            
            if (excludeCurrentPlayer)
            {
                // The current player is matched by profile id after the kicked-out pass, and
                // removed only when still present in the list.
                Profile currentPlayer = clanMembersList.Find(pr => pr.Id.Equals(PlayerProfile.Instance.GetProfile().Id));
                if (currentPlayer != null)
                {
                    clanMembersList.Remove(currentPlayer);
                }
            }
            return clanMembersList;
        }

        //--------------------
        // Private/Helper Methods
        //--------------------

        private ClanGoalData SelectNewGoal(int clanOverallFansCount, List<int> allClanMembersSingleMatchFansStake, DateTime lastClanGoalDate, bool excludeCurrentPlayerFromParticipating)
        {
            // define clan goal...

            // ... for now: reward selection based on fans count only (basic algoritm from webmanager).
            //          - goal fans - to achieve for each member will be defined when loading game (when all profiles are loaded together with their clan goal data)
            ClanRewardStaticData reward = GameDataManager.Instance.ClanRewardStaticDataList[0];
            // Keeps rewards whose threshold the clan total already meets and takes the highest.
            // For example, thresholds 0, 100 and 500 with a total of 250 select 100. If none
            // qualify, the first list entry stays as the reward.
            List<ClanRewardStaticData> rewards = GameDataManager.Instance.ClanRewardStaticDataList.FindAll(r => r.RequiredClanFans <= clanOverallFansCount);
            if (rewards != null && rewards.Count > 0)
            {
                // take the one with highest required fans :)
                reward = rewards.OrderByDescending(r => r.RequiredClanFans).ToList()[0];
            }

            ClanGoalData newGoalData = new ClanGoalData(reward, lastClanGoalDate, allClanMembersSingleMatchFansStake, excludeCurrentPlayerFromParticipating);
            // The new goal is appended and saved straight away with the default save flag.
            History.Add(newGoalData);
            Save(null);

            return newGoalData;
        }

        public void Save(System.Action callback, bool save = true)
        {
            PlayerProfile.Instance.SaveClanGoalHistory(callback, save);
        }

        //--------------------
        // Serialization
        //--------------------
        
        /**
         * Save to json.
         */
        public string SaveToJSON()
        {
            Hashtable hash = new Hashtable();

            if (History != null && History.Count > 0) // meaning the game started already, some goals were defined
            {
                // An empty history keeps its previous timestamp, so a player with no goals does
                // not win the LastUpdateTime comparison in LoadFromJSON.
                LastUpdateTime = ServerTime.Now;
            }

            hash["ClanGD_UpdateTime"] = LastUpdateTime.ToString();
            // Each goal is stored under ClanGD_ plus its index as its own JSON string.
            // LoadFromJSON reads them back in the same consecutive order.
            for (int i = 0; i < History.Count; i++)
            {
                hash["ClanGD_" + i.ToString()] = History[i].SaveToJSON();
            }
            return MiniJSON.JsonEncode(hash);
        }

        /**
        * Load from json.
        * When load from server - do not save, this can happen accidentally and it would brake 'logic' - we will loose personal fans that should be recalculated then.
        * Loading is reqular when config is loaded when starting the game - that is ok - we need to load it with other player's data.
        */
        public void LoadFromJSON(string json, List<Profile> membersProfiles, bool readingOtherPlayerData = false, bool savePlayerProfileIfNeeded = true)
        {
            bool save = false;

            // load player's personal clan goal history
            if (json != null)
            {
                Hashtable hash = (Hashtable)(MiniJSON.JsonDecode(json));
                if (hash != null)
                {
                    LastUpdateTime = Helpers.DateTimeParseFromStringSavedAsUniversalTime((string)hash["ClanGD_UpdateTime"]);

                    // The loaded list replaces the current one rather than merging with it.
                    History = new List<ClanGoalData>(); // reset, reloading, the server one is always newer!
                    int i = 0;
                    // Reads ClanGD_0, ClanGD_1 and so on until the first missing key, at most 100
                    // entries.
                    for (; i < 100; i++)
                    {
                        string name = "ClanGD_" + i.ToString();
                        if (hash.ContainsKey(name))
                        {
                            ClanGoalData clanGoalData = new ClanGoalData((string)hash[name]);
                            History.Add(clanGoalData);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                else
                {
                    UnityEngine.Debug.LogError("ClanGoalHistory::LoadFromJSON - hash is null, something went wrong!");
                }
            }

            // Keeps references to the player's own goals before History may be replaced by a
            // member's list, so personal fields can be copied back below.
            List<ClanGoalData> histTmp = new List<ClanGoalData>();
            if (History != null)
            {
                for (int i = 0; i < History.Count; i++)
                {
                    histTmp.Add(History[i]); 
                }
            }
           
            bool newClanGoalSelected = false;
            // True when the player had no goals before this load; goals adopted from a member then
            // get JoinedClanAfterGoalDefined set.
            bool selectedGoalWithClubJoinDateInTheEnd = History == null || History.Count == 0;

            if (membersProfiles != null)
            {
                CurrentPlayerCurrentClanOverallFansCount = 0;
                for (int j = 0; j < membersProfiles.Count; j++)
                {
                    Profile profile = membersProfiles[j];
                    if (profile.Properties != null && profile.Properties.ContainsKey("ClanData"))
                    {
                        string data = profile.Properties["ClanData"].ToString();
                        if (data != null)
                        {
                            ClanGoalHistory otherHistory = new ClanGoalHistory();
                            // A nested load with no member list and readingOtherPlayerData true
                            // only parses that member's data and never saves.
                            otherHistory.LoadFromJSON(data, null, true, true); // load personal 'clanGoal' for given player

                            // Each comparison uses the LastUpdateTime already adopted. The history
                            // kept is therefore the one with the latest timestamp, and only if it
                            // is later than the player's own.
                            if (otherHistory.LastUpdateTime > LastUpdateTime)
                            {
                                History = otherHistory.History;
                                LastUpdateTime = otherHistory.LastUpdateTime;
                                newClanGoalSelected = true;

                                save = true;
                            }
                        }
                    }

                    if (profile.Properties != null && profile.Properties.ContainsKey("LeagueLevel"))
                    {
                        // int.Parse throws on a value that is not an integer string.
                        CurrentPlayerCurrentClanOverallFansCount += int.Parse(profile.Properties["LeagueLevel"].ToString());
                    }
                }
            }

            // After adopting a member's list, personal fields are matched to the player's old
            // goals by CurrentSprintEndTime and copied over. A goal the player never had gets a
            // fresh personal target. For example, a league stake of 40000 with
            // PlayerFansGoalMultiplier 2 gives 80000.
            if (newClanGoalSelected && histTmp != null && History != null)
            {
                for (int i = 0; i < History.Count; i++)
                {
                    ClanGoalData personalClanGoalOld = histTmp.Find(h => h.CurrentSprintEndTime.Equals(History[i].CurrentSprintEndTime));
                    if (personalClanGoalOld != null)
                    {
                        History[i].GoalFansToReachPersonal = personalClanGoalOld.GoalFansToReachPersonal;
                        History[i].CurrentFansThisSprintPersonal = personalClanGoalOld.CurrentFansThisSprintPersonal;
                        History[i].RewardClaimed = personalClanGoalOld.RewardClaimed;
                        History[i].JoinedClanAfterGoalDefined = personalClanGoalOld.JoinedClanAfterGoalDefined;
                    }
                    else
                    {
                        History[i].GoalFansToReachPersonal = BelviniaHeadToHeadManager.GetFansAtStakeInHeadToHeadMatchInLeague(PlayerProfile.Instance.GetLeagueInternalName()) * History[i].SelectedReward.PlayerFansGoalMultiplier; // personal goal for given player
                        History[i].CurrentFansThisSprintPersonal = 0;
                        History[i].RewardClaimed = false;
                        History[i].JoinedClanAfterGoalDefined = selectedGoalWithClubJoinDateInTheEnd;
                    }
                }
            }
            
            // now, recalculat clan wide fans
            if (membersProfiles != null)
            {
                // Clan sums are zeroed only when there are members; an empty list logs an error
                // and leaves the stored sums as they were.
                if (membersProfiles.Count > 0)
                {
                    for (int i = 0; i < History.Count; i++)
                    {
                        History[i].CurrentFansThisSprintWholeClan = 0; // set it to 0 - we need to recalculate this value
                    }
                }
                else
                {
                    UnityEngine.Debug.LogError("ClanGoalHistory::LoadFromJSON - when synchronizing clan goal data - clan member list is: " + (membersProfiles != null ? membersProfiles.Count.ToString() : "NULL"));
                }

                for (int j = 0; j < membersProfiles.Count; j++)
                {
                    Profile profile = membersProfiles[j];
                    if (profile.Properties != null && profile.Properties.ContainsKey("ClanData"))
                    {
                        string data = profile.Properties["ClanData"].ToString();
                        if (data != null)
                        {
                            ClanGoalHistory otherHistory = new ClanGoalHistory();
                            // Each member's data is parsed again here, and that member's personal
                            // fans for a goal are added to the goal with the same end time.
                            otherHistory.LoadFromJSON(data, null, true); // load personal 'clanGoal' for given player

                            for (int i = 0; i < History.Count; i++)
                            {
                                ClanGoalData personalClanGoalOtherMember = otherHistory.History.Find(h => h.CurrentSprintEndTime.Equals(History[i].CurrentSprintEndTime));
                               
                                if (personalClanGoalOtherMember != null)
                                {
                                    History[i].CurrentFansThisSprintWholeClan += personalClanGoalOtherMember.CurrentFansThisSprintPersonal;
                                }
                            }
                        }
                    }
                }
                
            }

            // cleane up - remove not actual goals - ones older than month - and/or increase expiry time
            if (History != null && History.Count > 0)
            {
                int countOld = History.Count;
                // Keeps goals that ended less than 30 days ago; for example, a goal that ended 31
                // days before now is dropped.
                History = History.FindAll(h => (h.CurrentSprintEndTime + new TimeSpan(30, 0, 0, 0)) > ServerTime.Now).ToList();
                // A save is needed if a member's history was adopted or any old goal was removed.
                save = save || countOld > History.Count;
            }

            // Nested loads of other members' data never save.
            if (!readingOtherPlayerData && save)
            {
                Save(null, savePlayerProfileIfNeeded);
            }
            
        }

        public void Reset()
        {
            History = new List<ClanGoalData>();
            // Zero ticks is earlier than any real timestamp. The next load with member profiles
            // then adopts a member's history whenever one has a later update time.
            LastUpdateTime = new DateTime(0);
        }

    }
}
