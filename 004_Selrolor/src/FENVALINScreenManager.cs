/*
 * Coordinates the out-of-game menu: it picks the first screen on scene load, switches screens with
 * a sound and a fade, and routes Escape presses. It starts the tutorial stage that matches the
 * saved tutorial step. It shows the modals that the profile, progress sync and backend manager ask
 * for through callbacks. Static fields carry the redirect target and launch flags across scene
 * reloads, so whoever loads this scene sets SCREEN_TO_REDIRECT first and Awake reads it. Modals
 * are looked up lazily by name through ModalManager and cached in private fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using GameAnalyticsSDK;
using Selrolor.Belvinia.Entities;
using Selrolor.Belvinia.Protocol.BestHTTP;
using Selrolor.Social.Clans;
using Selrolor.FenvaLin;
using Selrolor.FenvaLin.Entities.Players;
using FenvaLin.Localization;
using FenvaLin.Player;
using FenvaLin.ResourcesManagement.Loading;
using FenvaLin.UI;
using UnityEngine;
using UnityEngine.SceneManagement;

public class FENVALINScreenManager : ScreenManager
{
	/// <summary>
	/// Screen that Awake opens after a scene load. NONE means no redirect, which lets Awake run its
	/// once-per-process launch promotion check instead.
	/// </summary>
	public enum ScreenToRedirectType
	{
		STAGE,
		MAIN,
		WEEKLY_EVENT,
		DAILY_CHALLENGE,
		HEAD_TO_HEAD,
		PACK_EVENT,
		NONE
	}

	public MainHUD topUI;

	public PlayerSurveyHandler PlayerSurveyHandler;

	public BelviniaBundleSceneLoader loginSceneLoader;

	public AbstractScreen StageScreen;

	public MainScreen MainScreen;

	public AbstractScreen TeamManagment;

	public AbstractScreen BikeScreen;

	public AbstractScreen WeeklyEventScreen;

	public AbstractScreen DailyChallengeScreen;

	public AbstractScreen LeaguesScreen;

	public ShopScreen ShopScreen;

	public AbstractScreen CyclistDetailScreen;

	public WheelOfFortuneScreen WheelOfFortuneScreen;

	public Animator AnimatorFade;

	public TutorialController TutorialController;

	public GameObject Tutorial;

	/// <summary>
	/// Static, so it outlives the scene. ReloadMain and the reload-needed popup set it to MAIN just
	/// before loading a new scene, and the next Awake switches on it.
	/// </summary>
	public static ScreenToRedirectType SCREEN_TO_REDIRECT = ScreenToRedirectType.NONE;

	public static bool TUTORIAL_ACTIVE = true;

	/// <summary>
	/// Static, so the GAME_LAUNCH promotion check runs at most once per process, on the first Awake
	/// that has no redirect target.
	/// </summary>
	static bool GAME_LAUNCH_CHECKED;

	/// <summary>
	/// Backing caches for the lazily resolved modal properties below; each stays null until
	/// ModalManager can supply the modal.
	/// </summary>
	private DownloadAssetsModalController _DownloadAssetsModal;

	private LevelUpModalController _LevelUpModal;

	private RateAppModalController _RateAppModal;

	private SpecialRewardModalController _SpecialRewardModal;

	private AbstractModalController _SyncProgressModal;

	private AbstractModalController _SessionExpiredModal;

	private AbstractModalController _NoInternetModal;

	private AbstractModalController _ServerBusyModal;

	private AbstractModalController _ServerErrorModal;

	private NoSpaceAvailableModalController _NoSpaceAvailableModal;

	private AbstractModalController _FatalErrorModal;

	private LeagueRewardsModal _LeagueRewardsModal;

	private SurveyQuestionModal _SurveyQuestionModal;

	private SurveyRewardModal _SurveyRewardModal;

	private BuyJerseyModal _BuyJerseyModal;

	private DisappearingMessageModal _DisappearingMessageModal;

	private IAPGrantedClaimModal _IAPGrantedClaimModal;

	private CareerTweetModal _CareerTweetModal;

	private AbstractModalController _MaintenancePopup;

	/// <summary>
	/// Every modal property follows this pattern: look the modal up by its name on first use and
	/// cache it. If ModalManager.Instance is null, or the lookup returns null, the property returns
	/// null and tries again next time, so callers check for null before use.
	/// </summary>
	private DownloadAssetsModalController DownloadAssetsModal
	{
		get
		{
			if (_DownloadAssetsModal == null && ModalManager.Instance != null)
			{
				_DownloadAssetsModal = ModalManager.Instance.GetModal<DownloadAssetsModalController>("DownloadAssetsModal");
			}
			return _DownloadAssetsModal;
		}
	}

	private LevelUpModalController LevelUpModal
	{
		get
		{
			if (_LevelUpModal == null && ModalManager.Instance != null)
			{
				_LevelUpModal = ModalManager.Instance.GetModal<LevelUpModalController>("LevelUpModal");
			}
			return _LevelUpModal;
		}
	}

	public RateAppModalController RateAppModal
	{
		get
		{
			if (_RateAppModal == null && ModalManager.Instance != null)
			{
				_RateAppModal = ModalManager.Instance.GetModal<RateAppModalController>("RateAppModal");
			}
			return _RateAppModal;
		}
	}

	private SpecialRewardModalController SpecialRewardModal
	{
		get
		{
			if (_SpecialRewardModal == null && ModalManager.Instance != null)
			{
				_SpecialRewardModal = ModalManager.Instance.GetModal<SpecialRewardModalController>("SpecialRewardModal");
			}
			return _SpecialRewardModal;
		}
	}

	private AbstractModalController SyncProgressModal
	{
		get
		{
			if (_SyncProgressModal == null && ModalManager.Instance != null)
			{
				_SyncProgressModal = ModalManager.Instance.GetModal<AbstractModalController>("SyncProgressModal");
			}
			return _SyncProgressModal;
		}
	}

	private AbstractModalController SessionExpiredModal
	{
		get
		{
			if (_SessionExpiredModal == null && ModalManager.Instance != null)
			{
				_SessionExpiredModal = ModalManager.Instance.GetModal<AbstractModalController>("SessionExpiredModal");
			}
			return _SessionExpiredModal;
		}
	}

	private AbstractModalController NoInternetModal
	{
		get
		{
			if (_NoInternetModal == null && ModalManager.Instance != null)
			{
				_NoInternetModal = ModalManager.Instance.GetModal<AbstractModalController>("NoInternetModal");
			}
			return _NoInternetModal;
		}
	}

	private AbstractModalController ServerBusyModal
	{
		get
		{
			if (_ServerBusyModal == null && ModalManager.Instance != null)
			{
				_ServerBusyModal = ModalManager.Instance.GetModal<AbstractModalController>("ServerBusyModal");
			}
			return _ServerBusyModal;
		}
	}

	private AbstractModalController ServerErrorModal
	{
		get
		{
			if (_ServerErrorModal == null && ModalManager.Instance != null)
			{
				_ServerErrorModal = ModalManager.Instance.GetModal<AbstractModalController>("ServerErrorModal");
			}
			return _ServerErrorModal;
		}
	}

	private NoSpaceAvailableModalController NoSpaceAvailableModal
	{
		get
		{
			if (_NoSpaceAvailableModal == null && ModalManager.Instance != null)
			{
				_NoSpaceAvailableModal = ModalManager.Instance.GetModal<NoSpaceAvailableModalController>("NoSpaceAvailableModal");
			}
			return _NoSpaceAvailableModal;
		}
	}

	private AbstractModalController FatalErrorModal
	{
		get
		{
			if (_FatalErrorModal == null && ModalManager.Instance != null)
			{
				_FatalErrorModal = ModalManager.Instance.GetModal<AbstractModalController>("FatalErrorModal");
			}
			return _FatalErrorModal;
		}
	}

	public LeagueRewardsModal LeagueRewardsModal
	{
		get
		{
			if (_LeagueRewardsModal == null && ModalManager.Instance != null)
			{
				_LeagueRewardsModal = ModalManager.Instance.GetModal<LeagueRewardsModal>("LeagueRewardsModal");
			}
			return _LeagueRewardsModal;
		}
	}

	public SurveyQuestionModal SurveyQuestionModal
	{
		get
		{
			if (_SurveyQuestionModal == null && ModalManager.Instance != null)
			{
				_SurveyQuestionModal = ModalManager.Instance.GetModal<SurveyQuestionModal>("SurveyQuestionModal");
			}
			return _SurveyQuestionModal;
		}
	}

	public SurveyRewardModal SurveyRewardModal
	{
		get
		{
			if (_SurveyRewardModal == null && ModalManager.Instance != null)
			{
				_SurveyRewardModal = ModalManager.Instance.GetModal<SurveyRewardModal>("SurveyRewardModal");
			}
			return _SurveyRewardModal;
		}
	}

	public BuyJerseyModal BuyJerseyModal
	{
		get
		{
			if (_BuyJerseyModal == null && ModalManager.Instance != null)
			{
				_BuyJerseyModal = ModalManager.Instance.GetModal<BuyJerseyModal>("BuyJerseyModal");
			}
			return _BuyJerseyModal;
		}
	}

	public DisappearingMessageModal DisappearingMessageModal
	{
		get
		{
			if (_DisappearingMessageModal == null && ModalManager.Instance != null)
			{
				_DisappearingMessageModal = ModalManager.Instance.GetModal<DisappearingMessageModal>("DisappearingMessageModal");
			}
			return _DisappearingMessageModal;
		}
	}

	public IAPGrantedClaimModal IAPGrantedClaimModal
	{
		get
		{
			if (_IAPGrantedClaimModal == null && ModalManager.Instance != null)
			{
				_IAPGrantedClaimModal = ModalManager.Instance.GetModal<IAPGrantedClaimModal>("IAPGrantedClaimModal");
			}
			return _IAPGrantedClaimModal;
		}
	}

	public CareerTweetModal CareerTweetModal
	{
		get
		{
			if (_CareerTweetModal == null && ModalManager.Instance != null)
			{
				_CareerTweetModal = ModalManager.Instance.GetModal<CareerTweetModal>("CareerTweetModal");
			}
			return _CareerTweetModal;
		}
	}

	private AbstractModalController MaintenancePopup
	{
		get
		{
			if (_MaintenancePopup == null && ModalManager.Instance != null)
			{
				_MaintenancePopup = ModalManager.Instance.GetModal<AbstractModalController>("MaintenancePopupModal");
			}
			return _MaintenancePopup;
		}
	}

	/// <summary>
	/// Chooses the opening screen and starts any pending tutorial.
	/// AdjustTutorialStepAfterGameUpdate runs before the step is read, so the step used below is
	/// the adjusted one. ModalManager.Instance is used directly here, so it has to exist before
	/// this Awake runs.
	/// </summary>
	public override void Awake()
	{
		base.Awake();
		// Activates every registered modal and every screen object.
		ModalManager.Instance.modals.ForEach(delegate(AbstractModalController c)
		{
			c.gameObject.SetActive(true);
		});
		Array.ForEach(screenList, delegate(AbstractScreen c)
		{
			c.gameObject.SetActive(true);
		});
		AdjustTutorialStepAfterGameUpdate();
		// Resets both promo purchase counters every time the menu scene loads.
		Singleton<GameDataManager>.Instance.PlayerStateData.AmountOfPromosBoughtWithoutLeavingOutgame = 0;
		Singleton<GameDataManager>.Instance.PlayerStateData.AmountOfBikePromosBoughtWithoutLeavingOutgame = 0;
		int tutorialStep = Singleton<PlayerProfile>.Instance.GetTutorialStep();
		// Each redirect case sets currentScreen directly instead of calling Change, so no select
		// sound or fade plays on scene load.
		if (SCREEN_TO_REDIRECT != ScreenToRedirectType.NONE)
		{
			switch (SCREEN_TO_REDIRECT)
			{
			case ScreenToRedirectType.STAGE:
				// Results are shown only once the tutorial is off or past step 17. During an
				// earlier tutorial step, nothing is set here and the tutorial logic below decides
				// the screen.
				if (!TutorialController.EnabledTutorial || tutorialStep >= 18)
				{
					Singleton<AdsManager>.Instance.CheckIfInterstitialIsNeeded(SCREEN_TO_REDIRECT);
					(StageScreen as StagesScreen).ShowResults();
					currentScreen = StageScreen;
					// Passing true makes the promotion check wait 7 seconds instead of 4 and marks
					// it as after a career race.
					Coroutiner.StartCoroutine(CheckForPromotionsDelayed(true));
				}
				break;
			case ScreenToRedirectType.MAIN:
				currentScreen = MainScreen;
				break;
			case ScreenToRedirectType.WEEKLY_EVENT:
				Singleton<AdsManager>.Instance.CheckIfInterstitialIsNeeded(SCREEN_TO_REDIRECT);
				// Setup runs only when a multiplayer event is selected. The weekly screen is still
				// opened if there is none.
				if (Singleton<GameDataManager>.Instance.MultiplayerStateData != null && Singleton<GameDataManager>.Instance.MultiplayerStateData.SelectedMultiEventData != null)
				{
					(WeeklyEventScreen as WeeklyScreen).Setup(Singleton<GameDataManager>.Instance.MultiplayerStateData.SelectedMultiEventData.TournamentType);
				}
				currentScreen = WeeklyEventScreen;
				Coroutiner.StartCoroutine(CheckForPromotionsDelayed());
				break;
			case ScreenToRedirectType.DAILY_CHALLENGE:
				Singleton<AdsManager>.Instance.CheckIfInterstitialIsNeeded(SCREEN_TO_REDIRECT);
				if (Singleton<GameDataManager>.Instance.MultiplayerStateData != null && Singleton<GameDataManager>.Instance.MultiplayerStateData.CurrentDailyChallengeData != null)
				{
					(DailyChallengeScreen as DailyChallengeScreen).Setup();
				}
				currentScreen = DailyChallengeScreen;
				Coroutiner.StartCoroutine(CheckForPromotionsDelayed());
				break;
			case ScreenToRedirectType.HEAD_TO_HEAD:
				Singleton<AdsManager>.Instance.CheckIfInterstitialIsNeeded(SCREEN_TO_REDIRECT);
				currentScreen = LeaguesScreen;
				Coroutiner.StartCoroutine(CheckForPromotionsDelayed());
				break;
			case ScreenToRedirectType.PACK_EVENT:
				Singleton<AdsManager>.Instance.CheckIfInterstitialIsNeeded(SCREEN_TO_REDIRECT);
				// The pack-event redirect opens the main screen and asks it to scroll to the pack
				// event window.
				currentScreen = MainScreen;
				(MainScreen as global::MainScreen).ScrollToPackEventWindow = true;
				Coroutiner.StartCoroutine(CheckForPromotionsDelayed());
				break;
			}
		}
		else if (!GAME_LAUNCH_CHECKED)
		{
			// Set before the coroutine starts, so a later Awake in the same process never queues a
			// second launch check.
			GAME_LAUNCH_CHECKED = true;
			Coroutiner.StartCoroutine(CheckForPromotionsDelayed(false, PromotionWhenToStart.GAME_LAUNCH));
		}
		// The fatal error modal's confirm button reloads the menu scene with MAIN as the redirect
		// target.
		if (FatalErrorModal != null)
		{
			FatalErrorModal.confirmCallback = ReloadMain;
		}
		// All tutorial objects are disabled first. A tutorial is started only if it is enabled and
		// the step maps to a tutorial flag.
		bool tutorialStarted = false;
		TutorialController.DisableAll();
		if (TutorialController.EnabledTutorial && ShouldStartOnTutorial(tutorialStep))
		{
			tutorialStarted = RunProperTutorial(tutorialStep);
		}
		// Menu sounds and outgame music load only when RunProperTutorial returned false. It
		// returns true only for in-game tutorials, which leave for the gameplay scene.
		if (!tutorialStarted)
		{
			Singleton<SoundManager>.Instance.LoadSounds("MainMenu");
			Singleton<SoundManager>.Instance.PlayMusic("OUTGAME_MUSIC", true, 15f);
		}
		CheckBelviniaMaintenance();
	}

	/// <summary>
	/// Waits in real time, so pauses through timeScale do not stretch the delay, then runs the
	/// promotion check with the given trigger and career flag.
	/// </summary>
	private IEnumerator CheckForPromotionsDelayed(bool playedCareer = false, PromotionWhenToStart when = PromotionWhenToStart.AFTER_GAMEPLAY)
	{
		if (playedCareer)
		{
			yield return new WaitForSecondsRealtime(7f);
		}
		else
		{
			yield return new WaitForSecondsRealtime(4f);
		}
		Singleton<GameDataManager>.Instance.PlayerStateData.CheckForPromotions(null, when, playedCareer, false);
	}

	public void ShowFatalError()
	{
		OpenInteractiveElement(FatalErrorModal);
	}

	/// <summary>
	/// Ignored while the break tutorial flag is set, so the player cannot leave the stage screen
	/// during it.
	/// </summary>
	public void ToMainHub()
	{
		if (!global::TutorialController.TUTORIAL_BREAK_I)
		{
			Change(MainScreen);
		}
	}

	/// <summary>
	/// Sets the static page index before switching, so the team screen can open on that tab.
	/// </summary>
	public void ToTeam(int tabId)
	{
		TeamManagmentScreen.CURRENT_PAGE = tabId;
		Change(TeamManagment);
	}

	public void ToBike()
	{
		Change(BikeScreen);
	}

	public void QuitGame()
	{
		Application.Quit();
	}

	public void ToStage()
	{
		Change(StageScreen);
	}

	/// <summary>
	/// Sets the redirect target before the load, so the next Awake opens MainScreen.
	/// </summary>
	public void ReloadMain()
	{
		SCREEN_TO_REDIRECT = ScreenToRedirectType.MAIN;
		SceneRedirector.LoadScene("MainMenu", "menu-scene");
	}

	/// <summary>
	/// Registers the popup callbacks after base startup. It then asks the IAP manager for purchases
	/// that were paid but not granted, and shows them through ShowIAPBoughtButNotGiven.
	/// </summary>
	public override void Start()
	{
		base.Start();
		(WheelOfFortuneScreen as WheelOfFortuneScreen).Init();
		InitializePopups();
		Coroutiner.StartCoroutine(Singleton<FenvaLin.Shop.IAPManager>.Instance.CheckIfThereIsAnythingToGiveToPlayer(ShowIAPBoughtButNotGiven));
	}

	/// <summary>
	/// Shows only the first pending purchase and removes it from the shared list; any others stay
	/// queued. For example, with three pending entries one modal opens and two remain.
	/// </summary>
	private void ShowIAPBoughtButNotGiven()
	{
		List<FenvaLin.Shop.IAPManager.PurchaseData> notGiven = Singleton<FenvaLin.Shop.IAPManager>.Instance.BoughtItemsButNotGiven;
		if (notGiven.Count > 0)
		{
			IAPGrantedClaimModal.Setup(notGiven[0]);
			notGiven.RemoveAt(0);
		}
	}

	/// <summary>
	/// The ScreenModel overload plays the select sound itself, bypasses the clan-scene check of the
	/// callbacks overload, and then hides the HUD and starts the fade like ChangeWithoutSound.
	/// </summary>
	public override void Change(AbstractScreen _screen, ScreenModel _params)
	{
		Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
		base.Change(_screen, _params);
		hideUI();
		AnimatorFade.SetTrigger("TransitionIn");
	}

	/// <summary>
	/// An empty callback list routes this call through the overload that handles open clan views.
	/// </summary>
	public override void Change(AbstractScreen _screen)
	{
		Change(_screen, new List<Action>());
	}

	/// <summary>
	/// A CurrentView other than 0 means a clan view is open. The caller's callbacks are then
	/// replaced by a single callback that unloads the clan scene, and the passed list is not used.
	/// </summary>
	public override void Change(AbstractScreen _screen, List<Action> callbacks)
	{
		if (ClanSystem.CurrentView != 0)
		{
			callbacks = new List<Action>();
			callbacks.Add(topUI.UnloadCurrentClanScene);
		}
		Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
		ChangeWithoutSound(_screen, callbacks);
	}

	/// <summary>
	/// Hides the HUD and fires the fade's TransitionIn trigger after the base switch.
	/// startTransitionIn later restores the HUD for the new screen and fires TransitionOut.
	/// </summary>
	public void ChangeWithoutSound(AbstractScreen _screen, List<Action> callbacks = null)
	{
		base.Change(_screen, callbacks);
		hideUI();
		AnimatorFade.SetTrigger("TransitionIn");
	}

	/// <summary>
	/// Refreshes the HUD for whatever currentScreen is now, then plays the fade-out.
	/// </summary>
	public override void startTransitionIn()
	{
		topUI.updateHUD(currentScreen);
		AnimatorFade.SetTrigger("TransitionOut");
	}

	public void refreshUI()
	{
		topUI.refresh();
	}

	public void hideUI()
	{
		topUI.hideHUD();
	}

	public void hideBottomUI()
	{
		topUI.hideBottomHUD();
	}

	public void showBottomUI()
	{
		topUI.showBottomHUD();
	}

	public void updateUI()
	{
		topUI.updateHUD(currentScreen);
	}

	/// <summary>
	/// Escape works as a back button. Outside the clan list it is ignored while a mandatory
	/// tutorial runs or an interactive element is open. In the clan list it closes an extra popup
	/// first, then a nested view, and from a first-level view it goes home.
	/// </summary>
	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			if (topUI.CurrentScene != MainHUD.ECurrentScene.ClanList)
			{
				if (global::TutorialController.IsMandatoryTutorialInProgress() || ElementEnabled)
				{
					return;
				}
				CustomPrevScreen();
				topUI.HideBackButton();
			}
			else if (!ElementEnabled)
			{
				if (ClanSystem.PopupOpened && ClanSystem.CloseAdditionalPopup != null)
				{
					ClanSystem.CloseAdditionalPopup();
				}
				else if (!ClanSystem.IsViewFirstLevel(ClanSystem.CurrentView))
				{
					ClanSystem.CloseView(ClanSystem.CurrentView);
				}
				else
				{
					topUI.TakeMeToHomeScreen();
				}
			}
		}
	}

	/// <summary>
	/// Maps the saved step to a static tutorial flag and returns whether a tutorial should start.
	/// Steps 2 and 3 are first remapped to 4 and 5. Any step outside 1 and 4–17 (0, negative, or 18
	/// and up) returns false and turns the tutorial off on this controller.
	/// </summary>
	private bool ShouldStartOnTutorial(int tutorialStep)
	{
		if (tutorialStep == 2)
		{
			tutorialStep = 4;
		}
		else if (tutorialStep == 3)
		{
			tutorialStep = 5;
		}
		// Only one flag is set per call. RunProperTutorial checks the in-game flags first, then
		// the break and outgame ones in a fixed order.
		bool startOnTutorial = true;
		if (tutorialStep == 1)
		{
			global::TutorialController.INGAME_TUTORIAL_I = true;
		}
		else if (tutorialStep == 2 || tutorialStep == 3)
		{
			global::TutorialController.TUTORIAL_BREAK_I = true;
			Debug.LogError("Tutorial break is initialized, shouldnt be the case!");
		}
		else if (tutorialStep == 5 || tutorialStep == 4)
		{
			// At steps 4 and 5 the choice depends on ownership. If no bought cyclist is a
			// sprinter, CyclistData gets null static data and the first outgame tutorial runs.
			// Otherwise the second in-game tutorial runs.
			List<int> boughtCyclistsIds = Singleton<PlayerInventory>.Instance.BoughtCyclistsIds;
			CyclistData cyclistData = new CyclistData(Singleton<GameDataManager>.Instance.CyclistsStaticDataList.Find((CyclistStaticData cyclist) => boughtCyclistsIds.Contains(cyclist.CyclistId) && cyclist.Type == CyclistType.SPRINTER), null);
			if (cyclistData.StaticData == null)
			{
				global::TutorialController.OUTGAME_TUTORIAL_I = true;
			}
			else
			{
				global::TutorialController.INGAME_TUTORIAL_II = true;
			}
		}
		else if (tutorialStep == 6)
		{
			global::TutorialController.INGAME_TUTORIAL_II = true;
		}
		else if (tutorialStep == 7 || tutorialStep == 8)
		{
			global::TutorialController.OUTGAME_TUTORIAL_II = true;
		}
		else if (tutorialStep == 9)
		{
			global::TutorialController.INGAME_TUTORIAL_III = true;
		}
		else if (tutorialStep == 10 || tutorialStep == 11)
		{
			global::TutorialController.OUTGAME_TUTORIAL_III = true;
		}
		else if (tutorialStep == 12)
		{
			global::TutorialController.INGAME_TUTORIAL_IV = true;
		}
		else if (tutorialStep == 13 || tutorialStep == 14)
		{
			global::TutorialController.OUTGAME_TUTORIAL_IV = true;
		}
		else if (tutorialStep == 15)
		{
			global::TutorialController.INGAME_TUTORIAL_V = true;
		}
		else if (tutorialStep == 16 || tutorialStep == 17)
		{
			global::TutorialController.OUTGAME_TUTORIAL_V = true;
		}
		else
		{
			// Disables the tutorial on this controller; the STAGE redirect in Awake also reads
			// EnabledTutorial.
			startOnTutorial = false;
			TutorialController.EnabledTutorial = false;
		}
		return startOnTutorial;
	}

	/// <summary>
	/// Acts on the flags set by ShouldStartOnTutorial. In-game tutorials prepare the team,
	/// deactivate this manager and load the gameplay scene on competition 1001, then return true.
	/// Break and outgame tutorials pick a menu screen and update the tutorial controller, then
	/// return false so Awake still starts the menu music.
	/// </summary>
	private bool RunProperTutorial(int tutorialStep)
	{
		if (global::TutorialController.INGAME_TUTORIAL_I || global::TutorialController.INGAME_TUTORIAL_II || global::TutorialController.INGAME_TUTORIAL_III || global::TutorialController.INGAME_TUTORIAL_IV || global::TutorialController.INGAME_TUTORIAL_V)
		{
			if (global::TutorialController.INGAME_TUTORIAL_II)
			{
				// The second in-game tutorial needs a sprinter in the first team. If there is
				// none, one is built from the bought sprinters and put in place by ReplaceCyclist
				// with arguments 0 and 2.
				CyclistData cyclistData = Singleton<GameDataManager>.Instance.PlayerStateData.TeamDataList[0].Cyclists.Find((CyclistData c) => c.StaticData.Type == CyclistType.SPRINTER);
				if (cyclistData == null)
				{
					List<int> boughtCyclistsIds = Singleton<PlayerInventory>.Instance.BoughtCyclistsIds;
					cyclistData = new CyclistData(Singleton<GameDataManager>.Instance.CyclistsStaticDataList.Find((CyclistStaticData cyclist) => boughtCyclistsIds.Contains(cyclist.CyclistId) && cyclist.Type == CyclistType.SPRINTER), null);
					Singleton<GameDataManager>.Instance.PlayerStateData.ReplaceCyclist(0, 2, cyclistData);
				}
			}
			else if (global::TutorialController.INGAME_TUTORIAL_V)
			{
				// In the fifth in-game tutorial, only sprinters are marked as player-selected
				// leaders; every other cyclist in the first team has the flag cleared.
				for (int i = 0; i < Singleton<GameDataManager>.Instance.PlayerStateData.TeamDataList[0].Cyclists.Count; i++)
				{
					Singleton<GameDataManager>.Instance.PlayerStateData.TeamDataList[0].Cyclists[i].IsPlayerSelectedLeader = Singleton<GameDataManager>.Instance.PlayerStateData.TeamDataList[0].Cyclists[i].StaticData.Type == CyclistType.SPRINTER;
				}
			}
			Singleton<TrainingManager>.Instance.SpeedUpAllExistingTrainings();
			Tutorial.SetActive(value: false);
			// Deactivates this manager's object before the gameplay scene load, which happens
			// inside the LoadDynamicData callback.
			base.gameObject.SetActive(value: false);
			Singleton<GameDataManager>.Instance.CareerStateData.InitInside();
			Singleton<GameDataManager>.Instance.CareerStateData.SetSelectedCompetition(1001);
			// A fresh team is set up only if competition 1001 is not already in progress. Either
			// way the selected stage is set to the current one before loading gameplay.
			Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition().LoadDynamicData(delegate
			{
				CompetitionStateData selectedCompetition = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition();
				if (!selectedCompetition.IsInProgress)
				{
					selectedCompetition.InitializeWithTeam(new TeamData(null, true, false), forceWithoutSponsor: true);
				}
				selectedCompetition.SelectedEtapeId = selectedCompetition.CurrentEtapeId;
				SceneRedirector.LoadScene("Gameplay", "gameplay-scene");
			});
			// Takes the lowest set in-game flag: for example, with only INGAME_TUTORIAL_IV set
			// this gives 4, and when none of I–IV is set it gives 5. The number goes into the
			// analytics event name.
			int ingameTutorialNumber = (global::TutorialController.INGAME_TUTORIAL_I ? 1 : (global::TutorialController.INGAME_TUTORIAL_II ? 2 : (global::TutorialController.INGAME_TUTORIAL_III ? 3 : ((!global::TutorialController.INGAME_TUTORIAL_IV) ? 5 : 4))));
			GameAnalytics.NewDesignEvent("Tutorial:TutorialBeforeIngame" + ingameTutorialNumber + ":Step01");
			return true;
		}
		// Break tutorial: the stage screen is preset. If the competition is not in progress,
		// progress data is fetched, dynamic data is loaded, and the view changes to StageScreen.
		if (global::TutorialController.TUTORIAL_BREAK_I)
		{
			Tutorial.SetActive(value: true);
			Singleton<GameDataManager>.Instance.CareerStateData.InitInside();
			Singleton<GameDataManager>.Instance.CareerStateData.SetSelectedCompetition(1001);
			currentScreen = StageScreen;
			if (!Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition().IsInProgress)
			{
				Singleton<PlayerProfile>.Instance.PlayerProgress.GetLVL3ProgressData(1001, delegate
				{
					Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition().LoadDynamicData(delegate
					{
					});
					Change(StageScreen);
				});
			}
			TutorialController.UpdateTutorial(GlobalTutorialStep.BREAK_I);
			TutorialController.ShowResultScreenIfNeeded(tutorialStep);
		}
		else if (global::TutorialController.OUTGAME_TUTORIAL_I)
		{
			Tutorial.SetActive(value: true);
			currentScreen = TeamManagment;
			TutorialController.UpdateTutorial(GlobalTutorialStep.OUTGAME_I);
			TutorialController.ShowResultScreenIfNeeded(tutorialStep);
		}
		else if (global::TutorialController.OUTGAME_TUTORIAL_II)
		{
			Tutorial.SetActive(value: true);
			currentScreen = TeamManagment;
			TutorialController.UpdateTutorial(GlobalTutorialStep.OUTGAME_II);
			TutorialController.ShowResultScreenIfNeeded(tutorialStep);
		}
		else if (global::TutorialController.OUTGAME_TUTORIAL_III)
		{
			Tutorial.SetActive(value: true);
			currentScreen = TeamManagment;
			TutorialController.UpdateTutorial(GlobalTutorialStep.OUTGAME_III);
			TutorialController.ShowResultScreenIfNeeded(tutorialStep);
		}
		else if (global::TutorialController.OUTGAME_TUTORIAL_IV)
		{
			// At step 14 the team-name flow starts, but only if the profile has no unique team
			// name yet. No currentScreen is set for this tutorial.
			if (tutorialStep == 14)
			{
				SelectTeamName();
			}
			Tutorial.SetActive(value: true);
			TutorialController.UpdateTutorial(GlobalTutorialStep.OUTGAME_IV);
			TutorialController.ShowResultScreenIfNeeded(tutorialStep);
		}
		else if (global::TutorialController.OUTGAME_TUTORIAL_V)
		{
			Tutorial.SetActive(value: true);
			currentScreen = BikeScreen;
			TutorialController.UpdateTutorial(GlobalTutorialStep.OUTGAME_V);
			// At step 16 the last career stage result pops up after 0.5 seconds. Dynamic data is
			// loaded first if the competition is not in progress.
			if (tutorialStep == 16)
			{
				Singleton<GameDataManager>.Instance.CareerStateData.InitInside();
				Singleton<GameDataManager>.Instance.CareerStateData.SetSelectedCompetition(1001);
				if (!Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition().IsInProgress)
				{
					Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition().LoadDynamicData(delegate
					{
						Coroutiner.CallMethodWithDelay(delegate
						{
							CareerResultsPopup.Setup(Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition().GetLastPlayedStageData());
						}, 0.5f);
					});
				}
				else
				{
					Coroutiner.CallMethodWithDelay(delegate
					{
						CareerResultsPopup.Setup(Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition().GetLastPlayedStageData());
					}, 0.5f);
				}
			}
		}
		// Also reached when no flag matched, so no tutorial was started.
		return false;
	}

	/// <summary>
	/// Runs once per profile. If the stored adjustment marker is not "2.3.3" and the profile's
	/// creation version is below 134 after removing dots, every step above 2 is shifted up by 2.
	/// The marker is then saved so the shift is not applied again.
	/// </summary>
	private void AdjustTutorialStepAfterGameUpdate()
	{
		string profileCreatedOnAppVersion = Singleton<PlayerProfile>.Instance.GetPropertyAsString("PrflCretedOnAppVer");
		string tutorialAdjustedOnAppVersion = Singleton<PlayerProfile>.Instance.GetPropertyAsString("TutAdjAppVer");
		// A missing marker counts as "1.0.0", which never equals "2.3.3", so profiles without the
		// marker are always processed.
		tutorialAdjustedOnAppVersion = (string.IsNullOrEmpty(tutorialAdjustedOnAppVersion) ? "1.0.0" : tutorialAdjustedOnAppVersion);
		// Dots are stripped before parsing: "1.2.0" becomes 120, which is below 134 and triggers
		// the shift. A missing value counts as 100. A value with non-digit characters makes
		// int.Parse throw a FormatException.
		int profileCreatedOnVersionNumber = (string.IsNullOrEmpty(profileCreatedOnAppVersion) ? 100 : int.Parse(profileCreatedOnAppVersion.Replace(".", string.Empty)));
		if (tutorialAdjustedOnAppVersion != "2.3.3")
		{
			if (profileCreatedOnVersionNumber < 134)
			{
				int tutorialStep = Singleton<PlayerProfile>.Instance.GetTutorialStep();
				// Step 5 becomes 7 and step 2 stays 2. This keeps old saves in line with the step
				// numbers ShouldStartOnTutorial uses.
				if (tutorialStep > 2)
				{
					tutorialStep += 2;
				}
				Singleton<PlayerProfile>.Instance.SetTutorialStep(tutorialStep, false);
			}
			Singleton<PlayerProfile>.Instance.SetProperty("TutAdjAppVer", "2.3.3");
			Singleton<PlayerProfile>.Instance.UpdateProfile(delegate
			{
			});
		}
	}

	/// <summary>
	/// Hooks this manager into the profile, progress and backend singletons by assigning their
	/// callback fields, which replaces any callbacks set before.
	/// </summary>
	private void InitializePopups()
	{
		Singleton<PlayerProfile>.Instance.SpecialRewardCallback = delegate
		{
			OpenInteractiveElement(SpecialRewardModal);
		};
		Singleton<PlayerProfile>.Instance.LevelUpCallback = delegate(int levelReached, ItemsCollection rewards, Action callback)
		{
			print("LEVEL UP");
			LevelUpModal.PrepareToShow(levelReached, rewards, callback);
			OpenInteractiveElement(LevelUpModal);
		};
		// The sync modal opens half a second after synchronizing starts.
		PlayerProgress.OnSynchronizingCallback = delegate
		{
			Coroutiner.CallMethodWithDelay(delegate
			{
				OpenInteractiveElement(SyncProgressModal);
			}, 0.5f);
		};
		// Two seconds after sync ends the modal is closed. If its component is disabled, its
		// object is also deactivated.
		PlayerProgress.SynchronizationCompleteCallback = delegate
		{
			Coroutiner.CallMethodWithDelay(delegate
			{
				if (SyncProgressModal.enabled)
				{
					SyncProgressModal.Close();
				}
				else
				{
					SyncProgressModal.Close();
					SyncProgressModal.gameObject.SetActive(value: false);
				}
			}, 2f);
		};
		// Backend events map one-to-one onto the modal handlers below; each handler does nothing
		// while its modal cannot be resolved.
		Singleton<BelviniaManager>.Instance.OnSessionExpiredException = OnSessionExpired;
		Singleton<BelviniaManager>.Instance.OnInternetConnectionLost = OnInternetConnectionLost;
		Singleton<BelviniaManager>.Instance.OnInternetConnectionRestored = OnInternetConnectionRestored;
		Singleton<BelviniaManager>.Instance.OnServerErrorException = OnServerError;
		Singleton<BelviniaManager>.Instance.OnServerBusyErrorException = OnServerBusyError;
		Singleton<BelviniaManager>.Instance.OnDownloadStarted = OnDownloadStarted;
		Singleton<BelviniaManager>.Instance.OnNoFreeSpaceOnDevice = ShowNoSpaceAvailablePopup;
	}

	/// <summary>
	/// Hands the active downloader to the download modal before opening it.
	/// OnInternetConnectionRestored later asks the same modal to retry.
	/// </summary>
	private void OnDownloadStarted(IBelviniaDownloader downloader)
	{
		if (DownloadAssetsModal != null)
		{
			DownloadAssetsModal.SetDownloader(downloader);
			OpenInteractiveElement(DownloadAssetsModal);
		}
	}

	internal void openTutorialLevelUp()
	{
		print("TUTORIAL LEVEL UP");
		topUI.hideHUD();
	}

	/// <summary>
	/// Opens the team-name flow only when the profile has no unique team name.
	/// </summary>
	internal void SelectTeamName()
	{
		if (string.IsNullOrEmpty(Singleton<PlayerProfile>.Instance.UniqueTeamName))
		{
			GoToTeamNameChangeScreen();
		}
	}

	/// <summary>
	/// Shows the waiting popup, then starts loading the login scene, where the team name is set.
	/// </summary>
	public void GoToTeamNameChangeScreen()
	{
		Helpers.ShowWaitingPopup(true);
		loginSceneLoader.StartLoading();
	}

	public bool ErrorPopupVisible()
	{
		// True only when the server error modal exists and is active in the hierarchy.
		return ServerErrorModal != null && ServerErrorModal.gameObject.activeInHierarchy;
	}

	public void ShowServerErrorPopup()
	{
		OnServerError(null);
	}

	private void ShowNoSpaceAvailablePopup(ulong spaceNeeded, ulong spaceAvailable)
	{
		if (NoSpaceAvailableModal != null)
		{
			NoSpaceAvailableModal.Init(spaceNeeded, spaceAvailable);
			OpenInteractiveElement(NoSpaceAvailableModal);
		}
	}

	private void OnServerBusyError()
	{
		if (ServerBusyModal != null)
		{
			OpenInteractiveElement(ServerBusyModal);
		}
	}

	/// <summary>
	/// A null param leaves the extra label empty; otherwise it reads "error: " followed by the
	/// param. The label is set only when the modal is a GenericInformationPopup, and the modal
	/// opens either way.
	/// </summary>
	private void OnServerError(string param)
	{
		if (ServerErrorModal != null)
		{
			if (ServerErrorModal is GenericInformationPopup)
			{
				(ServerErrorModal as GenericInformationPopup).SetAdditionalTextLabel((param != null) ? ("error: " + param) : string.Empty);
			}
			OpenInteractiveElement(ServerErrorModal);
		}
	}

	private void OnSessionExpired()
	{
		if (SessionExpiredModal != null)
		{
			OpenInteractiveElement(SessionExpiredModal);
		}
	}

	private void OnInternetConnectionLost()
	{
		if (NoInternetModal != null)
		{
			OpenInteractiveElement(NoInternetModal);
		}
	}

	/// <summary>
	/// Closes the no-internet modal, and resumes the asset download if the download modal is still
	/// active and enabled.
	/// </summary>
	private void OnInternetConnectionRestored()
	{
		if (NoInternetModal != null)
		{
			NoInternetModal.Close();
		}
		if (DownloadAssetsModal != null && DownloadAssetsModal.isActiveAndEnabled)
		{
			DownloadAssetsModal.RetryDownload();
		}
	}

	/// <summary>
	/// Starts the backend maintenance check as a coroutine and the game maintenance check as a
	/// direct call. Each reports to its own popup handler.
	/// </summary>
	public void CheckBelviniaMaintenance()
	{
		Coroutiner.StartCoroutine(Singleton<BelviniaManager>.Instance.GetBelviniaMaintenanceInfo(ShowMaintenancePopup));
		Singleton<BelviniaManager>.Instance.GetGameMaintenanceInfo(ShowReloadGameNeededPopup, false);
	}

	/// <summary>
	/// Only one popup is shown per call, in priority order: forced update, then game maintenance,
	/// then reload. Every popup has only a confirm button, and the first two open a link and quit
	/// the app.
	/// </summary>
	private void ShowReloadGameNeededPopup(bool gameMaintenanceOngoing, bool forceUpdateNeeded, bool reloadNeeded)
	{
		if (forceUpdateNeeded)
		{
			ConfirmModal.Setup(LocalizationManager.Instance.GetLocalizedString("ID_UPDATE_REQUIRED_TITLE"), LocalizationManager.Instance.GetLocalizedString("ID_UPDATE_REQUIRED_BODY"), LocalizationManager.Instance.GetLocalizedString("ID_UPDATE_REQUIRED_BUTTON"), LocalizationManager.Instance.GetLocalizedString("ID_UPDATE_REQUIRED_BUTTON"), delegate
			{
				Application.OpenURL(Globals.RATE_APP_LINK);
				Application.Quit();
			}, showCancelButton: false);
			return;
		}
		if (gameMaintenanceOngoing)
		{
			bool shortMaintenance = Belvinia.BelviniaControllerAttacher.IsMaintenanceShort(Singleton<BelviniaManager>.Instance.GameMaintenanceStartDate, Singleton<BelviniaManager>.Instance.GameMaintenanceEndDate);
			string text = string.Empty;
			if (shortMaintenance)
			{
				// Adds one to the remaining minutes before truncating, so 12.4 minutes left shows
				// 13 and a few seconds left shows 1.
				int minutesLeft = (int)(1.0 + (Singleton<BelviniaManager>.Instance.GameMaintenanceEndDate - DateTime.UtcNow).TotalMinutes);
				text = string.Format(LocalizationManager.Instance.GetLocalizedString("ID_SHORT_MAINTENANCE_BODY"), minutesLeft);
			}
			else
			{
				// Uses the hours component of the remaining span plus one; for example, 2 hours 40
				// minutes left shows 3.
				int hoursLeft = 1 + (Singleton<BelviniaManager>.Instance.GameMaintenanceEndDate - DateTime.UtcNow).Hours;
				text = string.Format(LocalizationManager.Instance.GetLocalizedString("ID_MAINTENANCE_BREAK_BODY"), hoursLeft);
			}
			ConfirmModal.Setup(LocalizationManager.Instance.GetLocalizedString("ID_MAINTENANCE_BREAK_TITLE"), text, LocalizationManager.Instance.GetLocalizedString("ID_MAINTENANCE_BREAK_BUTTON"), LocalizationManager.Instance.GetLocalizedString("ID_MAINTENANCE_BREAK_BUTTON"), delegate
			{
				Application.OpenURL("https://www.facebook.com/example-page");
				Application.Quit();
			}, showCancelButton: false);
			return;
		}
		if (reloadNeeded)
		{
			ConfirmModal.Setup(LocalizationManager.Instance.GetLocalizedString("ID_GAME_RELOAD_NEEDED_TITLE"), LocalizationManager.Instance.GetLocalizedString("ID_GAME_RELOAD_NEEDED_DESCRIPTION"), LocalizationManager.Instance.GetLocalizedString("ID_GAME_RELOAD"), LocalizationManager.Instance.GetLocalizedString("ID_GAME_RELOAD"), delegate
			{
				// Clears the loaded-data flags, the resource initializer and the static-data check
				// so StartScene loads everything again. The redirect is set to MAIN so the menu
				// reopens on the main screen afterwards.
				Singleton<GameDataManager>.Instance.isStaticDataLoaded = false;
				Singleton<GameDataManager>.Instance.isDynamicDataLoaded = false;
				SCREEN_TO_REDIRECT = ScreenToRedirectType.MAIN;
				BelviniaManager.ResourcesInitializer = null;
				Globals.NEED_TO_CHECK_FOR_DOWNLOAD_STATIC_DATA = true;
				PlayerPrefs.SetString("NEED_TO_CHECK_FOR_DOWNLOAD_STATIC_DATA_ASSET_VERSION_KEY", "1");
				PlayerPrefs.Save();
				SceneManager.LoadScene("StartScene", LoadSceneMode.Single);
			}, showCancelButton: false);
		}
	}

	/// <summary>
	/// Does nothing unless maintenance is ongoing and the popup can be resolved. The body text
	/// gives the remaining time, and the confirm button opens a link and quits.
	/// </summary>
	private void ShowMaintenancePopup(bool maintenanceOngoing)
	{
		if (!maintenanceOngoing || !(MaintenancePopup != null))
		{
			return;
		}
		// If the registry gives no end time, the end is assumed to be 15 minutes after the current
		// server time.
		DateTime maintenanceEnd = ServerTime.UtcNow + new TimeSpan(0, 15, 0);
		if (Selrolor.Belvinia.Services.Registry.ServerMaintenance != null && Selrolor.Belvinia.Services.Registry.ServerMaintenance.Info != null)
		{
			maintenanceEnd = Selrolor.Belvinia.Services.Registry.ServerMaintenance.Info.EndTime;
		}
		bool shortMaintenance = Belvinia.BelviniaControllerAttacher.IsMaintenanceShort(DateTime.UtcNow, maintenanceEnd);
		string text = string.Empty;
		if (shortMaintenance)
		{
			// Same rounding as the game maintenance popup: one plus the remaining minutes,
			// truncated, measured against the device's UTC clock.
			int minutesLeft = (int)(1.0 + (maintenanceEnd - DateTime.UtcNow).TotalMinutes);
			text = string.Format(LocalizationManager.Instance.GetLocalizedString("ID_SHORT_MAINTENANCE_BODY"), minutesLeft);
		}
		else
		{
			int hoursLeft = 1 + (maintenanceEnd - DateTime.UtcNow).Hours;
			text = string.Format(LocalizationManager.Instance.GetLocalizedString("ID_MAINTENANCE_BREAK_BODY"), hoursLeft);
		}
		MaintenancePopup.SetBodyText(text);
		MaintenancePopup.confirmCallback = delegate
		{
			Application.OpenURL("https://www.facebook.com/example-page");
			Application.Quit();
		};
		MaintenancePopup.Open();
	}
}
