/*
 * Plain data holder for one head-to-head match result: display text, fan, XP and soft-currency
 * rewards, both match numbers, expiry, results and the rival.
 */
using UnityEngine;
using FenvaLin.ActiveCyclistStates;
using FenvaLin.Player;

public class HeadToHeadMatchResultsData
{
    public string Title;
    public string Description;
    public int RewardFans;
    public int RewardXp;
    public int RewardSoftCurrency;
    public int PlayerMatchNumber;
    public int RivalMatchNumber;
    public bool IsExpired;
    public HeadToHeadMatchData.HeadToHeadMatchResults MatchResults;
    public HeadToHeadRivalData RivalReference;

}
