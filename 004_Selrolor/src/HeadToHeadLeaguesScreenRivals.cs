/*
 * Builds the list of ongoing head-to-head matches in a scroll view, sorted into a "your turn"
 * group followed by a "rival's turn" group. Refresh destroys the previous rows, fetches the rivals
 * from BelviniaManager and sorts them. It puts one spacing header before the first row of each
 * group, then instantiates a row per rival. The rows list tracks every created object, so the next
 * Refresh can remove them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HeadToHeadLeaguesScreenRivals : MonoBehaviour {
	[SerializeField] GameObject yourTurnSpacingPrefab = null;
	[SerializeField] GameObject rivalTurnSpacingPrefab = null;
	[SerializeField] GameObject rivalElementPrefab = null;
	[SerializeField] Transform scrollviewParent = null;
	[SerializeField] GameObject noRivalInfoText = null;

	Action<HeadToHeadRivalData> startGameCallback = null;

	List<GameObject> rows = new List<GameObject>();

	void Start() {

	}

	void Update() {

	}

	public void Refresh(Action<HeadToHeadRivalData> _startGameCallback) {
		startGameCallback = _startGameCallback;

		// clear all
		for (int i = 0; i < rows.Count; i++) {
			// DestroyImmediate removes the old rows at once, so they do not linger in the layout
			// alongside the new ones during this frame.
			DestroyImmediate(rows[i]);
		}
		rows.Clear();
		
		// get rivals & sort
		var rivals = Singleton<BelviniaManager>.Instance.GetCurrentRivalsData();
		// The key is seconds until expiry, minus 10,000,000 when it is the player's turn. For
		// example, a player-turn match expiring in 3600 s scores -9,996,400, while a rival-turn
		// match expiring in 60 s scores 60. Player-turn matches therefore come first, each group
		// ordered by soonest expiry, as long as expiry stays under 10,000,000 seconds away.
		rivals = rivals.OrderBy(r => (r.MatchData.IsPlayerTurn() ? -10000000 : 0) + (r.MatchData.ExpirationDate - ServerTime.Now).TotalSeconds).ToList();

		bool playerTurnSpacingCreated = false;
		bool rivalTurnSpacingCreated = false;
		for (int i = 0; i < rivals.Count; i++) {
			var rival = rivals[i];

			bool isPlayerTurn = rival.MatchData.IsPlayerTurn();
			if (isPlayerTurn && !playerTurnSpacingCreated) {
				var playerSpacing = Instantiate(yourTurnSpacingPrefab);
				AddObjectToScrollview(playerSpacing);
				rows.Add(playerSpacing);

				playerTurnSpacingCreated = true;
			}
			if (!isPlayerTurn && !rivalTurnSpacingCreated) {
				var playerSpacing = Instantiate(rivalTurnSpacingPrefab);
				AddObjectToScrollview(playerSpacing);
				rows.Add(playerSpacing);

				rivalTurnSpacingCreated = true;
			}

			var go = Instantiate(rivalElementPrefab);
			AddObjectToScrollview(go);
			var rivalRow = go.GetComponent<HeadToHeadLeaguesRivalRow>();
			// The index passed is the rival's position in the sorted list, not its position among
			// all rows, since spacing headers are not counted.
			rivalRow.Build(i, rivals[i], Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetFacebookId(), startGameCallback);
			rows.Add(rivalRow.gameObject);
		}

		// Spacing rows are only added together with a rival row, so rows is empty exactly when
		// there are no rivals.
		noRivalInfoText.SetActive(rows.Count <= 0);
	}

	/// <summary>
	/// SetParent keeps world position by default, so local position and scale are reset afterwards
	/// to fit the instantiated prefab into the scroll view's layout.
	/// </summary>
	void AddObjectToScrollview(GameObject go) {
		go.transform.SetParent(scrollviewParent);
		go.transform.localPosition = Vector3.zero;
		go.transform.localScale = Vector3.one;
	}
}
