/*
 * Fills a two-row CardsScroller with jersey cards and handles selecting and buying them. Awake
 * sorts the jersey catalogue. The first Update hooks updateCardPage to the scroller's page-change
 * callback, maps the scroller's cards into column order and fills page 0. Each page turn reuses
 * the same cards for a new slice of the catalogue. Selecting an owned jersey equips it; an unowned
 * one goes through the buy modal to confirmBuyCard and BuyFinished, which records the purchase and
 * refreshes the cards.
 */
using UnityEngine;
using System.Collections.Generic;
using FenvaLin.Player;
using System.Linq;
using System;
using FenvaLin.Shop;
using GameAnalyticsSDK;
using FENVALIN;

public class JerseyShop : MonoBehaviour {

	public CardsScroller scroller;

	private List<JerseyStaticData> jerseyData;
	private List<JerseyCardView> cardList;
	private int currentPage;
	private int lastSideScroller;
	private int totalPages;
	/// <summary>
	/// Defers building to the first Update; updateCardPage does nothing until then.
	/// </summary>
	private bool firstEntry=true;
	/// <summary>
	/// Jersey picked in CardSelected, kept for the buy modal's confirm callback and for
	/// BuyFinished.
	/// </summary>
	private JerseyStaticData jerseyBeingBought;

	public TeamManagmentScreen teamManagementScreen;
	public TeamController teamController;

	void Awake () {
		firstEntry=true;
		// League outweighs cost while costs stay under 100000: league 0 at 90000 scores 90000 and
		// sorts before league 1 at 500, which scores 100500.
		jerseyData = Singleton<GameDataManager>.Instance.JerseysStaticDataList.OrderBy( c => c.Cost + (int)c.League*100000).ToList();

	}

	private void Update ()
	{
		if (firstEntry) {
			firstEntry = false;
			Build ();
			cardList = new List<JerseyCardView> ();
			// Assumes two rows; each step takes row 0's card k and then row 1's card k, so with 12
			// cards per row the order is 0, 12, 1, 13, … and consecutive jerseys fill a column top
			// then bottom.
			int numberCards = scroller.cardPrefabList.Count / 2;

		int k=0;
			for (int i = 0; i < numberCards; i++) {
			for (int j = 0; j < 2; j++) {
				int cardIndex = k+ numberCards*j;
				JerseyCardView myComponent = scroller.cardPrefabList [cardIndex].GetComponent<JerseyCardView> ();
						cardList.Add (myComponent);
					}
			k++;
			}
			currentPage = 0;
			updateCardPage ();
		
		}
	}

	private void OnEnable ()
	{
		updateCards ();
	}

	public void ResetCyclistData ()
	{

	}
		
	private void Build ()
	{
		scroller.changePageCallback = updateCardPage;

	}
	public void updateCardPage(){
		if (firstEntry)
			return;
		// Pages hold two rows of on-screen cards: with four on screen, 19 jerseys give ceil(19 /
		// 8) = 3 pages.
		totalPages = (int)Mathf.Ceil (jerseyData.Count / ((float)scroller.cardsOnScreenHorizontal * 2));
	foreach (JerseyCardView item in cardList) {
	item.forceHide ();
	}

	if (totalPages <= 1) {
		scroller.DisableControllers ();
	} else {
		scroller.EnableControllers ();
	}

		int pageMax = scroller.cardsOnScreenHorizontal*2;
	List<int> boughtJersyIds = Singleton<PlayerProfile>.Instance.GetBoughtJerseysIds ();
		// A non-zero side means the scroller just turned a page: currentPage wraps within
		// totalPages, and the cards are refilled from that page's first jersey onward, one per
		// card in cardList order.
		if (scroller.currentSideScroll != 0) {
			currentPage += scroller.currentSideScroll;
		lastSideScroller = scroller.currentSideScroll;
			if (currentPage < 0) {
				currentPage = totalPages - 1;
			} else if (currentPage >= totalPages) {
				currentPage = 0;
			}

			int dataID = currentPage * pageMax;
			if (scroller.currentSideScroll > 0) {
				for (int i = 0; i < cardList.Count; i++) {
				buildCard (i,dataID,boughtJersyIds);
					dataID+=1;
				}
			} else {
				for (int i = 0; i < cardList.Count; i++) {
				bool built = buildCard (i,dataID,boughtJersyIds);
					dataID+=1;
		}
			}

		} else {
			// Side 0 (first fill or reset) repositions the scroller's cards, and card i shows
			// jersey i.
			currentPage = 0;
			scroller.resetPositions ();
			int dataID = 0;
			for (int i = 0; i < cardList.Count; i++) {
				dataID = i-pageMax;
				if (dataID < 0) {
					dataID = (int)(Mathf.Ceil (jerseyData.Count / ((float)totalPages)) * totalPages) + dataID;
				}
				buildCard (i, i,boughtJersyIds);
			}
				
		}
	AnimateChange(scroller.currentSideScroll);
	}

	private void AnimateChange(int side){
		foreach (JerseyCardView item in cardList) {
			item.AnimateChange (side);
		}
	}
	/// <summary>
	/// Cards whose anchored x lies between -0.25 and 3.5 card widths are shown only if they hold
	/// data and are marked shown, all others are hidden, and a page with none shown resets the
	/// scroller.
	/// </summary>
	private void VerifyEmptyPage ()
	{
		int cardShown = 0;

		float min = cardList [0].CardRect.rect.width * 3.5f;
		float max = cardList [0].CardRect.rect.width*-0.25f;
		foreach (JerseyCardView item in cardList) {
			if (item.CardRect.anchoredPosition.x < min) {
				if (item.CardRect.anchoredPosition.x > max) {
					if (item.JerseyData != null && item.Shown) {
						cardShown++;
					item.forceShow ();
					} else {
					item.forceHide ();
					}
					continue;
				}
			}
			item.forceHide ();
		}
		if (cardShown <= 0) {
			scroller.resetPositions ();
		}

	}


	private bool buildCard (int cardID, int dataID, List<int> boughtJersyIds)
	{
		// An index past the catalogue, or a negative one, hides the card and returns false.
		if (dataID >= jerseyData.Count || dataID < 0) {
			cardList [cardID].hide ();
			return false;
		} else {
			cardList [cardID].forceShow ();
		}
		cardList [cardID].BuildCard (jerseyData [dataID], Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamJersey, CardSelected, boughtJersyIds.Contains (jerseyData [dataID].JerseyDataId),false);
		return true;
	}

	private void CardSelected (JerseyStaticData jersey)
	{
		List<int> boughtJersyIds = PlayerProfile.Instance.GetBoughtJerseysIds();
		if (boughtJersyIds.Contains (jersey.JerseyDataId)) {
			Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamJersey = jersey;
			teamController.ToTeamManagment (false);
			teamController.ChangeJerseyButton(GameDataManager.Instance.PlayerStateData.PlayerDefinedTeamJersey);
			updateCards();
		} else {
			jerseyBeingBought = jersey;
			BuyJerseyModal buyModalController = (ScreenManager.Instance as FENVALINScreenManager).BuyJerseyModal;
			buyModalController.confirmCallback = confirmBuyCard;
			buyModalController.closeCallback = null;
			buyModalController.setData(jersey);
			ScreenManager.Instance.OpenInteractiveElement (buyModalController);
		}
	}

	internal void updateCards ()
	{
		// cardList is null until the first Update builds it, and OnEnable can call this earlier.
		if (cardList == null)
			return;
		
		List<int> boughtJersyIds = PlayerProfile.Instance.GetBoughtJerseysIds();
		for (int i = 0; i < cardList.Count; i++) {

			cardList [i].Refresh (GameDataManager.Instance.PlayerStateData.PlayerDefinedTeamJersey, cardList [i].JerseyData != null ? boughtJersyIds.Contains (cardList [i].JerseyData.JerseyDataId) : false);
		}
	}

	public void confirmBuyCard ()
	{
		if (jerseyBeingBought != null) {

			// Charges hard currency when the balance covers the cost; otherwise closes the buy
			// modal and opens the not-enough-cash modal in CASH mode.
			if (PlayerInventory.Instance.HardCurrencyAmount >= jerseyBeingBought.Cost) {
				PlayerInventory.Instance.RemoveCurrencies (0, jerseyBeingBought.Cost, BuyFinished);
        
			} else {
				(ScreenManager.Instance as FENVALINScreenManager).BuyJerseyModal.Close (null);
				NotEnoughCashModalController buyCashModalController = ScreenManager.Instance.NotEnoughCashModal;
				buyCashModalController.SetModalType (NotEnoughCashModalController.CashModalType.CASH);
				ScreenManager.Instance.OpenInteractiveElement (buyCashModalController);
			}
		} else {
			Debug.LogError ("JerseyShop::confirmBuyCard - jerseyBeingBought is null!");
		}
	}

	/// <summary>
	/// Appends the jersey id to the stored owned list before the UI and the cards refresh, so
	/// updateCards shows it as bought; the analytics currency name becomes "CHARD" once the
	/// underscore is removed.
	/// </summary>
	private void BuyFinished(bool success){
		List<int> boughtJersyIds = Singleton<PlayerProfile>.Instance.GetBoughtJerseysIds ();
		boughtJersyIds.Add (jerseyBeingBought.JerseyDataId);
		Singleton<PlayerProfile>.Instance.SetBoughtJerseysIds (boughtJersyIds);
		Singleton<SoundManager>.Instance.PlaySound ("BUY");
		(ScreenManager.Instance as FENVALINScreenManager).refreshUI ();
		(ScreenManager.Instance as FENVALINScreenManager).BuyJerseyModal.Close (null);
		updateCards ();
		GameAnalytics.NewDesignEvent ("Shop:Jerseys:Id" + jerseyBeingBought.JerseyDataId);
		GameAnalytics.NewResourceEvent (GAResourceFlowType.Sink, "C_HARD".Replace ("_", string.Empty), jerseyBeingBought.Cost, "Jersey", "BuyJersey");
		if (IAPManager.Instance.LastIAPMade30MinsAgoIngame ()) {
			GameAnalytics.NewResourceEvent (GAResourceFlowType.Sink, "C_HARD".Replace ("_", string.Empty), jerseyBeingBought.Cost, "AfterIAP", "Jersey");
		}

	}
}
