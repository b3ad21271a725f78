/// <summary>
/// Shows the end-of-competition podium. PodiumScreen.TransitionIn calls its own Build and the base
/// transition, then asks PodiumController to fill the podium. PodiumController tints its graphics
/// by competition type, shows or hides the logos from the competition's static data, and puts the
/// leader of four jersey rankings plus the best team into five CyclistPodiumController slots in
/// fixed order. Each slot writes names, loads a jersey sprite chosen by competition and jersey
/// type, applies the shared color and marks the player's team by background. PodiumScreen creates
/// the full ranking view only when it is first opened and builds it after a half-second delay.
/// </summary>
public class CyclistPodiumController : UnityEngine.MonoBehaviour
{
	public TMPro.TextMeshProUGUI CyclistName;

	public TMPro.TextMeshProUGUI TeamName;

	public System.Collections.Generic.List<UnityEngine.UI.Graphic> GraphicList;

	public UnityEngine.UI.Image Jersey;
	public UnityEngine.Color ColorStandard;

	public UnityEngine.Color ColorTeam;

	public UnityEngine.UI.RawImage Background;

	/// <summary>
	/// The color goes to every graphic in GraphicList. isTeam picks ColorTeam when true and
	/// ColorStandard otherwise; PodiumController passes the team's IsPlayerTeam flag here.
	/// </summary>
	public void Build(string cyclistName, string teamName, UnityEngine.Color color, CompetitionType competitionType, JerseyType jerseyType, bool isTeam = false)
	{
		this.CyclistName.text = cyclistName;
		this.TeamName.text = teamName;
		this.SetupJersey(this.Jersey, competitionType, jerseyType);
		this.changeColors(color);
		if (isTeam)
		{
			this.Background.color = this.ColorTeam;
		}
		else
		{
			this.Background.color = this.ColorStandard;
		}
	}

	private void changeColors(UnityEngine.Color color)
	{
		foreach (UnityEngine.UI.Graphic graphic in this.GraphicList)
		{
			graphic.color = color;
		}
	}

	/// <summary>
	/// Only VUELTA_A_ESPANA_RULES_COMPETITION loads from the second bundle, and every other
	/// competition type falls to the outer default and the first bundle. In each bundle, a jersey
	/// type that is not listed falls back to the time jersey sprite, because default shares the
	/// TIME_RANKING_JERSEY case.
	/// </summary>
	private void SetupJersey(UnityEngine.UI.Image jersey, CompetitionType competitionType, JerseyType jerseyType)
	{
		switch (competitionType)
		{
		default:
			switch (jerseyType)
			{
			case JerseyType.TIME_RANKING_JERSEY:
			default:
				FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(jersey, "jerseys-fenvalin-gfx", "time_jersey", false);
				break;
			case JerseyType.SPRINT_RANKING_JERSEY:
				FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(jersey, "jerseys-fenvalin-gfx", "sprint_jersey", false);
				break;
			case JerseyType.MOUNTAIN_RANKING_JERSEY:
				FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(jersey, "jerseys-fenvalin-gfx", "mountain_jersey", false);
				break;
			case JerseyType.ADDITIONAL_RANKING_JERSEY:
				FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(jersey, "jerseys-fenvalin-gfx", "additional_jersey", false);
				break;
			case JerseyType.TEAM_JERSEY:
				FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(jersey, "jerseys-fenvalin-gfx", "team_jersey", false);
				break;
			}
			break;
		case CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION:
			switch (jerseyType)
			{
			case JerseyType.TIME_RANKING_JERSEY:
			default:
				FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(jersey, "jerseys-lv-gfx", "time_jersey", false);
				break;
			case JerseyType.SPRINT_RANKING_JERSEY:
				FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(jersey, "jerseys-lv-gfx", "sprint_jersey", false);
				break;
			case JerseyType.MOUNTAIN_RANKING_JERSEY:
				FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(jersey, "jerseys-lv-gfx", "mountain_jersey", false);
				break;
			case JerseyType.ADDITIONAL_RANKING_JERSEY:
				FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(jersey, "jerseys-lv-gfx", "additional_jersey", false);
				break;
			case JerseyType.TEAM_JERSEY:
				FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(jersey, "jerseys-lv-gfx", "team_jersey", false);
				break;
			}
			break;
		}
	}
}

/// <summary>
/// CyclistsPodiumController needs at least five entries, filled in fixed order: 0 time, 1 sprint, 2
/// mountain, 3 additional, 4 team.
/// </summary>
public class PodiumController : UnityEngine.MonoBehaviour
{
	public System.Collections.Generic.List<CyclistPodiumController> CyclistsPodiumController;

	public UnityEngine.UI.Image Logo1;
	public UnityEngine.UI.Image Logo2;	
	public UnityEngine.UI.Image Logo3;
	public System.Collections.Generic.List<UnityEngine.UI.Graphic> GraphicList;

	public UnityEngine.GameObject MainImageContainer;

	public void Build()
	{
		Singleton<SoundManager>.Instance.PlaySound("PODIUM", false);
		CompetitionStateData selectedCompetition = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition();
		CompetitionType type = selectedCompetition.StaticData.Type;
		// Yellow is the starting value, so any competition type other than the two listed keeps
		// yellow; the TOUR_DE_FRANCE_RULES_COMPETITION case sets the same value again.
		UnityEngine.Color color = UnityEngine.Color.yellow;
		switch (type)
		{
		case CompetitionType.TOUR_DE_FRANCE_RULES_COMPETITION:
			color = UnityEngine.Color.yellow;
			break;
		case CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION:
			color = UnityEngine.Color.red;
			break;
		}
		this.changeColors(color);

		// The three logos and MainImageContainer are shown or hidden together. A null or empty
		// LogoImageName hides them all; otherwise the same sprite from LogoImageAssetBundle is
		// loaded into each.
		if (selectedCompetition.StaticData.LogoImageName != null && selectedCompetition.StaticData.LogoImageName != string.Empty)
		{
			this.Logo1.gameObject.SetActive(true); 
			this.Logo2.gameObject.SetActive(true);
			this.Logo3.gameObject.SetActive(true);
			this.MainImageContainer.SetActive(true);

			FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(this.Logo1, selectedCompetition.StaticData.LogoImageAssetBundle, selectedCompetition.StaticData.LogoImageName, false);
			FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(this.Logo2, selectedCompetition.StaticData.LogoImageAssetBundle, selectedCompetition.StaticData.LogoImageName, false);
			FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(this.Logo3, selectedCompetition.StaticData.LogoImageAssetBundle, selectedCompetition.StaticData.LogoImageName, false);
		}
		else
		{
			this.Logo1.gameObject.SetActive(false);
			this.Logo2.gameObject.SetActive(false);
			this.Logo3.gameObject.SetActive(false);
			this.MainImageContainer.SetActive(false);
		}

		var allCyclists = selectedCompetition.TourCyclists;
		var allTeams = selectedCompetition.TourTeams;
		
		// Only the leader of each ranking is used. The time, sprint and mountain lists are read at
		// index 0 directly, so TourCyclists needs at least one cyclist.
		var orderedList1 = RankingsHelpers.OrderForJerseyRanking(allCyclists, JerseyType.TIME_RANKING_JERSEY, type);
		CyclistData data1 = orderedList1[0];
		this.CyclistsPodiumController[0].Build(data1.StaticData.Name, data1.TeamData.Name, color, type,  JerseyType.TIME_RANKING_JERSEY, data1.TeamData.IsPlayerTeam);
		
		var orderedList2 = RankingsHelpers.OrderForJerseyRanking(allCyclists, JerseyType.SPRINT_RANKING_JERSEY, type);
		CyclistData data2 = orderedList2[0];
		this.CyclistsPodiumController[1].Build(data2.StaticData.Name, data2.TeamData.Name, color, type,  JerseyType.SPRINT_RANKING_JERSEY, data2.TeamData.IsPlayerTeam);

		var orderedList3 = RankingsHelpers.OrderForJerseyRanking(allCyclists, JerseyType.MOUNTAIN_RANKING_JERSEY, type);
		CyclistData data3 = orderedList3[0];
		this.CyclistsPodiumController[2].Build(data3.StaticData.Name, data3.TeamData.Name, color, type,  JerseyType.MOUNTAIN_RANKING_JERSEY, data3.TeamData.IsPlayerTeam);
		
		var orderedList4 = RankingsHelpers.OrderForJerseyRanking(allCyclists, JerseyType.ADDITIONAL_RANKING_JERSEY, type);
		// The additional ranking may be empty. In that case the slot gets empty names and isTeam
		// false, but its jersey sprite still loads.
		CyclistData data4 = orderedList4.Count > 0 ? orderedList4[0] : null;
		this.CyclistsPodiumController[3].Build(data4 != null ? data4.StaticData.Name : string.Empty, data4 != null ? data4.TeamData.Name : string.Empty, color, type,  JerseyType.ADDITIONAL_RANKING_JERSEY, data4 != null && data4.TeamData.IsPlayerTeam);

		var orderedList5 = RankingsHelpers.OrderForTeamRanking(allTeams);
		TeamData data5 = orderedList5[0];
		// The team slot shows a localized title in place of a rider name. A team with null
		// StaticData is shown under the player's UniqueTeamName, and the team's own IsPlayerTeam
		// picks the background.
		this.CyclistsPodiumController[4].Build(Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_THE_BEST_TEAM"), data5.StaticData != null ? data5.StaticData.Name : Singleton<FenvaLin.Player.PlayerProfile>.Instance.UniqueTeamName, color, type,  JerseyType.TEAM_JERSEY, data5.IsPlayerTeam);
	}

	private void changeColors(UnityEngine.Color color)
	{
		foreach (UnityEngine.UI.Graphic graphic in this.GraphicList)
		{
			graphic.color = color;
		}
	}
}

public class PodiumScreen : AbstractScreen
{
	public RankingController RankingController;

	public PodiumController PodiumController;

	public UnityEngine.RectTransform RankingContainer;

	public UnityEngine.RectTransform RankingContainerParent;

	public UnityEngine.GameObject RankingPrefab;

	/// <summary>
	/// Set on the first ShowRanking so the ranking prefab is instantiated only once per screen.
	/// </summary>
	private bool rankingBuild;

	private void Update()
	{
	}

	/// <summary>
	/// The screen's Build and base TransitionIn run before the podium plays its sound and fills its
	/// slots.
	/// </summary>
	public override void TransitionIn()
	{
		this.Build();
		base.TransitionIn();
		this.PodiumController.Build();
	}

	/// <summary>
	/// Plays the select sound, then leaves for the main menu scene through SceneRedirector.
	/// </summary>
	public void EndTour()
	{
		Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
		SceneRedirector.LoadScene("MainMenu", "menu-scene");
	}

	/// <summary>
	/// Called by name through Invoke in ShowRanking, so renaming it breaks the delayed build
	/// without any compile error.
	/// </summary>
	public void BuildRanking()
	{
		this.RankingController.Build(false);
	}

	public void ShowRanking()
	{
		Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
		if (!this.rankingBuild)
		{
			// The new instance is parented with worldPositionStays false, given unit scale and
			// anchored from (0,0) to (1,1), so it stretches over RankingContainerParent.
			UnityEngine.GameObject rankingObject = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(this.RankingPrefab, default(UnityEngine.Vector2), UnityEngine.Quaternion.identity);
			this.RankingController = rankingObject.GetComponent<RankingController>();
			rankingObject.GetComponent<UnityEngine.Transform>().SetParent(this.RankingContainerParent, false);
			rankingObject.GetComponent<UnityEngine.Transform>().localScale = new UnityEngine.Vector3(1f, 1f, 1f);
			UnityEngine.RectTransform rankingRect = rankingObject.GetComponent<UnityEngine.RectTransform>();
			rankingRect.anchorMin = default(UnityEngine.Vector2);
			rankingRect.anchorMax = new UnityEngine.Vector2(1f, 1f);
		}
		this.rankingBuild = true;
		// built is checked on every open. While it is false, BuildRanking is scheduled 0.5 seconds
		// later, and Invoke counts that delay in scaled time; the container itself is shown at
		// once.
		if (!this.RankingController.built)
		{
			this.Invoke("BuildRanking", 0.5f);
		}
		this.RankingContainer.gameObject.SetActive(true);
	}

	public void CloseRanking()
	{
		this.RankingContainer.gameObject.SetActive(false);
	}

	public override void endTransitionIn()
	{
		base.endTransitionIn();
	}
}
