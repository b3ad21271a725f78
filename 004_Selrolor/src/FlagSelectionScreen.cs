/*
 * Shows nationality flags, sorted by localized name, page by page on the cards created by a
 * CardsScroller, and stores the one the player picks. Awake sorts the data. The first Update hooks
 * updateCardPage to the scroller's page callback and maps the scroller's cards into cardList. Each
 * page change rebuilds the cards from the current page's slice of the data and animates them in
 * the scroll direction. Picking a card saves the nationality, hands control to the team controller
 * and passes the new value to every card's Refresh.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;

public class FlagSelectionScreen : MonoBehaviour {


	public CardsScroller scroller;

	private List<string> nationalityData;
	private List<FlagCardView> cardList;
	private int currentPage = 0;
	private int lastSideScroller = 0;
	private int totalPages;

	public TeamManagmentScreen teamManagementScreen;
	public TeamController teamController;
	/// <summary>
	/// Delays setup to the first Update; while it is true, updateCardPage returns at once.
	/// </summary>
	private bool firstEntry = true;

	// Use this for initialization
	void Awake () {
		firstEntry = true;
		nationalityData = Singleton<GameDataManager>.Instance.FlagsStaticDataList.OrderBy(o=> Helpers.GetLocalizedNationality(o)).ToList();
	}

	void Update(){
		if (firstEntry){
			firstEntry = false;
			Build ();
			cardList = new List<FlagCardView> ();
			// Interleaves the two halves of the scroller's flat card list, so cardList runs column
			// by column, top card then bottom. Example: 8 cards give half 4 and the order
			// 0,4,1,5,2,6,3,7. This pairing assumes two rows of equal length.
			int halfListCount = scroller.cardPrefabList.Count / 2;
			int actualIndex = 0;
			for (int a = 0; a < halfListCount; a++) {
				for( int i = 0 ; i < 2; i++){
					int finalIndex = actualIndex +  (halfListCount*i);
					FlagCardView c = scroller.cardPrefabList [finalIndex].GetComponent<FlagCardView> ();
					cardList.Add(c);
				}
				actualIndex++;
			}

			currentPage = 0;
			updateCardPage ();
		}
	}

	public void ResetCyclistData(){
	}

	void Build()
	{
		scroller.changePageCallback = updateCardPage;

	}
	public void updateCardPage(){
		if (firstEntry) return;
		// A page holds two cards per column, twice cardsOnScreenHorizontal. Example: 50 flags with
		// 4 across give ceil(50/8) = 7 pages.
		totalPages = (int)Mathf.Ceil ((float)nationalityData.Count / (float)(scroller.cardsOnScreenHorizontal*2));

		foreach(FlagCardView f in cardList){
			f.forceHide ();
		}
		if (totalPages <= 1) {
			scroller.DisableControllers ();
		} else {
			scroller.EnableControllers ();
		}

		int colsOnCardPage = (int)scroller.cardsOnScreenHorizontal*2;
		// A nonzero step means snapPage ran. This screen keeps its own page counter that wraps
		// over totalPages, separate from the scroller's 0..2 page. Example: stepping forward from
		// page 6 of 7 wraps to 0, and data starts at currentPage*8.
		if (scroller.currentSideScroll != 0) {
			currentPage += scroller.currentSideScroll;
			lastSideScroller = scroller.currentSideScroll;
			if (currentPage < 0) {
				currentPage = totalPages -1;
			} else if(currentPage >= totalPages){
				currentPage = 0;
			}

			int dataID = currentPage * colsOnCardPage;
			if (scroller.currentSideScroll > 0) {
				for (int i = 0; i < cardList.Count; i++) {
					buildCard (i, dataID);
					dataID++;

				}
			} else {
				for (int i = 0; i < cardList.Count; i++) {
					bool found = buildCard (i, dataID);
					dataID++;
				}
			}
		}else{
			// With no step (the first build, or after resetPositions cleared it), the screen
			// returns to page 0 and card i shows flag i.
			currentPage = 0;
			scroller.resetPositions ();
			int finalIndex = 0;
			for (int i = 0; i < cardList.Count; i++) {
				finalIndex = i - colsOnCardPage;
				if (finalIndex < 0) finalIndex = (int)(Mathf.Ceil((float)nationalityData.Count / (float)totalPages) * totalPages )+ finalIndex;
				buildCard (i, i);
			}
		}
		AnimateChange (scroller.currentSideScroll);
	}
	private void AnimateChange(int side){
		foreach(FlagCardView c in cardList){
			c.AnimateChange(side);
		}
	}
	/// <summary>
	/// Counts cards whose anchored x lies between minus a quarter and 3.5 card widths and that hold
	/// a shown nationality; it hides all others and resets the scroller layout if none is visible.
	/// </summary>
	private void VerifyEmptyPage(){
		int visible = 0;
		float posX = cardList [0].CardRect.rect.width * 3.5f;
		float posX2 = -cardList [0].CardRect.rect.width / 4f;
		foreach(FlagCardView c in cardList){
			if (c.CardRect.anchoredPosition.x < posX && c.CardRect.anchoredPosition.x > posX2) {
				if (c.Nationality != null && c.Shown) {
					visible++;
					c.forceShow ();
				} else {
					c.forceHide ();
				}
				continue;
			}
			c.forceHide ();
		}
		if (visible <= 0) {
			scroller.resetPositions ();
		}
	}

	private bool buildCard(int cardID, int dataID){
		// A data index outside the list hides the card, so the last page can show fewer flags.
		if (dataID >= nationalityData.Count || dataID < 0) {
			cardList [cardID].hide ();
			return false;
		}
		cardList [cardID].forceShow ();

		// Binds the flag together with the current team nationality, and CardSelected becomes the
		// pick handler.
		cardList [cardID].BuildCard(
			nationalityData [dataID],
			Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamNationality,
			CardSelected 
		);
		return true;
	}

	private void CardSelected( string nationality ){
		// The nationality is stored before the controller calls, so ChangeFlagButton and
		// updateCards read the new value.
		Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamNationality = nationality;
		teamController.ToTeamManagment (false);
		teamController.ChangeFlagButton (Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamNationality);
		updateCards ();
	}

	internal void updateCards(){
		// cardList is null until the first Update builds it.
		if (cardList == null)
			return;
		for (int j = 0; j < cardList.Count; j++) {
				cardList [j].Refresh (Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamNationality);
		}
	}
}
