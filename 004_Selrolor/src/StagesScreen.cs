using UnityEngine;

/// <summary>
/// The selected competition's screen: its next stage with the team's energy (EnergyFillController), the rankings,
/// and, back from a race, the results of the stage played (the career results popup).
/// </summary>
public class StagesScreen : AbstractScreen
{
    public EnergyFillController EnergyFill;
    public RankingController Rankings;

    public override void Build()
    {
        base.Build();
        CompetitionStateData competition = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition();
        if (!competition.IsInProgress)   // entered from its card before it is started: started with the player's team
        {
            competition.InitializeWithTeam(new TeamData(null, true, false));
        }
        RefreshStageContent();
    }

    public void RefreshStageContent()
    {
        EnergyFill.Build(this);
    }

    /// <summary>
    /// Starts the race of the competition's stage with that number.
    /// </summary>
    public void toGame(int etapeNumber)
    {
        CompetitionStateData competition = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition();
        EtapeData etape = competition.EtapesDataList.Find(e => e.StaticData.EtapeNumber == etapeNumber);
        if (etape != null)
        {
            competition.SelectedEtapeId = etape.StaticData.EtapeId;
            SceneRedirector.LoadScene("Gameplay", "gameplay-scene");
        }
    }

    public void ShowResults()
    {
        ScreenManager.Instance.CareerResultsPopup.Setup(Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition().GetLastPlayedStageData());
    }

    public void ShowRankingsFromTeamScreen()
    {
        Rankings.gameObject.SetActive(true);
        Rankings.Build();
        Rankings.Reload(JerseyType.TIME_RANKING_JERSEY);
    }
}
