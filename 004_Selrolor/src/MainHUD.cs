/*
 * Drives the main HUD: the top bar (currency, stamina, level), the bottom panel, a burger menu
 * that routes to screens, and a title label that can also act as a back button. updateHUD builds
 * the HUD the first time it is called, then refreshes and shows it. Each frame, Update either
 * retitles the label when ScreenManager's current screen changes (main menu) or keeps the clans
 * title (clan list). BurgerMenuItemTapped is the single router, and the bottom buttons reuse it by
 * index. Entering clans first asks the server for the player's clan, then loads the budget or
 * search view.
 */
using System.Collections;
using System.Collections.Generic;
using FenvaLin;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;
using FenvaLin.ResourcesManagement.Loading;
using FenvaLin.Player;
using FenvaLin.Localization;
using Selrolor.FenvaLin.Sound;
using FenvaLin.PlayerProfileModalSystem.RidersList;
using FenvaLin.Ads;
using M2H.MobileMarket;
using FenvaLin.Ads.Bypassing;
using Selrolor.FenvaLin;
using Selrolor.Authentication;
using Selrolor.FenvaLin.Controllers;
using Persistence;
using Persistence.Entities;
using Selrolor.Belvinia.Entities;
using IAP;
using Api;
using Selrolor.Belvinia.Request;
using Selrolor.Utils;
using Selrolor.Belvinia.Services;
using Selrolor.Common;
using Selrolor.Belvinia.Common;
using Selrolor.FenvaLin.AssetSystem;
using Selrolor.FenvaLin.AssetSystem.Framework;
using Vectrosity;
using Selrolor.FenvaLin.CompetitionRewarding;
using Selrolor.Version;
using FenvaLin.Core.GDPR;
using Selrolor.FenvaLin.MobileCache;
using Selrolor.Belvinia.Authentication.Facebook;
using Facebook.Unity;
using Selrolor.FenvaLin.Analytics;
using Selrolor.FenvaLin.Prototype.Experimental;
using FenvaLin.UI.Chat;
using M1.Selrolor.Authentication;
using FenvaLin.UI.Chat.Ranking;
using FenvaLin.Registration;
using Analytics;
using Selrolor.FenvaLin.FacebookIntegration;
using Selrolor.FenvaLin.Settings;
using Selrolor.Resources.Networking;
using AlmostEngine.Screenshot;
using FenvaLin.Localization.SelfValidation;
using Selrolor.Security.ClientValidation;
using Selrolor.Security.ClientValidation.Events;
using Selrolor.Security.ClientValidation.Events.Schemas;
using Selrolor.Belvinia.Logging;
using FenvaLin.Player.ChallengeCardSystem;
using Selrolor.FenvaLin.PlayersConfiguration;
using Selrolor.FenvaLin.Events;
using Selrolor.FenvaLin.MultiPvpSeason;
using Selrolor.FenvaLin.RacingDisciplines;
using Selrolor.FenvaLin.UICommon.UIActions;
using Selrolor.FenvaLin.MonumentClassification;
using Selrolor.FenvaLin.Film;
using static Helpers;
using Selrolor.FenvaLin.Markets.PurchaseValidation.ReceiptLog;
using Selrolor.FenvaLin.Promotions;
using FenvaLin.UI.SpecialAnimation;
using Selrolor.FenvaLin.GameData;
using DG.Tweening;
using Selrolor.FenvaLin.Markets.PurchaseValidation.VerificationResult;
using M1.Selrolor.Authentication.v2.Implementation;
using M1.Selrolor.Authentication.v2;
using Selrolor.Social;
using Google;
using Selrolor.MyNotifications;
using MyNotifications.UI;
using FenvaLin.LeaderboardDisplayPreparation;
using FenvaLin.Gotta.UI;
using FenvaLin.Monetary.Validation;
using Selrolor.FenvaLin.Markets;
using Selrolor.Version.DataManagement;
using Selrolor.FenvaLin.InfoModals.ParameterizedMessages;
using FenvaLin.PlayerProfileModalSystem;
using Selrolor.FenvaLin.BundleOfTheDays;
using Selrolor.Social.Pushing;
using Selrolor.Belvinia.Pushing;
using Selrolor.Tasks;
using Newtonsoft.Json;
using Selrolor.Belvinia.Asynchronous;
using M2H.Utils;
using FenvaLin.Social.UI;
using Selrolor.Pushing;
using FenvaLin.Gotta.Conditions;
using FenvaLin.Gotta.Patterns;
using Selrolor.FenvaLin.HapticService;
using Selrolor.FenvaLin.FriendSystem.FriendPresenter;
using Selrolor.Social.Clans;
using Selrolor.Social.Clans.Goals;
using FenvaLin.Chat;
using Selrolor.Version.Downloading;
using Selrolor.Version.Downloading.EventsToJson;

public class MainHUD : MonoBehaviour
{
	public enum ECurrentScene
	{
		MainMenu,
		ClanList
	}

	/// <summary>
	/// Cleared and handed to GetClanInfo, which is expected to fill it. The callback only acts when
	/// the list is non-empty afterwards.
	/// </summary>
	private List<Profile> temporaryClanMembersList = new List<Profile>();

	public ECurrentScene CurrentScene
	{
		get
		{
			return this.currentScene;
		}
	}

	public bool isBurgerOpened
	{
		get;
		private set;
	}

	/// <summary>
	/// Chooses what Update does each frame. It starts as MainMenu, the first enum value, and Start
	/// sets it explicitly too.
	/// </summary>
	private ECurrentScene currentScene;

	[SerializeField]
	private Animator topPanelAnimator;

	[SerializeField]
	private RectTransform topPanelContainer;

	[SerializeField]
	private RectTransform bottomPanelContainer;

	[SerializeField]
	private TextMeshProUGUI currentScreenNameLabel;

	[SerializeField]
	private float positionOfScreenNameWithoutLogoVisible;

	[SerializeField]
	private float positionOfScreenNameWithLogoVisible;

	[SerializeField]
	private UnityEngine.UI.Image optionalCompetitionLogo;

	[SerializeField]
	private RectTransform openedBurgerObject;

	[SerializeField]
	private Animation openedBurgerObjectAnimation;

	[SerializeField]
	private GameObject defaultBurgerIcon;

	[SerializeField]
	private GameObject backButtonBurgerIcon;

	[SerializeField]
	private GameObject bikeUpgradeToClaimRedExclamation;

	[SerializeField]
	private TextMeshProUGUI bikeUpgradesAwaitingCountLabel;

	[SerializeField]
	private GameObject trainingsToClaimRedExclamation;

	[SerializeField]
	private TextMeshProUGUI trainingsAwaitingCountLabel;

	[SerializeField]
	private StaminaController staminaController;

	[SerializeField]
	private LevelXpController levelXpController;

	[SerializeField]
	private CurrencyController currencyController;

	[SerializeField]
	private GameObject shopButtonNotification;

	[SerializeField]
	private TextMeshProUGUI burgerOpenedCareerSeasonLabel;

	[SerializeField]
	private TextMeshProUGUI burgerOpenedCareerCompetitionLabel;

	[SerializeField]
	private UnityEngine.UI.Image burgerOpenedCareerCompetitionLogo;

	[SerializeField]
	private TextMeshProUGUI burgerOpenedCareerSeasonNumber;

	/// <summary>
	/// Makes Build run only once for each instance of this component.
	/// </summary>
	private bool isBuilt;

	/// <summary>
	/// Ensures the "transitionIn" animation plays only on the first Show, not on later ones.
	/// </summary>
	private bool topHUDTransitionAnimationPlayed;

	/// <summary>
	/// The screen the title was last set for. Null means none yet, which makes the next retitle
	/// immediate. HideBackButton resets it to null to force a retitle on the next frame.
	/// </summary>
	private AbstractScreen currentScreenReferenceShownInBurger;

	/// <summary>
	/// Set by ChangeCurrentScreenName's forBackButton flag. While it is true, tapping the burger
	/// navigates back instead of opening the menu.
	/// </summary>
	private bool burgerButtonInBackButtonState;

	/// <summary>
	/// While true, ManageBurgerTextForMainMenu will not overwrite the "ID_BACK" title.
	/// </summary>
	private bool backButtonToBeShown;

	private void Start()
	{
		ChangeCurrentScreenName("ID_HOME", false, false);
		currentScene = ECurrentScene.MainMenu;
		// Subscribed once here and removed in OnDisable.
		Selrolor.Social.Clans.UpdateCurrencyUI.RemoveCurrencyOnClanCreation+=RefreshCurrency;
		ShowShopNotificationIfNeeded(false);
	}
	
	private void OnDisable(){
		Selrolor.Social.Clans.UpdateCurrencyUI.RemoveCurrencyOnClanCreation-=RefreshCurrency;
	}
	
	private void Update(){
		if(currentScene == ECurrentScene.MainMenu){
			ManageBurgerTextForMainMenu();
		}
		else if(currentScene == ECurrentScene.ClanList){
			// Runs immediately every frame. Because forBackButton defaults to false, any back
			// state is cleared while the clan list is shown.
			ChangeCurrentScreenNameWithDelay("ID_CLANS", false, true);
		}
	}

	/// <summary>
	/// Acts only when the current screen reference changes. The change is recorded even when the
	/// back button is showing, so it is consumed rather than applied later. Screens are matched by
	/// GameObject name, and names not listed leave the title unchanged. The first screen after a
	/// null reference is titled at once; later ones are titled after the 0.5 s delay.
	/// </summary>
	private void ManageBurgerTextForMainMenu(){
		if(currentScreenReferenceShownInBurger!=ScreenManager.Instance.currentScreen){
			bool immediateChange = currentScreenReferenceShownInBurger == null;
			currentScreenReferenceShownInBurger = ScreenManager.Instance.currentScreen;
			if(!backButtonToBeShown && currentScreenReferenceShownInBurger!=null){
				if(currentScreenReferenceShownInBurger.name.Equals("shop_screen")){
					ChangeCurrentScreenNameWithDelay("ID_STORE", false, immediateChange);
				}
				else if(currentScreenReferenceShownInBurger.name.Equals("event_screen") || currentScreenReferenceShownInBurger.name.Equals("stages_screen")){
					// Both career screens show the selected competition's logo and the season
					// text.
					ChangeCurrentScreenNameWithDelay("ID_CAREER", true, immediateChange);
					
				}
				else if(currentScreenReferenceShownInBurger.name.Equals("weekly_screen")){
					ChangeCurrentScreenNameWithDelay("ID_MULTI_EVENTS", false, immediateChange);
				}
				else if(currentScreenReferenceShownInBurger.name.Equals("team_managment")){
					ChangeCurrentScreenNameWithDelay("ID_TEAM", false, immediateChange);
				}
				else if(currentScreenReferenceShownInBurger.name.Equals("bike_screen")){
					ChangeCurrentScreenNameWithDelay("ID_BIKE", false, immediateChange);
				}
				else if(currentScreenReferenceShownInBurger.name.Equals("DailyChallengeScreen")){
					ChangeCurrentScreenNameWithDelay("ID_DAILY_CHALLENGE", false, immediateChange);
				}
				else if(currentScreenReferenceShownInBurger.name.Equals("HeadToHeadLeaguesScreen")){
					ChangeCurrentScreenNameWithDelay("ID_HEAD_TO_HEAD", false, immediateChange);
				}
			}
		}
	}

	/// <summary>
	/// Registers the level refresh as the player state's level-update callback, activates the
	/// burger object and clears any back state.
	/// </summary>
	private void Build()
	{
		Singleton<PlayerProfile>.Instance.PlayerStateData.updateProfileLevelCallback = this.UpdateProfileLevelInfo;
		this.openedBurgerObject.gameObject.SetActive(true);
		this.isBuilt = true;
		this.HideBackButton();
	}

	#region General
	public void updateHUD(AbstractScreen currentScreen)
	{
		if (!this.isBuilt)
		{
			this.Build();
		}
		this.refresh();
		// The bottom panel is visible only when the given screen is the main screen.
		this.bottomPanelContainer.gameObject.SetActive(currentScreen == (ScreenManager.Instance as FENVALINScreenManager).MainScreen);
		this.Show();
	}

	public void hideHUD()
	{
		this.Hide();
		this.hideBottomHUD();
	}

	/// <summary>
	/// Refreshes currency and stamina, the level display, and the two claim badges.
	/// </summary>
	public void refresh()
	{
		RefreshCurrency();
		UpdateProfileLevelInfo();
		UpdateBikeNotification();

		UpdateTrainingNotification();
	}

	private void UpdateBikeNotification()
	{
		// A badge is shown only for a count above 0, but the label is always written, even as "0".
		int howManyBikeUpgrades = BikeManager.Instance.HowManyPlayerRidersBikesUpgradesFinishedAwaitingClaim();
		this.bikeUpgradeToClaimRedExclamation.SetActive(howManyBikeUpgrades > 0);
		this.bikeUpgradesAwaitingCountLabel.text = howManyBikeUpgrades.ToString();
	}
	private void UpdateTrainingNotification()
	{
		int howManyRidersFinishedTraining = Singleton<TrainingManager>.Instance.HowManyRidersFinishedTrainingAndAwaitingClaim();
		this.trainingsToClaimRedExclamation.SetActive(howManyRidersFinishedTraining > 0);
		this.trainingsAwaitingCountLabel.text = howManyRidersFinishedTraining.ToString();
	}

	private void UpdateProfileLevelInfo()
	{
		this.levelXpController.Refresh();
	}

	public void RefreshCurrency()
	{
		this.currencyController.RefreshCurrency();
		this.staminaController.UpdateStaminaCounter();
	}

	public void Show()
	{
		this.topPanelContainer.gameObject.SetActive(true);
		if (!this.topHUDTransitionAnimationPlayed)
		{
			this.topPanelAnimator.Play("transitionIn");
			this.topHUDTransitionAnimationPlayed = true;
		}
		this.RefreshCurrency();
	}

	public void Hide()
	{
		this.topPanelContainer.gameObject.SetActive(false);
	}

	internal void showBottomHUD()
	{
		if (this.bottomPanelContainer != null)
		{
			this.bottomPanelContainer.gameObject.SetActive(true);
		}
	}

	internal void hideBottomHUD()
	{
		if (this.bottomPanelContainer != null)
		{
			this.bottomPanelContainer.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// When immediate is false, the call is deferred 0.5 s through Coroutiner with locId and the
	/// logo flag captured. It runs then whatever was shown in between. forBackButton is not passed,
	/// so the title always ends in the non-back state.
	/// </summary>
	public void ChangeCurrentScreenNameWithDelay(string locId, bool showCurrentCompetitionLogo=false, bool immediate = false)
	{
		if(immediate){
			ChangeCurrentScreenName(locId, showCurrentCompetitionLogo);
		}
		else{
			Coroutiner.CallMethodWithDelay(()=>{
				ChangeCurrentScreenName(locId, showCurrentCompetitionLogo);
			}, 0.5f);
		}
	}

	/// <summary>
	/// The localized locId is shown first. With a logo requested and a competition selected, the
	/// text is replaced by the season string; for example, "Season {0}" becomes "Season 3" in
	/// season 3. The label's left anchor moves to the with-logo position. Without the logo, the
	/// left anchor uses the other serialized position. The right anchor always stays at 0.87.
	/// </summary>
	public void ChangeCurrentScreenName(string locId, bool showCurrentCompetitionLogo = false, bool forBackButton=false)
	{
		burgerButtonInBackButtonState = forBackButton;

		currentScreenNameLabel.text = LocalizationManager.Instance.GetLocalizedString(locId);
		CompetitionStateData selectedCompetitionData = GameDataManager.Instance.CareerStateData.GetSelectedCompetition();

		if(showCurrentCompetitionLogo && selectedCompetitionData!=null)
		{
			optionalCompetitionLogo.gameObject.SetActive(true);
			SpriteLoader.LoadSprite(optionalCompetitionLogo, selectedCompetitionData.StaticData.LogoImageAssetBundle,
				selectedCompetitionData.StaticData.LogoImageName, false,false);
			currentScreenNameLabel.rectTransform.anchorMin = new Vector2(positionOfScreenNameWithLogoVisible, 0.1f);
			currentScreenNameLabel.rectTransform.anchorMax = new Vector2(0.87f, 0.9f);
			currentScreenNameLabel.rectTransform.anchoredPosition = Vector2.zero;
			currentScreenNameLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_SEASON").Replace("{0}", PlayerProfile.Instance.GetSeasonNumber().ToString());
		}else
		{
			optionalCompetitionLogo.gameObject.SetActive(false);
			currentScreenNameLabel.rectTransform.anchorMin = new Vector2(positionOfScreenNameWithoutLogoVisible, 0.1f);
			currentScreenNameLabel.rectTransform.anchorMax = new Vector2(0.87f, 0.9f);
			currentScreenNameLabel.rectTransform.anchoredPosition = Vector2.zero;
		}
		defaultBurgerIcon.SetActive(!forBackButton);
		backButtonBurgerIcon.SetActive(forBackButton);
		// The back state shows the back icon and tints the title amber (1, 0.76, 0); otherwise the
		// title is white.
		currentScreenNameLabel.color = forBackButton ? new Color(1f, 0.76f, 0f, 1f) : Color.white;

		burgerOpenedCareerSeasonLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_SEASON").Replace("{0}", PlayerProfile.Instance.GetSeasonNumber().ToString());
		burgerOpenedCareerSeasonNumber.text = PlayerProfile.Instance.GetSeasonNumber().ToString();
		// With no selected competition, the burger keeps the competition name it last showed.
		if(selectedCompetitionData!=null){
			burgerOpenedCareerCompetitionLabel.text = selectedCompetitionData.StaticData.Name;
		}
	}

	#endregion

	#region Burger
	/// <summary>
	/// There are three outcomes: close the burger if it is open, go to the previous screen if the
	/// title is in back state, otherwise open the burger.
	/// </summary>
	public void BurgerTapped()
	{
		if(isBurgerOpened){
			OpenBurger(false);
		}
		else
		{
			if(burgerButtonInBackButtonState){
				HideBackButton();
				(ScreenManager.Instance as FENVALINScreenManager).CustomPrevScreen();
			}
			else{
				OpenBurger(true);
			}
		}
	}
	
	/// <summary>
	/// Index map: 0 home, 1 career, 2 multi events, 3 head to head, 4 daily challenge, 5 team, 6
	/// bike, 7 store, 8 clans. The burger is closed first for every index. Cases 3, 5, 6 and 7 set
	/// no title directly. Their title comes from Update's name matching, which HideBackButton at
	/// the end triggers by nulling the screen reference.
	/// </summary>
	public void BurgerMenuItemTapped(int index)
	{
		OpenBurger(false);

		MainScreen mainScreen = (ScreenManager.Instance as FENVALINScreenManager).MainScreen as MainScreen;
		string locId = "ID_CAREER";
		bool wentToStore = false;
		switch (index)
		{
			case 0: TakeMeToHomeScreen();  break;
			case 1:
				currentScene = ECurrentScene.MainMenu;
				locId = "ID_CAREER";
				mainScreen.CareerCardList.Redirect(PlayerProfile.Instance.GetSeasonCurrentCompetitionId());
				ChangeCurrentScreenNameWithDelay(locId, true);
				break;
			case 2:
				currentScene = ECurrentScene.MainMenu;
				locId = "ID_MULTI_EVENTS";
				// If the main screen is not current or a clan view is open, a focus flag is set
				// and the main screen loaded, and the title changes after the delay. Otherwise the
				// panel scrolls in place and the title changes at once.
				if(ScreenManager.Instance.currentScreen != mainScreen || ClanSystem.CurrentView != ClanView.MAIN){
					ScreenManager.Instance.FocusOnDefaultMultiEvent = true;
					ScreenManager.Instance.Change(mainScreen);
					ChangeCurrentScreenNameWithDelay(locId);
				}
				else{
					// The target page is one further back when DailyChallengeWindowInitialized is
					// true. For example, with initContentID 5 it goes to page 3 instead of 4.
					mainScreen.DraggedPanel.GoTo(mainScreen.DailyChallengeWindowInitialized? mainScreen.DraggedPanel.initContentID - 2 : mainScreen.DraggedPanel.initContentID - 1, 0, false);
					ChangeCurrentScreenName(locId);
				}
				break;
			case 3:
				currentScene = ECurrentScene.MainMenu;
				locId = "ID_HEAD_TO_HEAD";
				(((ScreenManager.Instance as FENVALINScreenManager).LeaguesScreen as HeadToHeadLeaguesScreen)).Refresh();
				ScreenManager.Instance.Change((ScreenManager.Instance as FENVALINScreenManager).LeaguesScreen);
				break;
			case 4:
				currentScene = ECurrentScene.MainMenu;
				locId = "ID_DAILY_CHALLENGE";
				if(ScreenManager.Instance.currentScreen != mainScreen || ClanSystem.CurrentView != ClanView.MAIN){
					ScreenManager.Instance.FocusOnDailyChallenge = true;
					ScreenManager.Instance.Change(mainScreen);
					ChangeCurrentScreenNameWithDelay(locId);
				}
				else{
					mainScreen.DraggedPanel.GoTo(mainScreen.DraggedPanel.initContentID - 1, 0, false);
					ChangeCurrentScreenName(locId);
				}
				break;
			case 5:
				currentScene = ECurrentScene.MainMenu;
				locId = "ID_TEAM";
				TeamManagmentScreen.CURRENT_PAGE = 1;
				ScreenManager.Instance.Change((ScreenManager.Instance as FENVALINScreenManager).TeamManagment);
				break;
			case 6:
				currentScene = ECurrentScene.MainMenu;
				locId = "ID_BIKE";
				ScreenManager.Instance.Change((ScreenManager.Instance as FENVALINScreenManager).BikeScreen);
				break;
			case 7:
				currentScene = ECurrentScene.MainMenu;
				locId = "ID_STORE";
				((ScreenManager.Instance as FENVALINScreenManager).ShopScreen as ShopScreen).directEnter = true;
				ScreenManager.Instance.Change((ScreenManager.Instance as FENVALINScreenManager).ShopScreen);
				if(IsShopNotificationNeededAtAll()){
					((ScreenManager.Instance as FENVALINScreenManager).ShopScreen as ShopScreen).OverrideStarterContentId = 6;
				}
				if(shopButtonNotification!=null){
					shopButtonNotification.SetActive(false);
				}
				// Keeps ShowShopNotificationIfNeeded below from turning the shop badge back on.
				wentToStore = true;
				break;
			case 8:	
				// With clubs disabled, index 8 only closes the burger. The membership query runs
				// only when coming from the main menu, so repeated taps in the clan list do not
				// query again. The scene switches to ClanList before the server answers.
				if(GameDataManager.Instance.ClubsEnabled){
					locId = "ID_CLANS";
					if(currentScene == ECurrentScene.MainMenu){
						CheckClanMembership(ContinueOnOpeningClansView);
					}
					currentScene = ECurrentScene.ClanList;
				}
				break;
		}
		ShowShopNotificationIfNeeded(wentToStore);
		HideBackButton();
	}
	
	/// <summary>
	/// Refreshes clan data only when no goal has a sprint end after the current server time. The
	/// membership check then reloads the goal history, with no view change.
	/// </summary>
	public void RefreshClanGoal(){
		if(GameDataManager.Instance.ClubsEnabled){
			ClanGoalData goal = Singleton<PlayerProfile>.Instance.ClanGoalHistory.History.Find(g=>g.CurrentSprintEndTime > ServerTime.Now);
			if(goal==null){
				CheckClanMembership(null);
			}
		}
	}
	
	private void CheckClanMembership(Action<bool> onFinished){
		Coroutiner.StartCoroutine(FindMyClan(onFinished));
	}
	
	/// <summary>
	/// Uses the first clan returned for the player's profile. Zero clans and a failed request both
	/// report false. The callback may be null and is checked before each use.
	/// </summary>
	private IEnumerator FindMyClan(Action<bool> onClanFound){
		string clanID = null;
		
		string profileID = Singleton<PlayerProfile>.Instance.GetProfile().Id;
						
		var getClanID = Registry.ClanRequestFactory.PrepareGetProfileClansRequest(profileID);
		yield return getClanID.Send();
		
		if (getClanID.IsSuccessful)
		{		
			if(getClanID.Result.Count>0){
				clanID = getClanID.Result[0].Id;
				RefreshClanGoalInternal(clanID);
				if(onClanFound!=null)
					onClanFound(true);
			}
			else{
				if(onClanFound!=null)
					onClanFound(false);
			}
		}
		else
		{
			if(onClanFound!=null)
					onClanFound(false);
		}			
	}
	
	/// <summary>
	/// A null clanId does nothing. On success with a non-empty member list, it creates the goal
	/// history if missing and loads it from the profile's "ClanData" property. The current goal is
	/// requested only when no goal has something to claim.
	/// </summary>
	private void RefreshClanGoalInternal(string clanId){
		temporaryClanMembersList.Clear();
		if (clanId != null)
		{
			Coroutiner.StartCoroutine(MonobehaviourSingleton<BelviniaCoroutineHandler>.Instance.GetClanInfo(clanId, (clanInfo, isSuccessful) =>
			{
				if (isSuccessful && temporaryClanMembersList != null && temporaryClanMembersList.Count > 0)
				{
					if (Singleton<PlayerProfile>.Instance.ClanGoalHistory == null)
					{
						Singleton<PlayerProfile>.Instance.ClanGoalHistory = new ClanGoalHistory();
					}
					Singleton<PlayerProfile>.Instance.ClanGoalHistory.LoadFromJSON(Singleton<PlayerProfile>.Instance.GetPropertyAsString("ClanData"), temporaryClanMembersList, false, true);
					if(Singleton<PlayerProfile>.Instance.ClanGoalHistory.GetClanGoalWhereThereIsSomethingToClaim()==null){
						Singleton<PlayerProfile>.Instance.ClanGoalHistory.GetCurrentClanGoal(temporaryClanMembersList);
					}
				}
			}, temporaryClanMembersList, new List<string>
			{
				"LeagueLevel",
				"LeagueInternalName",
				"ClanData",
				"ClansKickedOutList"
			}, 
			BelviniaManager.ResourcesInitializer
			));
		}
	}
	
	/// <summary>
	/// Members get the BUDGET view and non-members the SEARCH view; the bottom HUD is hidden in
	/// both cases.
	/// </summary>
	private void ContinueOnOpeningClansView(bool inClan){
		if(inClan){
			ClanSystem.LoadView(ClanView.BUDGET);
		}
		else{
			ClanSystem.LoadView(ClanView.SEARCH);
		}
	hideBottomHUD();
	}
	
	private void OnSceneWasLoaded(){
		ClanSystem.LoadView(ClanView.SEARCH);
	}

	/// <summary>
	/// Both branches scroll the panel to its initial page. Switching screens delays the title by
	/// 0.5 s, while staying on the main screen retitles at once.
	/// </summary>
	public void TakeMeToHomeScreen()
	{
		MainScreen mainScreen = (ScreenManager.Instance as FENVALINScreenManager).MainScreen as MainScreen;
		string locId = "ID_HOME";
		if (ScreenManager.Instance.currentScreen != mainScreen || ClanSystem.CurrentView != ClanView.MAIN)
		{
			ScreenManager.Instance.FocusOnCurrentCareerStep = false;
			ScreenManager.Instance.Change(mainScreen);
			ChangeCurrentScreenNameWithDelay(locId);
			mainScreen.DraggedPanel.GoTo(mainScreen.DraggedPanel.initContentID, 0, false);
		}
		else
		{
			mainScreen.DraggedPanel.GoTo(mainScreen.DraggedPanel.initContentID, 0, false);
			ChangeCurrentScreenName(locId);
		}
		currentScene = ECurrentScene.MainMenu;
	}
	
	public void UnloadCurrentClanScene(){
		if(ClanSystem.CurrentView != ClanView.MAIN){
			// The scene name is "Clan" plus the view's enum name, so ClanView.BUDGET unloads
			// "ClanBUDGET". The MAIN view has no scene to unload.
			SceneManager.UnloadSceneAsync("Clan"+ClanSystem.CurrentView.ToString());		
		}
		currentScene = ECurrentScene.MainMenu;
		ClanSystem.ClearCurrentView();
	}

	public void OutsideBurgerTapped()
	{
		this.OpenBurger(false);
	}

	/// <summary>
	/// Does nothing when the burger is already in the requested state, so the animation is not
	/// replayed.
	/// </summary>
	private void OpenBurger(bool open = true)
	{
		if (this.isBurgerOpened != open)
		{
			this.openedBurgerObjectAnimation.Play(open ? "BurgerOpenAnimation" : "BurgerCloseAnimation");
			isBurgerOpened = open;
		}
	}
	#endregion

	#region Bottom
	/// <summary>
	/// The bottom buttons reuse the burger router so that both paths behave the same.
	/// </summary>
	public void TeamButtonTapped()
	{
		BurgerMenuItemTapped(5);
	}

	public void BikeButtonTapped()
	{
		BurgerMenuItemTapped(6);
	}

	public void StoreButtonTapped()
	{
		BurgerMenuItemTapped(7);
	}
	#endregion
	
	#region Top
	public void LevelXpTapped()
	{
		ScreenManager.Instance.PlayerProfileModal.Setup();
	}
	#endregion

	#region BackButton
	/// <summary>
	/// Setting the flag first stops Update from retitling over "ID_BACK". forBackButton true makes
	/// the next burger tap navigate back.
	/// </summary>
	public void ShowBackButton()
	{
		backButtonToBeShown = true;
		ChangeCurrentScreenName("ID_BACK", false, true);
	}

	/// <summary>
	/// Nulling the reference makes ManageBurgerTextForMainMenu retitle on the next frame, with an
	/// immediate change.
	/// </summary>
	public void HideBackButton()
	{
		backButtonToBeShown = false;
		currentScreenReferenceShownInBurger = null;
	}
	#endregion

	#region Shop Button Notification
	public void ShowShopNotificationIfNeeded(bool wentToStore)
	{
		// After the store was opened, the badge stays as BurgerMenuItemTapped left it: hidden.
		if (!wentToStore)
		{
			if (this.shopButtonNotification != null)
			{
				this.shopButtonNotification.SetActive(IsShopNotificationNeededAtAll());
			}
		}
	}

	/// <summary>
	/// Despite the variable names, the "Ended" flags are true while a promotion is still running,
	/// i.e. its end time is after server time. The badge shows for a running world-of-fitness
	/// promotion not yet seen, or for any running generic promotion when some generic promotion is
	/// unseen. A null generic list counts as none running.
	/// </summary>
	private bool IsShopNotificationNeededAtAll()
	{
		DateTime specialPromotionEnd = Singleton<PlayerProfile>.Instance.GetLastWoFPromotionDate();
		bool wofPromotionEnded = specialPromotionEnd > ServerTime.Now;
		bool shopShouldHightlightWofPromotion = wofPromotionEnded && !Singleton<PlayerProfile>.Instance.WasWoFPromotionSeen();
		bool genericPromotionEnded = Singleton<GameDataManager>.Instance.PlayerStateData.CurrentPlayerPromotions != null && Singleton<GameDataManager>.Instance.PlayerStateData.CurrentPlayerPromotions.Find(p=>p.PromotionEndTime>ServerTime.Now)!=null;

		bool shopShouldHightlightGenericPromotion = genericPromotionEnded && Singleton<GameDataManager>.Instance.PlayerStateData.WasAnyGenericPromotionNotSeen();
		return shopShouldHightlightWofPromotion || shopShouldHightlightGenericPromotion;
	}
	#endregion

	
}
