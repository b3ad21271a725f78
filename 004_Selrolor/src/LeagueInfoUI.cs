/*
 * Fills one row of a league list: badge, localized name, soft and hard rewards, plus a status line
 * that depends on where the player stands relative to this league. Setup first hides the highlight
 * and progress bar, then picks one of four cases. The cases are: the player's current league, a
 * league already reached, the next league to reach with a progress bar, or a league further away
 * showing only its minimum rating.
 */
using Selrolor.Belvinia.Entities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LeagueInfoUI : MonoBehaviour {
	[SerializeField] Image badge = null;
	[SerializeField] TextMeshProUGUI leagueNameLabel = null;
	[SerializeField] TextMeshProUGUI softRewardLabel = null;
	[SerializeField] TextMeshProUGUI hardRewardLabel = null;
	[SerializeField] TextMeshProUGUI pointsNeededLabel = null;
	[SerializeField] GameObject progressBarParent = null;
	[SerializeField] Image progressBarImage = null;
	[SerializeField] Image selectionHighlight = null;

	/// <summary>
	/// The player's current league is recognised by playerLeagueMinRating matching this league's
	/// MinRating, not by name. A null leagueConfig leaves the row unchanged.
	/// </summary>
	public void Setup(League leagueConfig, int playerLeagueMinRating, int currentPlayerPoints, bool toBeReachedNext, bool willThisBeLeagueNextSeason) {
		if (leagueConfig != null) {
			FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(badge, "leagues-badges-gfx", leagueConfig.Name, false, false);
			leagueNameLabel.text = BelviniaLeaguesManager.GetLeagueLocalizedName(leagueConfig.Name);

			if (leagueConfig.Rewards != null && leagueConfig.Rewards.Count > 0) {
				// Only the first reward tier is read, and only its "C_SOFT" entry. Without such an
				// entry the soft label keeps its previous text.
				foreach (var kvp in leagueConfig.Rewards[0].Rewards) {
					if (kvp.Key.Equals("C_SOFT")) {
						softRewardLabel.text = kvp.Value.ToString();
					}
				}
			}

			var staticData = Singleton<GameDataManager>.Instance.LeagueStaticDataList.Find(l => l.LeagueInternalName.Equals(leagueConfig.Name));
			// A league with no static data shows a hard reward of 0.
			int leaguePromotionHardReward = (staticData != null ? staticData.HardCurrencyLeaguePromotionReward : 0);
			hardRewardLabel.text = leaguePromotionHardReward.ToString();

			selectionHighlight.gameObject.SetActive(false);

			progressBarParent.gameObject.SetActive(false);

			if (playerLeagueMinRating == leagueConfig.MinRating) { // you're in this league
				pointsNeededLabel.gameObject.SetActive(true);
				pointsNeededLabel.text = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_LEAGUE_POINTS_CURRENT_LEAGUE").Replace("{1}", currentPlayerPoints.ToString()).Replace("{2}", leagueConfig.MinRating.ToString());

				// The current league gets a translucent green highlight when the player stays in
				// it next season, and a translucent white one otherwise.
				if (willThisBeLeagueNextSeason) {
					selectionHighlight.gameObject.SetActive(true);
					selectionHighlight.color = new Color(0.09f, 0.76f, 0.0f, 0.49f);
				} else {
					selectionHighlight.gameObject.SetActive(true);
					selectionHighlight.color = new Color(1.0f, 1.0f, 1.0f, 0.49f);
				}
			} else if (willThisBeLeagueNextSeason || currentPlayerPoints >= leagueConfig.MinRating) { // you've reached this league
				pointsNeededLabel.gameObject.SetActive(true);
				pointsNeededLabel.text = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_LEAGUE_POINTS_REACHED").Replace("{1}", currentPlayerPoints.ToString()).Replace("{2}", leagueConfig.MinRating.ToString());

				if (willThisBeLeagueNextSeason) {
					selectionHighlight.gameObject.SetActive(true);
					selectionHighlight.color = new Color(0.09f, 0.76f, 0.0f, 0.49f);
				}
			} else if (toBeReachedNext) {
				pointsNeededLabel.gameObject.SetActive(true);
				pointsNeededLabel.text = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_LEAGUE_POINTS_TO_GO").Replace("{1}", currentPlayerPoints.ToString()).Replace("{2}", leagueConfig.MinRating.ToString());

				progressBarParent.gameObject.SetActive(true);
				// Float division gives the fraction of the minimum rating already earned. For
				// example, 750 points against a MinRating of 1000 fills 0.75 of the bar.
				progressBarImage.fillAmount = ((float)currentPlayerPoints) / leagueConfig.MinRating;
			} else { // this league just lies in the way
				pointsNeededLabel.gameObject.SetActive(true);
				// Leagues that are neither current, reached nor next only show their minimum
				// rating.
				pointsNeededLabel.text = leagueConfig.MinRating.ToString();
			}
		}
	}
}
