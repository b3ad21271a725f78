using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using UnityEngine;
using FenvaLin.Player;

/// <summary>
/// Clan sprint meta data. Used to track fans gained/missed and hadle reward redeeming
/// </summary>
public class ClanGoalData
{
    public DateTime CurrentSprintEndTime;

    public int GoalFansToReachWholeClan;
    public ClanRewardStaticData SelectedReward;
    public int CurrentFansThisSprintWholeClan;

    public int GoalFansToReachPersonal;
    public int CurrentFansThisSprintPersonal;

    public bool RewardClaimed;

    public bool JoinedClanAfterGoalDefined; // should personal fans be calculated

    public ClanGoalData(ClanRewardStaticData selectedReward,  DateTime lastClanGoalDate,List<int> allClanMembersSingleMatchFansStake , bool excludeCurrentPlayerFromParticipating)
    {
        // cover edge case where if clan reward was delayed, we start from when it is supposed to finish, doesn't affect anything too much

        // sync current clan goal with UTC by dividing date times with specific intervals
        CurrentSprintEndTime = GetCurrentClanGoalDate(selectedReward.ClanRewardLengthInMinutes, lastClanGoalDate);

        // calculate currentFansTarget based on generated pack
        GoalFansToReachWholeClan = 0;
        // The list must not be null, since Count is read here. An empty list leaves the sum at 0,
        // which the check below turns into 100.
        for(int i = 0;i < allClanMembersSingleMatchFansStake.Count;i++)
        {
            // multiply fans stake history * reward fans multiplier (reward multiplier) 
            GoalFansToReachWholeClan +=(allClanMembersSingleMatchFansStake[i]* selectedReward. PlayerFansGoalMultiplier);
        }

        // Integer division drops the remainder after rounding, so this goes down to a whole
        // hundred. Example: stakes summing to 1234 give 863.8, rounded to 864, then 800.
        GoalFansToReachWholeClan = Mathf.RoundToInt(GoalFansToReachWholeClan * 0.7f) / 100 * 100; // set goal at 70% of max possible fans gained and round to the nearest 100 

        // Any sum below 143 rounds down to 0 here (142 * 0.7 = 99.4, giving 99 and then 0), so
        // small clans end on the 100 floor.
        if(GoalFansToReachWholeClan <=0)
        {
            Debug.LogError("ClanGoalData::ClanGoalData - wrong goal calculated: " + GoalFansToReachWholeClan + ", members list has: " + (allClanMembersSingleMatchFansStake != null ? allClanMembersSingleMatchFansStake.Count.ToString() : "NULL"));
            GoalFansToReachWholeClan = 100; // 100 is minimum for clan goal
        }

        SelectedReward = selectedReward;
        CurrentFansThisSprintWholeClan = 0;
        // Personal goal is the fans at stake for the player's league times the reward multiplier.
        GoalFansToReachPersonal = BelviniaHeadToHeadManager.GetFansAtStakeInHeadToHeadMatchInLeague(PlayerProfile.Instance.GetLeagueInternalName()) * selectedReward.PlayerFansGoalMultiplier;
        CurrentFansThisSprintPersonal = 0;
        RewardClaimed = false;
        JoinedClanAfterGoalDefined = excludeCurrentPlayerFromParticipating;
    }

    /// <summary>
    /// A null json or a null hash leaves every field at its default, including a null
    /// SelectedReward.
    /// </summary>
    public ClanGoalData(string json)
    {
        if (json != null)
        {
            Hashtable hash = (Hashtable)MiniJSON.JsonDecode(json);

            if (hash != null)
            {
                CurrentSprintEndTime = Helpers.DateTimeParseFromStringSavedAsUniversalTime((string)hash["date"]);
                GoalFansToReachWholeClan = int.Parse((string)hash["goalG"]);
                SelectedReward = GameDataManager.Instance.ClanRewardStaticDataList.Find(r =>
                {
                    return r.PackRewardName.Equals((string)hash["rewardName"]);
                });

                // if nothing is set for hash["rewardName"] then load default clan reward
                if (SelectedReward == null)
                {
                    // A missing or unmatched reward name falls back to the first entry, so that
                    // list must not be empty.
                    SelectedReward = GameDataManager.Instance.ClanRewardStaticDataList[0];
                }

                // this is new implementation and it needs to pass trough(dont relay for instance on one value)
                if (hash.ContainsKey("reachedP"))
                {
                    // for older version 'reachedP' used for personal progress
                    CurrentFansThisSprintPersonal = Int32.Parse((string)hash["reachedP"]);
                }
                else
                {
                    CurrentFansThisSprintPersonal = 0;
                }

                if (hash.ContainsKey("goalP"))
                {
                    // for older version 'goalP' used for personal goal
                    GoalFansToReachPersonal = Int32.Parse((string)hash["goalP"]);
                }
                else
                {
                    GoalFansToReachPersonal = 0;
                }

                if (hash.ContainsKey("claimedP"))
                {
                    // for older version 'claimedP' used for personal rewards claimed
                    RewardClaimed = Int32.Parse((string)hash["claimedP"]) == 1 ? true : false;
                }
                else
                {
                    RewardClaimed = false;
                }

                if (hash.ContainsKey("joinedLateP"))
                {
                    JoinedClanAfterGoalDefined = Int32.Parse((string)hash["joinedLateP"]) == 1 ? true : false;
                }
                else
                {
                    JoinedClanAfterGoalDefined = false;
                }
            }
            else
            {
                Debug.LogError("ClanGoalPlayerHistory::LoadFromJSON - hash is null, something went wrong!");
            }
        }

    }

    public string SaveToJSON()
    {
        Hashtable hash = new Hashtable();
        hash["date"] = CurrentSprintEndTime.ToString();
        hash["goalG"] = GoalFansToReachWholeClan.ToString();
        hash["rewardName"] = SelectedReward.PackRewardName;

        // Optional keys are written only when non-default. The loader reads a missing key as 0 or
        // false, so values round-trip; a negative personal count is not written and comes back as
        // 0.
        if (CurrentFansThisSprintPersonal > 0)
        {
            hash["reachedP"] = CurrentFansThisSprintPersonal.ToString();
        }

        if(GoalFansToReachPersonal > 0)
        {
            hash["goalP"] = GoalFansToReachPersonal.ToString();
        }

        if (RewardClaimed)
        {
            hash["claimedP"] = "1";
        }

        if (JoinedClanAfterGoalDefined)
        {
            hash["joinedLateP"] = "1";
        }

        string toJson = MiniJSON.JsonEncode(hash);

        return toJson;
    }

    public bool IsGoalReached()
    {
        // A personal goal of 0, which is what a load without "goalP" gives, counts as reached at
        // once.
        return (CurrentFansThisSprintWholeClan >= GoalFansToReachWholeClan) && (CurrentFansThisSprintPersonal >= GoalFansToReachPersonal);
    }

    public bool IsPersonalGoalReached()
    {
        return CurrentFansThisSprintPersonal >= GoalFansToReachPersonal;
    }

    public void AddFans(int fans)
    {
        // Late joiners and non-positive amounts add nothing, and the two counters always move
        // together.
        if (fans > 0 && !JoinedClanAfterGoalDefined)
        {
            CurrentFansThisSprintPersonal += fans;
            CurrentFansThisSprintWholeClan += fans;
        }
    }

    /// <summary>
    /// Get the date of current ClanGoal based on reward lenght and last clan goal date
    /// </summary>
    /// <param name="lengthInMinutes"></param>
    /// <param name="lastClanGoalDate"></param>
    /// <returns></returns>
    public static DateTime GetCurrentClanGoalDate(int lengthInMinutes, DateTime lastClanGoalDate)
    {
        TimeSpan length = GetLengthAsTimeSpan(lengthInMinutes);
        DateTime currentClanGoalDate = lastClanGoalDate + length;

        // The end time advances only in whole lengths, so it stays on the grid lastClanGoalDate +
        // k * length with k >= 1. Example: last 10:00, length 60, now 12:30 gives 13:00. The
        // length must be positive, or a past date never moves forward and the loop does not end.
        while (currentClanGoalDate < ServerTime.Now)
        {
            currentClanGoalDate += length;
        }

        return currentClanGoalDate;
    }

    /// <summary>
    /// Converts from minutes to TimeSpan struct
    /// </summary>
    /// <param name="lengthInMinutes"></param>
    /// <returns></returns>
    public static TimeSpan GetLengthAsTimeSpan(int lengthInMinutes)
    {
        // Splits minutes into days, hours and minutes. Example: 1500 gives 1 day, 1 hour, 0
        // minutes.
        return new TimeSpan(lengthInMinutes / 24 / 60, (lengthInMinutes / 60) % 24, lengthInMinutes % 60, 0);
    }
}
