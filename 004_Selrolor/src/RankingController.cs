/*
 * Builds and refreshes a ranking screen that lists riders or teams for the time, mountain, sprint,
 * additional and team classifications. Build runs once: it sets the title, loads the filter icons
 * and wires the filter and team-only buttons. Each filter choice records the ranking type, hides
 * existing rows, shows the loader and schedules Reload 0.1 s later. Reload takes rider and team
 * data either from the live gameplay objects or from the selected competition's stored lists, then
 * picks the matching Load method and header text and turns the loader off. Each Load method hands
 * its rows to FillRowWithData, which reuses pooled row objects by display index and creates new
 * ones when the pool is short.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class RankingController : MonoBehaviour
{

    public TextMeshProUGUI LabelTitle;
    public GameObject DetailPrefab;
    public RectTransform DetailList;

    /// <summary>
    /// Filter tabs in the order time, mountain, sprint, additional, team. A tab's list index is the
    /// value applyFilter maps to a ranking type, and Build loads icons for the first four.
    /// </summary>
    public List<TeamButtonsTabs> FiltersButtonList;
    /// <summary>
    /// Pool of row objects whose list position is the display index; rows past the current
    /// ranking's length are kept but deactivated.
    /// </summary>
    List<RankingDetailContainer> rankingList;
    /// <summary>
    /// Set at the end of Reload. Build returns early once it is true, and FillRowWithData always
    /// instantiates fresh rows while it is false.
    /// </summary>
    public bool built;
    public TwoStatesButton TeamButton;
    public TextMeshProUGUI TimePointsLabel;
    /// <summary>
    /// Ranking shown or about to be shown; preload and the team toggle reload from it.
    /// </summary>
    JerseyType currentRankingType;
    /// <summary>
    /// True shows every rider or team, false keeps only rows of the player's team; toggled by
    /// TeamButton.
    /// </summary>
    bool shouldDisplayEverything = true;
    bool flagsLoaded;
    public GameObject LoaderLoop;
    /// <summary>
    /// Only affects the time ranking, where this view shows the finished stage's gate order instead
    /// of overall standings.
    /// </summary>
    bool showingGameplayRankings;

    /// <summary>
    /// Sets up the screen once. The flag is stored first so that the Reload scheduled by
    /// applyFilter sees it.
    /// </summary>
    internal void Build(bool showGameplayRankings = false)
    {
        if(built) { return; }

        showingGameplayRankings = showGameplayRankings;

      

        // Starts from the career's selected competition and is replaced by the multiplayer mode's
        // type below; it chooses the icon atlas.
        CompetitionStateData competition = GameDataManager.Instance.CareerStateData.GetSelectedCompetition();
        CompetitionType competitionType = competition.StaticData.Type;
        if (GameplayController.Instance != null && GameplayController.Instance.IsMultiplayer)
        {
            string name = string.Empty;

            // The event name is the starting title, overwritten by the daily challenge, pack event
            // or head-to-head title if one of those modes is active; if none applies it stays
            // empty.
            if (GameDataManager.Instance.MultiplayerStateData.SelectedMultiEventData != null)
            {
                name = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString(GameDataManager.Instance.MultiplayerStateData.SelectedMultiEventData.StaticData.EventName);
            }


            if (GameDataManager.Instance.MultiplayerStateData.IsPlayingDailyChallengeMode)
            {
                name = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString(GameDataManager.Instance.MultiplayerStateData.CurrentDailyChallengeData.StaticData.ChallengeName);
            }
            else if (GameDataManager.Instance.MultiplayerStateData.IsPlayingPackEvent)
            {
                name = GameDataManager.Instance.MultiplayerStateData.CurrentPackEventData.StaticData.EventNameLocalized;
            }
            else if (GameDataManager.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode)
            {
                name = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_HEAD_TO_HEAD");
            }

            LabelTitle.text = name;
            competitionType = GameDataManager.Instance.MultiplayerStateData.GetCurrentMultiplayerModeCompetitionType();

        }
        else if (LabelTitle != null)
        {
            LabelTitle.text = competition.StaticData.Name;
        }
     

        rankingList = new List<RankingDetailContainer>();



        // Icons load only when the first tab has an icon image, and then four tabs are required
        // because indexes 0 to 3 are used directly.
        if (FiltersButtonList[0].icoWhite != null)
        {
            // La Vuelta rules use their own atlas; every other competition type uses the other
            // one.
            string atlas = competitionType == CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION ? "rankings-buttons-lv" : "rankings-buttons-fenvalin";
            FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(FiltersButtonList[0].icoWhite, atlas, "time");
            FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(FiltersButtonList[1].icoWhite, atlas, "mountain");
            FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(FiltersButtonList[2].icoWhite, atlas, "sprint");
            FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(FiltersButtonList[3].icoWhite, atlas, "additional");
        }


        for (int i = 0; i < FiltersButtonList.Count; i++)
        {
            // The lambda captures the for-loop variable itself, which is shared across iterations,
            // so without this copy every tab would call applyFilter with the final count.
            int catched = i;
            FiltersButtonList[i].Disable();
            FiltersButtonList[i].button.onClick.AddListener(delegate ()
            {
                Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
                applyFilter(catched);
            });

        }
        // Time ranking is the default tab; this call is what schedules the first Reload.
        applyFilter(0);
        // The first tap switches to player-team-only rows and lights the button, the next tap
        // restores the full list; each tap reloads the current ranking.
        TeamButton.button.onClick.AddListener(delegate ()
        {
            Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
            shouldDisplayEverything = !shouldDisplayEverything;

            if (!shouldDisplayEverything)
            {
                TeamButton.Enable();
            }
            else
            {
                TeamButton.Disable();
            }

            Reload(currentRankingType);

        });

    }

    /// <summary>
    /// Maps a tab index to a ranking type: 0 time, 1 mountain, 2 sprint, 3 additional, 4 team,
    /// anything else time. It highlights only that tab and hides current rows behind the loader
    /// until preload runs.
    /// </summary>
    private void applyFilter(int catched)
    {
        for (int i = 0; i < FiltersButtonList.Count; i++)
        {
            FiltersButtonList[i].Disable();
        }


        JerseyType rankingType = JerseyType.TIME_RANKING_JERSEY;
        switch (catched)
        {
            case 0: rankingType = JerseyType.TIME_RANKING_JERSEY; break;
            case 1: rankingType = JerseyType.MOUNTAIN_RANKING_JERSEY; break;
            case 2: rankingType = JerseyType.SPRINT_RANKING_JERSEY; break;
            case 3: rankingType = JerseyType.ADDITIONAL_RANKING_JERSEY; break;
            case 4: rankingType = JerseyType.TEAM_JERSEY; break;
            default: rankingType = JerseyType.TIME_RANKING_JERSEY; break;

        }
        currentRankingType = rankingType;
        // Invoke calls preload by name after 0.1 s. The lines below run first, so the tab, loader
        // and hidden rows are already set before the rebuild.
        Invoke("preload", 0.1f);

        FiltersButtonList[catched].Enable();

        LoaderLoop.SetActive(true);
        for (int i = 0; i < rankingList.Count; i++)
        {
            rankingList[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Parameterless target for Invoke, which can only call methods without arguments.
    /// </summary>
    private void preload()
    {
        Reload(currentRankingType);
    }

    /// <summary>
    /// Rebuilds the rows for one ranking type. Every pooled row is hidden first, so rows the Load
    /// call does not refill stay hidden. Afterwards it sets the header, stores the type, marks the
    /// screen built and hides the loader.
    /// </summary>
    public void Reload(JerseyType rankingType)
    {
        CompetitionStateData competition = GameDataManager.Instance.CareerStateData.GetSelectedCompetition();
        List<CyclistData> cyclistData = new List<CyclistData>();
        List<TeamData> teamData = new List<TeamData>();
        CompetitionType competitionType = CompetitionType.TOUR_DE_FRANCE_RULES_COMPETITION;

        // Multiplayer copies data from the live gameplay riders and teams; otherwise the
        // competition's own stored lists are assigned directly.
        if (GameplayController.Instance != null && GameplayController.Instance.IsMultiplayer)
        {
            for (int i = 0; i < GameplayController.Instance.Cyclists.Count; i++)
            {
                cyclistData.Add(GameplayController.Instance.Cyclists[i].Data);

            }
            for (int i = 0; i < GameplayController.Instance.Teams.Count; i++)
            {
                teamData.Add(GameplayController.Instance.Teams[i].Data);
            }


            competitionType = GameDataManager.Instance.MultiplayerStateData.GetCurrentMultiplayerModeCompetitionType();
        }
        else
        {
            cyclistData = competition.TourCyclists;
            teamData = competition.TourTeams;
            competitionType = competition.StaticData.Type;
        }

        for (int a = 0; a < rankingList.Count; a++)
        {
            rankingList[a].gameObject.SetActive(false);
        }


        string pointsTitle = string.Empty;
        // Stage view of the time ranking. Once the race is finished it lists the last gate's
        // arrival order; before that only the header changes to distance and all rows stay hidden.
        if (rankingType == JerseyType.TIME_RANKING_JERSEY && showingGameplayRankings && GameplayController.Instance != null)
        {
          

            pointsTitle = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString(GameplayController.Instance.Finished ? "ID_RANKINGS_TIME" : "ID_RANKINGS_DISTANCE");
            if (GameplayController.Instance.Finished)
            {
                LoadStageRanking(GameplayController.Instance.Map.LastGateData, shouldDisplayEverything);

            }
        }
        else if (rankingType == JerseyType.TIME_RANKING_JERSEY)
        {
            
            // Header reads estimated time while a race is running, and final time otherwise,
            // including when no gameplay exists.
            pointsTitle = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString(GameplayController.Instance != null && !GameplayController.Instance.Finished ? "ID_RANKINGS_ESTIM_TIME" : "ID_RANKINGS_TIME");

            // In-race rankings use live Cyclist objects gathered with the statistics helper's time
            // ranking; otherwise the stored CyclistData totals are used. Both go through the same
            // ordering helper.
            if (RankingsHelpers.ShouldDisplayIngameRanking())
            {
                List<Cyclist> allCyclists = Helpers.GetAllCyclists(GameplayController.Instance.ShouldOptimizePerformance, Singleton<StatisticsHelper>.Instance.TimeRanking, GameplayController.Instance.Teams);
                LoadTimeRanking(RankingsHelpers.OrderForJerseyRanking(allCyclists, rankingType, competitionType), shouldDisplayEverything);
            }
            else
            {
                LoadTimeRanking(RankingsHelpers.OrderForJerseyRanking(cyclistData, rankingType, competitionType), shouldDisplayEverything);
            }
        }
        else if (rankingType == JerseyType.SPRINT_RANKING_JERSEY)
        {

            // Sprint and mountain follow the same live-or-stored split with point totals, so their
            // rows are formatted as points.
            pointsTitle = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_RANKINGS_POINTS");
            if (RankingsHelpers.ShouldDisplayIngameRanking())
            {
                List<Cyclist> allCyclists = Helpers.GetAllCyclists(GameplayController.Instance.ShouldOptimizePerformance, Singleton<StatisticsHelper>.Instance.SprintRanking, GameplayController.Instance.Teams);
                LoadSprintRanking(RankingsHelpers.OrderForJerseyRanking(allCyclists, rankingType, competitionType), shouldDisplayEverything);
            }
            else
            {
                LoadSprintRanking(RankingsHelpers.OrderForJerseyRanking(cyclistData, rankingType, competitionType), shouldDisplayEverything);
            }
        }
        else if (rankingType == JerseyType.MOUNTAIN_RANKING_JERSEY)
        {

            pointsTitle = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_RANKINGS_POINTS");
            if (RankingsHelpers.ShouldDisplayIngameRanking())
            {
                List<Cyclist> allCyclists = Helpers.GetAllCyclists(GameplayController.Instance.ShouldOptimizePerformance, Singleton<StatisticsHelper>.Instance.MountainRanking, GameplayController.Instance.Teams);
                LoadMountainRanking(RankingsHelpers.OrderForJerseyRanking(allCyclists, rankingType, competitionType), shouldDisplayEverything);
            }
            else
            {
                LoadMountainRanking(RankingsHelpers.OrderForJerseyRanking(cyclistData, rankingType, competitionType), shouldDisplayEverything);
            }
        }
        else if (rankingType == JerseyType.ADDITIONAL_RANKING_JERSEY)
        {
            // With La Vuelta rules the additional ranking shows combined-ranking points fed from
            // the time-ranking statistics. Any other type shows a time, with the same estimated or
            // final header choice as the time ranking.
            pointsTitle = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString(competitionType == CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION ? "ID_RANKINGS_POINTS" : GameplayController.Instance != null && !GameplayController.Instance.Finished ? "ID_RANKINGS_ESTIM_TIME" : "ID_RANKINGS_TIME");

            if (RankingsHelpers.ShouldDisplayIngameRanking())
            {
                List<Cyclist> allCyclists = Helpers.GetAllCyclists(GameplayController.Instance.ShouldOptimizePerformance, competitionType == CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION ? Singleton<StatisticsHelper>.Instance.TimeRanking : Singleton<StatisticsHelper>.Instance.AdditionalRanking, GameplayController.Instance.Teams);
                LoadAdditionalRanking(RankingsHelpers.OrderForJerseyRanking(allCyclists, rankingType, competitionType), shouldDisplayEverything, competitionType == CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION);
            }
            else
            {
                LoadAdditionalRanking(RankingsHelpers.OrderForJerseyRanking(cyclistData, rankingType, competitionType), shouldDisplayEverything, competitionType == CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION);
            }
        }
        else if (rankingType == JerseyType.TEAM_JERSEY)
        {
            // Header is always time; live Team objects are used in multiplayer and stored TeamData
            // otherwise.
            pointsTitle = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_RANKINGS_TIME");

            if (GameplayController.Instance != null && GameplayController.Instance.IsMultiplayer)
            {
                LoadTeamRanking(RankingsHelpers.OrderForTeamRanking(GameplayController.Instance.Teams), shouldDisplayEverything);
            }
            else
            {
                LoadTeamRanking(RankingsHelpers.OrderForTeamRanking(teamData), shouldDisplayEverything);
            }
        }

        TimePointsLabel.text = pointsTitle;


        // Stored again because the public Reload can be called directly with a type other than the
        // selected tab.
        currentRankingType = rankingType;
        built = true;

        LoaderLoop.SetActive(false);
    }

    /// <summary>
    /// Lists riders in the gate's stored arrival order, each gap measured from the first entry's
    /// time. With performance optimisation on and fewer gate entries than riders, it first writes
    /// estimated times for each non-player team's two inactive riders into the gate itself.
    /// </summary>
    public void LoadStageRanking(EtapeGateData gate, bool displayAll)
    {
        int index = 0;
        // Read before any estimated riders are inserted; every row's gap, inserted ones included,
        // is measured from it.
        float lastTime = gate.CyclistsTime[0];

        CompetitionStateData competition = GameDataManager.Instance.CareerStateData.GetSelectedCompetition();
        List<CyclistData> cyclistData = new List<CyclistData>();
        List<TeamData> teamData = new List<TeamData>();
        CompetitionType competitionType = CompetitionType.TOUR_DE_FRANCE_RULES_COMPETITION;

        if (GameplayController.Instance != null && GameplayController.Instance.IsMultiplayer)
        {
            for (int i = 0; i < GameplayController.Instance.Cyclists.Count; i++)
            {
                cyclistData.Add(GameplayController.Instance.Cyclists[i].Data);

            }
            for (int i = 0; i < GameplayController.Instance.Teams.Count; i++)
            {
                teamData.Add(GameplayController.Instance.Teams[i].Data);
            }

            competitionType = GameDataManager.Instance.MultiplayerStateData.GetCurrentMultiplayerModeCompetitionType();
        }
        else
        {
            cyclistData = competition.TourCyclists;
            teamData = competition.TourTeams;
            competitionType = competition.StaticData.Type;
        }

        //we have to analyze every gate and check which teams are missing
        if(GameplayController.Instance!=null && GameplayController.Instance.ShouldOptimizePerformance && gate.Ranking.Count < cyclistData.Count)
        {
            List<Team> teams = GameplayController.Instance.Teams;
            foreach(Team team in teams)
            {
                if (!team.Data.IsPlayerTeam)
                {
                   
                    // Expects all three of the team's active riders in the gate; positions come
                    // back in arrival order, so index 2 is the last of them.
                    List<int> cyclistsIndexes = FindCyclistsIndexInsideGate(team, gate);
                    // Each estimate extends the last rider's time by that rider's distance behind
                    // a teammate. Example: team times 100, 110 and 130 s give 130 + 30 = 160 s for
                    // the first inactive rider and 130 + 20 = 150 s for the second.
                    float timeForFirstInactiveCyclist = gate.CyclistsTime[cyclistsIndexes[2]] + (gate.CyclistsTime[cyclistsIndexes[2]] - gate.CyclistsTime[cyclistsIndexes[0]]);
                    float timeForSecondInactiveCyclist = gate.CyclistsTime[cyclistsIndexes[2]] + (gate.CyclistsTime[cyclistsIndexes[2]] - gate.CyclistsTime[cyclistsIndexes[1]]);
                   

                    AddFakeRiderInsideGate(team.InactiveCyclists[0].AssignedId, timeForFirstInactiveCyclist, gate);
                    AddFakeRiderInsideGate(team.InactiveCyclists[1].AssignedId, timeForSecondInactiveCyclist, gate);
                }
            }
        }


        // Rank is the gate position, so filtering to the player's team keeps true positions while
        // index packs the displayed rows from zero.
        if(GameplayController.Instance != null)
        {
        for (int i = 0; i < gate.Ranking.Count; i++)
        {

            CyclistData currentCyclist = GameplayController.Instance.GetCyclistById(gate.Ranking[i]).Data;

            if (currentCyclist.TeamData.IsPlayerTeam || displayAll)
            {
                int rank = 1 + i;
                float totalTime = gate.CyclistsTime[i];
                float gap = totalTime - lastTime;

                FillRowWithData(index, rank, currentCyclist.StaticData.Name, currentCyclist.TeamData, currentCyclist.StaticData.Nationality, totalTime, gap, displayAll);
                index++;
            }
        }
        }
    }

    /// <summary>
    /// Scans the gate's arrival order for the team's first three riders and returns their positions
    /// in ascending order, stopping at the third match. It returns fewer than three entries if some
    /// riders are absent.
    /// </summary>
    List<int> FindCyclistsIndexInsideGate(Team team, EtapeGateData gate)
    {
        List<int> cyclistsIndex = new List<int>();
        for(int j = 0; j<gate.Ranking.Count; j++)
        {
            if(gate.Ranking[j] == team.Cyclists[0].AssignedId || gate.Ranking[j] == team.Cyclists[1].AssignedId || gate.Ranking[j] == team.Cyclists[2].AssignedId)
            {
                cyclistsIndex.Add(j);
                if (cyclistsIndex.Count == 3)
                {
                    return cyclistsIndex;
                }
            }
        }
        return cyclistsIndex;
    }

    /// <summary>
    /// Inserts the rider and time at the same position in both gate lists, just before the first
    /// strictly later time. A rider with an equal time goes after the existing ones, and a time
    /// later than all is appended. Both lists stay aligned, and stay ascending if they already
    /// were.
    /// </summary>
    void AddFakeRiderInsideGate(int assignedId, float time, EtapeGateData gate)
    {
        for(int j = 0; j<gate.CyclistsTime.Count; j++)
        {
            float timeAtJ = gate.CyclistsTime[j];
            if (timeAtJ > time)
            {
                gate.Ranking.Insert(j, assignedId);
                gate.CyclistsTime.Insert(j, time);
                return;
            }
        }
        gate.Ranking.Add(assignedId);
        gate.CyclistsTime.Add(time);
    }

    /// <summary>
    /// Keeps the array's order: rank is 1 + position and gap is each virtual total minus the first
    /// rider's. Example: leader 3600 s and a rider at 3725 s give a gap of 125 s, shown as
    /// +02'05''. The array must be non-empty because its first entry is read unconditionally.
    /// </summary>
    public void LoadTimeRanking(Cyclist[] cyclists, bool displayAll)
    {
        int index = 0;
        float lastTime = cyclists[0].VirtualTotalTime;

        for (int i = 0; i < cyclists.Length; i++)
        {
            if (displayAll || cyclists[i].Data.TeamData.IsPlayerTeam)
            {
                int rank = 1 + i;
                float totalTime = cyclists[i].VirtualTotalTime;
                float gap = totalTime - lastTime;
                FillRowWithData(index, rank, cyclists[i].Data.StaticData.Name, cyclists[i].Data.TeamData, cyclists[i].Data.StaticData.Nationality, totalTime, gap, displayAll);
                index++;
            }
        }
    }

    /// <summary>
    /// Same as the array version but reads stored TotalTime from CyclistData; the list must be
    /// non-empty.
    /// </summary>
    public void LoadTimeRanking(List<CyclistData> cyclists, bool displayAll)
    {
        int index = 0;
        float lastTime = cyclists[0].TotalTime;

        for (int i = 0; i < cyclists.Count; i++)
        {
            if (cyclists[i].TeamData.IsPlayerTeam || displayAll)
            {
                int rank = 1 + i;
                float totalTime = cyclists[i].TotalTime;
                float gap = totalTime - lastTime;
                FillRowWithData(index, rank, cyclists[i].StaticData.Name, cyclists[i].TeamData, cyclists[i].StaticData.Nationality, totalTime, gap, displayAll);
                index++;
            }
        }
    }

    /// <summary>
    /// Gap is each total minus the first entry's, so with a first entry on 120 points a rider on
    /// 105 gets -15, shown as points. The array must be non-empty.
    /// </summary>
    public void LoadSprintRanking(Cyclist[] cyclists, bool displayAll)
    {
        int index = 0;
        float lastTotal = cyclists[0].VirtualSprintPoints;

        for (int i = 0; i < cyclists.Length; i++)
        {
            if (displayAll || cyclists[i].Data.TeamData.IsPlayerTeam)
            {
                int rank = 1 + i;
                float totalPoints = cyclists[i].VirtualSprintPoints;
                float gap = totalPoints - lastTotal;
                FillRowWithData(index, rank, cyclists[i].Data.StaticData.Name, cyclists[i].Data.TeamData, cyclists[i].Data.StaticData.Nationality, totalPoints, gap, displayAll, true);
                index++;
            }
        }
    }

    /// <summary>
    /// Stored sprint points, with the same rules and the same non-empty precondition.
    /// </summary>
    public void LoadSprintRanking(List<CyclistData> cyclists, bool displayAll)
    {
        int index = 0;
        float lastTotal = cyclists[0].SprintPoints;

        for (int i = 0; i < cyclists.Count; i++)
        {
            if (cyclists[i].TeamData.IsPlayerTeam || displayAll)
            {
                int rank = 1 + i;
                float totalPoints = cyclists[i].SprintPoints;
                float gap = totalPoints - lastTotal;
                FillRowWithData(index, rank, cyclists[i].StaticData.Name, cyclists[i].TeamData, cyclists[i].StaticData.Nationality, totalPoints, gap, displayAll, true);
                index++;
            }
        }
    }


    /// <summary>
    /// Live mountain points, built like the sprint ranking.
    /// </summary>
    public void LoadMountainRanking(Cyclist[] cyclists, bool displayAll)
    {
        int index = 0;
        float lastMountain = cyclists[0].VirtualMountainPoints;

        for (int i = 0; i < cyclists.Length; i++)
        {
            if (displayAll || cyclists[i].Data.TeamData.IsPlayerTeam)
            {

                int rank = 1 + i;
                float mountainPoints = cyclists[i].VirtualMountainPoints;
                float gap = mountainPoints - lastMountain;
                FillRowWithData(index, rank, cyclists[i].Data.StaticData.Name, cyclists[i].Data.TeamData, cyclists[i].Data.StaticData.Nationality, mountainPoints, gap, displayAll, true);
                index++;


            }


        }
    }

    /// <summary>
    /// Stored mountain points, with the same non-empty precondition.
    /// </summary>
    public void LoadMountainRanking(List<CyclistData> cyclists, bool displayAll)
    {
        int index = 0;
        float lastMountain = cyclists[0].MountainPoints;

        for (int i = 0; i < cyclists.Count; i++)
        {
            if (cyclists[i].TeamData.IsPlayerTeam || displayAll)
            {

                int rank = 1 + i;
                float mountainPoints = cyclists[i].MountainPoints;
                float gap = mountainPoints - lastMountain;
                FillRowWithData(index, rank, cyclists[i].StaticData.Name, cyclists[i].TeamData, cyclists[i].StaticData.Nationality, mountainPoints, gap, displayAll, true);
                index++;


            }


        }
    }

    /// <summary>
    /// Unlike the other Load methods, a null or empty array just produces no rows. With La Vuelta
    /// rules it shows integer combined-ranking points; otherwise it shows virtual total time.
    /// </summary>
    public void LoadAdditionalRanking(Cyclist[] cyclists, bool displayAll, bool isLaVuelta = false)
    {
        int index = 0;
        if (cyclists != null && cyclists.Length>0)
        {
            if (isLaVuelta)
            {
                int lastCombinedRankingPoints = cyclists[0].VirtualLaVueltaCombinedRankingPoints;

                for (int i = 0; i < cyclists.Length; i++)
                {
                    if (displayAll || cyclists[i].Data.TeamData.IsPlayerTeam)
                    {

                        int rank = 1 + i;
                        int combinedRankingPoints = cyclists[i].VirtualLaVueltaCombinedRankingPoints;
                        int gap = combinedRankingPoints - lastCombinedRankingPoints;
                        FillRowWithData(index, rank, cyclists[i].Data.StaticData.Name, cyclists[i].Data.TeamData, cyclists[i].Data.StaticData.Nationality, combinedRankingPoints, gap, displayAll, true);
                        index++;


                    }


                }
            }
            else
            {
           
                float lastTime = cyclists[0].VirtualTotalTime;

                for (int i = 0; i < cyclists.Length; i++)
                {
                    if (displayAll || cyclists[i].Data.TeamData.IsPlayerTeam)
                    {

                        int rank = 1 + i;
                        float time = cyclists[i].VirtualTotalTime;
                        float gap = time - lastTime;
                        FillRowWithData(index, rank, cyclists[i].Data.StaticData.Name, cyclists[i].Data.TeamData, cyclists[i].Data.StaticData.Nationality, time, gap, displayAll);
                        index++;


                    }


                }
            }
        }
      
    }

    /// <summary>
    /// Stored-data version with the same null or empty handling and the same La Vuelta switch.
    /// </summary>
    public void LoadAdditionalRanking(List<CyclistData> cyclists, bool displayAll, bool isLaVuelta = false)
    {
        int index = 0;
        if (cyclists != null && cyclists.Count > 0)
        {
            if (isLaVuelta)
            {
                int lastCombinedRankingPoints = cyclists[0].CombinedRankingPoints;

                for (int i = 0; i < cyclists.Count; i++)
                {
                    if (displayAll || cyclists[i].TeamData.IsPlayerTeam)
                    {

                        int rank = 1 + i;
                        int combinedRankingPoints = cyclists[i].CombinedRankingPoints;
                        int gap = combinedRankingPoints - lastCombinedRankingPoints;
                        FillRowWithData(index, rank, cyclists[i].StaticData.Name, cyclists[i].TeamData, cyclists[i].StaticData.Nationality, combinedRankingPoints, gap, displayAll, true);
                        index++;


                    }


                }
            }
            else
            {

                float lastTime = cyclists[0].TotalTime;

                for (int i = 0; i < cyclists.Count; i++)
                {
                    if (cyclists[i].TeamData.IsPlayerTeam || displayAll)
                    {

                        int rank = 1 + i;
                        float time = cyclists[i].TotalTime;
                        float gap = time - lastTime;
                        FillRowWithData(index, rank, cyclists[i].StaticData.Name, cyclists[i].TeamData, cyclists[i].StaticData.Nationality, time, gap, displayAll);
                        index++;


                    }


                }
            }
        }

    }



    /// <summary>
    /// Gap is taken from the first team's TotalTime, and the list must be non-empty. Name and
    /// nationality come from the team itself.
    /// </summary>
    public void LoadTeamRanking(List<TeamData> teams, bool displayAll)
    {
        int index = 0;
        float lastTime = teams[0].TotalTime();

        for (int i = 0; i < teams.Count; i++)
        {
            if (teams[i].IsPlayerTeam || displayAll)
            {

                int rank = 1 + i;
                float totalTime = teams[i].TotalTime();
                float gap = (teams[i].TotalTime()) - lastTime;

                FillRowWithData(index, rank, teams[i].Name, teams[i], teams[i].Nationality, totalTime, gap, displayAll);
                index++;
            }
        }
    }


    /// <summary>
    /// Live Team version using TotalVirtualTime, used in multiplayer.
    /// </summary>
    public void LoadTeamRanking(List<Team> teams, bool displayAll)
    {
        int index = 0;
        float lastTime = teams[0].TotalVirtualTime();

        for (int i = 0; i < teams.Count; i++)
        {
            if (teams[i].Data.IsPlayerTeam || displayAll)
            {

                int rank = 1 + i;
                float totalTime = teams[i].TotalVirtualTime();
                float gap = (teams[i].TotalVirtualTime()) - lastTime;

                FillRowWithData(index, rank, teams[i].Data.Name, teams[i].Data, teams[i].Data.Nationality, totalTime, gap, displayAll);
                index++;
            }
        }
    }




    /// <summary>
    /// When the screen is not yet built, or the pool has no row at this index, a new row is
    /// instantiated under DetailList and appended; otherwise the pooled row is rebuilt and
    /// reactivated. Example: a first Reload with 20 riders creates 20 rows. A later team-only
    /// reload with 3 rows rebuilds rows 0 to 2, while rows 3 to 19 stay hidden from Reload's reset.
    /// </summary>
    void FillRowWithData(int index, int rank, string name, TeamData team, string nationality, float timeOrPoints, float gap, bool displayAll, bool isPointsInsteadOfTime = false, bool isDistanceInsteadOfPoints = false)
    {
        if (!built || index >= rankingList.Count)
        {
            GameObject detailCopy = Instantiate(DetailPrefab, new Vector2(), Quaternion.identity);
            // Passing false keeps the prefab's local layout values instead of preserving its world
            // position.
            detailCopy.transform.SetParent(DetailList.transform, false);
            RankingDetailContainer detail = detailCopy.GetComponent<RankingDetailContainer>();
            detail.Build(this, index, rank, name, team, nationality, timeOrPoints, gap, displayAll, isPointsInsteadOfTime, isDistanceInsteadOfPoints);

            rankingList.Add(detail);
        }
        else
        {
            rankingList[index].Build(this, index, rank, name, team, nationality, timeOrPoints, gap, displayAll, isPointsInsteadOfTime, isDistanceInsteadOfPoints);
            rankingList[index].gameObject.SetActive(true);
        }
    }
}
