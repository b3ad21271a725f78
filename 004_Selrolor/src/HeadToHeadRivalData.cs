/*
 * Describes a head-to-head rival, built either from a remote profile's property map or from static
 * fake-player data. Both constructors fill the same cached fields, build a TeamData flagged as
 * multiplayer and not the player's, and attach a match state: the one passed in, or a new one with
 * the local profile as starter and this rival as challenged. A null profile or fake player leaves
 * every field at its default. The match code reads LeagueInternalName and FansCount from here to
 * size fan changes.
 */
using UnityEngine;
using System;
using Selrolor.Belvinia.Entities;
using System.Xml.Serialization;
using BestHTTP;

public class HeadToHeadRivalData
{
	public Profile BelviniaProfile;
	// cached properties
	public string ProfileId;
	public string Name;
	public string FacebookId;
	public int TeamRating;
	public int BikeLevel;
	public string Nationality;
	public string LeagueInternalName;
	public int FansCount;
	public int Jersey;
	public TeamData Team;
	
	public HeadToHeadMatchData MatchData;

	// constructor to create rival team from belvinia profile
	public HeadToHeadRivalData(Profile belviniaProfile, HeadToHeadMatchData matchData = null, bool forceMoreSideOpponents = false, bool forceShortStage = false)
	{		
		if (belviniaProfile != null)
		{
			BelviniaProfile = belviniaProfile;
			ProfileId = BelviniaProfile.Id;
			Name = GetPropertyString("UniqueTeamName");
			FacebookId = GetPropertyString("FacebookId");
			TeamRating = GetPropertyInt("TeamRating");
			BikeLevel = GetPropertyInt("BikeLevel");
			Nationality = GetPropertyString("Nationality");
			LeagueInternalName = GetPropertyString("LeagueInternalName");
			// FansCount comes from the "LeagueLevel" property; when that is absent it is a random
			// 5 to 19, as with any missing int.
			FansCount = GetPropertyInt("LeagueLevel");
			Jersey = GetPropertyInt("Jersey");
			
			// Missing string properties come back null, so nationality and league get fallbacks,
			// the league being the first LeagueInfoList entry.
			if (Nationality == null)
			{
				Nationality = "FRANCE";
			}	
			if (LeagueInternalName == null)
			{
				LeagueInternalName = Singleton<GameDataManager>.Instance.LeagueInfoList[0].Name;
			}
			
			Team = new TeamData(null, false, true, new int[] { 11, 15, 30, 36, 43 }, Jersey, -1);
			// The team starts from a fixed cyclist id list and is then loaded from the profile's
			// "TeamForTournaments" string.
			Team.LoadFromJson(GetPropertyString("TeamForTournaments"), Jersey);
			Team.IsMultiplayer = true;
			Team.IsPlayerTeam = false;
			
			if (matchData != null)
			{
				MatchData = matchData;
			}
			else
			{
				MatchData = new HeadToHeadMatchData(Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetProfile().Id, BelviniaProfile.Id, forceMoreSideOpponents, forceShortStage);
			}
		}
	}
	
	// constructor to create fake rival team
	public HeadToHeadRivalData(MultiplayerPlayerStaticData fakePlayer, HeadToHeadMatchData matchData, bool forceMoreSideOpponents = false, bool forceShortStage = false)
	{		
		if (fakePlayer != null)
		{
			// Index in TournamentsFakePlayerList plus "_substitute", e.g. index 3 gives
			// "3_substitute"; a player not in the list gives "-1_substitute".
			ProfileId = Singleton<GameDataManager>.Instance.TournamentsFakePlayerList.IndexOf(fakePlayer).ToString() + "_" + "substitute";
			Name = fakePlayer.Name;
			FacebookId = null;
			TeamRating = (int)fakePlayer.GetTeamValue();
			BikeLevel = fakePlayer.BikePart1UpgradeLevel + fakePlayer.BikePart2UpgradeLevel + fakePlayer.BikePart3UpgradeLevel + fakePlayer.BikePart4UpgradeLevel + fakePlayer.BikePart5UpgradeLevel;
			Nationality = "FRANCE";
			
			League league = Singleton<BelviniaManager>.Instance.GetPlayerLeague();		
			LeagueInternalName = (league != null) ? league.Name : Singleton<GameDataManager>.Instance.LeagueInfoList[0].Name;
			// Unity's integer Random.Range excludes its upper bound, so fans fall from MinRating
			// to MaxRating minus one.
			FansCount = (league != null) ? UnityEngine.Random.Range(league.MinRating, league.MaxRating) : UnityEngine.Random.Range(Singleton<GameDataManager>.Instance.LeagueInfoList[0].MinRating, Singleton<GameDataManager>.Instance.LeagueInfoList[0].MaxRating);
			
			Jersey = JerseyStaticData.GetJerseyIdForMultiplayerPlayerWithName(Name);

			Team = new TeamData(null, false, true, new int[] { fakePlayer.Cyclist1Id, fakePlayer.Cyclist2Id, fakePlayer.Cyclist3Id, fakePlayer.Cyclist4Id, fakePlayer.Cyclist5Id }, -1, -1);
			Team.IsMultiplayer = true;
			Team.IsPlayerTeam = false;
			
			if (matchData != null)
			{
				MatchData = matchData;
			}
			else
			{
				MatchData = new HeadToHeadMatchData(Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetProfile().Id, ProfileId, forceMoreSideOpponents, forceShortStage);
			}
		}
	}
	
	private int GetPropertyInt(string name)
	{
		if (BelviniaProfile != null && BelviniaProfile != null && (BelviniaProfile.Properties).ContainsKey(name))
		{
			return System.Convert.ToInt32((BelviniaProfile.Properties)[name]);
		}
					
		// Range(5, 20) excludes 20, so a missing property yields 5 to 19 rather than zero.
		return UnityEngine.Random.Range(5, 20);
	}
	
	private string GetPropertyString(string name)
	{
		if (BelviniaProfile != null && BelviniaProfile != null && (BelviniaProfile.Properties).ContainsKey(name))
		{
			return (string)(BelviniaProfile.Properties)[name];
		}
					
		return null;
	}
}
