/*
 * Runs one race scene. Awake picks the stage, starts downloading the environment asset bundle and
 * loads the map XML. Each completion callback, and Update's poll for opponents in multiplayer,
 * funnels into ScenePrepared. ScenePrepared runs once, only after the map text, the environment
 * assets and the team data are all ready, and then builds a mode-specific handler (Adaptee) and
 * the camera. From then on most public methods, and the Update and LateUpdate loop, forward to
 * that handler while the Started and Dropped flags allow it. The rest handles the win animation,
 * slow starts, quitting, analytics and profile steps.
 */
using Selrolor.FenvaLin;
using FenvaLin.Management;
using FenvaLin.Player;
using FenvaLin.ResourcesManagement;
using FenvaLin.ResourcesManagement.Loading;
using FenvaLin.Tutorial;
using UnityEngine;

/// <summary>
/// Gameplay controller class.
/// Used as Adapter for adding different managers/controllers to the gameplay controller.
/// </summary>

public class GameplayController : MonoBehaviour
{
	/// <summary>
	/// Static singleton assigned first in Awake and cleared in OnDestroy, so it is null before the
	/// scene's Awake and after the controller is destroyed.
	/// </summary>
	public static GameplayController Instance;
	
	/// <summary>
	/// Handler that most calls are forwarded to. ScenePrepared creates it only if it is still null,
	/// so a handler set beforehand is kept. Methods that dereference it without a check must not
	/// run before ScenePrepared.
	/// </summary>
	public GameplayControllerHandlerGeneric Adaptee;

	/// <summary>
	/// Set once ScenePrepared passes its readiness checks. It stops preparation from running twice
	/// and gates Update, LateUpdate and the pause callbacks.
	/// </summary>
	public bool ScenePreparationStarted { get; private set; }
	
	/// <summary>
	/// Bundle name built in Awake, kept so EnvironmentAssetsDownloaded loads from the same bundle
	/// that was downloaded.
	/// </summary>
	private string envBundleBeingLoaded;
	/// <summary>
	/// Map XML text, where null means not loaded yet. It comes from Resources in Awake or from
	/// GenerateRandomEtapeStaticData, and it is one of the three conditions ScenePrepared waits
	/// for.
	/// </summary>
	private string loadedEtapeDefinitionFileText;
	private bool environmentAssetsLoaded = false;

	/// <summary>
	/// Multiplayer stage data built on the first GetCorrectEtapeData call and returned as is on
	/// every later call.
	/// </summary>
	private EtapeData multiplayerEtapeDataCache;
	public bool MoraleUsageBlocked = true;
	/// <summary>
	/// Team readiness condition for ScenePrepared. Outside multiplayer it is true from Awake; in
	/// multiplayer Update sets it once at least one opponent is listed.
	/// </summary>
	private bool teamsDataReady = false;

	public GameObject CyclistPrefab;
	public GameObject TrackGateFinishPrefab;
	public GameObject TrackGateIntermediateSprintPrefab;
	public GameObject TrackGateMountainPrefab;
	public GameObject TrackGateHardAscFinishPrefab;
	public GameObject TrackGateHardAscIntermediateSprintPrefab;
	public GameObject TrackGateHardAscMountainPrefab;
	public GameObject TrackGateLightAscFinishPrefab;
	public GameObject TrackGateLightAscIntermediateSprintPrefab;
	public GameObject TrackGateLightAscMountainPrefab;
	public GameObject RestockZonePrefab;
	public GameObject GameplayUIPrefab;

	[SerializeField]
	private GameObject winParticlesAnimation;

	public Camera MainCamera;
	public Camera CyclistCamera;
	public Camera ForegroundsCamera;

	public BelviniaBundleSceneLoader SceneLoader;

	public InGameCamera GameCamera;
	public Map Map;

	/// <summary>
	/// StartGame sets Started and Quit sets Dropped. The handler gets Update and LateUpdate only
	/// while Started is true and Dropped is false; Finished is read by the pause handling.
	/// </summary>
	public bool Started = false;
	public bool Finished = false;
	public bool Dropped = false;

	public float StartTime = 0;

	public float TimeOfFirstRiderFinished;
	public float EndTime;

	/// <summary>
	/// Seconds of frame time summed while the race runs unpaused. It drives the five-second
	/// speed-up and is sent as play time in the Quit analytics.
	/// </summary>
	private float playingTimeCounter = 0f;
	/// <summary>
	/// Set when head-to-head or daily challenge races start at half speed; Update then restores
	/// speed 1 after 5 unpaused seconds and clears it.
	/// </summary>
	public bool SpeedUpAfterFewSecondsOrFirstActionMade = false;

	public Group Peloton;

	public Cyclist PlayerLeader = null;

	public System.Collections.Generic.List<Cyclist> Cyclists = new System.Collections.Generic.List<Cyclist>();
	public System.Collections.Generic.List<Team> Teams = new System.Collections.Generic.List<Team>();
	public System.Collections.Generic.List<Group> Groups = new System.Collections.Generic.List<Group>();
	public System.Collections.Generic.List<Cyclist> PlayerCyclists = new System.Collections.Generic.List<Cyclist>();

	// After decided to use morale bring food to break we could not restock if we use it
	public bool PlayerUsedBringSupplies = false;
	// After using slow down ahead group we will place him behind the leader or himself
	public Cyclist PlayerCyclistDoingSlowDownGroupAhead = null;

	public int RoadLaneChosingCounter = 0;

	public bool LeaderIsBeingSelected = false;

	public bool IsTimeTrial { get { return false; } }
	public bool IsTeamTimeTrial { get { return false; } }
	/// <summary>
	/// True when any of the four static in-game tutorial flags is set.
	/// </summary>
	public bool IsTutorial { get { return TutorialController.INGAME_TUTORIAL_I || TutorialController.INGAME_TUTORIAL_II || TutorialController.INGAME_TUTORIAL_III || TutorialController.INGAME_TUTORIAL_IV; } }
	/// <summary>
	/// Awake sets the ELO and special-event flags to false, so here only the weekly-event flag,
	/// copied from MultiplayerGameStarted, can make this true.
	/// </summary>
	public bool IsMultiplayer { get { return IsMultiplayerELO || IsMultiplayerWeeklyEvent || IsMultiplayerSpecialEvent; } }
	public bool IsMultiplayerWeeklyEvent { get; private set; }
	public bool IsMultiplayerELO { get; private set; }
	public bool IsMultiplayerSpecialEvent { get; private set; }
	/// <summary>
	/// Multiplayer races need in-game results except head-to-head and pack events. It reads through
	/// the static Instance, not this.
	/// </summary>
	public bool IngameResultsNeeded { get { return Instance.IsMultiplayer && !GameDataManager.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode && !GameDataManager.Instance.MultiplayerStateData.IsPlayingPackEvent; } }

	public CompetitionType CompetitionType { get; private set; }
	public int CompetitionRawType { get; private set; }
	/// <summary>
	/// Reads the handler, so it needs ScenePrepared to have run.
	/// </summary>
	public bool AutoplayOn { get { return Adaptee.AutoplayOn; } }
	
	private bool _MoraleFirstTimeUsedPopupShown = false;

	//
	// Properties
	//
	public bool MoraleFirstTimeUsedPopupShown
	{
		get
		{ 
			return true;
		}
		set { _MoraleFirstTimeUsedPopupShown = value; }
	}
	
	/// <summary>
	/// In multiplayer, tutorial or time trial modes the global flag alone decides. In career the
	/// flag must also be on and the selected competition must have at least 20 stages: with the
	/// flag on, a 21-stage competition gives true and a 5-stage one gives false.
	/// </summary>
	public bool ShouldOptimizePerformance
	{
		get
		{ 
			if (IsMultiplayer || IsTutorial || IsTimeTrial || IsTeamTimeTrial)
			{
				return Controller.Instance.ShouldOptimizePerformance;
			}	
			return Controller.Instance.ShouldOptimizePerformance && GameDataManager.Instance.CareerStateData.GetSelectedCompetition().EtapesDataList.Count >= 20;
		}
	}

#region Unity events

	/// <summary>
	/// Order matters: Instance is set before anything can call back, and career data is initialised
	/// before the selected competition is read.
	/// </summary>
	private void Awake()
	{
		Instance = this;
		PhysicsHelpers.LoadTrigonometryCaches();
		GameDataManager.Instance.CareerStateData.InitInside();

		IsMultiplayerWeeklyEvent = GameDataManager.Instance.MultiplayerStateData.MultiplayerGameStarted;
		IsMultiplayerELO = false;
		IsMultiplayerSpecialEvent = false;
		teamsDataReady = true;
		if (IsMultiplayer)
		{
			teamsDataReady = false;
		}
		// The tutorial forces a fixed competition and stage before the lookup below, so tutorial
		// scenes always read that stage.
		if (IsTutorial)
		{
			GameDataManager.Instance.CareerStateData.SetSelectedCompetition(1012);
			GameDataManager.Instance.CareerStateData.GetSelectedCompetition().SelectedEtapeId = 101204;
		}
		
		CompetitionStateData competitionData = GameDataManager.Instance.CareerStateData.GetSelectedCompetition();
		long actualEtapeId = competitionData.SelectedEtapeId;
		// Find returns null when no stage has the selected id; the fallbacks below then supply the
		// environment name and an empty map name.
		EtapeData etapeData = competitionData.EtapesDataList.Find(e => e.StaticData.EtapeId == actualEtapeId);

		var mapEnvironmentName = etapeData != null ? etapeData.StaticData.EnvironmentTypeName : "CountrysideUnitedKingdom";
		if (GameDataManager.Instance.MultiplayerStateData.MultiplayerGameStarted)
		{
			// In head-to-head or daily challenge this call also generates random stage data and
			// fills the map text, before the Resources load below.
			mapEnvironmentName = GetCorrectEtapeData().StaticData.EnvironmentTypeName;
		}
		// The bundle name is lowercased: an environment "CountrysideUnitedKingdom" gives the
		// bundle "environment-countrysideunitedkingdom".
		envBundleBeingLoaded = "environment-" + mapEnvironmentName.ToLower();
		var elementsList = new System.Collections.Generic.List<string>();
		elementsList.Add(envBundleBeingLoaded);

		// The downloader lives on its own auto-destroying GameObject. Success continues in
		// EnvironmentAssetsDownloaded and failure in EnvironmentDownloadFailed.
		var environmentBundleDownloaderGO = new GameObject("EnvironmentDownloader");
		var environmentBundleDownloader = environmentBundleDownloaderGO.AddComponent<BelviniaBundleDownloader>();
		environmentBundleDownloader.SetAutoDestroy();
		environmentBundleDownloader.SetFilesToDownload(elementsList);

		environmentBundleDownloader.RunDownloadingProcess(EnvironmentAssetsDownloaded, EnvironmentDownloadFailed);

		var mapFileName = etapeData != null ? etapeData.StaticData.MapFileName : string.Empty;
		if (GameDataManager.Instance.MultiplayerStateData.MultiplayerGameStarted)
		{
			mapFileName = GetCorrectEtapeData().StaticData.MapFileName;
		}
		TextAsset xmlFile;
		// The as-cast yields null when nothing loads as a TextAsset. MapAssetFileLoaded then
		// leaves the map text untouched, so text already generated for multiplayer is kept.
		xmlFile = Resources.Load("Data/Maps/" + mapFileName) as TextAsset;
		MapAssetFileLoaded(xmlFile);

		// Resets the static group finish time so a value from a previous race does not carry over.
		GroupManager.CyclistsGroupFinishTime = 0;

		BikeManager.Instance.numberOfGameplaysBeforeClaim++;
	}

	/// <summary>
	/// Second step after the download: loads the "PrefabDatabase" asset from the same bundle and
	/// continues in EnvironmentLoaded.
	/// </summary>
	private void EnvironmentAssetsDownloaded()
	{
		var environmentLoaderGO = new GameObject("EnvironmentLoader");
		var environmentLoader = environmentLoaderGO.AddComponent<BelviniaBundleAssetLoader>();
		environmentLoader.autoDestroy = true;
		environmentLoader.AssetBundleName = envBundleBeingLoaded;
		environmentLoader.AssetName = "PrefabDatabase";
		environmentLoader.StartLoading(EnvironmentLoaded);
	}
	
	/// <summary>
	/// On download failure the scene returns to the main menu and ScenePrepared never runs.
	/// </summary>
	private void EnvironmentDownloadFailed(System.Exception ex)
	{
		Helpers.AssertError(false, "MapBuilder::EnvironmentDownloadFailed: " + (ex != null ? ex.ToString() : "Exception is NULL"));
		SceneRedirector.LoadScene("MainMenu", "menu-scene");
	}
	
	/// <summary>
	/// Either this or MapAssetFileLoaded can finish last, so each checks the other's result before
	/// calling ScenePrepared, which checks every condition again.
	/// </summary>
	private void EnvironmentLoaded()
	{
		environmentAssetsLoaded = true;
		if (loadedEtapeDefinitionFileText != null)
		{
			ScenePrepared();
		}
	}

	private void MapAssetFileLoaded(TextAsset xmlFile)
	{
		if (xmlFile != null)
		{
			loadedEtapeDefinitionFileText = xmlFile.text;
		}
		if (environmentAssetsLoaded)
		{
			ScenePrepared();
		}
	}
	
	/// <summary>
	/// Called from EnvironmentLoaded, MapAssetFileLoaded and Update. It returns early until the map
	/// text, environment assets and team data are all ready, and after the first full run the flag
	/// makes later calls do nothing.
	/// </summary>
	private void ScenePrepared()
	{
		if (ScenePreparationStarted)
		{
			return;
		}
		if (loadedEtapeDefinitionFileText == null 
		    || !environmentAssetsLoaded
			|| !teamsDataReady
		    )
		{
			return;
		}
		ScenePreparationStarted = true;
		
		// Controller checks and the game data load run before the competition type is read and the
		// handler is built.
		Controller.Instance.InitCheck();
		GameDataManager.Instance.Load();

		CompetitionStateData competitionData = null;
		if (!IsMultiplayer && !IsTutorial)
		{
			competitionData = GameDataManager.Instance.CareerStateData.GetSelectedCompetition();
		}
		// Career takes the selected competition's type; tutorial falls back to Tour de France
		// rules with raw type 0. Multiplayer takes its type from the multiplayer state, with raw
		// type 1 for Vuelta rules and 0 otherwise.
		CompetitionType = competitionData != null ? competitionData.StaticData.Type : CompetitionType.TOUR_DE_FRANCE_RULES_COMPETITION;
		CompetitionRawType = competitionData != null ? competitionData.StaticData.TypeRawValue : 0;
		if (IsMultiplayer)
		{
			CompetitionType = GameDataManager.Instance.MultiplayerStateData.GetCurrentMultiplayerModeCompetitionType();
			CompetitionRawType = CompetitionType == CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION ? 1 : 0;
		}

		if (Adaptee == null)
		{
			// IsTimeTrial and IsTeamTimeTrial always return false, so the choice is: tutorial
			// handler, the weekly handler for any multiplayer flag, or the normal handler.
			if (IsTimeTrial || IsTeamTimeTrial)
			{
				Adaptee = new GameplayControllerHandlerNormal(this);
			}
			else
			{
				if (IsTutorial)
				{
					Adaptee = new GameplayControllerHandlerTutorial(this);
				}
				else
				{
					if (IsMultiplayerELO)
					{
						Adaptee = new GameplayControllerHandlerMultiplayerWeekly(this);
					}
					else
					{
						if (IsMultiplayerWeeklyEvent)
						{
							Adaptee = new GameplayControllerHandlerMultiplayerWeekly(this);
						}
						else
						{
							if (IsMultiplayerSpecialEvent)
							{
								Adaptee = new GameplayControllerHandlerMultiplayerWeekly(this);
							}
							else
							{
								Adaptee = new GameplayControllerHandlerNormal(this);
							}
						}
					}
				}
			}
		}

		// The lines after Start index PlayerCyclists[0] and read Map, so both must be populated
		// when Start returns or an exception is thrown here.
		Adaptee.Start();

		GameCamera = new InGameCamera(MainCamera, CyclistCamera, ForegroundsCamera, MainCamera.transform, Map.TrackBeginPosition, Map.TrackEndPosition, Map.GetRoadHeight);
		// The camera follows the first player cyclist, then switches to the first one flagged as
		// the player-selected leader, if any.
		GameCamera.SetCameraFollowedCyclist(PlayerCyclists[0]);
		for (var i = 0; i < PlayerCyclists.Count; i++)
		{
			if (PlayerCyclists[i].Data.IsPlayerSelectedLeader)
			{
				GameCamera.SetCameraFollowedCyclist(PlayerCyclists[i]);
				break;
			}
		}
		
		if (IsTutorial)
		{
			// In the tutorial, if the first player cyclist is the sprinter the camera follows the
			// second one instead. This overrides the leader choice and needs at least two player
			// cyclists.
			var sprinter = PlayerCyclists.Find(c => c.Data.StaticData.Type == CyclistType.SPRINTER);
			if (sprinter != null)
			{
				if (PlayerCyclists[0] == sprinter)
				{
					GameCamera.SetCameraFollowedCyclist(PlayerCyclists[1]);
				}
			}
		}
		
		// Head-to-head multiplayer with active tutorial data. Such races skip the slow start, the
		// pause on focus loss and the win animation.
		var IsSpecialMultiplayerTutorial = (GameDataManager.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode && IsMultiplayer && Tutorial.TutorialController.Instance.CurrentTutorialData != null);
		if (IsMultiplayer && !IsSpecialMultiplayerTutorial)
		{
			if (GameDataManager.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode || GameDataManager.Instance.MultiplayerStateData.IsPlayingDailyChallengeMode)
			{
				// Head-to-head and daily challenge races start at half speed; the flag lets Update
				// restore speed 1 after 5 seconds.
				SetFastForwardingSpeed(0.5f);
				
				GameplayUI.Instance.BottomUI.SetFastForwardingLabel();
				SpeedUpAfterFewSecondsOrFirstActionMade = true;
			}
		}
	}

	private void Update()
	{
		if (!ScenePreparationStarted)
		{
			if (!teamsDataReady)
			{
				if (IsMultiplayer)
				{
					// Multiplayer waits for at least one opponent, then retries ScenePrepared,
					// since the other two conditions may already be met.
					teamsDataReady = GameDataManager.Instance.MultiplayerStateData.CurrentMultiplayerOpponents.Count >= 1;
					if (teamsDataReady)
					{
						ScenePrepared();
					}
				}
				else
				{
					teamsDataReady = true;
				}
			}
			return;
		}
		
		if (Started && !Dropped)
		{
			Adaptee.Update();
			// Time counts only while the handler is not paused. For example, 5 s of unpaused
			// frames trigger the switch to speed 1 and its label.
			if (!this.IsPaused())
			{
				this.playingTimeCounter += Time.deltaTime;
				if (this.SpeedUpAfterFewSecondsOrFirstActionMade && this.playingTimeCounter >= 5f)
				{
					this.SetFastForwardingSpeed(1f);			
					GameplayUI.Instance.BottomUI.SetFastForwardingLabel();
					this.SpeedUpAfterFewSecondsOrFirstActionMade = false;
				}
			}
		}
	}

	private void LateUpdate()
	{
		if (!ScenePreparationStarted)
		{
			return;
		}
		
		if (Started && !Dropped)
		{
			Adaptee.LateUpdate();
		}
	}

	/// <summary>
	/// Losing focus is handled like a pause: focused false calls OnApplicationPause(true).
	/// </summary>
	private void OnApplicationFocus(bool focused)
	{
		if (!ScenePreparationStarted)
		{
			return;
		}
		
		OnApplicationPause(!focused);
	}

	private void OnApplicationPause(bool isPausing)
	{
		if (!ScenePreparationStarted)
		{
			return;
		}
		
		var IsSpecialMultiplayerTutorial = (GameDataManager.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode && IsMultiplayer && Tutorial.TutorialController.Instance.CurrentTutorialData != null);
		// Pauses only when the race has started, has not finished, no faster finish was triggered
		// and no tutorial is running. It never unpauses here.
		if (Started && !Finished && !Adaptee.EtapeFasterFinishTriggered && !IsTutorial && !IsSpecialMultiplayerTutorial && isPausing)
		{
			Pause(true);
			
			GameplayUI.Instance.BottomUI.HandlePauseUI(isPausing);
		}
	}

	/// <summary>
	/// Lets the handler release its resources, then clears the singleton so nothing reaches a
	/// destroyed controller.
	/// </summary>
	private void OnDestroy()
	{
		if (Adaptee != null)
		{
			Adaptee.OnDestroy();
		}
		Instance = null;
	}
	
#endregion Unity events

	/// <summary>
	/// Returns 0 until a handler exists.
	/// </summary>
	public float GetCurrentRaceTime()
	{
		if (Adaptee != null)
		{
		    return Adaptee.GetCurrentRaceTime();
		}
		return 0;
	}

	public Cyclist GetCyclistById(int id, bool tryInactiveCyclists = false)
	{
		return Adaptee.GetCyclistById(id, tryInactiveCyclists);
	}

	public Cyclist GetCyclistByData(CyclistData data)
	{
		return Adaptee.GetCyclistByData(data);
	}

	public bool IsPaused()
	{
		return Adaptee.IsPaused();
	}

	public void Pause(bool pause)
	{
		Adaptee.Pause(pause);
	}
	
	public void PauseWithoutUI(bool pause)
	{
		if (Adaptee != null)
		{
			Adaptee.PauseWithoutUI(pause);		
		}
	}

	public float GetFastForwardingSpeed()
	{
		return Adaptee.GetFastForwardingSpeed();
	}

	public void SetFastForwardingSpeed(float value)
	{
		Adaptee.SetFastForwardingSpeed(value);
	}
	
	public void ToggleFastForwardingSpeed()
	{
		Adaptee.ToggleFastForwardingSpeed();
	}

	public void ToggleAutoplay()
	{
		Adaptee.ToggleAutoplay();
	}

	public float GetStartingProgress()
	{
		// Reports a fixed 0.080 until the handler exists, then the handler's own starting
		// progress.
		return Adaptee != null ? Adaptee.StartingProgress : 0.080f;
	}

	public bool IsEverythingLoaded()
	{
		return Adaptee != null ? Adaptee.EverythingLoaded : false;
	}

	/// <summary>
	/// Generated stage data, built once and rebuilt only when either it or the map text is null.
	/// </summary>
	private EtapeStaticData dailyChallengeGeneratedEtapeStaticData = null;
	public void GenerateRandomEtapeStaticData()
	{
		if (dailyChallengeGeneratedEtapeStaticData == null || loadedEtapeDefinitionFileText == null)
		{
			dailyChallengeGeneratedEtapeStaticData = new EtapeStaticData();
			
			// Random.Range with ints excludes the upper bound, so the length is 160 to 499 tiles.
			// Head-to-head uses the rival's stage length instead.
			var qualityMultiplayer = Random.Range(160, 500);
			if (GameDataManager.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode)
			{
				qualityMultiplayer = BelviniaManager.Instance.GetCurrentHeadToHeadRival().MatchData.GameplaySetupStageLength;
			}
			
			dailyChallengeGeneratedEtapeStaticData.CompetitionId = 101;
			dailyChallengeGeneratedEtapeStaticData.EtapeId = 10101;
			dailyChallengeGeneratedEtapeStaticData.EtapeNumber = 1; 
			dailyChallengeGeneratedEtapeStaticData.NameLocalizationId = string.Empty; 
			dailyChallengeGeneratedEtapeStaticData.NameLocalizationParam = string.Empty; 
			dailyChallengeGeneratedEtapeStaticData.DayOfTheWeek = 1;
			dailyChallengeGeneratedEtapeStaticData.DayOfTheMonth = 1;
			dailyChallengeGeneratedEtapeStaticData.Month = 1;
			dailyChallengeGeneratedEtapeStaticData.Year = 2016;
			dailyChallengeGeneratedEtapeStaticData.StartCity = string.Empty; 
			dailyChallengeGeneratedEtapeStaticData.EndCity = string.Empty; 
			// Distance is tiles divided by 40: 200 tiles gives 5 km.
			dailyChallengeGeneratedEtapeStaticData.DistanceKM = qualityMultiplayer/40.0f;
			dailyChallengeGeneratedEtapeStaticData.Type = EtapeType.ETAPE_NORMAL; 
			dailyChallengeGeneratedEtapeStaticData.BestTimeTrialTime = 0; 
			dailyChallengeGeneratedEtapeStaticData.WorstTimeTrialTime = 0; 
			dailyChallengeGeneratedEtapeStaticData.MapFileName = string.Empty; 
			if (GameDataManager.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode)
			{
				dailyChallengeGeneratedEtapeStaticData.EnvironmentTypeName = BelviniaManager.Instance.GetCurrentHeadToHeadRival().MatchData.GameplaySetupEnvironmentUsed; 
			}
			else
			{
				// Random environment from the available list. The list must not be empty, since
				// Range(0, 0) returns 0 and indexing an empty list throws.
				dailyChallengeGeneratedEtapeStaticData.EnvironmentTypeName = GameDataManager.Instance.AvailableEnvironments[Random.Range(0, GameDataManager.Instance.AvailableEnvironments.Count)]; 
			}
			dailyChallengeGeneratedEtapeStaticData.FinishType = EtapeFinishType.ETAPE_FINISH_FLAT; 
			dailyChallengeGeneratedEtapeStaticData.TimeSpaceContinuumCurvatureParam = 1f; 
			dailyChallengeGeneratedEtapeStaticData.TimeFakingMultiplicator = 1f; 
			dailyChallengeGeneratedEtapeStaticData.TerrainType = EtapeTerrainType.PLAINS; 
			dailyChallengeGeneratedEtapeStaticData.SubType = EtapeSubType.NORMAL_FLAT; 
			dailyChallengeGeneratedEtapeStaticData.IsMythical = false;
			dailyChallengeGeneratedEtapeStaticData.Country = "FRANCE";
			
			
			// Builds a tile-map XML whose width is the tile count and whose height is 5 rows. The
			// first CSV row is all 2s and the other four are all 0s, with each row's last value
			// followed by a newline instead of a comma; width 3 gives "2,2,2" then four rows of
			// "0,0,0".
			var xmlText = new System.Text.StringBuilder(1000);
			xmlText.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?><map version=\"1.0\" orientation=\"orthogonal\" renderorder=\"right-down\" width=\"");
			xmlText.Append(qualityMultiplayer.ToString());
			xmlText.Append("\" height=\"5\" tilewidth=\"32\" tileheight=\"32\" nextobjectid=\"4\"><tileset firstgid=\"1\" name=\"blocs_2014\" tilewidth=\"32\" tileheight=\"32\"><image source=\"blocs_2014.bmp\" width=\"256\" height=\"256\"/></tileset><layer name=\"Tile Layer 1\" width=\"");
			xmlText.Append(qualityMultiplayer.ToString());
			xmlText.Append("\" height=\"5\"><data encoding=\"csv\">\n");
			for (var i = 0; i < qualityMultiplayer; i++)
			{
				xmlText.Append(i < qualityMultiplayer - 1 ? "2," : "2\n");
			}
			for (var i = 0; i < qualityMultiplayer; i++)
			{
				xmlText.Append(i < qualityMultiplayer - 1 ? "0," : "0\n");
			}
			for (var i = 0; i < qualityMultiplayer; i++)
			{
				xmlText.Append(i < qualityMultiplayer - 1 ? "0," : "0\n");
			}
			for (var i = 0; i < qualityMultiplayer; i++)
			{
				xmlText.Append(i < qualityMultiplayer - 1 ? "0," : "0\n");
			}
			for (var i = 0; i < qualityMultiplayer; i++)
			{
				xmlText.Append(i < qualityMultiplayer - 1 ? "0," : "0\n");
			}
			xmlText.Append("\n</data></layer><objectgroup name=\"Object Layer 1\"><object id=\"1\" name=\"Lusail Circuit\" x=\"-16\" y=\"64\" width=\"32\" height=\"32\"><properties><property name=\"name\" value=\"Lusail Circuit\"/></properties></object><object id=\"2\" name=\"Lusail Circuit\" x=\"3486\" y=\"58\" width=\"32\" height=\"32\"><properties><property name=\"name\" value=\"Lusail Circuit\"/></properties></object><object id=\"3\" name=\"MAPINFO\" x=\"0\" y=\"96\" width=\"32\" height=\"32\"><properties><property name=\"RealKilometersLength\" value=\"11\"/> </properties></object></objectgroup></map>");
			
			// Storing the text satisfies ScenePrepared's map condition; the gates and messages for
			// the generated stage are then read from it.
			loadedEtapeDefinitionFileText = xmlText.ToString();
			
			SaveHelper.LoadStaticEtapeGatesAndMessages(dailyChallengeGeneratedEtapeStaticData, loadedEtapeDefinitionFileText);
		}
	}
	
	/// <summary>
	/// Head-to-head and daily challenge generate the text on demand; other modes return the loaded
	/// text, which may be null.
	/// </summary>
	public string GetEtapeMapFileText()
	{
		if (IsMultiplayer && (GameDataManager.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode || GameDataManager.Instance.MultiplayerStateData.IsPlayingDailyChallengeMode))
		{
			if (loadedEtapeDefinitionFileText == null)
			{
				GenerateRandomEtapeStaticData();
			}
			return loadedEtapeDefinitionFileText;
		}
		return loadedEtapeDefinitionFileText;
	}
	
	public GameplayControllerHandlerGeneric GetAdaptee()
	{
		return Adaptee;
	}

	/// <summary>
	/// Career returns the selected stage of the selected competition. Multiplayer builds its data
	/// once from generated, pack-event or tournament data and returns the cache afterwards.
	/// </summary>
	public EtapeData GetCorrectEtapeData()
	{
		if (IsMultiplayer)
		{
			if (multiplayerEtapeDataCache != null) 
			{
				return multiplayerEtapeDataCache;
			}
			if (multiplayerEtapeDataCache == null)
			{
				if (GameDataManager.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode || GameDataManager.Instance.MultiplayerStateData.IsPlayingDailyChallengeMode)
				{
					GenerateRandomEtapeStaticData();
					multiplayerEtapeDataCache = new EtapeData(dailyChallengeGeneratedEtapeStaticData);
				}
				else if (GameDataManager.Instance.MultiplayerStateData.IsPlayingPackEvent)
				{
					multiplayerEtapeDataCache = new EtapeData(GameDataManager.Instance.MultiplayerStateData.FindPackEventEtapeData());
				}
				else
				{		
					multiplayerEtapeDataCache = new EtapeData(GameDataManager.Instance.MultiplayerStateData.FindMultiplayerEtapeData(GameDataManager.Instance.MultiplayerStateData.SelectedMultiEventData.TournamentType));
				}
			}
			return multiplayerEtapeDataCache;
		}
		else
		{
			return GameDataManager.Instance.CareerStateData.GetSelectedCompetition().GetSelectedEtapeData();
		}
	}
	
	/// <summary>
	/// Does nothing until a handler exists. Setting Started lets Update and LateUpdate forward to
	/// the handler.
	/// </summary>
	public void StartGame() 
	{
		if (Adaptee != null)
		{
		    Started = true;
		    Adaptee.StartGame();
		    GameCamera.SetDefaultCameraZoom();

		    SendAnalytics("Start");
			
			// Extra advice is shown only in season 1 career races whose stage id has an entry in
			// the advice table.
			if (PlayerProfile.Instance.GetSeasonNumber() == 1 && !IsMultiplayer && GameDataManager.Instance.TutorialAdvicesData.AvailableAdvices.ContainsKey((int)Map.EtapeData.StaticData.EtapeId))
			{
				TutorialUI.Instance.I6_ADDITIONAL_ADVICES.Setup(GameDataManager.Instance.TutorialAdvicesData.AvailableAdvices[(int)Map.EtapeData.StaticData.EtapeId]);
			}
		}
	}

	public void Quit()
	{
		FENVALINScreenManager.SCREEN_TO_REDIRECT = FENVALINScreenManager.ScreenToRedirectType.NONE;
		// Dropped is set first so Update and LateUpdate stop forwarding even if no handler exists;
		// the profile step recorded depends on the mode.
		Dropped = true;
	    if (Adaptee != null)
		{
			Adaptee.Quit();
		    SendAnalytics("Quit", true);
		}
		if (IsMultiplayer)
		{
			if (GameDataManager.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode)
			{
				FenvaLin.Player.PlayerProfile.Instance.SetStepDone("OneOnOneQuit");
			}
			else if (GameDataManager.Instance.MultiplayerStateData.IsPlayingDailyChallengeMode)
			{
				FenvaLin.Player.PlayerProfile.Instance.SetStepDone("DailyQuit");
			}
			else if (GameDataManager.Instance.MultiplayerStateData.IsPlayingPackEvent)
			{
				FenvaLin.Player.PlayerProfile.Instance.SetStepDone("NewMEQuit");
			}
			else
			{
				FenvaLin.Player.PlayerProfile.Instance.SetStepDone("OldMEQuit");
			}
		}
		else
		{
			FenvaLin.Player.PlayerProfile.Instance.SetStepDone("CareerStageQuit");
		}
	}

	/// <summary>
	/// Design events are tagged by mode: for example, career sends
	/// "Start:CompetitionId_&lt;id&gt;:EtapeId_&lt;id&gt;". Pack and multi events also send play
	/// time on request and a refill event.
	/// </summary>
	public void SendAnalytics(string eventName, bool sendTimeSpent = false) 
	{
		if (IsMultiplayer)
		{
			if (GameDataManager.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode)
			{
				GameAnalyticsSDK.GameAnalytics.NewDesignEvent(eventName + ":HeadToHead");
			}
			else if (GameDataManager.Instance.MultiplayerStateData.IsPlayingDailyChallengeMode)
			{
				var dailyChallengeData = GameDataManager.Instance.MultiplayerStateData.CurrentDailyChallengeData;
				if (dailyChallengeData != null)
				{
					GameAnalyticsSDK.GameAnalytics.NewDesignEvent(eventName + ":DailyChallengeId_" + dailyChallengeData.StaticData.ChallengeID);
				}
			}
			else if (GameDataManager.Instance.MultiplayerStateData.IsPlayingPackEvent)
			{
				var multiEventData = GameDataManager.Instance.MultiplayerStateData.CurrentPackEventData;
				if (multiEventData != null)
				{
					GameAnalyticsSDK.GameAnalytics.NewDesignEvent("PackEvent:" + eventName);
					if (sendTimeSpent)
					{
						GameAnalyticsSDK.GameAnalytics.NewDesignEvent("PackEvent:PlayTime", playingTimeCounter);
					}
					if (GameDataManager.Instance.PlayerStateData.BoughtStaminaRefill)
					{
						GameAnalyticsSDK.GameAnalytics.NewDesignEvent("PackEvent:RefillBoughtToPlay");
					}
					
					GameAnalyticsSDK.GameAnalytics.NewDesignEvent(eventName + ":PackEventId_" + multiEventData.StaticData.EventID);
				}
			}
			else
			{
				var multiEventData = GameDataManager.Instance.MultiplayerStateData.SelectedMultiEventData;
				if (multiEventData != null)
				{
					GameAnalyticsSDK.GameAnalytics.NewDesignEvent("MultiEvent:" + eventName);
					if (sendTimeSpent)
					{
						GameAnalyticsSDK.GameAnalytics.NewDesignEvent("MultiEvent:PlayTime", playingTimeCounter);
					}
					if (GameDataManager.Instance.PlayerStateData.BoughtStaminaRefill)
					{
						GameAnalyticsSDK.GameAnalytics.NewDesignEvent("MultiEvent:RefillBoughtToPlay");
					}
					
					GameAnalyticsSDK.GameAnalytics.NewDesignEvent(eventName + ":MultiEventId_" + multiEventData.StaticData.EventID + ":EtapeId_" + GameDataManager.Instance.MultiplayerStateData.SelectedEtapeId);
				}
			}
		}
		else
		{
			var competitionData = GameDataManager.Instance.CareerStateData.GetSelectedCompetition();
			if (competitionData != null)
			{
				GameAnalyticsSDK.GameAnalytics.NewDesignEvent(eventName + ":CompetitionId_" + competitionData.StaticData.CompetitionId + ":EtapeId_" + competitionData.GetSelectedEtapeData().StaticData.EtapeId);
			}
		}
		
		// The refill flag is cleared after every call in every mode, so a purchase is reported at
		// most once.
		GameDataManager.Instance.PlayerStateData.BoughtStaminaRefill = false;
	}	

	public void TutorialActionDone()
	{
		Adaptee.TutorialActionDone();
	}

	/// <summary>
	/// Slows the race to speed 0.5 and time scale 0.2. Both delays use unscaled time, so the
	/// particles appear after 1 real second and the animation ends after 5, despite the slow time
	/// scale.
	/// </summary>
	public void PlayWinAnimation(Cyclist cyclist) 
	{
		var IsSpecialMultiplayerTutorial = (GameDataManager.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode && IsMultiplayer && Tutorial.TutorialController.Instance.CurrentTutorialData != null);
		if (IsSpecialMultiplayerTutorial)
		{
			return;
		}
		if (Instance.IsTutorial)
		{
			TutorialUI.Instance.DisableWithoutFade();
			GameplayUI.Instance.BottomUI.gameObject.SetActive(false);
		}

		GameplayUI.Instance.PlayWinAnimation();		
		GameCamera.SetCameraFollowedCyclist(cyclist, false, true);
		GameCamera.PlayerWinZoomAnimation();

		SetFastForwardingSpeed(0.5f);
		Time.timeScale = 0.2f;
		GameplayUI.Instance.BottomUI.SetFastForwardingLabel();

		Coroutiner.CallMethodWithDelayUnscaled(() => { winParticlesAnimation.SetActive(true); }, 1f);
		Coroutiner.CallMethodWithDelayUnscaled(() => { this.EndWinAnimation(cyclist); }, 5f);
		
	}

	/// <summary>
	/// The tutorial branch hides the tutorial UI and advances the tutorial handler. The cast works
	/// because ScenePrepared creates that handler in tutorial mode when none was preset.
	/// </summary>
	void EndWinAnimation(Cyclist cyclist)
	{
		if (IsTutorial)
		{
			TutorialUI.Instance.DisableWithoutFade();
			(Adaptee as GameplayControllerHandlerTutorial).SetNextTutorialStep();	
		}
		else if (TutorialController.TUTORIAL_BREAK_I || TutorialController.INGAME_TUTORIAL_V)
		{
			// In these tutorials a win by the camera-followed player cyclist hides the tutorial
			// rectangle and resumes at speed 4; any other winner resumes at speed 1.
			if (cyclist.IsPlayerCyclist && cyclist == GameplayController.Instance.GameCamera.CameraFollowedCyclist)
			{
				TutorialUI.Instance.I5_MOVING_RECTANGLE.gameObject.SetActive(false);
				winParticlesAnimation.SetActive(false);
				
				GameplayUI.Instance.TopUI.InGameWinNotificationController.ShowNotification(cyclist);
				GameplayUI.Instance.EndWinAnimation();
				GameCamera.SetDefaultCameraZoom();
				
				Time.timeScale = 1;
				SetFastForwardingSpeed(4f);
				GameplayUI.Instance.BottomUI.SetFastForwardingLabel();
			}
			else
			{
				winParticlesAnimation.SetActive(false);
				
				GameplayUI.Instance.TopUI.InGameWinNotificationController.ShowNotification(cyclist);
				GameplayUI.Instance.EndWinAnimation();
				GameCamera.SetDefaultCameraZoom();
				
				Time.timeScale = 1;
				SetFastForwardingSpeed(1);
				GameplayUI.Instance.BottomUI.SetFastForwardingLabel();
			}
		}
		else
		{
			// Every other race restores time scale 1 and speed 1 after showing the win
			// notification.
			winParticlesAnimation.SetActive(false);
			
			GameplayUI.Instance.TopUI.InGameWinNotificationController.ShowNotification(cyclist);
			GameplayUI.Instance.EndWinAnimation();
			GameCamera.SetDefaultCameraZoom();
			
			Time.timeScale = 1;
			SetFastForwardingSpeed(1);
			GameplayUI.Instance.BottomUI.SetFastForwardingLabel();
		}
	}

	/// <summary>
	/// Forwards to the handler, so it needs ScenePrepared to have run.
	/// </summary>
	public System.Collections.Generic.List<Cyclist> FindVisibleCyclists(Cyclist teammatesOf = null, bool includeCyclist = true)
	{
		return Adaptee.FindVisibleCyclists(teammatesOf, includeCyclist);
	}

	public System.Collections.Generic.List<Cyclist> FindPlayerVisibleCyclists()
	{
		return Adaptee.FindPlayerVisibleCyclists();
	}
}
