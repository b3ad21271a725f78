using System;
using System.Collections.Generic;
using System.Linq;
using FenvaLin.Player;
using UnityEngine;

/// <summary>
/// The player's run of one competition (a tour of etapes): the teams riding it, the etape reached, energy points
/// and replacements left, the competition's and each etape's objectives, and how the last stage went.
/// Kept in the profile as the competition's LVL3 progress data.
/// </summary>
public class CompetitionStateData
{
	private const int ENERGY_POINTS_PER_STAGE = 12;

	public CompetitionStaticData StaticData;
	public List<EtapeData> EtapesDataList = new List<EtapeData>();
	public List<TeamData> TourTeams = new List<TeamData>();
	public CompetitionObjectivesData Objectives;

	public long CurrentEtapeId;
	public long SelectedEtapeId;
	public int EnergyPointsAvailable;

	public bool PlayerWonLastStage;
	public bool PlayerAlmostWonLastStage;
	public bool PlayerAlmostLostLastStage;
	public bool LastStageWasFlat;
	public string ClosestEnemyTeam;

	private List<EtapeObjectivesData> stageObjectives = new List<EtapeObjectivesData>();
	private LVL3ProgressData progressData;
	private int replacementsCounter;

	public CompetitionStateData(CompetitionStaticData _data)
	{
		StaticData = _data;
		Objectives = new CompetitionObjectivesData(this);
	}

	public bool IsInProgress { get; private set; }

	public TeamData PlayerTeam
	{
		get { return TourTeams.Find(t => t.IsPlayerTeam); }
	}

	public List<CyclistData> TourCyclists
	{
		get { return TourTeams.SelectMany(t => t.Cyclists).ToList(); }
	}

	public int AmountOfStages
	{
		get { return EtapesDataList.Count; }
	}

	public int CurrentEtapeNumber
	{
		get
		{
			EtapeData current = EtapesDataList.Find(e => e.StaticData.EtapeId == CurrentEtapeId);
			return current != null ? current.StaticData.EtapeNumber : 1;
		}
	}

	public int ReplacementsLeft
	{
		get { return Mathf.Max(0, StaticData.MaxReplacementsAllowed - replacementsCounter); }
	}

	public void Init()
	{
		EtapesDataList = StaticData.EtapeStaticDataList.OrderBy(e => e.EtapeNumber).Select(e => new EtapeData(e)).ToList();
		stageObjectives = EtapesDataList.Select(e => new EtapeObjectivesData(e)).ToList();
		if (EtapesDataList.Count > 0 && CurrentEtapeId == 0)
		{
			CurrentEtapeId = SelectedEtapeId = EtapesDataList[0].StaticData.EtapeId;
		}
	}

	public void Reset(bool save, bool fromInit, bool resetObjectives)
	{
		IsInProgress = false;
		TourTeams.Clear();
		CurrentEtapeId = SelectedEtapeId = EtapesDataList.Count > 0 ? EtapesDataList[0].StaticData.EtapeId : 0;
		EnergyPointsAvailable = 0;
		replacementsCounter = 0;
		for (int i = 0; i < stageObjectives.Count; i++)
		{
			stageObjectives[i].Reset();
		}
		if (resetObjectives)
		{
			Objectives.Reset();
		}
		if (save)
		{
			SaveDynamicData(null, false);
		}
	}

	/// <summary>
	/// Starts the competition with the player's team against the competition's teams.
	/// </summary>
	public void InitializeWithTeam(TeamData playerTeam, bool firstLaunchFromPlayerSelection = false, bool forceWithoutSponsor = false)
	{
		Reset(false, false, false);

		for (int i = 0; i < StaticData.ParticipatingTeamsIdList.Count; i++)
		{
			int teamId = StaticData.ParticipatingTeamsIdList[i];
			TeamStaticData teamStaticData = GameDataManager.Instance.TeamsStaticDataList.Find(t => t.TeamId == teamId);
			if (teamStaticData != null)
			{
				float strength = StaticData.ParticipatingTeamsOverridenStrengthsList != null && StaticData.ParticipatingTeamsOverridenStrengthsList.Count > i
					? StaticData.ParticipatingTeamsOverridenStrengthsList[i] : -1f;
				TourTeams.Add(new TeamData(teamStaticData, false, false, null, -1, strength));
			}
		}
		TourTeams.Add(playerTeam);

		IsInProgress = true;
		EnergyPointsAvailable = ENERGY_POINTS_PER_STAGE;
		SaveDynamicData(null, true);
	}

	public EtapeData GetSelectedEtapeData()
	{
		EtapeData selected = EtapesDataList.Find(e => e.StaticData.EtapeId == SelectedEtapeId);
		return selected ?? EtapesDataList.Find(e => e.StaticData.EtapeId == CurrentEtapeId);
	}

	public EtapeObjectivesData GetCurrentStageObjective()
	{
		int index = EtapesDataList.FindIndex(e => e.StaticData.EtapeId == CurrentEtapeId);
		return index >= 0 && index < stageObjectives.Count ? stageObjectives[index] : null;
	}

	/// <summary>
	/// The etape played last: the one the player selected (it is behind the current one once won).
	/// </summary>
	public EtapeData GetLastPlayedStageData()
	{
		return GetSelectedEtapeData();
	}

	public EtapeObjectivesData GetLastPlayedStageObjective()
	{
		int index = EtapesDataList.IndexOf(GetLastPlayedStageData());
		return index >= 0 && index < stageObjectives.Count ? stageObjectives[index] : null;
	}

	public void ReplaceCyclist(int cyclistIndex, CyclistData cyclistData)
	{
		TeamData playerTeam = PlayerTeam;
		if (playerTeam != null && cyclistIndex >= 0 && cyclistIndex < playerTeam.Cyclists.Count)
		{
			playerTeam.Cyclists[cyclistIndex] = cyclistData;
			replacementsCounter++;
			SaveDynamicData(null, false);
		}
	}

	/// <summary>
	/// After a stage: the next etape becomes the current one when the stage played was the current one.
	/// </summary>
	public void UnlockNextEtapeIfNeeded(long playedEtapeId, int playedEtapeNumber)
	{
		if (playedEtapeId != CurrentEtapeId)
		{
			return;
		}
		EtapeData next = EtapesDataList.Find(e => e.StaticData.EtapeNumber == playedEtapeNumber + 1);
		if (next != null)
		{
			CurrentEtapeId = next.StaticData.EtapeId;
		}
	}

	public void SetAsNotStarted()
	{
		Reset(true, false, false);
	}

	public void LoadDynamicData(Action callback)
	{
		PlayerProfile.Instance.PlayerProgress.GetLVL3ProgressData(StaticData.CompetitionId, (LVL3ProgressData data) =>
		{
			progressData = data;
			IsInProgress = data.Started;
			if (data.CurrentEtapeId != 0)
			{
				CurrentEtapeId = SelectedEtapeId = data.CurrentEtapeId;
			}
			EnergyPointsAvailable = data.EnergyPointsAvailable;
			replacementsCounter = data.ReplacementsCounter;

			TourTeams.Clear();
			for (int i = 0; i < data.TourTeamsJson.Count; i++)
			{
				// five riders made first, as for the rivals' teams: the saved ones take their places with their skills
				TeamData team = new TeamData(null, false, false, new int[] { 1, 1, 1, 1, 1 });
				team.LoadFromJson(data.TourTeamsJson[i], -1);
				TourTeams.Add(team);
			}

			data.ObjectivesData.CompetitionReference = this;
			Objectives = data.ObjectivesData;
			for (int i = 0; i < stageObjectives.Count && i < data.StageObjectivesData.Count; i++)
			{
				stageObjectives[i] = data.StageObjectivesData[i];
			}

			if (callback != null)
			{
				callback();
			}
		});
	}

	/// <summary>
	/// Writes the run into its progress data; with updateProfile it is saved now, else with the profile's next autosave.
	/// </summary>
	public void SaveDynamicData(Action callback = null, bool updateProfile = false)
	{
		if (progressData == null)
		{
			progressData = new LVL3ProgressData(StaticData.CompetitionId);
		}

		progressData.Started = IsInProgress;
		progressData.CurrentEtapeId = CurrentEtapeId;
		progressData.EnergyPointsAvailable = EnergyPointsAvailable;
		progressData.ReplacementsCounter = replacementsCounter;
		progressData.TourTeamsJson = TourTeams.Select(t => t.SaveToJson(true)).ToList();
		progressData.TourTeamsJsonObjects = TourTeams.Select(t => (object)t.SaveToJsonObject(true)).ToList();
		progressData.ObjectivesData = Objectives;
		progressData.StageObjectivesData = stageObjectives;
		progressData.ShouldBeSaved = true;

		if (updateProfile)
		{
			PlayerProfile.Instance.PlayerProgress.SaveLVL3ProgressData(progressData, callback);
		}
		else if (callback != null)
		{
			callback();
		}
	}

	public void SaveProgressIfNeeded()
	{
		if (progressData != null && (progressData.ShouldBeSaved || Objectives.ShouldBeSaved))
		{
			Objectives.ShouldBeSaved = false;
			PlayerProfile.Instance.PlayerProgress.SaveLVL3ProgressData(progressData);
		}
	}

	public void SetAsSaved()
	{
		if (progressData != null)
		{
			progressData.ShouldBeSaved = false;
		}
		Objectives.ShouldBeSaved = false;
	}

	/// <summary>
	/// Leaves the selected competition: it is set back as not started and the season goes on with the next one.
	/// </summary>
	public static void SkipToNextCompetition(int uiLevel)
	{
		CareerStateData career = GameDataManager.Instance.CareerStateData;
		CompetitionStateData current = career.GetSelectedCompetition();
		current.SetAsNotStarted();

		CompetitionStateData next = career.FindNextCompetition(current.StaticData.CompetitionId);
		if (next != null)
		{
			PlayerProfile.Instance.SetSeasonCurrentCompetitionId(next.StaticData.CompetitionId);
			career.SetSelectedCompetition(next.StaticData.CompetitionId);
		}
		ScreenManager.Instance.GoToUILevel(uiLevel, 1, null);
	}
}
