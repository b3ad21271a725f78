/*
 * Drives a set of screens and overlay elements in one UI scene and exposes itself through the
 * static Instance. Start finds screens and elements among the children when none are assigned. It
 * builds and shows currentScreen, disables every other screen and transition screen, and builds
 * then hides every element. Change moves from currentScreen to another screen, either by handing
 * over to the current screen's transitionScreen or by transitioning out, notifying the leave and
 * enter observers, and swapping currentScreen. A block of properties fetches shared modals from
 * ModalManager by name on first use and caches them.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.SceneManagement;
using Selrolor.Authentication;
using Selrolor.Belvinia.Services;

public class ScreenManager : MonoBehaviour {
	
	/// <summary>
	/// Holds the last ScreenManager to run Awake. A later instance overwrites it, and destroying
	/// any instance sets it to null.
	/// </summary>
	public static ScreenManager 		Instance;
	
	public 	string 							label;
	public 	AbstractScreen[]				screenList;
	public 	InteractiveElement[] 			interactiveElementsList;
	public 	AbstractScreen					currentScreen;
	public	AbstractScreen					prevScreen;
	public	Transform						elementsContainer;

	private AbstractScreen					nextScreen;
	private bool							lateUpdate;

	/// <summary>
	/// Set by the InteractiveElement overload of OpenInteractiveElement and cleared by
	/// CloseInteractiveElement, which InteractiveElement.Close calls.
	/// </summary>
	public bool								ElementEnabled = false;
	public InteractiveElement 				CurrentElement;

	/// <summary>
	/// When true, Start plays currentScreen's TransitionIn. Otherwise it only enables the screen.
	/// </summary>
	[HideInInspector] public bool 			startTransition = true;

	public 	bool 					FocusOnMainHub = true;
	public 	bool 					FocusOnCurrentCareerStep = false;
	public 	bool 					FocusOnDefaultMultiEvent = false;
	public 	bool 					FocusOnDailyChallenge = false;

	public GameObject				LoadingScreen;

	#region Observers not shared with popup map
	public delegate void ScreenChangedDelegate(AbstractScreen screen);

	/// <summary>
	/// These multicast delegates stay null until the first subscription, which is why
	/// ChangeScreenDetected checks them before invoking.
	/// </summary>
	private ScreenChangedDelegate screenLeaveObservers;
	private ScreenChangedDelegate screenEnterObservers;

	#endregion

	#region Modal references that are used everywhere
	private GenericConfirmationPopup _ConfirmModal;
	public GenericConfirmationPopup ConfirmModal
	{
		get
		{
			// The lookup is repeated on every get while the field compares equal to null, for
			// example before ModalManager has an instance. Once the modal is found, it is reused.
			// Every modal property below follows the same pattern.
			if(_ConfirmModal == null && ModalManager.Instance != null)
				_ConfirmModal = ModalManager.Instance.GetModal<GenericConfirmationPopup>("GenericConfirmModal");
			return _ConfirmModal;
		}
	}
	
	private GenericInformationPopup _InfoModal;
	public GenericInformationPopup InfoModal
	{
		get
		{
			if(_InfoModal == null && ModalManager.Instance != null)
				_InfoModal = ModalManager.Instance.GetModal<GenericInformationPopup>("GenericInformationPopupModal");
			return _InfoModal;
		}
	}

	private SeasonOverModal _SeasonOverModal;
	public SeasonOverModal SeasonOverModal
	{
		get
		{
			if(_SeasonOverModal == null && ModalManager.Instance != null)
				_SeasonOverModal = ModalManager.Instance.GetModal<SeasonOverModal>("SeasonOverModal");
			return _SeasonOverModal;
		}
	}

	private NotEnoughCashModalController _NotEnoughCashModal;
	public NotEnoughCashModalController NotEnoughCashModal
	{
		get
		{
			if(_NotEnoughCashModal == null && ModalManager.Instance != null)
				_NotEnoughCashModal = ModalManager.Instance.GetModal<NotEnoughCashModalController>("NotEnoughCashModal");
			return _NotEnoughCashModal;
		}
	}

	private MoraleItemBuyConfirmationPopup _MoraleItemBuyConfirmationPopup;
	public MoraleItemBuyConfirmationPopup MoraleItemBuyConfirmationPopup
	{
		get
		{
			if(_MoraleItemBuyConfirmationPopup == null && ModalManager.Instance != null)
				_MoraleItemBuyConfirmationPopup = ModalManager.Instance.GetModal<MoraleItemBuyConfirmationPopup>("MoraleItemBuyConfirmationPopupModal");
			return _MoraleItemBuyConfirmationPopup;
		}
	}

	private ConfirmTeamModalController _ConfirmTeamModal;
	public ConfirmTeamModalController ConfirmTeamModal
	{
		get
		{
			if(_ConfirmTeamModal == null && ModalManager.Instance != null)
				_ConfirmTeamModal = ModalManager.Instance.GetModal<ConfirmTeamModalController>("ConfirmTeamModal");
			return _ConfirmTeamModal;
		}
	}

	private NotEnoughStaminaModalController _NotEnoughStaminaModal;
	public NotEnoughStaminaModalController NotEnoughStaminaModal
	{
		get
		{
			if(_NotEnoughStaminaModal == null && ModalManager.Instance != null)
				_NotEnoughStaminaModal = ModalManager.Instance.GetModal<NotEnoughStaminaModalController>("NotEnoughStaminaModal");
			return _NotEnoughStaminaModal;
		}
	}

	private HeadToHeadScoutingModal _HeadToHeadScoutingModal;
	public HeadToHeadScoutingModal HeadToHeadScoutingModal
	{
		get
		{
			if(_HeadToHeadScoutingModal == null && ModalManager.Instance != null)
				_HeadToHeadScoutingModal = ModalManager.Instance.GetModal<HeadToHeadScoutingModal>("HeadToHeadScoutingModal");
			return _HeadToHeadScoutingModal;
		}
	}

	private ResultPopup _ResultPopup;
	public ResultPopup ResultPopup
	{
		get
		{
			if(_ResultPopup == null && ModalManager.Instance != null)
				_ResultPopup = ModalManager.Instance.GetModal<ResultPopup>("ResultPopupModal");
			return _ResultPopup;
		}
	}

	private CareerResultsPopup _CareerResultsPopup;
	public CareerResultsPopup CareerResultsPopup
	{
		get
		{
			if(_CareerResultsPopup == null && ModalManager.Instance != null)
				_CareerResultsPopup = ModalManager.Instance.GetModal<CareerResultsPopup>("CareerResultsPopupModal");
			return _CareerResultsPopup;
		}
	}
	
	private NewEventStartedInfoModal _NewEventStartedInfoModal;
	public NewEventStartedInfoModal NewEventStartedInfoModal
	{
		get
		{
			if(_NewEventStartedInfoModal == null && ModalManager.Instance != null)
				_NewEventStartedInfoModal = ModalManager.Instance.GetModal<NewEventStartedInfoModal>("NewEventStartedInfoModal");
			return _NewEventStartedInfoModal;
		}
	}

	private TrainingFinishedInfoModal _TrainingFinishedInfoModal;
	public TrainingFinishedInfoModal TrainingFinishedInfoModal
	{
		get
		{
			if(_TrainingFinishedInfoModal == null && ModalManager.Instance != null)
				_TrainingFinishedInfoModal = ModalManager.Instance.GetModal<TrainingFinishedInfoModal>("TrainingFinishedInfoModal");
			return _TrainingFinishedInfoModal;
		}
	}

	private PlayerProfileModal _PlayerProfileModal;
	public PlayerProfileModal PlayerProfileModal
	{
		get
		{
			if(_PlayerProfileModal == null && ModalManager.Instance != null)
				_PlayerProfileModal = ModalManager.Instance.GetModal<PlayerProfileModal>("PlayerProfileModal");
			return _PlayerProfileModal;
		}
	}

	private EnergyAlertModalController _EnergyAlertModal;
	public EnergyAlertModalController EnergyAlertModal
	{
		get
		{
			if(_EnergyAlertModal == null && ModalManager.Instance != null)
				_EnergyAlertModal = ModalManager.Instance.GetModal<EnergyAlertModalController>("EnergyAlertModal");
			return _EnergyAlertModal;
		}
	}

	private BikePartUpgradeModalController _BikePartUpgradeModal;
	public BikePartUpgradeModalController BikePartUpgradeModal
	{
		get
		{
			if(_BikePartUpgradeModal == null && ModalManager.Instance != null)
				_BikePartUpgradeModal = ModalManager.Instance.GetModal<BikePartUpgradeModalController>("BikePartUpgradeModal");
			return _BikePartUpgradeModal;
		}
	}

	private BuyShopPackModalController _BuyShopPackModal;
	public BuyShopPackModalController BuyShopPackModal
	{
		get
		{
			if(_BuyShopPackModal == null && ModalManager.Instance != null)
				_BuyShopPackModal = ModalManager.Instance.GetModal<BuyShopPackModalController>("BuyShopPackModal");
			return _BuyShopPackModal;
		}
	}
	
	private Selrolor.FenvaLin.WheelOfFortunePromotionModal _WheelOfFortunePromotionModal;
	public Selrolor.FenvaLin.WheelOfFortunePromotionModal WheelOfFortunePromotionModal
	{
		get
		{
			if(_WheelOfFortunePromotionModal == null && ModalManager.Instance != null)
				_WheelOfFortunePromotionModal = ModalManager.Instance.GetModal<Selrolor.FenvaLin.WheelOfFortunePromotionModal>("WheelOfFortunePromotionModal");
			return _WheelOfFortunePromotionModal;
		}
	}
	
	private Selrolor.FenvaLin.GenericPromotionPopup _GenericPromotionPopup;
	public Selrolor.FenvaLin.GenericPromotionPopup GenericPromotionPopup
	{
		get
		{
			if(_GenericPromotionPopup == null && ModalManager.Instance != null)
				_GenericPromotionPopup = ModalManager.Instance.GetModal<Selrolor.FenvaLin.GenericPromotionPopup>("GenericPromotionPopupModal");
			return _GenericPromotionPopup;
		}
	}
	#endregion

	#region Unity virtual methods

	public virtual void Awake()
	{
		Instance = this;
	}

	public virtual void OnDestroy()
	{
		Instance = null;
	}

	public virtual void Start(){
		// Start requires currentScreen to be assigned, because the transition call further down
		// uses it without a check.
		if( currentScreen != null ){
			currentScreen.gameObject.SetActive(true);
			currentScreen.enabled = true;
			currentScreen.Enable();
		}

		if (elementsContainer != null) {
			// Moves the container to the world origin. new Vector2() converts to a zero Vector3.
			elementsContainer.position = new Vector2 ();
		}

		if( screenList == null || screenList.Length <= 0 ){
			// An assigned, non-empty list is used as is. Otherwise only active children are found,
			// since includeInactive is not passed.
			screenList = GetComponentsInChildren<AbstractScreen>();
		}

		foreach( AbstractScreen screen in screenList ){
			if( screen != null ){
				CanvasGroup renderer = screen.GetComponent<CanvasGroup>();

				if( renderer != null ){
					renderer.alpha = 1.0f;
				}


				// Every screen gets this manager, but only the current one is built here. The
				// others are built when a Change targets them.
				screen.setScreenManager( this );
				if( currentScreen == screen ){
					screen.Build();
					screen.Enable();
				} else{
					screen.Disable();
				}
			}
		}

		//Desactivamos las transiciones de pantalla, si estan activas
		TransitionScreen[] transScreens = GetComponentsInChildren<TransitionScreen>();
		// Every TransitionScreen among the active children starts disabled, whatever the current
		// screen is.
		if(transScreens.Length > 0)
		{
			foreach( TransitionScreen screen in transScreens )
			{
				screen.Disable();
			}
		}

		if( startTransition ){
			currentScreen.TransitionIn();
		} else {
			currentScreen.Enable();
		}
		// prevScreen starts out equal to currentScreen, so PrevScreen before any Change targets
		// the screen already shown.
		prevScreen = currentScreen;

		if( interactiveElementsList == null || interactiveElementsList.Length <= 0 ){
			interactiveElementsList = GetComponentsInChildren<InteractiveElement>();
		}

		if( interactiveElementsList.Length > 0 ){
			foreach( InteractiveElement element in interactiveElementsList ){
				// Each element is built once here, caching what Open and Close depend on, and is
				// then hidden until opened.
				element.Build();
				element.Disable();
			}
		}


	}

	#endregion

	internal void CloseInteractiveElement()
	{
		ElementEnabled = false;
	}

	public virtual void OpenInteractiveElement( InteractiveElement element ){
		if (element != null) {
			// Links the element back to this manager so that its Close clears ElementEnabled.
			element.ScreenManager = this;
			element.Enable();
			// Open calls Enable again itself. CurrentElement keeps the last element opened and is
			// not cleared on close.
			element.Open();
			ElementEnabled = true;
			CurrentElement = element;
		}
	}
	
	public virtual void OpenInteractiveElement( string label ){
		// Unlike the overload above, this path neither links the manager nor sets ElementEnabled
		// or CurrentElement. An unknown label returns null, and the next line then throws a
		// NullReferenceException.
		UIManager.IInteractiveElement element = getElement( label );
		element.Enable();
		element.Open();
	}
	
	public virtual void setPrevScreen(AbstractScreen _prevScreen){
		prevScreen = _prevScreen;
	}
	
	public virtual AbstractScreen getPrevScreen(){
		return prevScreen;
	}
	
	public virtual void PrevScreen(){
		// Unity's implicit bool conversion treats a destroyed screen as missing too.
		if( prevScreen ){
			Change( prevScreen );
		}
	}
	
	public virtual void CustomPrevScreen(){
		// The current screen chooses its own back target. If it returns itself, there is nothing
		// to go back to and nothing changes. CustomPrevScreen is called a second time below, so it
		// must give the same answer both times.
		AbstractScreen customScreen = currentScreen.CustomPrevScreen();

		if(customScreen == currentScreen)
		{
			return;
		}

		Change( currentScreen.CustomPrevScreen() );
	}
	
	public virtual UIManager.IInteractiveElement getElement( string label ){
		// A linear search by GameObject name, where the first match wins. The list is the one
		// Start filled, so calling this before Start throws on a null list.
		foreach( InteractiveElement element in interactiveElementsList ){
			if( element.name == label )
				return element;
		}
		
		return null;
	}
	
	public virtual AbstractScreen getScreen( string label ){

		foreach( AbstractScreen screen in screenList ){
			if( screen.name == label )
				return screen;
		}
		
		return null;
	}

	public virtual void Change(string label){
		// The loop does not stop at a match. With duplicate names, each matching screen is changed
		// to in turn and the last one ends up as currentScreen. An unknown label does nothing. In
		// this overload the new screen is built after the old one starts transitioning out, while
		// the other overloads build it first.
		foreach( AbstractScreen screen in screenList ){
			if( screen.name == label ){
				prevScreen = currentScreen;
				nextScreen = screen;
				currentScreen.TransitionOut(nextScreen);

				ChangeScreenDetected(currentScreen, nextScreen);

				currentScreen = nextScreen;
				nextScreen.Build();
			}
		}
	}

	public virtual void Change(AbstractScreen _screen, ScreenModel _params){
		// The target is built before either path runs, so it is ready whichever one is taken.
		_screen.Build();

		// With a transition screen, the params go to that screen and the current screen performs
		// the change itself. prevScreen, currentScreen and the observers are not touched here.
		if( currentScreen.transitionScreen != null ){
			currentScreen.transitionScreen.setParams( _params );
			currentScreen.Change(_screen);
		} else {
			_screen.setParams( _params );
			prevScreen = currentScreen;
			nextScreen = _screen;
			currentScreen.TransitionOut(nextScreen);

			ChangeScreenDetected(currentScreen, nextScreen);

			// currentScreen switches to the new screen at once, before any transition has
			// finished.
			currentScreen = nextScreen;
		}
	}

	public virtual void startTransitionIn()
	{}

	public virtual void Change(AbstractScreen _screen){
		// An empty callback list, so the outgoing screen's TransitionOut gets no extra actions.
		Change( _screen, new List<System.Action>() );
	}

	public virtual void Change(AbstractScreen _screen, List<System.Action> callbacks){
		_screen.Build();

		if( currentScreen.transitionScreen != null ){
			// Unlike the params overload, this one transitions the current screen out before it
			// hands over to the target.
			currentScreen.TransitionOut(null);
			currentScreen.Change(_screen);
		} else {
			prevScreen = currentScreen;
			nextScreen = _screen;
			// The callbacks are passed to the outgoing screen's TransitionOut.
			currentScreen.TransitionOut(nextScreen, callbacks);
			
			ChangeScreenDetected(currentScreen, nextScreen);

			currentScreen = nextScreen;
		}
	}

	public void GoToUILevel(int currentLevel, int targetLevel, System.Action refreshCurrentScreenCallback)
	{
		// Each level of difference steps back one screen through CustomPrevScreen. For example,
		// current 4 and target 1 give three steps. When the current level is UILevel.Loading, one
		// step fewer is taken. With a difference of zero or less, nothing is popped and the
		// refresh callback runs instead, if one is given.
		int levelDifference = currentLevel - targetLevel;
		if(currentLevel == (int)UILevel.Loading)
		{
			--levelDifference;
		}
		
		if(levelDifference > 0)
		{
			for(int i = levelDifference; i > 0; --i)
			{
				CustomPrevScreen();
			}
		}
		else if(refreshCurrentScreenCallback != null)
		{
			refreshCurrentScreenCallback();
		}
	}

	#region Observers subscriptions and methods not shared with popup map

	/// <summary>
	/// true removes the delegate and false adds it. Adding the same delegate twice makes it run
	/// twice per change, and removing one that was never added does nothing.
	/// </summary>
	public void SubscribeToScreenLeave(ScreenChangedDelegate d, bool unsubscribe)
	{
		if(unsubscribe)
		{
		   screenLeaveObservers -= d;
		}
		else
		{
		   screenLeaveObservers += d;
		}
	}

	public void SubscribeToScreenEnter(ScreenChangedDelegate d, bool unsubscribe)
	{
		if (unsubscribe) 
		{
		   screenEnterObservers -= d;
		} 
		else
		{
		   screenEnterObservers += d;
		}
	}

	/// <summary>
	/// Leave observers run before enter observers. A SCREEN_EXIT promotion check then runs with the
	/// label of the screen being left, and is skipped only when that screen is null.
	/// </summary>
	public void ChangeScreenDetected(AbstractScreen currentScreen, AbstractScreen newScreen)
	{
		if(screenLeaveObservers != null)
		{
			screenLeaveObservers(currentScreen);
		}

		if(screenEnterObservers != null)
		{
			screenEnterObservers(newScreen);
		}

		if(currentScreen != null)
			Singleton<GameDataManager>.Instance.PlayerStateData.CheckForPromotions(currentScreen.screenLabel, PromotionWhenToStart.SCREEN_EXIT, false, false);
	}

	#endregion
}
