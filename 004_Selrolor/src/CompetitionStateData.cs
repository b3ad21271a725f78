using System;
using System.Collections.Generic;
using System.Linq;
using FenvaLin.Player;

/// <summary>
/// One competition of the career as the player rides it: its stages, the teams and riders on tour, the stage reached,
/// the energy points and replacements left, the objectives. Its dynamic part is the competition's LVL3 progress
/// (PlayerProgress), loaded when the competition is opened and saved after its stages.
/// </summary>
public class CompetitionStateData
{
    public CompetitionStaticData StaticData;
    public List<EtapeData> EtapesDataList = new List<EtapeData>();
    public List<TeamData> TourTeams = new List<TeamData>();
    public List<CyclistData> TourCyclists = new List<CyclistData>();

    /// <summary>The stage about to be played (the current one, or an earlier one replayed)</summary>
    public long SelectedEtapeId;

    // How the last stage went, for the career tweets and the promotions
    public bool PlayerWonLastStage;
    public bool PlayerAlmostWonLastStage;
    public bool PlayerAlmostLostLastStage;
    public bool LastStageWasFlat;
    public string ClosestEnemyTeam;

    private LVL3ProgressData progressData;
    private bool shouldBeSaved;

    public CompetitionStateData(CompetitionStaticData staticData)
    {
        StaticData = staticData;
    }

    public CompetitionObjectivesData Objectives
    {
        get { return progressData != null ? progressData.ObjectivesData : null; }
    }

    public bool IsInProgress
    {
        get { return progressData != null && progressData.Started; }
    }

    public long CurrentEtapeId
    {
        get { return progressData != null && progressData.CurrentEtapeId != 0 ? progressData.CurrentEtapeId : StaticData.EtapeStaticDataList[0].EtapeId; }
    }

    public int CurrentEtapeNumber
    {
        get { return StaticData.EtapeStaticDataList.FindIndex(e => e.EtapeId == CurrentEtapeId) + 1; }
    }

    public int AmountOfStages
    {
        get { return StaticData.EtapeStaticDataList.Count; }
    }

    public int EnergyPointsAvailable
    {
        get { return progressData != null ? progressData.EnergyPointsAvailable : 0; }
        set
        {
            progressData.EnergyPointsAvailable = value;
            shouldBeSaved = true;
        }
    }

    public int ReplacementsLeft
    {
        get { return StaticData.MaxReplacementsAllowed - (progressData != null ? progressData.ReplacementsCounter : 0); }
    }

    public TeamData PlayerTeam
    {
        get { return TourTeams.Find(t => t.IsPlayerTeam); }
    }

    /// <summary>
    /// Builds the stages; their gates are loaded by then (CareerStateData.InitInside).
    /// </summary>
    public void Init()
    {
        EtapesDataList = StaticData.EtapeStaticDataList.Select(e => new EtapeData(e)).ToList();
        SelectedEtapeId = CurrentEtapeId;
    }

    /// <summary>
    /// Drops the tour (teams, stage results, how the last stage went) and the loaded progress, which the next
    /// LoadDynamicData reads again; save keeps the competition as not started.
    /// </summary>
    public void Reset(bool save, bool fromInit, bool resetEtapes)
    {
        if (save && progressData != null)
        {
            SetAsNotStarted();
            SaveDynamicData();
        }

        if (resetEtapes)
        {
            EtapesDataList.ForEach(e => e.Reset());
        }

        progressData = null;
        SetTourTeams(new List<TeamData>());
        PlayerWonLastStage = PlayerAlmostWonLastStage = PlayerAlmostLostLastStage = LastStageWasFlat = false;
        ClosestEnemyTeam = null;
        shouldBeSaved = false;
        if (!fromInit && EtapesDataList.Count > 0)
        {
            SelectedEtapeId = CurrentEtapeId;
        }
    }

    public void LoadDynamicData(Action callback)
    {
        PlayerProfile.Instance.PlayerProgress.GetLVL3ProgressData(StaticData.CompetitionId, data =>
        {
            progressData = data;
            var teams = new List<TeamData>();
            foreach (string teamJson in data.TourTeamsJson)
            {
                var team = new TeamData();
                team.LoadFromJson(teamJson);
                teams.Add(team);
            }
            SetTourTeams(teams);
            SelectedEtapeId = CurrentEtapeId;

            if (callback != null)
            {
                callback();
            }
        });
    }

    /// <summary>
    /// Starts the competition with the player's team and the competition's teams; on the first launch from the
    /// team selection (the tutorial race) nothing is saved.
    /// </summary>
    public void InitializeWithTeam(TeamData playerTeam, bool firstLaunchFromPlayerSelection = false)
    {
        var teams = new List<TeamData> { playerTeam };
        for (int i = 0; i < StaticData.ParticipatingTeamsIdList.Count; i++)
        {
            TeamStaticData teamStaticData = GameDataManager.Instance.TeamsStaticDataList.Find(t => t.TeamId == StaticData.ParticipatingTeamsIdList[i]);
            float strength = i < StaticData.ParticipatingTeamsOverridenStrengthsList.Count ? StaticData.ParticipatingTeamsOverridenStrengthsList[i] : -1f;
            teams.Add(new TeamData(teamStaticData, false, false, null, -1, strength));
        }
        SetTourTeams(teams);

        if (progressData == null)
        {
            progressData = new LVL3ProgressData(StaticData.CompetitionId);
        }
        progressData.Started = true;
        progressData.CurrentEtapeId = StaticData.EtapeStaticDataList[0].EtapeId;
        progressData.EnergyPointsAvailable = 0;
        progressData.ReplacementsCounter = 0;
        progressData.ClearReplacedCyclistsIds();
        EtapesDataList.ForEach(e => e.Reset());
        SelectedEtapeId = CurrentEtapeId;

        SaveDynamicData(null, !firstLaunchFromPlayerSelection);
    }

    /// <summary>
    /// A rest day replacement: the player's rider at index goes, cyclist rides the rest of the tour.
    /// </summary>
    public void ReplaceCyclist(int index, CyclistData cyclist)
    {
        CyclistData replaced = PlayerTeam.Cyclists[index];
        PlayerTeam.Cyclists[index] = cyclist;
        progressData.ReplacementsCounter++;
        progressData.AddReplacedCyclistId(replaced.StaticData.CyclistId);
        SetTourTeams(TourTeams);
        SaveDynamicData();
    }

    /// <summary>
    /// After a stage: when it was the current one, the next stage becomes current; after the last one the
    /// competition is over.
    /// </summary>
    public void UnlockNextEtapeIfNeeded(long etapeId, int etapeNumber)
    {
        if (progressData == null || etapeId != CurrentEtapeId)
        {
            return;
        }

        EtapeStaticData next = StaticData.EtapeStaticDataList.Find(e => e.EtapeNumber == etapeNumber + 1);
        if (next != null)
        {
            progressData.CurrentEtapeId = next.EtapeId;
        }
        else
        {
            progressData.Started = false;
            progressData.ShouldBeSaved = true;
        }
    }

    public EtapeData GetSelectedEtapeData()
    {
        return EtapesDataList.Find(e => e.StaticData.EtapeId == SelectedEtapeId);
    }

    public EtapeObjectivesData GetCurrentStageObjective()
    {
        return progressData.StageObjectivesData[CurrentEtapeNumber - 1];
    }

    /// <summary>
    /// The stage before the current one; the last stage once the competition is over.
    /// </summary>
    public EtapeData GetLastPlayedStageData()
    {
        return EtapesDataList[LastPlayedStageIndex()];
    }

    public EtapeObjectivesData GetLastPlayedStageObjective()
    {
        return progressData.StageObjectivesData[LastPlayedStageIndex()];
    }

    private int LastPlayedStageIndex()
    {
        return IsInProgress ? Math.Max(CurrentEtapeNumber - 2, 0) : AmountOfStages - 1;
    }

    public void SetAsNotStarted()
    {
        progressData.Started = false;
        progressData.CurrentEtapeId = StaticData.EtapeStaticDataList[0].EtapeId;
        progressData.ReplacementsCounter = 0;
        progressData.ClearReplacedCyclistsIds();
        SetTourTeams(new List<TeamData>());
    }

    public void SetAsSaved()
    {
        shouldBeSaved = false;
        if (progressData != null)
        {
            progressData.ShouldBeSaved = false;
        }
    }

    public void SaveProgressIfNeeded()
    {
        if (progressData != null && (shouldBeSaved || progressData.ShouldBeSaved))
        {
            SaveDynamicData();
        }
    }

    /// <summary>
    /// Keeps the tour in the competition's progress and saves it now, or with the next auto save.
    /// </summary>
    public void SaveDynamicData(Action callback = null, bool saveNow = true)
    {
        progressData.TourTeamsJson = TourTeams.Select(t => t.SaveToJson()).ToList();
        progressData.TourTeamsJsonObjects = TourTeams.Select(t => (object)t.SaveToJsonObject()).ToList();

        if (saveNow)
        {
            shouldBeSaved = false;
            PlayerProfile.Instance.PlayerProgress.SaveLVL3ProgressData(progressData, callback);
        }
        else
        {
            shouldBeSaved = true;
            if (callback != null)
            {
                callback();
            }
        }
    }

    /// <summary>
    /// Leaves the selected competition: the career goes on with the next one, shown from the given UI level.
    /// </summary>
    public static void SkipToNextCompetition(int uiLevel)
    {
        CareerStateData career = GameDataManager.Instance.CareerStateData;
        CompetitionStateData current = career.GetSelectedCompetition();
        CompetitionStateData next = career.FindNextCompetition(current.StaticData.CompetitionId);

        if (current.progressData != null)
        {
            current.SetAsNotStarted();
            current.SaveDynamicData();
        }

        if (next.StaticData.Order <= current.StaticData.Order)
        {
            PlayerProfile.Instance.SetSeasonNumber(PlayerProfile.Instance.GetSeasonNumber() + 1);
        }
        PlayerProfile.Instance.SetSeasonCurrentCompetitionId(next.StaticData.CompetitionId);
        career.SetSelectedCompetition(next.StaticData.CompetitionId);

        ScreenManager.Instance.FocusOnCurrentCareerStep = true;
        ScreenManager.Instance.GoToUILevel(uiLevel, 1, null);
    }

    private void SetTourTeams(List<TeamData> teams)
    {
        TourTeams = teams;
        TourCyclists = teams.SelectMany(t => t.Cyclists).ToList();
    }
}
