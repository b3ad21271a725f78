/*
 * Drives a card-scrolling cyclist list for team management and the shop. It builds its master list
 * from static game data, narrows it to a working list by a base filter (owned, available, all) and
 * by gold/silver/bronze toggles, sorts it, then fills reusable card views page by page through the
 * base class's UpdateCardsPage with buildCard as the callback. Setup is deferred to the first
 * Update, which runs Build and collects the card views. Clicking a card either feeds the morale
 * screen, opens the cyclist detail screen when selling is enabled, or hands an owned cyclist to
 * the team controller for replacement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Selrolor.Entities;
using UnityEngine.UI;
using Selrolor.FenvaLin;
using FenvaLin.Player;
using Selrolor.FenvaLin.CalendarScreen;

public class ReplacementController : AbstractCardPageView
{
    /// <summary>
    /// Ordering applied in updateCardPage: OWNED moves bought cyclists ahead of the rest; NONE
    /// keeps the order the filters produced.
    /// </summary>
    public enum ShopSortType
    {
        OWNED,
        NONE
    }

    public CardsScroller scroller;
	public TwoStatesButton aquireFilterButton;
    public TwoStatesButton allFilterButton;

    public TwoStatesButton goldFilterButton;
    public TwoStatesButton silverFilterButton;
    public TwoStatesButton bronzeFilterButton;

    public TwoStatesButton avaliableFilterButton;

    /// <summary>
    /// Master list with one entry per static cyclist, rebuilt by ResetCyclistData; the filters
    /// build their lists from it and card clicks look cyclists up in it.
    /// </summary>
    List<CyclistData> cyclistsData;
    List<CyclistData> aquireOnlyData;
    List<CyclistData> avaliableData;
    List<CyclistData> allData;
    /// <summary>
    /// The working list the cards page through; every filter step replaces or shrinks this list.
    /// </summary>
    List<CyclistData> currentCyclistsData;

    List<CyclistData> cyclistsDataGold;
    List<CyclistData> cyclistsDataSilver;
    List<CyclistData> cyclistsDataBronze;

    public GameObject filtersContainer;
    public GameObject trainingTitleContainer;

    /// <summary>
    /// Card views in display order, built once in lateUpdate; index i here is the cardID passed to
    /// buildCard.
    /// </summary>
    List<CyclistCardView> cardList;
    int half;

    private ShopFilteringType currentFilter;
    public ShopFilteringType initialFilter;
    public ShopFilteringType rarityFilter;

    /// <summary>
    /// Rarity toggles by index: 0 gold, 1 silver, 2 bronze; true means that rarity is shown.
    /// </summary>
    public List<bool> filtersMarked;

    public bool SellingCyclistsEnabled;
	
	private ChoiceTrainingModalController _ChoiceTrainingModal;
    private NotEnoughCashModalController _NotEnoughCashModal;

    public FENVALINScreenManager screenManager;

    CyclistData currentCyclist;

    public TeamManagmentScreen teamManagementScreen;
    public TeamController teamController;

    public TeamData currentTeamData;

    private bool inTrainingMode;
    public bool disableFilters;

    /// <summary>
    /// When set, ApplyBusyState marks cards whose cyclist is busy with a tour.
    /// </summary>
    private bool showBusy = false;

    public AbstractOutgameTutorialScenario Tutorial;

    /// <summary>
    /// True until the first Update has run Build; while true, updateCardPage does nothing because
    /// the card list does not exist yet.
    /// </summary>
    private bool firstEntry = true;

    public ShopSortType SortBy = ShopSortType.NONE;

    /// <summary>
    /// Returns 0 rather than failing when no list has been built yet.
    /// </summary>
    public int CurrentCyclistDataCount
    {
        get
        {
            return currentCyclistsData != null ? currentCyclistsData.Count : 0;
        }
    }

    public bool MoraleSelect
    {
        get;
        private set;
    }

    /// <summary>
    /// Looked up from ModalManager on first access and cached; while the lookup returns null it is
    /// retried on the next access.
    /// </summary>
    public ChoiceTrainingModalController ChoiceTrainingModal
    {
        get
        {
            if (_ChoiceTrainingModal == null && ModalManager.Instance != null)
            {
                _ChoiceTrainingModal = ModalManager.Instance.GetModal<ChoiceTrainingModalController>("ChoiceTrainingModal");
            }
            return _ChoiceTrainingModal;
        }
    }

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

    /// <summary>
    /// Fills the rarity toggles with three true entries when the serialized list is empty, so
    /// UpdateRarityFilter can index 0 to 2.
    /// </summary>
    void Awake()
    {
        firstEntry = true;
        if (filtersMarked.Count <= 0)
        {
            filtersMarked = new List<bool>();
            filtersMarked.Add(true);
            filtersMarked.Add(true);
            filtersMarked.Add(true);
        }
    }

    /// <summary>
    /// Wraps each static cyclist entry in a new CyclistData with a null second argument and points
    /// the working list at the master list.
    /// </summary>
    public void ResetCyclistData()
    {
        cyclistsData = new List<CyclistData>();

        for (int a = 0; a < Singleton<GameDataManager>.Instance.CyclistsStaticDataList.Count; a++)
        {
            cyclistsData.Add(new CyclistData(Singleton<GameDataManager>.Instance.CyclistsStaticDataList[a], null));
        }
        
        currentCyclistsData = cyclistsData;
    }

	/// <summary>
	/// Wires the filter buttons and applies the initial filter. Each listener is only added when
	/// its button is assigned. The base filter buttons (owned, all, available) replace the list
	/// outright, while the rarity buttons first rebuild from the current base filter because
	/// UpdateRarityFilter only removes entries; without the rebuild a rarity switched back on could
	/// not reappear.
	/// </summary>
	private void Build () {
        Singleton<Controller>.Instance.InitCheck();
        ResetCyclistData();
        scroller.changePageCallback = () => updateCardPage();
		if(aquireFilterButton!=null){
            aquireFilterButton.button.onClick.AddListener(delegate
            {
                Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
                UpdateFilter(ShopFilteringType.OWNED);
                UpdateRarityFilter();
            });
		}
        if (allFilterButton != null)
        {
            allFilterButton.button.onClick.AddListener(delegate
            {
                Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
                UpdateFilter(ShopFilteringType.ALL);
                UpdateRarityFilter(ShopFilteringType.ALL);
            });
        }

        if (goldFilterButton != null)
        {
            goldFilterButton.button.onClick.AddListener(delegate
            {
                Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
                // With disableFilters set, rarity clicks still play the sound but change nothing.
                if (!disableFilters)
                {
                    UpdateFilter(currentFilter, true);
                    UpdateRarityFilter(ShopFilteringType.GOLD);
                }
            });
        }
        if (silverFilterButton != null)
        {
            silverFilterButton.button.onClick.AddListener(delegate
            {
                Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
                if (!disableFilters)
                {
                    UpdateFilter(currentFilter, true);
                    UpdateRarityFilter(ShopFilteringType.SILVER);
                }
            });
        }
        if (bronzeFilterButton != null)
        {
            bronzeFilterButton.button.onClick.AddListener(delegate
            {
                Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
                if (!disableFilters)
                {
                    UpdateFilter(currentFilter, true);
                    UpdateRarityFilter(ShopFilteringType.BRONZE);
                }
            });
        }

        if (avaliableFilterButton != null)
        {
            avaliableFilterButton.button.onClick.AddListener(delegate
            {
                Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
                UpdateFilter(ShopFilteringType.AVALIABLE);
                UpdateRarityFilter();
            });
        }

        UpdateFilter(initialFilter);
        UpdateRarityFilter(ShopFilteringType.ALL);
	}

    /// <summary>
    /// Runs the deferred setup exactly once: lateUpdate clears firstEntry.
    /// </summary>
    internal void Update()
    {
        if (firstEntry)
        {
            lateUpdate();
        }
    }

    /// <summary>
    /// On later activations re-applies the stored base filter and rarity toggles so the list
    /// reflects inventory changes made while hidden; the first activation is skipped because Build
    /// has not run yet.
    /// </summary>
    private void OnEnable()
    {
        if(!firstEntry)
        {
            UpdateFilter(currentFilter);
            UpdateRarityFilter(currentFilter);
        }
    }

    /// <summary>
    /// Build runs while firstEntry is still true, so the updateCardPage it triggers returns early;
    /// the cards are only filled by the updateCardPage at the end, after cardList exists.
    /// </summary>
    void lateUpdate()
    {
        Build();
        firstEntry = false;
        cardList = new List<CyclistCardView>();
        // Card prefabs are taken in pairs, index a followed by index a + half. With 6 prefabs,
        // half is 3 and the order is 0, 3, 1, 4, 2, 5; with an odd count the last prefab is left
        // out.
        half = scroller.cardPrefabList.Count / 2;
        int br=0;
        for (int a = 0; a < half; a++)
        {
            for (int b = 0; b < 2; b++)
            {
                int c = br + (half * b);
                CyclistCardView cyclistCardView = scroller.cardPrefabList[c].GetComponent<CyclistCardView>();
                cyclistCardView.isSellingEnabled = SellingCyclistsEnabled;
                cyclistCardView.forMoraleSelect = MoraleSelect;
                cardList.Add(cyclistCardView);
                cyclistCardView.transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
            }
            br++;
        }
        ResetCurrentPage();
        updateCardPage();
    }

    /// <summary>
    /// Rebuilds the list for morale selection (or the training branch) from owned cyclists only.
    /// Outside morale selection it also drops cyclists already in a current training and those at
    /// max level for their league; any id in blockedCyclistIds is dropped in both cases. Without
    /// either mode the current list is only re-sorted.
    /// </summary>
    internal void setCardsToTrainingMode(bool trainingStat, bool moraleSelect = false, List<int> blockedCyclistIds = null)
    {
        if (trainingStat)
        {
            Debug.LogError("ReplacementController::setCardsToTrainingMode - no support for training anymore!");
        }

        List<TrainingState> trainings = Singleton<TrainingManager>.Instance.GetCurrentTrainings();
        MoraleSelect = moraleSelect;

        inTrainingMode = trainingStat;
        bool add = true;

        if (inTrainingMode || MoraleSelect)
        {
            aquireOnlyData = new List<CyclistData>();
            for (int a = 0; a < cyclistsData.Count; a++)
            {
                add = true;
                if (Singleton<PlayerInventory>.Instance.BoughtCyclistsIds.Contains(cyclistsData[a].StaticData.CyclistId))
                {
                    if (!MoraleSelect)
                    {
                        for (int b = 0; b < trainings.Count; b++)
                        {
                            if (trainings[b].CyclistId == cyclistsData[a].StaticData.CyclistId)
                            {
                                add = false;
                            }
                        }
                        add = (add && !Singleton<TrainingManager>.Instance.DoesCyclistHaveMaxLevel(cyclistsData[a].StaticData.CyclistId, cyclistsData[a].StaticData.LeagueLevel));
                    }

                    if (add)
                    {
                        bool isCyclistAccepted = blockedCyclistIds == null || !blockedCyclistIds.Contains(cyclistsData[a].StaticData.CyclistId);
                        if (isCyclistAccepted)
                        {
                            aquireOnlyData.Add(cyclistsData[a]);
                        }
                    }
                }
            }
            currentCyclistsData = aquireOnlyData;
        }
       
                            

		// Sort key is overall value minus a league offset (bronze 1000, silver 100, otherwise 10),
		// descending. Example: gold 80 gives 70, silver 85 gives -15, bronze 90 gives -910, so
		// they show gold, silver, bronze. During the mandatory tutorial non-sprinters lose a
		// further 10000, putting sprinters first.
		currentCyclistsData =		( from c in currentCyclistsData
					                orderby c.GetOverallValue() - (c.StaticData.LeagueLevel == LeagueCategory.BRONZE ? 1000 : (c.StaticData.LeagueLevel == LeagueCategory.SILVER ? 100 : 10)) - (TutorialController.IsMandatoryTutorialInProgress() ? (c.StaticData.Type == CyclistType.SPRINTER?0:10000) : 0) descending 
					                select  c).ToList();
        updateTrainingMode(inTrainingMode);
        updateCardPage();
    }

    /// <summary>
    /// Clears the training flag on every card and refreshes its state; cards shown later get
    /// forMoraleSelect again from buildCard.
    /// </summary>
    private void updateTrainingMode(bool inTrainingMode, bool moraleSelect = false)
    {
        foreach (CyclistCardView card in cardList)
        {
            card.forMoraleSelect = moraleSelect;
            card.isAbleToTraining = false;
            card.updateState();
        }

        if (inTrainingMode)
        {
            Debug.LogError("ReplacementController::updateTrainingMode - inTrainingMode is not supported anymore!");
        }
    }

    /// <summary>
    /// The filter bar and the training title are shown alternately; either object may be
    /// unassigned.
    /// </summary>
    internal void ShowFilters()
    {
        if(filtersContainer)
        {
            filtersContainer.SetActive(true);
        }
        if(trainingTitleContainer)
        {
            trainingTitleContainer.SetActive(false);
        }
    }
    internal void HideFilters()
    {
        if (filtersContainer)
        {
            filtersContainer.SetActive(false);
        }
        if (trainingTitleContainer)
        {
            trainingTitleContainer.SetActive(true);
        }
    }

    /// <summary>
    /// Guarantees three rarity entries, switches all rarities back on and applies the base filter.
    /// The cards themselves are not redrawn here; that happens on the next updateCardPage.
    /// </summary>
    internal void SetCurrentFilter(ShopFilteringType filter)
    {
        if (filtersMarked == null)
        {
            filtersMarked = new List<bool>();
            filtersMarked.Add(true);
            filtersMarked.Add(true);
            filtersMarked.Add(true);
        }
        else
        {
            if (filtersMarked.Count < 3)
            {
                filtersMarked = new List<bool>();
                filtersMarked.Add(true);
                filtersMarked.Add(true);
                filtersMarked.Add(true);
            }
        }
        currentFilter = filter;
        filtersMarked[0] = true;
        filtersMarked[1] = true;
        filtersMarked[2] = true;
        UpdateFilter(currentFilter);
    }

    /// <summary>
    /// For morale selection no team is marked; otherwise the team comes from the selected
    /// competition on a rest day, or from the player's team list at currentTeamID.
    /// </summary>
    internal void setCurrentTeam(int currentTeamID, bool isRestDay = false, bool forMoraleSelect = false)
    {
        MoraleSelect = forMoraleSelect;
        if (forMoraleSelect)
        {
            updateCurrentTeam(null);
        }
        else
        {
            if(isRestDay)
            {
                currentTeamData = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition().PlayerTeam;
            }
            else
            {
                currentTeamData = Singleton<GameDataManager>.Instance.PlayerStateData.TeamDataList[currentTeamID];
            }
            updateCurrentTeam(currentTeamData);
        }
       
    }

    /// <summary>
    /// Applies the OWNED ordering, refills the visible page and re-marks current team members. The
    /// owned split walks the list in order, so each group keeps the sort it already had.
    /// </summary>
    public void updateCardPage()
    {
        if (firstEntry)
        {
            return;
        }
        switch (SortBy)
        {
            case ShopSortType.OWNED:
                List<CyclistData> owned = new List<CyclistData>();
                List<CyclistData> others = new List<CyclistData>();
                foreach (CyclistData c in currentCyclistsData)
                {
                    if (Singleton<PlayerInventory>.Instance.BoughtCyclistsIds.Contains(c.StaticData.CyclistId))
                    {
                        owned.Add(c);
                    }
                    else
                    {
                        others.Add(c);
                    }
                }
                currentCyclistsData = owned.Concat(others).ToList();
                break;
            case ShopSortType.NONE:
                break;
            default:
                break;
        }

        UpdateCardsPage(currentCyclistsData.Count, cardList, scroller, buildCard);
		
		if(currentTeamData!=null){
			updateCurrentTeam(currentTeamData);
        }
    }

    /// <summary>
    /// Returns false and hides the card when dataID is past the end of the list or negative, which
    /// happens on a last page that is not full.
    /// </summary>
    bool buildCard(int cardID, int dataID)
    {
        if (dataID >= currentCyclistsData.Count || dataID < 0)
        {
            cardList[cardID].hide();
            return false;
        }
        else
        {
            // The cyclist id is captured so the click handler keeps pointing at this cyclist even
            // after the card is rebuilt for another page.
            int catchId = currentCyclistsData[dataID].StaticData.CyclistId;
            if(teamManagementScreen == null )
            {
                cardList[cardID].repleceable = false;
                cardList[cardID].inTemSet = false;
            }
            cardList[cardID].repleceable = false;
            cardList[cardID].inTemSet = false;
            // Cards are reused across pages, so old listeners are removed first; otherwise one
            // click would fire a handler per page shown.
            cardList[cardID].actionButton.onClick.RemoveAllListeners();
            cardList[cardID].actionButton.onClick.AddListener(() => selectedCardID(catchId));
        }
        cardList[cardID].forMoraleSelect = MoraleSelect;
        cardList[cardID].isAbleToTraining = false;
        cardList[cardID].forceShow();
        cardList[cardID].buildCard(currentCyclistsData[dataID], true);
        ApplyBusyState(cardID);
        return true;
    }
	
	/// <summary>
	/// Puts every card whose cyclist id appears in replaceds into the not-allowed state, then
	/// re-applies the busy mark.
	/// </summary>
	internal void UpdateReplaceds(int[] replaceds)
    {
        if(this.cardList == null)
        {
            return;
        }
        for (int a = 0; a < cardList.Count; a++)
        {
            foreach (int b in replaceds)
            {
                if(cardList[a] != null && cardList[a].cyclistModel!=null && cardList[a].cyclistModel.StaticData.CyclistId == b)
                {
                    cardList[a].notAllowedState();
                }
            }
            ApplyBusyState(a);
        }
	}

    /// <summary>
    /// Only ever adds the busy mark; it needs showBusy on, a cyclist on the card and that cyclist
    /// busy with a tour.
    /// </summary>
    internal void ApplyBusyState(int i)
    {
        if (showBusy && cardList[i].cyclistModel != null && cardList[i].cyclistModel.IsBusyWithTour())
        {
            cardList[i].ShowBusy();
        }
    }
    /// <summary>
    /// Both busy toggles redraw through updateCards, which also re-applies the selection highlight.
    /// </summary>
    internal void ShowCyclistsInBusy()
    {
        showBusy = true;
        updateCards();
    }
    internal void HideCyclistsInBusy()
    {
        showBusy = false;
        updateCards();
    }

    /// <summary>
    /// The id is looked up in the master list, so it resolves whatever filter is active; if no
    /// match is found, currentCyclist keeps its previous value. Morale selection takes priority,
    /// then selling mode opens the detail screen; otherwise only owned cyclists act, and a click on
    /// an unowned one does nothing.
    /// </summary>
    private void selectedCardID(int id)
    {
        bool replaced = false;
        foreach (CyclistData c in cyclistsData)
        {
            if (c.StaticData.CyclistId == id)
            {
                currentCyclist = c;
                break;
            }
        }
        if (MoraleSelect)
        {
            teamManagementScreen.moraleController.SetCyclist(currentCyclist);
            Singleton<SoundManager>.Instance.PlaySound("REPLACE_CYCLIST", false);
            teamController.ToTeamManagment(false);
        } else if (SellingCyclistsEnabled)
        {
            ((ScreenManager.Instance as FENVALINScreenManager).CyclistDetailScreen as CyclistDetailScreen).Setup(currentCyclist, Singleton<BelviniaManager>.Instance.GetCyclistStatisticsData(currentCyclist.StaticData.CyclistId));
            ScreenManager.Instance.Change((ScreenManager.Instance as FENVALINScreenManager).CyclistDetailScreen);
        }
        else if (Singleton<PlayerInventory>.Instance.BoughtCyclistsIds.Contains(currentCyclist.StaticData.CyclistId))
        {
            // Needs currentTeamData set (by setCurrentTeam or the inspector); the flag tells the
            // team controller whether the clicked cyclist is already in that team.
            for(int a=0;a<currentTeamData.Cyclists.Count;a++)
            {
                if(currentTeamData.Cyclists[a].StaticData.CyclistId == currentCyclist.StaticData.CyclistId)
                {
                    replaced = true;
                    break;
                }
            }
            teamController.setCyclistToChange(currentCyclist, replaced);
        }
    }

    /// <summary>
    /// Highlights the card showing the team controller's selected cyclist and clears the rest;
    /// nothing is highlighted during morale selection, and nothing happens without a team screen or
    /// a selection.
    /// </summary>
    internal void updateSelectedCard()
    {
        if (teamManagementScreen != null && teamController.currenteSelectedCyclist!=null)
        {
            for (int a = 0; a < cardList.Count; a++)
            {
                if(cardList[a].cyclistModel!=null && cardList[a].cyclistModel.StaticData.CyclistId == teamController.currenteSelectedCyclist.StaticData.CyclistId && !MoraleSelect)
                {
                    cardList[a].setSelectedState();
                }
                else
                {
                    cardList[a].removeSelectedState();
                }
                ApplyBusyState(a);
            }
        }
    }

    /// <summary>
    /// Clears every highlight, under the same team screen and selection conditions as
    /// updateSelectedCard.
    /// </summary>
    internal void removeSelectedCard()
    {
        if (teamManagementScreen != null && teamController.currenteSelectedCyclist != null)
        {
            for (int a = 0; a < cardList.Count; a++)
            {
                cardList[a].removeSelectedState();
                ApplyBusyState(a);
            }
        }
    }

    /// <summary>
    /// Safe before setup: nothing runs until the card list exists.
    /// </summary>
    internal void updateCards()
    {
        if (cardList != null)
        {
            for (int a = 0; a < cardList.Count; a++)
            {
                cardList[a].update();
                ApplyBusyState(a);
            }
            updateSelectedCard();
        }
    }

    /// <summary>
    /// Clears each card's team mark before testing it against the team, so a null team leaves every
    /// card unmarked. Cards without a cyclist are only cleared.
    /// </summary>
    internal void updateCurrentTeam(TeamData teamData)
    {
        for (int a = 0; a < cardList.Count; a++)
        {
            cardList[a].inCurrentTeam = false;
            if(teamData!=null && cardList[a].cyclistModel!=null)
            {
                for (int b = 0; b < teamData.Cyclists.Count; b++)
                {
                    if (teamData.Cyclists[b].StaticData.CyclistId == cardList[a].cyclistModel.StaticData.CyclistId)
                    {
                        cardList[a].inCurrentTeam = true;
                    }
                }
            }
            cardList[a].updateState();
            ApplyBusyState(a);
        }
        updateSelectedCard();
    }
	
    /// <summary>
    /// Toggles the rarity named by type (ALL toggles nothing) and updates its button, then removes
    /// cyclists of hidden rarities from the working list, re-sorts and redraws. The removal is in
    /// place, so callers rebuild the list with UpdateFilter first when toggles are switched back
    /// on.
    /// </summary>
    public void UpdateRarityFilter(ShopFilteringType type = ShopFilteringType.ALL)
    {
        if ( currentCyclistsData == null)
        {
            return;
        }
        if (type == ShopFilteringType.BRONZE)
        {
            filtersMarked[2] = !filtersMarked[2];
            if (filtersMarked[2])
            {
                bronzeFilterButton.Enable();
            }
            else
            {
                bronzeFilterButton.Disable();
            }
        }
        else if (type == ShopFilteringType.SILVER)
        {
            filtersMarked[1] = !filtersMarked[1];
            if (filtersMarked[1])
            {
                silverFilterButton.Enable();
            }
            else
            {
                silverFilterButton.Disable();
            }
        }
        else if (type == ShopFilteringType.GOLD)
        {
            filtersMarked[0] = !filtersMarked[0];
            if (filtersMarked[0])
            {
                goldFilterButton.Enable();
            }
            else
            {
                goldFilterButton.Disable();
            }
        }

        // At least one rarity always stays visible: switching off the last one turns all three
        // back on. Example: only gold on, click gold, all three become true again.
        if (!filtersMarked[0] && !filtersMarked[1] && !filtersMarked[2])
        {
            filtersMarked[0] = true;
            filtersMarked[1] = true;
            filtersMarked[2] = true;
            goldFilterButton.Enable();
            silverFilterButton.Enable();
            bronzeFilterButton.Enable();
        }

        bool mark = false;
        //FIND FILTERED CYCLISTS
        List<CyclistData> removed = new List<CyclistData>();
        for (int a = 0; a < currentCyclistsData.Count; a++)
        {
            mark = false;
            if (currentCyclistsData[a].StaticData.LeagueLevel == LeagueCategory.GOLD && !filtersMarked[0])
                mark = true;

            if (currentCyclistsData[a].StaticData.LeagueLevel == LeagueCategory.SILVER && !filtersMarked[1])
                mark = true;

            if (currentCyclistsData[a].StaticData.LeagueLevel == LeagueCategory.BRONZE && !filtersMarked[2])
                mark = true;
            
            if (mark)
            {
                removed.Add(currentCyclistsData[a]);
            }
        }
        //REMOVE FILTERED CYCLISTS
        foreach (CyclistData c in removed)
        {
            currentCyclistsData.Remove(c);
        }
        currentCyclistsData = currentCyclistsData.FindAll(c => Singleton<PlayerInventory>.Instance.BoughtCyclistsIds.Contains(c.StaticData.CyclistId));
        // Same sort key as setCardsToTrainingMode; see the worked example there.
        currentCyclistsData = ((from c in currentCyclistsData.FindAll(c => c.StaticData.AvailableInShop || Singleton<PlayerInventory>.Instance.BoughtCyclistsIds.Contains(c.StaticData.CyclistId))
                               orderby c.GetOverallValue() - (c.StaticData.LeagueLevel == LeagueCategory.BRONZE ? 1000 : (c.StaticData.LeagueLevel == LeagueCategory.SILVER ? 100 : 10)) - (TutorialController.IsMandatoryTutorialInProgress() ? (c.StaticData.Type == CyclistType.SPRINTER?0:10000) : 0) descending
                                select c).ToList());

        updateCardPage();
    }

    /// <summary>
    /// Sets the base list from the master list and resets the scroller, but does not redraw;
    /// callers follow with UpdateRarityFilter, which calls updateCardPage. Both base buttons are
    /// disabled first and only the matching one is enabled again.
    /// </summary>
    public void UpdateFilter(ShopFilteringType type, bool force = false)
    {
        if(aquireFilterButton!=null)
        {
            aquireFilterButton.Disable();
        }
        if (allFilterButton != null)
        {
            allFilterButton.Disable();
        }
        currentFilter = type;
        // With selling enabled the stored filter becomes OWNED, so later re-applies from OnEnable
        // and the rarity buttons use the owned list, while this call still branches on type.
        if(SellingCyclistsEnabled)
        {
            currentFilter = ShopFilteringType.OWNED;
        }
        if (type == ShopFilteringType.ALL)
        {
            allData = new List<CyclistData>();
            for (int a = 0; a < cyclistsData.Count; a++)
            {
                if (cyclistsData[a].StaticData.AvailableInShop || Singleton<PlayerInventory>.Instance.BoughtCyclistsIds.Contains(cyclistsData[a].StaticData.CyclistId))
                {
                    allData.Add(cyclistsData[a]);
                }
            }
            currentCyclistsData = allData;
            if (allFilterButton != null)
            {
                allFilterButton.Enable();
            }
        }
        else if (type == ShopFilteringType.AVALIABLE)
        {
            avaliableData = new List<CyclistData>();
            for (int a = 0; a < cyclistsData.Count; a++)
            {
                if (!Singleton<PlayerInventory>.Instance.BoughtCyclistsIds.Contains(cyclistsData[a].StaticData.CyclistId))
                {
                    if (cyclistsData[a].StaticData.AvailableInShop)
                    {
                        avaliableData.Add(cyclistsData[a]);
                    }
                }
            }
            currentCyclistsData = avaliableData;
        }
        else if (type == ShopFilteringType.OWNED)
        {
            if (aquireFilterButton != null)
            {
                aquireFilterButton.Enable();
            }
            aquireOnlyData = new List<CyclistData>();
            for (int a = 0; a < cyclistsData.Count; a++)
            {
                if (Singleton<PlayerInventory>.Instance.BoughtCyclistsIds.Contains(cyclistsData[a].StaticData.CyclistId))
                {
                    aquireOnlyData.Add(cyclistsData[a]);
                }
            }
            currentCyclistsData = aquireOnlyData;
        }
        currentCyclistsData = currentCyclistsData.FindAll(c => Singleton<PlayerInventory>.Instance.BoughtCyclistsIds.Contains(c.StaticData.CyclistId));
        currentCyclistsData = ((from c in currentCyclistsData
                                orderby c.GetOverallValue() - (c.StaticData.LeagueLevel == LeagueCategory.BRONZE ? 1000 : (c.StaticData.LeagueLevel == LeagueCategory.SILVER ? 100 : 10)) - (TutorialController.IsMandatoryTutorialInProgress() ? (c.StaticData.Type == CyclistType.SPRINTER?0:10000) : 0) descending
                                 select c).ToList());
        // Dragging is blocked when the list fits on one screen: with 3 cards across, 6 fit, so 5
        // cyclists block the drag and 6 allow it.
        if (currentCyclistsData.Count < scroller.cardsOnScreenHorizontal * 2)
        {
            scroller.blockDrag = true;
        }
        else
        {
            scroller.blockDrag = false;
        }
        // Scroll position is reset so a shorter list is not left scrolled past its end.
        scroller.currentSideScroll = 0;
    }

    /// <summary>
    /// Returns the position of the first card showing this cyclist together with its width; when
    /// none is shown, or cards are not built yet, the result is Vector3.zero with a width of 0.
    /// </summary>
    public Vector3 GetPositionOfCyclist(CyclistStaticData cyclist, out float widthOfRectangle)
    {
        widthOfRectangle = 0f;
        if (cardList != null && cyclist != null)
        {
            for (int a = 0; a < cardList.Count; a++)
            {
                if (cardList[a].cyclistModel != null && cardList[a].cyclistModel.StaticData.CyclistId.Equals(cyclist.CyclistId))
                {
                    return cardList[a].GetCardPosition(out widthOfRectangle);
                }
            }
        }
        return Vector3.zero;
    }
}
