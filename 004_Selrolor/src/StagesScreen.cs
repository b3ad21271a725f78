using UnityEngine;

// The selected career competition's stage: the team's energy for it, its rankings, the start of the stage,
// and the results of the stage just ridden when coming back from it
public class StagesScreen : AbstractScreen
{
	[SerializeField]
	private EnergyFillController energyFillController;

	[SerializeField]
	private RankingController rankingController;

	public override void TransitionIn()
	{
		base.TransitionIn();
		RefreshStageContent();
	}

	public void RefreshStageContent()
	{
		energyFillController.Build(this);
	}

	public void ShowResults()
	{
		Coroutiner.CallMethodWithDelay(delegate
		{
			ScreenManager.Instance.CareerResultsPopup.Setup(Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition().GetLastPlayedStageData());
		}, 0.5f);
	}

	public void ShowRankingsFromTeamScreen()
	{
		rankingController.gameObject.SetActive(true);
		rankingController.Reload(JerseyType.TIME_RANKING_JERSEY);
	}

	public void toGame(int etapeNumber)
	{
		CompetitionStateData competition = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition();
		EtapeType type = competition.EtapesDataList[etapeNumber - 1].StaticData.Type;
		int cost = type == EtapeType.ETAPE_TIME_TRIAL || type == EtapeType.ETAPE_TEAM_TIME_TRIAL ? 0 : 1;
		if (Singleton<GameDataManager>.Instance.PlayerStateData.TourTickets < cost)
		{
			screenManager.NotEnoughStaminaModal.SetModalType();
			screenManager.OpenInteractiveElement(screenManager.NotEnoughStaminaModal);
			return;
		}
		competition.SelectedEtapeId = competition.CurrentEtapeId;
		SceneRedirector.LoadScene("Gameplay", "gameplay-scene");
	}
}
