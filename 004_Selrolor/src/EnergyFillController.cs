/*
 * Drives the pre-stage team screen, where the player spends the competition's energy points on
 * cyclists and picks a team leader. Build reads the selected competition, sets the start button,
 * fills one card per cyclist with energy and with ranking data for the current objective jersey,
 * and wires the buttons. Fill buttons start FillCyclist coroutines; each spends a point and then
 * refreshes the bar and the buttons through updateFillButtons. After LeaderBadge calls
 * SetLeaderIsBeingSelected, Update moves an icon under the first touch, and on release it makes
 * the cyclist under the finger the only leader. Cards, Buttons and the rank lists are matched by
 * index to the team's cyclist list.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Selrolor.FenvaLin;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EnergyFillController : MonoBehaviour {

	[SerializeField] Button rankingButton;

	[SerializeField] private Button startButton;
    [SerializeField] private TextMeshProUGUI startButtonLabel;
    [SerializeField] private TextMeshProUGUI startButtonCostLabel;

    public GameObject teamListPanel;
	public GameObject PrefabCard;
	/// <summary>
	/// Re-read from teamListPanel's children in Build. Entry i shows cyclist i of
	/// GetCurrentCyclists.
	/// </summary>
	public CyclistCardView[] cardList;
    [SerializeField] private Image leaderIconUnderFinger;
    [SerializeField] private List<Image> leaderUnactive;
    [SerializeField] private List<Image> leaderActive;
    [SerializeField] private List<Image> ranksJerseyImages;
    [SerializeField] private List<TextMeshProUGUI> ranksLabels;
    [SerializeField] private List<TextMeshProUGUI> ranksPointsOrTimeWithGapLabels;

    /// <summary>
    /// Fill buttons, matched by index to cardList.
    /// </summary>
    public List<TwoStatesButton> Buttons;

	public GameObject PrefabParticle;
	public TextMeshProUGUI LabelAmountEnergy;

	public RectTransform RectEnergyBar;

	public Button AssingAll;

	[SerializeField] private MoraleFillController moraleFillController;

	private StagesScreen stageScreenReference;
    /// <summary>
    /// Points available when Build ran. updateFillButtons divides by this to size the energy bar.
    /// </summary>
    private int maxEnergy;

    /// <summary>
    /// Set by SetLeaderIsBeingSelected and cleared by Update once the touch ends or no touch
    /// remains.
    /// </summary>
    private bool leaderIsBeingSelected = false;
    /// <summary>
    /// Last touch position seen before release. Update uses its x to choose the leader.
    /// </summary>
    private Vector2 lastTouchPosition;


	public void Build(StagesScreen _stageScreen)
	{
		stageScreenReference = _stageScreen;

		var competition = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition();

		// Rankings exist only after the first stage, so the button is hidden on stage 1.
		rankingButton.gameObject.SetActive(competition.CurrentEtapeNumber > 1);

		// CurrentEtapeNumber counts from 1. Out-of-range values fall back to the first stage: with
		// 5 stages, 3 gives index 2, while 0 or 6 gives index 0.
		int etapeIndex = competition.CurrentEtapeNumber > 0 && competition.CurrentEtapeNumber <= competition.EtapesDataList.Count
			? competition.CurrentEtapeNumber - 1
			: 0;
		var etape = competition.EtapesDataList[etapeIndex];
		bool isTimeTrial = etape.StaticData.Type == EtapeType.ETAPE_TIME_TRIAL ||
						   etape.StaticData.Type == EtapeType.ETAPE_TEAM_TIME_TRIAL;
		// Individual and team time trials show a cost of 0 and a simulate label. Every other stage
		// shows 1. Only the displayed text is set here.
		startButtonCostLabel.text = isTimeTrial ? "0" : "1";
        startButtonLabel.text = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString(isTimeTrial ? "ID_SIMULATE_TIME_TRIAL" : "ID_LETS_RIDE");

        var currentCyclists = GetCurrentCyclists ();
		moraleFillController.Build(UpdateCards, currentCyclists);

        // Taken once per Build, so later spending shrinks the bar relative to this starting
        // amount.
        this.maxEnergy = competition.EnergyPointsAvailable;

		cardList = teamListPanel.GetComponentsInChildren<CyclistCardView> ();
		// One card per cyclist is created only when the panel had no cards at all, since
		// cardList.Length is not re-read inside the loop. For example, an empty panel with 5
		// cyclists gets 5 cards, while a panel that already holds 2 keeps 2.
		for (int i = 0; i < currentCyclists.Count; i++)
		{
			if( cardList.Length <= 0 )
			{
				GameObject obj = Instantiate(PrefabCard) as GameObject;
				obj.transform.SetParent(teamListPanel.transform, false);
			}
		}

        var currentObjective = competition.Objectives.GetCurrentObjectives();
        // Rankings follow the jersey of the first current objective. With no objective they fall
        // back to the time ranking jersey.
        var currentJersey = (currentObjective != null && currentObjective.Count > 0)
            ? currentObjective[0].RelatedToJersey
            : JerseyType.TIME_RANKING_JERSEY;
        var currentCyclistRankings = RankingsHelpers.OrderForJerseyRanking(competition.TourCyclists, currentJersey, competition.StaticData.Type);
        // The leader is the top of that jersey ranking, or null when the ranking is empty. Without
        // a leader no rank widgets are filled.
        var leader = currentCyclistRankings != null && currentCyclistRankings.Count > 0 ? currentCyclistRankings[0] : null;
        // Queried again so that cards created just above are included.
        cardList = teamListPanel.GetComponentsInChildren<CyclistCardView> ();
        for (int i = 0; i < cardList.Length && i < currentCyclists.Count; i++) 
		{
			CyclistData cyclist = currentCyclists[i];

            cardList[i].forMoraleScreen = true;
            cardList [i].buildCard (cyclist);
			// Energy is stored on a 0–10000 scale, with 10000 meaning full. For example, 7500
			// becomes 0.75 and is shown instantly.
			cardList[i].UpdateEnergy(cyclist.Energy / 10000f, delay: 0f, time: 0f);

			// A per-iteration copy is needed, because the lambda would otherwise capture the
			// shared loop variable and every button would fill the last index.
			int cathcedID = i;
			// Clearing listeners first keeps repeated Build or UpdateCards calls from stacking
			// several fills on one tap.
			Buttons[i].button.onClick.RemoveAllListeners ();

			Buttons[i].button.onClick.AddListener (() => {
				Singleton<SoundManager> .Instance .PlaySound ("MENU_SELECT");
				StartCoroutine(FillCyclist (cathcedID));
			});
		    cardList[i].HideAllStates();
            cardList[i].ShowEnergy();

		    leaderIconUnderFinger.gameObject.SetActive(false);

            // Rank widgets are filled only for indexes that exist in all five widget lists.
            if (i < ranksJerseyImages.Count
                && i < ranksLabels.Count
                && i < ranksPointsOrTimeWithGapLabels.Count
                && i < leaderActive.Count
                && i < leaderUnactive.Count
                && leader != null
                && currentCyclistRankings != null)
            {
                Helpers.SetCorrectIngameJersey(ranksJerseyImages[i], competition.StaticData.Type, currentJersey, false, true);
                // The rank counts from 1. A cyclist missing from the ranking gives IndexOf −1, so
                // the rank becomes 0.
                var rankIndex = currentCyclistRankings.IndexOf(cyclist) + 1;
                leaderActive[i].gameObject.SetActive(cyclist.IsPlayerSelectedLeader);
                leaderUnactive[i].gameObject.SetActive(false);
                ranksLabels[i].text = competition.CurrentEtapeNumber == 1
                    ? "---" 
                    : Helpers.GetRankText(rankIndex);
                if (competition.CurrentEtapeNumber > 1)
                {
                    if (currentJersey == JerseyType.TIME_RANKING_JERSEY)
                    {
                        // TotalTime is split into whole hours and leftover minutes, and the gap is
                        // measured in whole minutes behind the leader. For example, 5430 gives 1h
                        // 30m, and a leader at 5100 (85 min) gives a 5m gap.
                        var totalHours = Mathf.FloorToInt(cyclist.TotalTime / 3600);
                        var totalMinutes = Mathf.FloorToInt(cyclist.TotalTime / 60);
                        var modMinutes = totalMinutes % 60;
                        ranksPointsOrTimeWithGapLabels[i].text = totalHours.ToString() + "h " + modMinutes.ToString() + "m (" 
                            + (totalMinutes - Mathf.FloorToInt(leader.TotalTime / 60)).ToString() + "m gap)";
                    }
                    else if (currentJersey == JerseyType.SPRINT_RANKING_JERSEY)
                    {
                        // The points gap is the leader's points minus this cyclist's points. For
                        // jerseys other than these three the label is left unchanged.
                        ranksPointsOrTimeWithGapLabels[i].text = cyclist.SprintPoints.ToString() + "pts (" 
                            + (leader.SprintPoints - cyclist.SprintPoints).ToString() + " gap)";
                    }
                    else if (currentJersey == JerseyType.MOUNTAIN_RANKING_JERSEY)
                    {
                        ranksPointsOrTimeWithGapLabels[i].text = cyclist.MountainPoints.ToString() + "pts (" 
                            + (leader.MountainPoints - cyclist.MountainPoints).ToString() + " gap)";
                    }
                }
                else
                {
                    ranksPointsOrTimeWithGapLabels[i].text = "---";
                }
            }
        }

        AssingAll.onClick.RemoveAllListeners ();
		AssingAll.onClick.AddListener (() => {
			Singleton<SoundManager> .Instance .PlaySound ("MENU_SELECT");
			FillAll();
		});

		startButton.onClick.RemoveAllListeners();
		startButton.onClick.AddListener(() =>
		{
			Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
			// The start button hands the current stage number to the stage screen.
			stageScreenReference.toGame(competition.CurrentEtapeNumber);
		});

		// Sets the energy bar and the enabled state of the buttons to match the points left.
		updateFillButtons ();
	}

	void Update()
	{
	    // The touch is tracked only while a leader drag is in progress.
	    if (leaderIsBeingSelected)
	    {
	        bool forceBreak = false;
            // Handle screen touches.
            if (Input.touchCount > 0)
            {
                Vector2 touchPosition;
                TouchPhase touchPhase = TouchPhase.Began;

                // Only the first touch is used.
                Touch touch = Input.touches[0];
                touchPosition = touch.position;
                touchPhase = touch.phase;
                
                // A release or cancel ends the drag on this frame, but the icon still follows that
                // final position.
                if (touchPhase == TouchPhase.Ended || touchPhase == TouchPhase.Canceled)
                {
                    forceBreak = true;
                }
                // The touch is turned into a 0–1 screen fraction and used as the icon's anchor,
                // with a small shift left and up so the icon sits beside the finger. For example,
                // x=540 on a 1080-wide screen gives 0.475.
                float screenX = (float)touchPosition.x / Screen.width - .025f;
                float screenY = (float)touchPosition.y / Screen.height + .05f;
                leaderIconUnderFinger.rectTransform.anchorMin = new Vector2(screenX, screenY);
                leaderIconUnderFinger.rectTransform.anchorMax = new Vector2(screenX, screenY);
                leaderIconUnderFinger.rectTransform.anchoredPosition = Vector2.zero;
                // The release position is not stored, so the leader is picked from the last
                // position seen during the drag.
                if (!forceBreak)
                {
                    lastTouchPosition = touchPosition;
                }
            }
            else
            {
                // With no touches at all, such as mouse-only input, the drag ends at once.
                forceBreak = true;
            }
            if (forceBreak)
            {
                leaderIsBeingSelected = false;
                Time.timeScale = 1f;
                // The leader is chosen from the horizontal fraction of the last touch. Positions
                // outside every card band select no one and leave the current leader as it is.
                var leader = GetCyclistBasedOnCyclistCardPosition(lastTouchPosition.x / Screen.width);
                if (leader != null)
                {
                    // Every card's flag is cleared first, so that only the chosen cyclist ends up
                    // as leader among the shown cards.
                    for (int i = 0; i < cardList.Length; i++)
                    {
                        cardList[i].cyclistModel.IsPlayerSelectedLeader = false;
                    }
                    leader.IsPlayerSelectedLeader = true;
                }
            }
        }
	    // Every frame, the drag icon follows the flag. While dragging, all slots show the inactive
	    // badge; otherwise only the leader's slot shows the active badge.
	    leaderIconUnderFinger.gameObject.SetActive(leaderIsBeingSelected);
        for (int i = 0; i < leaderUnactive.Count; i++)
	    {
	        leaderActive[i].gameObject.SetActive(!leaderIsBeingSelected && cardList[i].cyclistModel.IsPlayerSelectedLeader);
            leaderUnactive[i].gameObject.SetActive(leaderIsBeingSelected);
        }
	}

    public void SetLeaderIsBeingSelected()
    {
        this.leaderIsBeingSelected = true;
    }

    private CyclistData GetCyclistBasedOnCyclistCardPosition(float x)
    {
        // Maps a screen fraction to a card index. Below 0.26 is card 0, and each further band is
        // 0.18 wide: 0.26–0.44 gives 1, 0.44–0.62 gives 2, and so on up to 0.98–1.16, which gives
        // 5. For example, x=0.5 gives index 2.
        var cyclistIndex = 0;
        var threshold = 0.08f;
        while (threshold <= 1f)
        {
            threshold += 0.18f;
            if (x < threshold)
            {
                break;
            }
            ++cyclistIndex;
        }
        // Returns that card's cyclist, or null when the index is past the last card.
        for (int i = 0; i < cardList.Length; i++)
        {
            if (i == cyclistIndex)
            {
                return cardList[i].cyclistModel;
            }
        }
        
        return null;
    }

    /// <summary>
    /// Handed to moraleFillController.Build as a callback. It rebuilds the cards and rewires the
    /// fill buttons from the current cyclists, but leaves the rank widgets unchanged.
    /// </summary>
    public void UpdateCards()
    {
        var currentCyclists = this.GetCurrentCyclists ();
        if (cardList != null && currentCyclists != null) 
		{
            for (int i = 0; i < cardList.Length && i < currentCyclists.Count; i++) {
                cardList [i].buildCard (currentCyclists[i]);
                cardList [i].forMoraleScreen = true;
				cardList[i].UpdateEnergy(currentCyclists[i].Energy / 10000f, delay: 0f, time: 0f);

				int cathcedID = i;
				Buttons[i].button.onClick.RemoveAllListeners ();
				Buttons[i].button.onClick.AddListener (() => {
					Singleton<SoundManager> .Instance .PlaySound("MENU_SELECT");
					StartCoroutine(FillCyclist (cathcedID));
				});
				cardList[i].HideAllStates();
                cardList[i].ShowEnergy();
			}
		}
	}

	void updateFillButtons()
	{
        int energyPointsAvaliable = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition().EnergyPointsAvailable;
        LabelAmountEnergy.text = energyPointsAvaliable.ToString ();

		// The bar width is the fraction of points left out of maxEnergy; for example, 3 of 5 gives
		// 0.6. The width is tweened over 1 second, and a maxEnergy of 0 gives an empty bar.
		float targetAmount = maxEnergy > 0 ? (float)energyPointsAvaliable/(float)maxEnergy : 0f;
		DOTween.To(() => RectEnergyBar.anchorMax, x => RectEnergyBar.anchorMax = x, new Vector2(targetAmount, RectEnergyBar.anchorMax.y), 1f);

        bool allCyclistsCurrentlyFull = true;
        var cyclists = GetCurrentCyclists();
        moraleFillController.UpdateFillButtons(cyclists);
        for (int i = 0; i < cardList.Length && i < cyclists.Count; i++) 
		{
			// A button is disabled when its cyclist is full at 10000 or no points remain. Any
			// enabled button marks the team as not all full.
			if (cyclists [i].Energy >= 10000 || energyPointsAvaliable <= 0) 
			{
				Buttons [i].Disable ();
			} 
			else 
			{
				Buttons [i].Enable ();
                allCyclistsCurrentlyFull = false;
            }
		}

		// Assign-all can be pressed only while points remain and at least one cyclist can still
		// take energy.
		if (energyPointsAvaliable <= 0 || allCyclistsCurrentlyFull ) 
		{
			if (AssingAll != null) 
			{
				AssingAll.interactable = false;
			}
		} 
		else 
		{
			if (AssingAll != null) 
			{
				AssingAll.interactable = true;
			}
		}
	}

	/// <summary>
	/// Turns off every fill button, the assign-all button and the morale controller's buttons.
	/// </summary>
	private void disableAllButtons()
	{
	    for (int i = 0; i < cardList.Length && i < Buttons.Count; i++)
	    {
            Buttons[i].Disable();
        }
		if (AssingAll != null) 
		{
			AssingAll.interactable = false;
		}
	    moraleFillController.DisableAllButtons();
    }

	/// <summary>
	/// Asks CyclistConditionHandler how many points each cyclist should get and starts one delayed
	/// FillCyclist per point. Cyclist i's point j waits 0.2·i + 0.4·j seconds; for example, cyclist
	/// 2's second point starts at 0.8 s. Positions in the returned list are used as cyclist
	/// indexes.
	/// </summary>
	void FillAll()
	{
		var competition = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition ();
		List<int> amountOfEnergyPointsForEachCyclist = CyclistConditionHandler.GetListOfEnergyPointsForEachCyclist(competition.PlayerTeam, competition);

		for (int i = 0; i < amountOfEnergyPointsForEachCyclist.Count; i++) {
			for (int j = 0; j < amountOfEnergyPointsForEachCyclist[i]; j++) {
				StartCoroutine(FillCyclist(i, (i * 0.2f) + (j * 0.4f)));
			}
		}
	}

	IEnumerator FillCyclist(int id, float delay = 0f)
	{
		// The cyclists and competition are read after the wait, so each fill sees the points
		// already spent by earlier fills.
		yield return new WaitForSeconds(delay);
	    var cyclists = GetCurrentCyclists();
		var StateData = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition ();
        bool possibleFill = CyclistConditionHandler.AddEnergyForCyclist(cyclists[id], StateData);
        // Nothing changes visually unless AddEnergyForCyclist reports that the point was added.
        if (possibleFill)
        {
				cardList[id].UpdateEnergy(cyclists[id].Energy / 10000f, delay: 0.3f);
				updateFillButtons();

				// A particle flies from the energy bar to the card's energy bar in 0.3 s, then
				// shrinks over 1 s and is destroyed.
				GameObject particle = Instantiate(PrefabParticle) as GameObject;
				particle.transform.SetParent(this.gameObject.transform);
				particle.transform.localScale = new Vector3(1f, 1f, 1f);
				particle.transform.position = RectEnergyBar.position;

				Vector3 targetPos = cardList[id].energyBar.transform.position;
				particle.transform.DOMove (targetPos, 0.3f, false).OnComplete(() => 
					{
						particle.GetComponent<RectTransform>().DOScale(0f, 1f).SetEase(Ease.InBack).OnComplete(() => 
							{
								Destroy(particle);
							});
					});

            Buttons[id].OnTouch();
		}
	}

	public List<CyclistData> GetCurrentCyclists()
	{
		var StateData = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition ();
		// When the team or its cyclist list is missing, the error is logged and null is returned.
		// Otherwise the live list is returned, not a copy.
		if (StateData.PlayerTeam == null || StateData.PlayerTeam.Cyclists == null )
		{
			Debug.LogError ("No Player team or cyclists");
			return null;
		}

		return StateData.PlayerTeam.Cyclists;
	}

    public void RankingsButtonTapped()
    {
        stageScreenReference.ShowRankingsFromTeamScreen();
    }
}
