/*
 * Runs the team management screen: it builds five cyclist cards for the selected team set, shows
 * the set buttons and the slot-unlock purchase panel, and slides between the main view and the
 * replacement, flag and jersey panels. Cyclists come from the player's team list indexed by
 * currentTeamID, or from the selected competition's team when isRestDay is set. Build must run
 * once, from Start when AutoBuild is on, and SetSelectedTeam must come before it to choose the
 * first team shown. Tapping a card opens the replacement panel; a chosen cyclist flows through
 * setCyclistToChange, the change-cards modal and changeCards, which writes the team, rebuilds the
 * cards and returns to the main view.
 */
using Communication.Response;
using DG.Tweening;
using Selrolor.Gameplay;
using Selrolor.Player;
using Selrolor.FenvaLin.GameState;
using System;
using System.Collections.Generic;
using System.Linq;
using FENVALIN.GamePlay;
using FenvaLin.Player;
using FenvaLin.ResourcesManagement.Loading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TeamController : MonoBehaviour
{
	[SerializeField]
	private Image currentNationalityFlag;
	[SerializeField]
	private FlagSelectionScreen flagSelectionScreen;
	[SerializeField]
	private RectTransform flagSelectionScreenRectTransform;
	[SerializeField]
	private Sprite loaderSprite;
	[SerializeField]
	private Image currentJersey;
	[SerializeField]
	private JerseyShop jerseyShop;
	[SerializeField]
	private RectTransform jerseyShopRectTransform;
	[SerializeField]
	private GameObject editTeamNameIcon;

    /// <summary>
    /// Lets the first updateButtons after Build skip the highlight bounce, so the opening layout
    /// appears without animation.
    /// </summary>
    private bool firstButtonUpdate = true;

	public bool AutoBuild = true;

	public GameObject teamListPanel;

	public GameObject buttonListPanel;

	public GameObject teamRatingPanel;

	public GameObject unlockPanel;

	public Button purchaseUnlockButton;

	/// <summary>
	/// Index into both PlayerStateData.TeamDataList and buttonList; changeTeam is the only method
	/// here that moves it.
	/// </summary>
	public int currentTeamID;

	/// <summary>
	/// Filled from buttonListPanel's children in Build; element i is the button for team slot i.
	/// </summary>
	private TeamsetButton[] buttonList;

	public CyclistCardView[] cardList;

	public GameObject PrefabCard;

	/// <summary>
	/// Zero-based card position last tapped, used as the slot that ReplaceCyclist overwrites.
	/// </summary>
	public int currentSelectedID;

	public TextMeshProUGUI averageLabel;

	public RectTransform averageFill;

	public RectTransform averageBackground;

	public CanvasGroup averageCanvasGroup;

	public TextMeshProUGUI reachLevelLabel;

	public TextMeshProUGUI unlockPriceLabel;

	public TextMeshProUGUI unlockSoftPriceLabel;

	public GameObject buttonSoft;

	public GameObject buttonHard;

	/// <summary>
	/// Returned by getCurrentTeamID, so Build opens on this slot; it stays 0 unless SetSelectedTeam
	/// runs first.
	/// </summary>
	private int teamToBeSet;

	/// <summary>
	/// Once SetSelectedTeam sets this, every later changeTeam also stores and saves the slot in
	/// MultiplayerStateData.
	/// </summary>
	private bool forMultiplayer;

	private NotEnoughCashModalController _NotEnoughCashModal;

	private ChangeCardsModalController _ChangeCardsModal;

	private FENVALINScreenManager _screenManager;

	public ReplacementController replacmentController;

	public CyclistData currenteSelectedCyclist;

	/// <summary>
	/// Incoming cyclist picked in the replacement list, kept until changeCards applies it.
	/// </summary>
	private CyclistData cyclistToChange;

	private float initYPosition;

	public bool toReplaceInit;

	public bool autoGetCoins;

	public bool inReplace;

	public bool FlagSelectionOpened;

	public bool JerseyShopOpened;

	public RectTransform middlePanel;

	public RectTransform replacePanel;

	public CanvasGroup parentCanvasGroup;

    /// <summary>
    /// Local Y the middle panel is pushed to while another panel slides in over it; ToTeamManagment
    /// brings it back to 0.
    /// </summary>
    public int SCREEN_HEIGHT = 1536;

	/// <summary>
	/// Looked up lazily and cached after the first successful lookup; stays null while
	/// ModalManager.Instance is null.
	/// </summary>
	private NotEnoughCashModalController NotEnoughCashModal
	{
		get
		{
			if (_NotEnoughCashModal == null && ModalManager.Instance != null)
			{
				_NotEnoughCashModal = ModalManager.Instance.GetModal<NotEnoughCashModalController>("NotEnoughCashModal");
			}
			return _NotEnoughCashModal;
		}
	}

	public ChangeCardsModalController ChangeCardsModal
	{
		get
		{
			if (_ChangeCardsModal == null && ModalManager.Instance != null)
			{
				_ChangeCardsModal = ModalManager.Instance.GetModal<ChangeCardsModalController>("ChangeCardsModal");
			}
			return _ChangeCardsModal;
		}
	}

	/// <summary>
	/// The "as" cast yields null when the current screen manager is not a FENVALINScreenManager.
	/// </summary>
	public FENVALINScreenManager screenManager
	{
		get
		{
			if (_screenManager == null)
			{
				_screenManager = (ScreenManager.Instance as FENVALINScreenManager);
			}
			return _screenManager;
		}
	}

	/// <summary>
	/// Invoked after every switch among main view, replacement, flag selection and jersey shop,
	/// after inReplace and the Opened flags have been set, so listeners can read them.
	/// </summary>
	internal Action<TeamController> changeEnvironmentCallback;

	/// <summary>
	/// Invoked before currentTeamID changes, so a listener still sees the previous team.
	/// </summary>
	internal Action changeTeamSetCallback;

	public bool isRestDay;

	/// <summary>
	/// While true, card and team-set taps do nothing; Build clears it.
	/// </summary>
	public bool blockListeners;

	public bool Built;

	/// <summary>
	/// When set, each card built by showCards or updateCardList also gets ShowBusy.
	/// </summary>
	public bool isBusyMode;

	private void Awake()
	{
		initYPosition = middlePanel.transform.position.y;
	}

	/// <summary>
	/// Runs once thanks to Built. Old cards are destroyed and five fresh ones created before
	/// cardList is re-read, because initButtons and showCards index into cardList.
	/// </summary>
	public void Build()
	{
		if (Built)
		{
			return;
		}
		if (middlePanel != null)
		{
			initYPosition = 0f;
		}
		Built = true;
		blockListeners = false;
		if (unlockPanel)
		{
			unlockPanel.SetActive(false);
		}
		Singleton<Controller>.Instance.InitCheck();
		if (LabelTeamName != null && Singleton<PlayerProfile>.Instance.UniqueTeamName != null)
		{
			LabelTeamName.text = Singleton<PlayerProfile>.Instance.UniqueTeamName;
		}
		// A null or empty nationality is replaced by "FRANCE" and written back to the player state
		// before the flag sprite loads.
		if (Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamNationality == null || Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamNationality == string.Empty)
		{
			Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamNationality = "FRANCE";
		}
		ChangeFlagButton(Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamNationality);
		ChangeJerseyButton(Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamJersey);
		if (flagSelectionScreenRectTransform != null)
		{
			flagSelectionScreenRectTransform.gameObject.SetActive(false);
		}
		if (jerseyShopRectTransform != null)
		{
			jerseyShopRectTransform.gameObject.SetActive(false);
		}
		if (replacePanel != null)
		{
			// The scroller is started here so it is ready while its panel is still inactive.
			replacmentController.scroller.ForceStart();
			replacePanel.gameObject.SetActive(false);
		}
		firstButtonUpdate = true;
		if (buttonListPanel != null)
		{
			buttonList = buttonListPanel.GetComponentsInChildren<TeamsetButton>();
			for (int i = 0; i < cardList.Length; i++)
			{
				// Unparenting first matters because Destroy only takes effect at the end of the
				// frame; otherwise GetComponentsInChildren below would still find these cards.
				cardList[i].transform.SetParent(null, false);
				UnityEngine.Object.Destroy(cardList[i].gameObject);
			}
		}
		// Five cards are created to match the five cyclists a team holds; updateAverage divides by
		// the same 5.
		for (int j = 0; j < 5; j++)
		{
			GameObject card = UnityEngine.Object.Instantiate(PrefabCard);
			card.transform.SetParent(teamListPanel.transform, false);
		}
		if (teamListPanel != null)
		{
			cardList = teamListPanel.GetComponentsInChildren<CyclistCardView>();
			// Comes from teamToBeSet, so SetSelectedTeam must be called before Build to open on
			// another slot.
			currentTeamID = getCurrentTeamID();
			initButtons();
			showCards();
			changeTeam(currentTeamID);
			purchaseUnlockButton.onClick.AddListener(delegate
			{
				Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
				openUnlockModal();
			});
		}
		if (moraleFillController != null)
		{
			// Gives the morale controller showCards as its callback, so it can redraw the cards.
			moraleFillController.Build(showCards, GetCurrentCyclists());
		}
		if (editTeamNameIcon != null)
		{
			// The edit icon shows only while the team name has never been changed, the same rule
			// TeamNameTapped applies.
			editTeamNameIcon.SetActive(!Singleton<PlayerProfile>.Instance.WasNameChanged());
		}
	}

	private void Start()
	{
		if (AutoBuild)
		{
			Build();
		}
	}

	/// <summary>
	/// Refreshes existing cards each time the screen is re-enabled, picking up any data changes
	/// made meanwhile.
	/// </summary>
	private void OnEnable()
	{
		if (cardList != null)
		{
			for (int i = 0; i < cardList.Length; i++)
			{
				cardList[i].update();
			}
		}
	}

	/// <summary>
	/// Buys the next team slot only if it is affordable; both a refusal and a failed purchase open
	/// the coin variant of the not-enough-cash modal.
	/// </summary>
	public void onConfirmPurchase()
	{
		if (Singleton<GameDataManager>.Instance.PlayerStateData.IsNextTeamSlotAffordable())
		{
			Singleton<GameDataManager>.Instance.PlayerStateData.BuyNextTeamSlot(delegate
			{
				updateButtons();
				unlockPanel.SetActive(false);
				updateAverage();
				hideCards();
			}, delegate(Exception ex)
			{
				NotEnoughCashModal.SetModalType(NotEnoughCashModalController.CashModalType.COIN, true);
				screenManager.OpenInteractiveElement(NotEnoughCashModal);
			});
		}
		else
		{
			NotEnoughCashModal.SetModalType(NotEnoughCashModalController.CashModalType.COIN, true);
			screenManager.OpenInteractiveElement(NotEnoughCashModal);
		}
	}

	/// <summary>
	/// Buys the slot straight away with the same checks as onConfirmPurchase, then also plays the
	/// buy sound and refreshes the shared UI.
	/// </summary>
	public void openUnlockModal()
	{
		if (Singleton<GameDataManager>.Instance.PlayerStateData.IsNextTeamSlotAffordable())
		{
			Singleton<GameDataManager>.Instance.PlayerStateData.BuyNextTeamSlot(delegate
			{
				Singleton<SoundManager>.Instance.PlaySound("BUY");
				updateButtons();
				unlockPanel.SetActive(false);
				updateAverage();
				// With no id, hideCards fades every card out and its completion calls showCards,
				// so the cards reappear rebuilt.
				hideCards();
				FENVALINScreenManager screenManager = this.screenManager;
				screenManager.refreshUI();
			}, delegate(Exception ex)
			{
				NotEnoughCashModal.SetModalType(NotEnoughCashModalController.CashModalType.COIN, true);
				screenManager.OpenInteractiveElement(NotEnoughCashModal);
			});
		}
		else
		{
			NotEnoughCashModal.SetModalType(NotEnoughCashModalController.CashModalType.COIN, true);
			screenManager.OpenInteractiveElement(NotEnoughCashModal);
		}
	}

	/// <summary>
	/// The team-set container is taken as the first button's great-grandparent; the flag is kept so
	/// initButtons and updateButtons can re-hide it later.
	/// </summary>
	public void ShowTeamSets()
	{
		teamsetsShouldBeHidden = false;
		if (buttonList != null && buttonList.Length > 0)
		{
			buttonList[0].transform.parent.parent.parent.gameObject.SetActive(true);
		}
	}

	public void HideTeamSets()
	{
		teamsetsShouldBeHidden = true;
		if (buttonList != null && buttonList.Length > 0)
		{
			buttonList[0].transform.parent.parent.parent.gameObject.SetActive(false);
		}
	}

	private void initButtons()
	{
		for (int i = 0; i < buttonList.Length; i++)
		{
			// A per-iteration copy is needed because every closure would otherwise share the
			// single loop variable and see its final value.
			int captured = i;
			// Buttons are labelled from 1 while slot indices start at 0.
			buttonList[i].label.text = (i + 1).ToString();
			buttonList[i].button.onClick.AddListener(delegate
			{
				Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
				changeTeam(captured);
			});
		}
		for (int i = 0; i < cardList.Length; i++)
		{
			int captured = i;
			cardList[i].repleceable = true;
			cardList[i].actionButton.onClick.AddListener(delegate
			{
				Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
				selectCard(captured);
			});
		}
		if (teamsetsShouldBeHidden)
		{
			HideTeamSets();
		}
	}

	/// <summary>
	/// Writes cyclistData2 into position currentSelectedID, in the competition team on a rest day
	/// or in the current team set otherwise, then redraws the cards.
	/// </summary>
	public void swapCards(CyclistData cyclistData, CyclistData cyclistData2)
	{
		if (isRestDay)
		{
			Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition().ReplaceCyclist(currentSelectedID, cyclistData2);
		}
		else
		{
			Singleton<GameDataManager>.Instance.PlayerStateData.ReplaceCyclist(currentTeamID, currentSelectedID, cyclistData2);
		}
		updateCardList();
	}

	public void replace(CyclistData cyclistData)
	{
		if (isRestDay)
		{
			Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition().ReplaceCyclist(currentSelectedID, cyclistData);
		}
		else
		{
			Singleton<GameDataManager>.Instance.PlayerStateData.ReplaceCyclist(currentTeamID, currentSelectedID, cyclistData);
		}
		updateCardList();
	}

	internal void setCurrentCyclistSelected(CyclistData cyclistModel)
	{
		currenteSelectedCyclist = cyclistModel;
		ToReplaceCards();
	}

	/// <summary>
	/// Works only when the incoming cyclist's id is in the player's bought cyclists; otherwise
	/// nothing happens. With swap true the change is applied at once instead of waiting for the
	/// modal's confirm.
	/// </summary>
	internal void setCyclistToChange(CyclistData cyclistModel, bool swap = false)
	{
		cyclistToChange = cyclistModel;
		ChangeCardsModal.confirmCallback = changeCards;
        if(Singleton<PlayerInventory>.Instance.BoughtCyclistsIds.Contains(cyclistToChange.StaticData.CyclistId))
        {         
		    ChangeCardsModal.setData(cyclistToChange, currenteSelectedCyclist, swap, currentTeamID);
            if (!swap)
		    {
			    Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
			    screenManager.OpenInteractiveElement(ChangeCardsModal);
		    }
		    else
		    {
			    changeCards();
		    }
        }
	}

	/// <summary>
	/// Reads Swap from the modal, which setData filled, to choose between swapping and replacing.
	/// </summary>
	private void changeCards()
	{
		if (ChangeCardsModal.Swap)
		{
			swapCards(currenteSelectedCyclist, cyclistToChange);
		}
		else
		{
			replace(cyclistToChange);
		}
		Singleton<SoundManager>.Instance.PlaySound("REPLACE_CYCLIST");
		ToTeamManagment(false);
	}

	/// <summary>
	/// Resets the open flags before firing the callback so listeners see the main view; force makes
	/// the slides instant instead of 0.5 s.
	/// </summary>
	public void ToTeamManagment(bool force)
	{
		inReplace = false;
		FlagSelectionOpened = false;
		JerseyShopOpened = false;
		if (changeEnvironmentCallback != null)
		{
			changeEnvironmentCallback(this);
		}
		(ScreenManager.Instance as FENVALINScreenManager).topUI.HideBackButton();
		parentCanvasGroup.DOFade(1f, 0.5f);
		middlePanel.transform.DOLocalMoveY(0f, force ? 0f : 0.5f);
		HideReplacePanel(force);
		HideFlagSelectionScreen();
		HideJerseyShopScreen();	
		replacmentController.removeSelectedCard();
	}

	/// <summary>
	/// Without a replacement controller it falls back to the screen manager's team screen. Other
	/// overlays are hidden first, and the replacement panel is activated before its tween so the
	/// slide is visible.
	/// </summary>
	public void ToReplaceCards(ShopFilteringType filter = ShopFilteringType.NONE, bool moraleSelect = false, List<int> blockedCyclistIds = null)
	{ 
		if (replacmentController == null)
		{
			screenManager.ToTeam(0);
			return;
		}
		HideFlagSelectionScreen();
		HideJerseyShopScreen();
		replacmentController.scroller.currentSideScroll = 0;
		(ScreenManager.Instance as FENVALINScreenManager).topUI.ShowBackButton();
		screenManager.hideBottomUI();
		parentCanvasGroup.DOFade(0f, 0.5f);
		middlePanel.transform.DOLocalMoveY(SCREEN_HEIGHT, 0.5f);
		replacePanel.gameObject.SetActive(true);
		replacmentController.Update();
		replacePanel.transform.DOMoveY(0f, 0.5f);
		// Any filter other than NONE puts the list into training mode and clears the selected
		// cyclist.
		if (filter != ShopFilteringType.NONE)
		{
            Debug.LogError("TeamController::ToReplaceCards - Training not supported like that anymore!");
			currenteSelectedCyclist = null;
			replacmentController.setCardsToTrainingMode(trainingStat: true, moraleSelect: false, blockedCyclistIds);
            replacmentController.HideFilters();
		}
		else
		{
			replacmentController.setCardsToTrainingMode(trainingStat: false, moraleSelect, blockedCyclistIds);
			replacmentController.setCurrentTeam(currentTeamID, isRestDay, moraleSelect);
			// Morale selection shows no filters; a plain replacement shows them.
			if (moraleSelect)
			{
				replacmentController.HideFilters();
			}
			else
			{
				replacmentController.ShowFilters();
			}
		}
		inReplace = true;
		if (changeEnvironmentCallback != null)
		{
			changeEnvironmentCallback(this);
		}
	}

	/// <summary>
	/// The panel is only deactivated when the slide-out finishes, so it stays visible while it
	/// moves.
	/// </summary>
	private void HideReplacePanel(bool force)
	{
		if (replacePanel != null && replacePanel.gameObject.activeInHierarchy)
		{
			Tweener tweener = replacePanel.transform.DOMoveY(-Screen.height, force ? 0f : 0.5f);
			tweener.OnComplete(delegate
			{
				replacePanel.gameObject.SetActive(false);
			});
		}
	}

	private void HideFlagSelectionScreen()
	{
		if (flagSelectionScreenRectTransform != null && flagSelectionScreenRectTransform.gameObject.activeInHierarchy)
		{
			// A zero-length tween still fires OnComplete, which deactivates the screen.
			Tweener tweener = flagSelectionScreenRectTransform.transform.DOMoveY(-Screen.height, 0f);
			tweener.OnComplete(delegate
			{
				flagSelectionScreenRectTransform.gameObject.SetActive(false);
			});
		}
	}

	private void HideJerseyShopScreen()
	{
		if (jerseyShopRectTransform != null && jerseyShopRectTransform.gameObject.activeInHierarchy)
		{
			Tweener tweener = jerseyShopRectTransform.transform.DOMoveY(-Screen.height, 0f);
			tweener.OnComplete(delegate
			{
				jerseyShopRectTransform.gameObject.SetActive(false);
			});
		}
	}

	public void ToFlagSelection()
	{
		screenManager.hideBottomUI();
		parentCanvasGroup.DOFade(0f, 0.5f);
        middlePanel.transform.DOLocalMoveY(SCREEN_HEIGHT, 0.5f);
		if (flagSelectionScreenRectTransform != null)
		{
			flagSelectionScreenRectTransform.gameObject.SetActive(true);
			flagSelectionScreenRectTransform.transform.DOMoveY(0f, 0.5f);
		}
		HideJerseyShopScreen();
		FlagSelectionOpened = true;
		(ScreenManager.Instance as FENVALINScreenManager).topUI.ShowBackButton();
		if (changeEnvironmentCallback != null)
		{
			changeEnvironmentCallback(this);
		}
	}

	public void ToJerseyShop()
	{
		screenManager.hideBottomUI();
		parentCanvasGroup.DOFade(0f, 0.5f);
        middlePanel.transform.DOLocalMoveY(SCREEN_HEIGHT, 0.5f);
		if (jerseyShopRectTransform != null)
		{
			jerseyShopRectTransform.gameObject.SetActive(true);
			jerseyShopRectTransform.transform.DOMoveY(0f, 0.5f);
		}
		HideFlagSelectionScreen();
		JerseyShopOpened = true;
		(ScreenManager.Instance as FENVALINScreenManager).topUI.ShowBackButton();
		if (changeEnvironmentCallback != null)
		{
			changeEnvironmentCallback(this);
		}
	}

	/// <summary>
	/// Loads the flag from the "flagssmall-gfx" set with the nationality string as the sprite key.
	/// </summary>
	public void ChangeFlagButton(string nationality)
	{
		if (currentNationalityFlag != null)
		{
			SpriteLoader.LoadSprite(currentNationalityFlag, "flagssmall-gfx", nationality);
		}
	}

	public void ChangeJerseyButton(JerseyStaticData jerseyData)
	{
		if (currentJersey != null)
		{
			// The loader sprite is shown until the jersey sprite, keyed by JerseyDataId, has
			// loaded.
			currentJersey.sprite = loaderSprite;
			SpriteLoader.LoadSprite(currentJersey, "teamjerseys-gfx", jerseyData.JerseyDataId.ToString());
		}
	}

	/// <summary>
	/// Ignored while blockListeners is set; otherwise records the card position and opens the
	/// replacement panel for that card's cyclist.
	/// </summary>
	private void selectCard(int id)
	{
		if (!blockListeners)
		{
			currentSelectedID = id;
			setCurrentCyclistSelected(GetCurrentCyclists()[id]);
		}
	}

	private void updateButtons()
	{
		buttonSoft.SetActive(false);
		buttonHard.SetActive(false);
		// The level label shows the value LevelStaticData gives for the last unlocked slot, plus
		// 1.
		reachLevelLabel.text = (Singleton<GameDataManager>.Instance.LevelStaticData.GetPlayerLevelNeededToUnlockTeamSlot(Singleton<GameDataManager>.Instance.PlayerStateData.LastUnlockedTeamSlot()) + 1).ToString();
		// Only one price button shows: hard currency when that cost is above 0, otherwise soft
		// currency.
		if (Singleton<GameDataManager>.Instance.LevelStaticData.GetHardCurrencyNeededToUnlockTeamSlot(Singleton<GameDataManager>.Instance.PlayerStateData.LastUnlockedTeamSlot()) > 0)
		{
			unlockPriceLabel.text = Singleton<GameDataManager>.Instance.LevelStaticData.GetHardCurrencyNeededToUnlockTeamSlot(Singleton<GameDataManager>.Instance.PlayerStateData.LastUnlockedTeamSlot()).ToString();
			buttonHard.SetActive(true);
		}
		else
		{
			unlockSoftPriceLabel.text = Singleton<GameDataManager>.Instance.LevelStaticData.GetSoftCurrencyNeededToUnlockTeamSlot(Singleton<GameDataManager>.Instance.PlayerStateData.LastUnlockedTeamSlot()).ToString();
			buttonSoft.SetActive(true);
		}
		// Example with LastUnlockedTeamSlot 2: buttons 0 and 1 are normal, button 2 can be
		// unlocked, and 3 and above are locked.
		for (int i = 0; i < buttonList.Length; i++)
		{
			if (i > Singleton<GameDataManager>.Instance.PlayerStateData.LastUnlockedTeamSlot())
			{
				buttonList[i].toLock();
			}
			else if (i == Singleton<GameDataManager>.Instance.PlayerStateData.LastUnlockedTeamSlot())
			{
				buttonList[i].toPossibleUnlock();
			}
			else
			{
				buttonList[i].toNormal();
			}
		}
		buttonList[currentTeamID].toHighlight();
		RectTransform buttonRect = buttonList[currentTeamID].GetComponent<RectTransform>();
		Vector2 fromPosition = buttonRect.position;
		fromPosition.y += 15f;
		fromPosition.x += 10f;
        if (firstButtonUpdate)
        {
            firstButtonUpdate = false;
        }
        else
        {
		    // From() starts the button 10 right and 15 up and eases it back into place.
		    buttonRect.DOMove(fromPosition, 0.4f).From().SetEase(Ease.OutBack)
			    .SetEase(Ease.OutBack);
        }
        if (teamsetsShouldBeHidden)
		{
			HideTeamSets();
		}
	}

	public void SetSelectedTeam(int id)
	{
		teamToBeSet = id;
		forMultiplayer = true;
	}

	/// <summary>
	/// A team index equal to or above LastUnlockedTeamSlot is treated as not owned: the cards fade
	/// out and the unlock panel appears. With LastUnlockedTeamSlot 2, team 1 shows its cards while
	/// team 2 shows the purchase panel.
	/// </summary>
	private void changeTeam(int team)
	{
		if (!blockListeners)
		{
			if (changeTeamSetCallback != null)
			{
				changeTeamSetCallback();
			}
			currentTeamID = team;
			if (forMultiplayer)
			{
				Singleton<GameDataManager>.Instance.MultiplayerStateData.SelectedTeamNumber = currentTeamID;
				Singleton<GameDataManager>.Instance.MultiplayerStateData.Save();
			}
			updateButtons();
			if (team >= Singleton<GameDataManager>.Instance.PlayerStateData.LastUnlockedTeamSlot())
			{
				for (int i = 0; i < cardList.Length; i++)
				{
					// Pending card tweens are completed first so the fade-out does not fight a
					// fade-in still running.
					cardList[i].DOKill(complete: true);
					cardList[i].canvasGroup.DOFade(0f, 0.2f);
				}
				teamRatingPanel.gameObject.SetActive(false);
				teamListPanel.gameObject.SetActive(false);
				unlockPanel.SetActive(true);
				RectTransform unlockPanelRect = unlockPanel.GetComponent<RectTransform>();
				Vector2 fromPosition = unlockPanelRect.position;
				fromPosition.y += 15f;
				unlockPanelRect.DOMove(fromPosition, 0.4f).From().SetEase(Ease.OutBack)
					.SetEase(Ease.OutBack);
				if (moraleFillController != null)
					moraleFillController.CyclistsChanged(null);
			}
			else
			{
				unlockPanel.SetActive(false);
				updateAverage();
				hideCards();
				updateCardList();
			}
		}
	}

	/// <summary>
	/// Averages GetOverallValue over the team and divides by 5. For overalls 70, 80, 75, 65 and 90
	/// the sum is 380, the average 76, and the fill grows to 76% of the background width.
	/// </summary>
	private void updateAverage()
	{
		teamRatingPanel.gameObject.SetActive(true);
		float average = 0f;
		foreach (CyclistData item in GetCurrentCyclists())            
		{
			average += item.GetOverallValue();
		}
		average /= 5f;
		// If the rounded average shown already matches, the bar is left alone, so an unchanged
		// team does not replay the animation.
		if (!(averageLabel.text != Math.Round(average).ToString()))
		{
			return;
		}
		averageLabel.text = Math.Round(average).ToString();
		averageFill.DOKill();
		Vector2 emptySize = averageFill.sizeDelta;
		emptySize.x = 0f;
		// The bar first shrinks to zero over 0.15 s, then grows to its new width after a 0.5 s
		// delay.
		averageFill.DOSizeDelta(emptySize, 0.15f);
		Vector2 filledSize = averageFill.sizeDelta;
		filledSize.x = averageBackground.rect.width * (average / 100f);
		averageFill.DOSizeDelta(filledSize, 1f).SetDelay(0.5f);
		averageCanvasGroup.alpha = 0f;
		averageCanvasGroup.DOFade(1f, 1f).SetDelay(0.5f);
	}

	/// <summary>
	/// With no id, cards fade out staggered by 0.04 s each (0, 0.04, 0.08, 0.12 and 0.16 s for
	/// five), and the last one calls completeHideCards. With an id, only that card is made
	/// transparent and fades back in after 0.5 s.
	/// </summary>
	private void hideCards(int id = -1)
	{
		if (id < 0)
		{
			for (int i = 0; i < cardList.Length; i++)
			{
				if (i == cardList.Length - 1)
				{
					cardList[i].canvasGroup.DOFade(0f, 0.2f).SetDelay((float)(0.04 * (double)i))
						.OnComplete(completeHideCards);
				}
				else
				{
					cardList[i].canvasGroup.DOFade(0f, 0.2f).SetDelay((float)(0.04 * (double)i));
				}
			}
		}
		else
		{
			cardList[id].canvasGroup.alpha = 0f;
			cardList[id].canvasGroup.DOFade(1f, 0.2f).SetDelay(0.5f);
		}
	}

	internal void updateCards()
	{
        for (int i = 0; i < cardList.Length; i++)
		{
			cardList[i].update();
		}
	}

	/// <summary>
	/// On a rest day this returns the competition team's cyclists, or null when it has no player
	/// team; otherwise it returns the current team set's list.
	/// </summary>
	public List<CyclistData> GetCurrentCyclists()
	{
		if (isRestDay)
		{
            CompetitionStateData competition = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition();
			if (competition.PlayerTeam != null)
				return competition.PlayerTeam.Cyclists;
            return null;
		}
		return Singleton<GameDataManager>.Instance.PlayerStateData.TeamDataList[currentTeamID].Cyclists;
	}

	private void completeHideCards()
	{
		showCards();
	}

	/// <summary>
	/// A card whose cyclist differs from the team data is first hidden by index, so it fades back
	/// in after being rebuilt with the new cyclist.
	/// </summary>
	private void updateCardList()
	{
		updateAverage();
		if (isRestDay)
		{
			for (int i = 0; i < GetCurrentCyclists().Count; i++)
			{
				if (cardList[i].cyclistModel != GetCurrentCyclists()[i])
				{
					hideCards(i);
				}
				cardList[i].buildCard(GetCurrentCyclists()[i], true);
			}
		}
		for (int i = 0; i < GetCurrentCyclists().Count; i++)
		{
			if (cardList[i].cyclistModel != GetCurrentCyclists()[i])
			{
				hideCards(i);
			}
			cardList[i].buildCard(GetCurrentCyclists()[i], true);
            if(isBusyMode)
                cardList[i].ShowBusy();
		}
		if (moraleFillController != null)
			moraleFillController.CyclistsChanged(currentTeamID < Singleton<GameDataManager>.Instance.PlayerStateData.LastUnlockedTeamSlot() ? GetCurrentCyclists() : null);
	}

	/// <summary>
	/// Rebuilds each card and fades it in, staggered by 0.06 s per index; the card at the last
	/// cardList position also triggers completeShowCards.
	/// </summary>
	private void showCards()
	{
		teamListPanel.gameObject.SetActive(true);
		for (int i = 0; i < GetCurrentCyclists().Count; i++)
		{
			cardList[i].buildCard(GetCurrentCyclists()[i], true);
			if (isBusyMode)
				cardList[i].ShowBusy();
			if (i == cardList.Length - 1)
			{
				cardList[i].canvasGroup.DOFade(1f, 0.2f).SetDelay((float)(0.06 * (double)i))
					.OnComplete(completeShowCards);
			}
			else
			{
				cardList[i].canvasGroup.DOFade(1f, 0.2f).SetDelay((float)(0.06 * (double)i));
			}
		}
	}

	private void completeShowCards()
	{
	}

	/// <summary>
	/// Returns the slot set by SetSelectedTeam, which is 0 if it was never called.
	/// </summary>
	private int getCurrentTeamID()
	{
		return teamToBeSet;
	}

    /// <summary>
    /// Picks the card at index Length / 2, which is index 2 for five cards; with no cards it
    /// returns the zero vector and a width of 0.
    /// </summary>
    public Vector3 GetPositionOfMiddleCard(out float widthOfRectangle)
    {
        widthOfRectangle = 0;
        if(cardList != null && cardList.Length > 0)
        {
            return cardList[cardList.Length / 2].GetCardPosition(out widthOfRectangle);
        }

        return Vector3.zero;
    }

    public TextMeshProUGUI LabelTeamName;
    private bool teamsetsShouldBeHidden;
	
/// <summary>
/// Opens the team name change screen only while the name has never been changed.
/// </summary>
public void TeamNameTapped() 
{            
    if (!Singleton<PlayerProfile>.Instance.WasNameChanged()) {
        (ScreenManager.Instance as FENVALINScreenManager).GoToTeamNameChangeScreen();
    }          
}
	/// <summary>
	/// Optional; each use checks it for null, and when set it gets the current cyclists whenever
	/// the shown team changes.
	/// </summary>
	[SerializeField]
	private Selrolor.FenvaLin.MoraleFillController moraleFillController;
}
