/*
 * Runs the loading screen shown before a race. Each frame, Update waits until the game data
 * manager has a selected career competition and then calls Build, which is guarded so it runs only
 * once. In multiplayer, Build spawns a head-to-head or weekly-event loader prefab and hides this
 * screen. Otherwise it fills the stage card (logo, cover, objectives, title, stage number, cities,
 * sprint and mountain point totals) from the selected competition, the tutorial competition or the
 * controller's event stage. Update then feeds the controller's starting progress to UpdateLoader,
 * which fills the bar, enables the start button and, during the mandatory tutorial, calls
 * RedirectToGame. RedirectToGame fades the screen out, shows the gameplay UI, unpauses and starts
 * the game.
 */
using UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using EasyMobile;
using System.Collections.Generic;
using DG.Tweening;
using FenvaLin.ResourcesManagement.Loading;
using Selrolor.FenvaLin;
using FenvaLin.Statistics;

public class GameLoaderScreen : AbstractScreen {

	public GameObject WeeklyEventLoaderPrefab;
	public GameObject HeadToHeadLoaderPrefab;

	public TextMeshProUGUI LabelTitle;
	[SerializeField]
	private TextMeshProUGUI stageNumberLabel;
	public TextMeshProUGUI LabelStartCity;
	public TextMeshProUGUI LabelArrivalCity;
	public TextMeshProUGUI LabelSprintPoints;
	public TextMeshProUGUI LabelMouintainPoints;
	public TextMeshProUGUI LabelLoader;

	public CompetitionThumbView CompetitionThumb;

	public SingleObjectiveController CompetitionObjective;
	public SingleObjectiveController StageObjective;

	public Image ImageStageLogo;
	public Image ImageStageCover;
	public RectTransform LoadBar;

	public Button StartButton;
	public CanvasGroup CanvasGroup;
	public Image ImageMountainPoints;
	public Color MountainPointsColor;
	private bool initialized;
	private bool loadingFinished;

	[SerializeField]
	private GameObject genericLoadingParent;

	/// <summary>
	/// Build sets initialized, so the music call in this block runs once. Because initialized is
	/// already true afterwards, the progress block below also runs in that same frame.
	/// </summary>
	void Update() {
		if (!initialized && Singleton<GameDataManager>.Instance != null  && 
			Singleton<GameDataManager>.Instance.CareerStateData != null &&
			Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition() != null) {
			Build();
			Singleton<SoundManager>.Instance.PlayMusic("INGAME_MUSIC", true);
		}
		if (initialized) {
			UpdateLoader(GameplayController.Instance.GetStartingProgress());
			// UpdateLoader may have just set loadingFinished and written the start text. This
			// check keeps the loading text from overwriting it.
			if (!loadingFinished) {
				LabelLoader.text = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString(GameplayController.Instance.ScenePreparationStarted ? "ID_LOADING" : "ID_LOADING_STEP_ASSET_BUNDLES");
			}
			// Once everything is loaded, the bar is forced full even if the reported starting
			// progress is still below 1.
			if (GameplayController.Instance.IsEverythingLoaded()) {
				UpdateLoader(1);
			}
		}
	}

	void OnDestroy() {
		ImageStageCover = null;
		ImageStageLogo = null;
	}

	public override void Build() {
		if (initialized)
			return;

		LabelLoader.text = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_LOADING");
		initialized = true;
		Singleton<SoundManager>.Instance.LoadSounds("Gameplay");

		base.Build();

		if (Singleton<GameDataManager>.Instance.MultiplayerStateData.MultiplayerGameStarted) {
			if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode) {
                GameObject newLoader = GameObject.Instantiate(HeadToHeadLoaderPrefab) as GameObject;
                newLoader.transform.localScale = Vector3.one;
            } else {
                GameObject newLoader = GameObject.Instantiate(WeeklyEventLoaderPrefab) as GameObject;
                newLoader.transform.localScale = Vector3.one;	
            }

            // This screen hands over to the spawned loader and deactivates itself, which also
            // stops its Update.
            gameObject.SetActive(false);
		} else {
			// The start button stays disabled and the bar stays at zero width until UpdateLoader
			// reaches 1.
			StartButton.enabled = false;
			LoadBar.localScale = new Vector3(0, 1, 1);
			bool isEventCompetition = GameplayController.Instance.IsMultiplayer;
			CompetitionStateData competitionData = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition();
            if (GameplayController.Instance.IsTutorial) {
                // The tutorial always shows the competition whose id is 1001, not the selected
                // one.
                competitionData = Singleton<GameDataManager>.Instance.CareerStateData.CompetitionStateDataList.Find(c => c.StaticData.CompetitionId == 1001);
            }

			// CurrentEtapeNumber counts from 1, so stage 3 reads index 2. The tutorial always uses
			// the first stage.
			EtapeData currentStageData = GameplayController.Instance.IsTutorial ? 
				competitionData.EtapesDataList[0] : 
				competitionData.EtapesDataList[competitionData.CurrentEtapeNumber - 1];

			if (isEventCompetition) {
				currentStageData = GameplayController.Instance.GetCorrectEtapeData();
			}

			string logoImageName = competitionData.StaticData.LogoImageName;
			string logoImageBundle = competitionData.StaticData.LogoImageAssetBundle;

			string imageBundleName = competitionData.StaticData.ImageBundleName;
			string imageName = competitionData.StaticData.ImageName;

			// Without a cover image, the choice falls back on the stage subtype: a mountain cover
			// for NORMAL_MOUNTAIN and a flat cover for every other subtype.
			if (imageName == null || imageName == string.Empty) {
				imageName = currentStageData.StaticData.SubType == EtapeSubType.NORMAL_MOUNTAIN ? "img_mountain" : "img_flat";
			}

			if (isEventCompetition) {
				logoImageName = null;	// not available for events
				logoImageBundle = null;
				
				imageBundleName = "maps-default-gfx";
				imageName = "img_flat";
			}


			// The logo is reactivated first so that a logo hidden earlier comes back whenever a
			// logo name exists.
			ImageStageLogo.gameObject.SetActive(true);
			if (logoImageName != null && logoImageName != string.Empty) {
				SpriteLoader.LoadSprite(ImageStageLogo, logoImageBundle, logoImageName);
			} else {
				ImageStageLogo.gameObject.SetActive(false);
			}
			SpriteLoader.LoadSprite(ImageStageCover, imageBundleName, imageName);
			ImageMountainPoints.color = MountainPointsColor;

            CompetitionObjective.gameObject.SetActive(false);
            StageObjective.gameObject.SetActive(false);

            // Both objective widgets were hidden just above and are shown only when there is data.
            // Events show neither, and only the first current competition objective is drawn.
            if (!isEventCompetition) {
                List<CompetitionObjectivesSingleData> competitionObjectives = competitionData.Objectives.GetCurrentObjectives();
                if (competitionObjectives != null && competitionObjectives.Count > 0) {
                    CompetitionObjective.gameObject.SetActive(true);
                    CompetitionObjective.drawObjective(competitionObjectives[0], competitionData.StaticData.Type);
                }

                EtapeObjectivesData stageObjective = competitionData.GetCurrentStageObjective();
                if (stageObjective != null) {
                    StageObjective.gameObject.SetActive(true);
                    StageObjective.drawStageObjective(currentStageData.StaticData.ObjectivesStaticData, stageObjective, competitionData.StaticData.Type, false);
                }   
            }

			LabelTitle.text = competitionData.StaticData.Name;
			// The stage number is the stage's position in the list plus one. For example, the
			// stage at index 2 is shown as 3.
			stageNumberLabel.text = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_ETAPE_DETAILS_STAGE") + " " + (competitionData.EtapesDataList.IndexOf(currentStageData) +1);
			LabelStartCity.text = currentStageData.StaticData.StartCity;
			LabelArrivalCity.text = currentStageData.StaticData.EndCity;
			if (isEventCompetition) {
				LabelStartCity.gameObject.SetActive(false);
				LabelArrivalCity.gameObject.SetActive(false);
			}

			int sprintPoints = 0;
			int mountainPoints = 0;
			int competitionType = competitionData.StaticData.TypeRawValue;
            // Events compute their points with competition type 0 instead of the competition's own
            // type.
            if (isEventCompetition) {
				competitionType = 0;
            }
			float endMapPosition = currentStageData.StaticData.LastGateStaticData.TilePosition;
			// Points are summed only over gates whose type is not NONE, each adding its mountain
			// and sprint value for the chosen competition type.
			for(int gateIndex = 0; gateIndex < currentStageData.StaticData.EtapeGatesStaticData.Length; gateIndex++) {
				EtapeGateStaticData gate = currentStageData.StaticData.EtapeGatesStaticData[gateIndex];
				if(gate.Type != EtapeGateType.NONE) {
					mountainPoints += StatisticsHelper.MountainPointForGate(currentStageData.StaticData, gate, -1, competitionType);
					sprintPoints += StatisticsHelper.SprintPointForGate(currentStageData.StaticData, gate, -1, competitionType);
				}
			}
			LabelSprintPoints.text = sprintPoints.ToString();
			LabelMouintainPoints.text = mountainPoints.ToString();

			CompetitionThumb.SetNumberOfEtapes(currentStageData.StaticData.SubType, -1);
            if (isEventCompetition) {
                LabelSprintPoints.gameObject.SetActive(false);
                LabelMouintainPoints.gameObject.SetActive(false);
                CompetitionThumb.gameObject.SetActive(false);
            }
		}
		// During the mandatory tutorial, the generic loading panel is shown in both the
		// multiplayer and the single-player branch.
		if (TutorialController.IsMandatoryTutorialInProgress()) {
			genericLoadingParent.SetActive(true);
		}
	}

	/// <summary>
	/// Builds three tutorial objectives, each at 0 out of a target of 1.
	/// </summary>
	private List<CompetitionObjectivesSingleData> getTutorialObjectives() {
		List<CompetitionObjectivesSingleData> list = new List<CompetitionObjectivesSingleData> ();

		CompetitionObjectivesSingleData tutObjective1 = new CompetitionObjectivesSingleData ();
		tutObjective1.Type = CareerObjectiveType.OBJECTIVE_TUTORIAL_1;
		tutObjective1.CurrentValue = 0;
		tutObjective1.TargetValue = 1;

		CompetitionObjectivesSingleData tutObjective2 = new CompetitionObjectivesSingleData ();
		tutObjective2.Type = CareerObjectiveType.OBJECTIVE_TUTORIAL_2;
		tutObjective2.CurrentValue = 0;
		tutObjective2.TargetValue = 1;

		CompetitionObjectivesSingleData tutObjective3 = new CompetitionObjectivesSingleData ();
		tutObjective3.Type = CareerObjectiveType.OBJECTIVE_TUTORIAL_3;
		tutObjective3.CurrentValue = 0;
		tutObjective3.TargetValue = 1;

		list.Add (tutObjective1);
		list.Add (tutObjective2);
		list.Add (tutObjective3);

		return list;
	}

	/// <summary>
	/// percent is used directly as the bar's horizontal scale, so 0.5 draws half the bar. At 1 or
	/// above the screen becomes startable, and during the mandatory tutorial it moves on to the
	/// game without a tap.
	/// </summary>
	public void UpdateLoader(float percent) {
		LoadBar.localScale = new Vector3(percent, 1, 1);
		if (percent >= 1) {
			StartButton.enabled = true;
			LabelLoader.text = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_START");
			loadingFinished = true;
			if (TutorialController.IsMandatoryTutorialInProgress()) {
				RedirectToGame();
			}
		}
	}

	public void RedirectToGame() {
		// SetUpdate(true) runs the fade on unscaled time, so it finishes even while the game's
		// time scale is zero. The screen deactivates only once the fade completes.
		CanvasGroup.DOFade(0, 0.5f).SetUpdate(true).OnComplete(() => {
			gameObject.SetActive(false);
		});

        if (!TutorialController.IsMandatoryTutorialInProgress()) {
            Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
        }

		GameplayUI.Instance.ShowGameplayUI(true);

		// The mandatory tutorial closes the pause UI through the bottom bar instead of unpausing
		// the controller directly.
		if (TutorialController.IsMandatoryTutorialInProgress()) {
			GameplayUI.Instance.BottomUI.HandlePauseUI(false);
		} else {
			GameplayController.Instance.Pause(false);
		}

		// The Started check keeps StartGame from running again if this method is called more than
		// once.
		if (!GameplayController.Instance.Started) {
			GameplayController.Instance.StartGame();
		}
	}

}
