/*
 * Runs a modal that compares the player's team with a rival's team: team value, average bike level
 * and cyclist cards shown side by side. Setup colours each value label as better, worse or equal,
 * and orders both rosters with OrderCyclists so that cyclists of the same type face each other. It
 * then fills cyclist cards and sets per-row markers showing which side's cyclist is stronger.
 * Cards are instantiated on the first Setup and updated in place on later calls. TransitionOut
 * disables the modal, and CustomClose goes through the base onConfirm.
 */
using System;
using Selrolor.FenvaLin;

using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HeadToHeadScoutingModal : AbstractModalController {
	[SerializeField] TextMeshProUGUI titleLabel = null;
	[SerializeField] TextMeshProUGUI myTeamName = null;
	[SerializeField] TextMeshProUGUI theirTeamName = null;
	[SerializeField] TextMeshProUGUI myTeamValueLabel = null;
	[SerializeField] TextMeshProUGUI theirTeamValueLabel = null;
	[SerializeField] Transform myTeamCardsParent = null;
	[SerializeField] Transform theirTeamCardsParent = null;
	[SerializeField] TextMeshProUGUI myBikeValueLabel = null;
	[SerializeField] TextMeshProUGUI theirBikeValueLabel = null;
	/// <summary>
	/// One marker image per card row; index i marks whether the player's i-th ordered cyclist beats
	/// the rival's i-th one.
	/// </summary>
	[SerializeField] List<Image> comparisonBetter = null;
	[SerializeField] List<Image> comparisonWorse = null;
	[SerializeField] GameObject cyclistCardPrefab = null;
	[SerializeField] Color betterColor = Color.white;
	[SerializeField] Color worseColor = Color.white;
	[SerializeField] Color defaultColor = Color.white;

	/// <summary>
	/// Cards created on the first Setup; later Setup calls reuse them by index instead of
	/// instantiating new ones.
	/// </summary>
	List<CyclistCardView> instantiatedPlayerCyclistCards = new List<CyclistCardView>();
	List<CyclistCardView> instantiatedRivalCyclistCards = new List<CyclistCardView>();

	public void Setup(TeamData playerTeam, HeadToHeadRivalData rival) {
		// All three references must be set; otherwise nothing is shown and the else branch logs
		// which one is null.
		if (playerTeam != null && rival != null && rival.Team != null) {
			titleLabel.text = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_HEAD_TO_HEAD_SCOUTING_POPUP_TITLE").Replace("{1}", rival.Name);

			myTeamName.text = Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamName;
			theirTeamName.text = rival.Name;

			myTeamValueLabel.text = playerTeam.GetValueAsInteger().ToString();
			theirTeamValueLabel.text = rival.Team.GetValueAsInteger().ToString();

			// Each side gets betterColor when its value is strictly higher, worseColor when lower,
			// and defaultColor on a tie. The two labels therefore always mirror each other.
			myTeamValueLabel.color = playerTeam.GetValueAsInteger() > rival.Team.GetValueAsInteger() ? betterColor : (playerTeam.GetValueAsInteger() < rival.Team.GetValueAsInteger() ? worseColor : defaultColor);
			theirTeamValueLabel.color = playerTeam.GetValueAsInteger() < rival.Team.GetValueAsInteger() ? betterColor : (playerTeam.GetValueAsInteger() > rival.Team.GetValueAsInteger() ? worseColor : defaultColor);

			int myBikeLevelAverage = BikeManager.GetAverageBikeLevelOfTeam(playerTeam);
			int theirBikeLevelAverage = BikeManager.GetAverageBikeLevelOfTeam(rival.Team);

			myBikeValueLabel.text = myBikeLevelAverage.ToString();
			theirBikeValueLabel.text = theirBikeLevelAverage.ToString();

			myBikeValueLabel.color = myBikeLevelAverage > theirBikeLevelAverage ? betterColor : (myBikeLevelAverage < theirBikeLevelAverage ? worseColor : defaultColor);
			theirBikeValueLabel.color = myBikeLevelAverage < theirBikeLevelAverage ? betterColor : (myBikeLevelAverage > theirBikeLevelAverage ? worseColor : defaultColor);

			var myTeamSorted = OrderCyclists(playerTeam.Cyclists, rival.Team.Cyclists);
			var theirTeamSorted = OrderCyclists(rival.Team.Cyclists, playerTeam.Cyclists);

			// New cards are created only while either list is empty. Otherwise cards are reused by
			// index, which requires each list to hold at least as many cards as the sorted team
			// has cyclists.
			bool noCardsExistInstantiated = (instantiatedPlayerCyclistCards.Count <= 0 || instantiatedRivalCyclistCards.Count <= 0);
			for (int i = 0; i < myTeamSorted.Count; i++) {
				if (noCardsExistInstantiated) {
					instantiatedPlayerCyclistCards.Add(InstantiateCyclistCard(myTeamCardsParent, cyclistCardPrefab, myTeamSorted[i], true));
				} else {
					SetCyclistDataInCard(instantiatedPlayerCyclistCards[i], myTeamSorted[i], true);
				}
			}
			for (int i = 0; i < theirTeamSorted.Count; i++) {
				if (noCardsExistInstantiated) {
					instantiatedRivalCyclistCards.Add(InstantiateCyclistCard(theirTeamCardsParent, cyclistCardPrefab, theirTeamSorted[i], false));
				} else {
					SetCyclistDataInCard(instantiatedRivalCyclistCards[i], theirTeamSorted[i], false);
				}
			}

			// Only pairs that exist on both sides and have both marker images are coloured. A tie
			// counts as not better, so the red marker shows.
			for (int i = 0; i < myTeamSorted.Count && i < theirTeamSorted.Count && i < comparisonBetter.Count && i < comparisonWorse.Count; i++) {
				bool myBetter = myTeamSorted[i].GetOverallValue() > theirTeamSorted[i].GetOverallValue();

				comparisonBetter[i].color = myBetter ? new Color(0.0f, 1.0f, 0.21f) : Color.clear;
				comparisonWorse[i].color = myBetter ? Color.clear : new Color(1.0f, 0.14f, 0.14f);
			}

			Open();
		} else {
			Debug.LogError("PlayerTeam is: " + (playerTeam != null ? "ok" : "null"));
			Debug.LogError("Rival is: " + (rival != null ? "ok" : "null"));
			Debug.LogError("Rival team is: " + (rival != null && rival.Team != null ? "ok" : "null"));
		}
	}

	CyclistCardView InstantiateCyclistCard(Transform parent, GameObject prefab, CyclistData data, bool isPlayerCyclist) {
		var go = Instantiate(prefab);
		go.transform.SetParent(parent);

		var view = go.GetComponent<CyclistCardView>();
		SetCyclistDataInCard(view, data, isPlayerCyclist);

		return view;
	}

	void SetCyclistDataInCard(CyclistCardView cardView, CyclistData data, bool isPlayerCyclist) {
		cardView.IsForScoutingPopup = true;
		cardView.buildCard(data, isPlayerCyclist);
		cardView.HideAllStates();
		cardView.updateState();
	}

	// order the cyclists by type, pairing the best ones of each type that both teams have
	List<CyclistData> OrderCyclists(List<CyclistData> team, List<CyclistData> otherTeam) {
		List<CyclistData> returnedList = new List<CyclistData>();
		
		// find all of similar type like gc / allround
		foreach (CyclistType type in Enum.GetValues(typeof(CyclistType))) {
			var thisTeamCyclists = team.FindAll(c => c.StaticData.Type == type);
			var otherTeamCyclists = otherTeam.FindAll(c => c.StaticData.Type == type);

			if (thisTeamCyclists.Count > 0 && otherTeamCyclists.Count > 0) {
				// the better cyclist should be the first one found
				var comparisonCount = Mathf.Min(thisTeamCyclists.Count, otherTeamCyclists.Count);

				thisTeamCyclists = thisTeamCyclists.OrderByDescending(c => c.GetOverallValue()).ToList();

				for (int i = 0; i < comparisonCount; i++) {
					returnedList.Add(thisTeamCyclists[i]);
				}
			}
		}

		// find the rest, in team order
		while (returnedList.Count < team.Count) {
			// Appends the first cyclist of team not yet added, keeping roster order, until both
			// lists are the same length.
			returnedList.Add(team.Find(c => !returnedList.Contains(c)));
		}

		return returnedList;
	}

	/// <summary>
	/// Ignores the next screen and the callbacks and just disables the modal.
	/// </summary>
	public override void TransitionOut(UIManager.IInteractiveElement _nextScreen = null, List<Action> callbacks = null) {
		Disable();
	}

	public void CustomClose() {
		onConfirm();
	}
}
