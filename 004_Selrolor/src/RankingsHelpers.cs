/*
 * Orders cyclists and teams for race standings and simulates a time-trial stage that feeds them.
 * The two OrderForJerseyRanking overloads apply the same rules, one to Cyclist objects through
 * their Virtual* values and one to CyclistData through stored totals: time rankings sort by total
 * time ascending, sprint and mountain rankings sort by points descending with a time fraction as
 * tiebreak, and the additional ranking is either an age-25-and-under time ranking or, under Vuelta
 * rules, a sum of positions. SimulateTimeTrial reads the player's pre-stage standings, writes
 * per-gate times and points, then reassigns jerseys before morale, statistics, objectives,
 * unlocking and saving.
 */
using System;
using System.Linq;
using System.Collections.Generic;

public static class RankingsHelpers{
    /// <summary>
    /// Multiplying a time by this positive constant before sorting keeps the same order as sorting
    /// by the time itself.
    /// </summary>
    private const float TIME_ORDERING_CONST = 10000.0f;
    private const float POINTS_ORDERING_CONST = 100.0f;
    /// <summary>
    /// Sprint and mountain sort keys are (points + POINTS_ORDERING_CONST / (time + 1)) times this;
    /// for example 10 points and time 399 give (10 + 0.25) × 1,000,000 = 10,250,000.
    /// </summary>
    private const float POINTS_ORDERING_CONST2 = 1000000.0f;
    /// <summary>
    /// Written into the combined ranking points of a cyclist with no sprint or no mountain points;
    /// any value not above zero drops the cyclist from the combined ranking.
    /// </summary>
    private const int INCOMPATIBLE_WITH_JERSEY = -1;

    /// <summary>
    /// Returns a new array in ranking order for the given jersey; under Vuelta rules the additional
    /// ranking also overwrites VirtualLaVueltaCombinedRankingPoints on every cyclist in the list,
    /// and an unhandled jersey type asserts and returns null.
    /// </summary>
    public static Cyclist[] OrderForJerseyRanking(List<Cyclist> cyclistList, JerseyType type, CompetitionType competitionType)
    {
        if (type == JerseyType.TIME_RANKING_JERSEY)
        {
            return cyclistList.OrderBy(c => c.VirtualTotalTime * TIME_ORDERING_CONST).ToArray();
        }
        else if (type == JerseyType.ADDITIONAL_RANKING_JERSEY)
        {
            if (competitionType == CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION)
            {
                // First pass: seed each cyclist's combined score with its 1-based time position,
                // so the fastest starts at 1.
                cyclistList = cyclistList.OrderBy(c => c.VirtualTotalTime * TIME_ORDERING_CONST).ToList();
                for (int i = 0; i < cyclistList.Count; ++i)
                {
                    cyclistList[i].VirtualLaVueltaCombinedRankingPoints = i + 1;
                }
                
                // Second pass adds the 1-based sprint position; cyclists with equal points keep
                // the time order from the previous sort because OrderByDescending is stable.
                cyclistList = cyclistList.OrderByDescending(c => c.VirtualSprintPoints).ToList();
                                
                for (int i = 0; i < cyclistList.Count; ++i)
                {
                    Cyclist currentCyclist = cyclistList[i];

                    // Cyclists with no sprint points are set to INCOMPATIBLE_WITH_JERSEY; the
                    // matching > 0 test in the mountain pass keeps that mark instead of adding to
                    // it.
                    if (currentCyclist.VirtualSprintPoints > 0 &&
					    currentCyclist.VirtualLaVueltaCombinedRankingPoints > 0)
					{
						currentCyclist.VirtualLaVueltaCombinedRankingPoints += i + 1;
					}
                    else
                    {
						currentCyclist.VirtualLaVueltaCombinedRankingPoints = INCOMPATIBLE_WITH_JERSEY;
                    }
					
				}
		
				// Third pass does the same with mountain positions. Example: time position 1,
				// sprint position 3 and mountain position 2 give a combined score of 6.
				cyclistList = cyclistList.OrderByDescending(c => c.VirtualMountainPoints).ToList();
		
				for (int i = 0; i < cyclistList.Count; ++i )
				{
					Cyclist currentCyclist = cyclistList[i];
						
					if (currentCyclist.VirtualMountainPoints > 0 && currentCyclist.VirtualLaVueltaCombinedRankingPoints > 0)
					{
						currentCyclist.VirtualLaVueltaCombinedRankingPoints += i + 1;
					}
					else
					{
						currentCyclist.VirtualLaVueltaCombinedRankingPoints = INCOMPATIBLE_WITH_JERSEY;
					}
				}
				// Only cyclists with both sprint and mountain points remain, so the result can be
				// empty.
				cyclistList = cyclistList.FindAll(c => c.VirtualLaVueltaCombinedRankingPoints > 0).ToList();
                // Lowest combined score ranks first; the added 1/(time + 1) is below 1 for any
                // positive time, so it only separates cyclists whose whole-number sums are equal.
                return cyclistList.OrderBy(c => (c.VirtualLaVueltaCombinedRankingPoints + 1.0f / (c.VirtualTotalTime + 1.0f)) * TIME_ORDERING_CONST).ToArray();
            }
            else
            {
                // Outside Vuelta rules the additional ranking holds only cyclists aged 25 or
                // under, fastest first.
                return cyclistList.FindAll(c => c.Data.StaticData.Age <= 25).OrderBy(c => c.VirtualTotalTime * TIME_ORDERING_CONST).ToArray();
            }
        }
        else if (type == JerseyType.SPRINT_RANKING_JERSEY)
        {
            // A lower total time gives a larger 100/(time + 1) fraction, so among equal points the
            // faster cyclist ranks higher; the fraction stays under one point only while the time
            // is above 99.
            return cyclistList.OrderByDescending(c => ((float)c.VirtualSprintPoints + POINTS_ORDERING_CONST / (c.VirtualTotalTime + 1.0f)) * POINTS_ORDERING_CONST2).ToArray();
        }
        else if (type == JerseyType.MOUNTAIN_RANKING_JERSEY)
        {
            return cyclistList.OrderByDescending(c => ((float)c.VirtualMountainPoints + POINTS_ORDERING_CONST / (c.VirtualTotalTime + 1.0f)) * POINTS_ORDERING_CONST2).ToArray();
        }
		// Reached for any jersey type the branches above do not handle, such as TEAM_JERSEY.
		Helpers.AssertError(false,"Helpers::OrderForJerseyRanking (Cyclist) - wrong jersey type provided: " + type);
		return null;
    }

	/// <summary>
	/// Same rules as the Cyclist overload, applied to stored TotalTime, SprintPoints and
	/// MountainPoints; under Vuelta rules CombinedRankingPoints is overwritten on every cyclist,
	/// and the result is a new list.
	/// </summary>
	public static List<CyclistData> OrderForJerseyRanking(List<CyclistData> cyclistDataList, JerseyType type, CompetitionType competitionType)
	{
		if (type == JerseyType.TIME_RANKING_JERSEY)
		{
			return cyclistDataList.OrderBy(c => c.TotalTime * TIME_ORDERING_CONST).ToList();
		}
		else if (type == JerseyType.ADDITIONAL_RANKING_JERSEY)
		{
			if (competitionType == CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION)
			{          
                cyclistDataList = cyclistDataList.OrderBy(c => c.TotalTime * TIME_ORDERING_CONST).ToList();
				for (int i = 0; i < cyclistDataList.Count; ++i)
				{
					cyclistDataList[i].CombinedRankingPoints = i + 1;
				}
				
				cyclistDataList = cyclistDataList.OrderByDescending(c => c.SprintPoints).ToList();
				
				for (int i = 0; i < cyclistDataList.Count; ++i )
				{
					CyclistData currentCyclist = cyclistDataList[i];
                    if (currentCyclist.SprintPoints > 0 &&
                        currentCyclist.CombinedRankingPoints > 0)
                    {
                        currentCyclist.CombinedRankingPoints += i + 1;
                    }
                    else
                    {
                        currentCyclist.CombinedRankingPoints = INCOMPATIBLE_WITH_JERSEY;
                    }
				}
		
				cyclistDataList = cyclistDataList.OrderByDescending(c => c.MountainPoints).ToList();
		
				for (int i = 0; i < cyclistDataList.Count; ++i )
				{
					CyclistData currentCyclist = cyclistDataList[i];
						
					if (currentCyclist.MountainPoints > 0 && currentCyclist.CombinedRankingPoints > 0)
					{
						currentCyclist.CombinedRankingPoints += i + 1;
					}
					else
					{
						currentCyclist.CombinedRankingPoints = INCOMPATIBLE_WITH_JERSEY;
					}
				}
				cyclistDataList = cyclistDataList.FindAll(c => c.CombinedRankingPoints > 0).ToList();
                return cyclistDataList.OrderBy(c => (c.CombinedRankingPoints + 1.0f / (c.TotalTime + 1.0f)) * TIME_ORDERING_CONST).ToList();
			}
			else
			{
				return cyclistDataList.Where(cyclist => cyclist.StaticData.Age <= 25).OrderBy(cyclist => cyclist.TotalTime * TIME_ORDERING_CONST).ToList();
			}
		}
		else if (type == JerseyType.SPRINT_RANKING_JERSEY)
		{
			return cyclistDataList.OrderByDescending(c => ((float)c.SprintPoints + POINTS_ORDERING_CONST / (c.TotalTime + 1.0f)) * POINTS_ORDERING_CONST2).ToList();
		}
		else if (type == JerseyType.MOUNTAIN_RANKING_JERSEY)
		{
			return cyclistDataList.OrderByDescending(c => ((float)c.MountainPoints + POINTS_ORDERING_CONST / (c.TotalTime + 1.0f)) * POINTS_ORDERING_CONST2 ).ToList();
		}
		Helpers.AssertError(false,"Helpers::OrderForJerseyRanking (CyclistData) - wrong jersey type provided: " + type);
		return null; // This should never happen
	}  
    /// <summary>
    /// Lowest summed team time first; this overload reads the stored TotalTime, the one below the
    /// in-race TotalVirtualTime.
    /// </summary>
    public static List<TeamData> OrderForTeamRanking(List<TeamData> teamDataList)
    {
        return teamDataList.OrderBy(team => team.TotalTime() * TIME_ORDERING_CONST).ToList();
    }

    public static List<Team> OrderForTeamRanking(List<Team> teamList)
    {
        return teamList.OrderBy(team => team.TotalVirtualTime() * TIME_ORDERING_CONST).ToList();
    }   


    /// <summary>
    /// Ordering the cyclists with the same amounts of spint/mountain points.
    /// </summary>
    /// <returns>The amout of points ordering.</returns>
    /// <param name="points">Points.</param>
    /// <param name="mainTimeRankingTime">Time ranking points to avoid the same order of cyclist with the same amount of spint/mountain points.</param>
    public static float SameAmountOfPointsOrdering(int points, float mainTimeRankingTime)
    {
        // Same shape as the sprint and mountain sort keys but with a 1000/(time + 1) tiebreak; for
        // example 5 points and time 999 give (5 + 1) × 1,000,000 = 6,000,000.
        return ((float)points + 1000.0f / (mainTimeRankingTime + 1.0f)) * POINTS_ORDERING_CONST2;
    }
	
	
	//////////////////////////////////////////////////////////////////////
	// SIMULATIONS
	//////////////////////////////////////////////////////////////////////

	/// <summary>
	/// Generated time and associated cyclist data helper class.
	/// </summary>
	private class GeneratedTime
	{
		/// <summary>
		/// Generated time for one cyclist at one gate; held in a mutable object so the team time
		/// trial pass can overwrite it before sorting.
		/// </summary>
		public float TimeValue;
		
		public CyclistData CyclistData;
		
		public GeneratedTime( float _time, CyclistData _cyclistData) 
		{
			this.TimeValue = _time;
			this.CyclistData = _cyclistData;
		}
	}

    /// <summary>
    /// True only when a GameplayController instance exists and the race is multiplayer and not a
    /// time trial.
    /// </summary>
    public static bool ShouldDisplayIngameRanking()
    {
        if (GameplayController.Instance != null && !GameplayController.Instance.IsTimeTrial && GameplayController.Instance.IsMultiplayer)
        {
            return true;
        }
        return false;
    }
	
	/// <summary>
	/// Simulates the time trial stage
	/// </summary>
	/// <param name="competition"> State of the competition</param>
	/// <param name="etapeData"> Stage data</param>
	/// <param name="isTeamTimeTrial"> Team time trial.</param>
	public static void SimulateTimeTrial(CompetitionStateData competition , EtapeData etapeData, bool isTeamTimeTrial)
	{
		// Generates random times for each cyclists based on their rating
		// Updates jerseys and positions

		bool lastStage = competition.EtapesDataList.IndexOf(etapeData) == competition.EtapesDataList.Count - 1;
                
        // No need to save positions in time trial because it is the first stage
        // (after it when there is a time trial it is always the last stage)
        int generalRankingPosition = int.MaxValue;
        int sprintRankingPosition = int.MaxValue;
        int mountainRankingPosition = int.MaxValue;
        
        // Only after the first stage of a multi-stage race: the 1-based position of the
        // best-placed player-team cyclist in each standing before this stage's results are added,
        // or 0 if none is found; otherwise the int.MaxValue defaults go to the objectives.
        if (competition.EtapesDataList.Count > 1 && competition.EtapesDataList.IndexOf(etapeData) > 0)
        {
            generalRankingPosition = OrderForJerseyRanking(competition.TourCyclists, JerseyType.TIME_RANKING_JERSEY, competition.StaticData.Type).ToList().FindIndex
                (c => c.TeamData.IsPlayerTeam) + 1;
            sprintRankingPosition = OrderForJerseyRanking(competition.TourCyclists, JerseyType.SPRINT_RANKING_JERSEY, competition.StaticData.Type).ToList().FindIndex
                (c => c.TeamData.IsPlayerTeam) + 1;
            mountainRankingPosition = OrderForJerseyRanking(competition.TourCyclists, JerseyType.MOUNTAIN_RANKING_JERSEY, competition.StaticData.Type).ToList().FindIndex
                (c => c.TeamData.IsPlayerTeam) + 1;
        }

        // Highest overall value first; its first and last entries give the rating span used for
        // time generation, and the same list is reused for the jersey reset and orderings.
        List<CyclistData> cyclistDataListByOverall = competition.TourCyclists.OrderByDescending(cyclistData => cyclistData.GetOverallValue()).ToList();
        
		// Summed over every gate for player-team cyclists and handed to both objective updates.
		int playerCyclistsTotalSpintPoints = 0;
		int playerCyclistsTotalMountainPoints = 0;
		int playerWonCyclistId = -1;
		// 1-based place of the best player cyclist at the first finish-line gate; stays -1 if no
		// player cyclist reaches one.
		int timeTrialWinningGatePosition = -1;
		foreach (EtapeGateData etapeGateData in etapeData.EtapeGatesData)
		{
			// Stage values that are zero or negative fall back to 1000 and 2000.
			float genBestTimeTrialTime = etapeData.StaticData.BestTimeTrialTime > 0 ? etapeData.StaticData.BestTimeTrialTime : 1000.0f;
			float genWorstTimeTrialTime = etapeData.StaticData.WorstTimeTrialTime > 0 ? etapeData.StaticData.WorstTimeTrialTime : 2000.0f;
			
			List<GeneratedTime> genTimes = new List<GeneratedTime>();
			
			float difValue = cyclistDataListByOverall[0].GetOverallValue() - cyclistDataListByOverall[cyclistDataListByOverall.Count - 1].GetOverallValue();
			foreach (var cyclist in cyclistDataListByOverall)
			{
				// 0 for the highest-rated cyclist, 1 for the lowest. Example: best time 1000,
				// worst 2000, top rating 80, bottom rating 60; a cyclist rated 70 gets 0.5 and a
				// base time of 1500.
				float curValue = (cyclistDataListByOverall[0].GetOverallValue() - cyclist.GetOverallValue())/difValue;
				float genTime = genBestTimeTrialTime + (genWorstTimeTrialTime - genBestTimeTrialTime) * curValue;
				
				// Spread uniformly by ±30, so a base of 1500 becomes a value between 1470 and
				// 1530; each gate draws its own values.
				genTime = UnityEngine.Random.Range(genTime - 30.0f, genTime + 30.0f);
				
				
				genTimes.Add(new GeneratedTime(genTime, cyclist));
			}
			
			// Calculating average time when it's team time trial
			if (isTeamTimeTrial)
			{
				// Every team member gets the team's third-fastest time, or the fastest if the team
				// has one or two members, 0 if it has none. Example: 1500, 1490, 1510, 1520 sort
				// to 1490, 1500, 1510, 1520, so all four get 1510. Later members of an already
				// processed team recompute the same value.
				for (int i = 0; i < genTimes.Count; ++i)
				{
					TeamData teamData = genTimes[i].CyclistData.TeamData;
					List<float> genTeamMembersTimes = new List<float>();
					for (int j = 0; j < teamData.Cyclists.Count; ++j)
					{
                        GeneratedTime genTeamMemberTime = genTimes.Find((g) => { return g.CyclistData == teamData.Cyclists[j]; });
                        genTeamMembersTimes.Add(genTeamMemberTime.TimeValue);
					}
                    genTeamMembersTimes.Sort();
                    float newTimeValue = genTeamMembersTimes != null && genTeamMembersTimes.Count > 2 ? genTeamMembersTimes[2] : (genTeamMembersTimes != null && genTeamMembersTimes.Count > 0) ? genTeamMembersTimes[0] : 0.0f;
					for (int j = 0; j < teamData.Cyclists.Count; ++j)
					{
                        GeneratedTime genTeamMemberTime = genTimes.Find((g) => { return g.CyclistData == teamData.Cyclists[j]; });
						genTeamMemberTime.TimeValue = newTimeValue;
					}
				}
			}
			// Fastest first; list position now defines the gate ranking.
			genTimes = genTimes.OrderBy(gt => gt.TimeValue).ToList();
				
			// Gate results are rebuilt from scratch, so running the simulation again replaces
			// earlier entries.
			etapeGateData.CyclistsTime.Clear();
			etapeGateData.Ranking.Clear();
            foreach (var genTime in genTimes)
			{
				// Ranking stores each cyclist's index in TourCyclists, not its id.
				int cyclistId = competition.TourCyclists.IndexOf(genTime.CyclistData);
				etapeGateData.Ranking.Add(cyclistId);
				// 1-based place, read right after the Add: the first cyclist gets 1.
				int clyclistIndex = etapeGateData.Ranking.Count;
			
				// Adds place/1000 so stored times follow the finish order; place 3 with time
				// 1500.2 gives 1500.203.
				float genTimeWithCyclistsOrder = genTime.TimeValue + (float)clyclistIndex/ 1000.0f;//this returns time with 3 digits after comma (for ranking sorting)
				
                if (etapeGateData.StaticData.IsFinishLine)
				{									
					int cyclistIndexPosition = clyclistIndex - 1;
					// Arrival bonuses are looked up by the competition's type value; without an
					// entry no bonus applies.
					EtapeGateTypeStaticData bonusTime = Singleton<GameDataManager>.Instance.EtapeGateTypeStaticDataDictionary.ContainsKey(competition.StaticData.TypeRawValue) ? Singleton<GameDataManager>.Instance.EtapeGateTypeStaticDataDictionary[competition.StaticData.TypeRawValue] : null;

					// Only places within the bonus array get a bonus, and it is subtracted from
					// the stored gate time only.
					if (bonusTime != null && cyclistIndexPosition >= 0 && cyclistIndexPosition < bonusTime.BonusTimeOnArrival.Length)
                    {
					    genTimeWithCyclistsOrder -= bonusTime.BonusTimeOnArrival[cyclistIndexPosition];
						
                    }
				}				
				etapeGateData.CyclistsTime.Add(genTimeWithCyclistsOrder);
				// Sprint/Mountain Points
				int sprintPointsForGate  = StatisticsHelper.SprintPointForGate(etapeData.StaticData,etapeGateData.StaticData, clyclistIndex, competition.StaticData.TypeRawValue);
				// Points depend on the stage, the gate, the 1-based place and the competition
				// type.
				int mountainPointsForGate = StatisticsHelper.MountainPointForGate(etapeData.StaticData,etapeGateData.StaticData, clyclistIndex, competition.StaticData.TypeRawValue);
				
				
				genTime.CyclistData.SprintPoints += sprintPointsForGate;
				genTime.CyclistData.MountainPoints +=mountainPointsForGate;

				if (etapeGateData.StaticData.IsFinishLine)
				{
					// Total time takes the raw generated time, without the place offset or arrival
					// bonus, and only at finish-line gates.
					genTime.CyclistData.TotalTime += genTime.TimeValue;

				}
				
				
				if (genTime.CyclistData.TeamData.IsPlayerTeam)
				{
					playerCyclistsTotalSpintPoints +=sprintPointsForGate;
					playerCyclistsTotalMountainPoints+=mountainPointsForGate;
					
					// Times are sorted fastest-first, so the first player cyclist met at a finish
					// line is the team's best; later ones leave these values unchanged.
					if (etapeGateData.StaticData.IsFinishLine && timeTrialWinningGatePosition < 0)
					{
						timeTrialWinningGatePosition = clyclistIndex;
						playerWonCyclistId = genTime.CyclistData.StaticData.CyclistId;
					}
					if (etapeGateData.StaticData.IsFinishLine)
					{
						// Each player cyclist at a finish-line gate gets its place recorded in its
						// statistics.
						Singleton<BelviniaManager>.Instance.GetCyclistStatisticsData(genTime.CyclistData.StaticData.CyclistId).StageFinishedUpdate(clyclistIndex, false);
					}
				}
			}
		}
        // A win counts only for first place at the first finish-line gate.
        competition.PlayerWonLastStage = timeTrialWinningGatePosition == 1;
		
		// We don't want to simulate these stats for time trial stage
		competition.PlayerAlmostLostLastStage = false;
		competition.PlayerAlmostWonLastStage = false;
		competition.LastStageWasFlat = true;
		competition.ClosestEnemyTeam = "Team";

        // player's cyclists lose energy in time trial stage
        for (int i = 0; i < competition.PlayerTeam.Cyclists.Count; ++i )
        {
            // Each player cyclist loses 2000 energy, floored at 0.
            competition.PlayerTeam.Cyclists[i].Energy -= 2000.0f;
            if (competition.PlayerTeam.Cyclists[i].Energy < 0.0f)
            {
                competition.PlayerTeam.Cyclists[i].Energy = 0.0f;
            }
        }
		competition.EnergyPointsAvailable = 12;
		
		
		//JERSEY DETERMINING
		//first reset jerseys
		for (int i = 0 ; i < cyclistDataListByOverall.Count ; ++i)
		{
			// All cyclists lose every jersey before new holders are set, so no holder carries over
			// from the previous stage.
			cyclistDataListByOverall[i].JerseyType = JerseyType.TEAM_JERSEY;
			cyclistDataListByOverall[i].IsTimeRankingJerseyWearer = false;
			cyclistDataListByOverall[i].IsMountainRankingJerseyWearer = false;
			cyclistDataListByOverall[i].IsSprintRankingJerseyWearer = false;
			cyclistDataListByOverall[i].IsAdditionalRankingJerseyWearer = false;
		}
		
		//then give jerseys to the best in category
		
		// Sort cyclists in race by jerseys ranking		
		List<CyclistData> additionalRankingCyclist =OrderForJerseyRanking(cyclistDataListByOverall,JerseyType.ADDITIONAL_RANKING_JERSEY, competition.StaticData.Type);
		List<CyclistData> sprintRankingCyclist =OrderForJerseyRanking(cyclistDataListByOverall,JerseyType.SPRINT_RANKING_JERSEY, competition.StaticData.Type);
		List<CyclistData> mountainRankingCyclist =OrderForJerseyRanking(cyclistDataListByOverall,JerseyType.MOUNTAIN_RANKING_JERSEY, competition.StaticData.Type);
		List<TeamData> teamRankingList = OrderForTeamRanking(competition.TourTeams);
		
		List<CyclistData> timeRankingCyclist =OrderForJerseyRanking(cyclistDataListByOverall,JerseyType.TIME_RANKING_JERSEY, competition.StaticData.Type);
		// The additional ranking can be empty, for instance under Vuelta rules when no cyclist has
		// both sprint and mountain points, so it is checked before use.
		if (additionalRankingCyclist.Count > 0)
		{
			additionalRankingCyclist[0].IsAdditionalRankingJerseyWearer = true;
			additionalRankingCyclist[0].JerseyType = JerseyType.ADDITIONAL_RANKING_JERSEY;
		}
		// Sprint and mountain jerseys go to the leader only if that leader has points; the time
		// jersey is always given to the fastest.
		if (sprintRankingCyclist[0].SprintPoints > 0)
		{
			sprintRankingCyclist[0].IsSprintRankingJerseyWearer = true;
			sprintRankingCyclist[0].JerseyType = JerseyType.SPRINT_RANKING_JERSEY;
		}
		if (mountainRankingCyclist[0].MountainPoints > 0)
		{
			mountainRankingCyclist[0].IsMountainRankingJerseyWearer = true;
			mountainRankingCyclist[0].JerseyType = JerseyType.MOUNTAIN_RANKING_JERSEY;
		}
		timeRankingCyclist[0].IsTimeRankingJerseyWearer = true;
		timeRankingCyclist[0].JerseyType = JerseyType.TIME_RANKING_JERSEY;
        
		// Calculate cyclist position in tour ranking
		int cyclistTimeRankingPosition   = timeRankingCyclist.FindIndex(c=>c.TeamData.IsPlayerTeam) + 1;
		// Post-stage 1-based positions of the best player cyclist, 0 if no player cyclist is in a
		// list.
		int cyclistSprintRankingPosition = sprintRankingCyclist.FindIndex(c=>c.TeamData.IsPlayerTeam) + 1;
		int cyclistMountainRankingPoisition = mountainRankingCyclist.FindIndex(c=>c.TeamData.IsPlayerTeam) + 1;

		// MORALE
		for (int i = 0 ; i < competition.PlayerTeam.Cyclists.Count ; ++i)
		{
			// One cyclist can receive several morale influences from a single stage.
			CyclistData currentCycliData = competition.PlayerTeam.Cyclists[i];
			CyclistMoraleData cyclistMoraleData = Singleton<BelviniaManager>.Instance.GetCyclistMoraleData(currentCycliData.StaticData.CyclistId);
			if (currentCycliData.StaticData.Type == CyclistType.ROULEUR ||
			    currentCycliData.StaticData.Type == CyclistType.SPRINTER)
			{
				cyclistMoraleData.ApplyInfluence(MoraleInfluenceType.PROFILE_OF_STAGE_COMPATIBLE_WITH_SPECIALITY, false);
			}
			if (UnityEngine.Random.Range(.0f,1.0f) < 0.2f)
			{
				cyclistMoraleData.ApplyInfluence(MoraleInfluenceType.PERFECT_NIGHT_SLEEP, false);
			}
			if (playerWonCyclistId == currentCycliData.StaticData.CyclistId)
			{
				cyclistMoraleData.ApplyInfluence(MoraleInfluenceType.WON_PREVIOUS_STAGE_BIG_COMPETITION, false);
			}
			// Checks the leaders of the time, sprint and mountain lists; the additional ranking is
			// not part of this check.
			if (timeRankingCyclist[0].StaticData.CyclistId == currentCycliData.StaticData.CyclistId ||
			    sprintRankingCyclist[0].StaticData.CyclistId == currentCycliData.StaticData.CyclistId ||
			    mountainRankingCyclist[0].StaticData.CyclistId == currentCycliData.StaticData.CyclistId)
			{
				cyclistMoraleData.ApplyInfluence(MoraleInfluenceType.WEARING_A_JERSEY_BIG_COMPETITION, false);
			}
			// Applied to every player cyclist when a player team leads the team ranking by total
			// time.
			if (teamRankingList[0].IsPlayerTeam)
			{
				cyclistMoraleData.ApplyInfluence(MoraleInfluenceType.TEAM_ON_TOP_OF_TEAM_RANKING_BIG_COMPETITION, false);
			}

		}
		Singleton<BelviniaManager>.Instance.SendToServerDataAboutCyclistsMorale(competition.PlayerTeam.Cyclists);
		
		// Calculate points for each players cyclist
		if (lastStage)
		{
			// On the final stage each player cyclist's time, sprint and mountain places go into
			// its statistics; IndexOf + 1 gives 0 for a cyclist missing from a list.
			for (int i = 0 ; i < competition.PlayerTeam.Cyclists.Count ; ++i)
			{
				Singleton<BelviniaManager>.Instance.GetCyclistStatisticsData(competition.PlayerTeam.Cyclists[i].StaticData.CyclistId)
                    .CompetitionFinishedUpdate(competition.StaticData.CompetitionId, timeRankingCyclist.IndexOf(competition.PlayerTeam.Cyclists[i]) + 1, 
                                               sprintRankingCyclist.IndexOf(competition.PlayerTeam.Cyclists[i]) + 1, mountainRankingCyclist.IndexOf(competition.PlayerTeam.Cyclists[i]) + 1, false);
			}
		}
		Singleton<BelviniaManager>.Instance.SendToServerDataAboutCyclistsStatistics(competition.PlayerTeam.Cyclists);
				
		// update objectives
		EtapeObjectivesData currentStageObjective = competition.GetCurrentStageObjective();
		if (currentStageObjective != null)
		{
            // The stage objective sees only this stage's place and points; the tour objective
            // below also gets post-stage and pre-stage positions, plus final positions that are
            // int.MaxValue unless the current stage number equals the stage count.
            currentStageObjective.UpdateObjectives(timeTrialWinningGatePosition, playerCyclistsTotalSpintPoints, playerCyclistsTotalMountainPoints);
		}
        // Tour objectives
        competition.Objectives.UpdateObjectives(timeTrialWinningGatePosition, 
                                                playerCyclistsTotalSpintPoints, playerCyclistsTotalMountainPoints 
                                                ,cyclistTimeRankingPosition, cyclistSprintRankingPosition, cyclistMountainRankingPoisition,
                                                generalRankingPosition,sprintRankingPosition,mountainRankingPosition
												, (competition.CurrentEtapeNumber == competition.AmountOfStages) ? cyclistTimeRankingPosition : int.MaxValue, (competition.CurrentEtapeNumber == competition.AmountOfStages) ? cyclistSprintRankingPosition : int.MaxValue, (competition.CurrentEtapeNumber == competition.AmountOfStages) ? cyclistMountainRankingPoisition : int.MaxValue);
      
		//unlocking
		competition.UnlockNextEtapeIfNeeded(etapeData.StaticData.EtapeId,etapeData.StaticData.EtapeNumber);
		
		Singleton<BelviniaManager>.Instance.SendToServerDataAboutCyclistsStatistics(competition.PlayerTeam.Cyclists);
		
		// Runs after the 2000 drain above, so every cyclist, player ones included, ends with at
		// least 5000 energy.
		for (int i = 0 ; i < competition.TourCyclists.Count ; ++i)
		{
			if (competition.TourCyclists[i].Energy < 5000.0f)
			{
				competition.TourCyclists[i].Energy = 5000.0f;
			}
		}
		
		// no need to restore players as we will be deleting the player
		competition.SaveDynamicData();
	}
}
