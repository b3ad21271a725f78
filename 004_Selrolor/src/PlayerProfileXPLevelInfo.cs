/*
 * Fills one row of the level/XP table. It writes the level, points and reward amounts into labels,
 * shows each reward group only when its amount is positive, and tints the row by whether the level
 * is reached. PlayerProfileModal.SetRow calls Setup for new rows and for reused ones alike, so
 * each call rewrites every label, visibility flag and color.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerProfileXPLevelInfo : MonoBehaviour {
    [SerializeField] private Color levelReachedLabelsColor;
    [SerializeField] private Color levelNotReachedLabelsColor;
    [SerializeField] private Color levelReachedBackgroundColor1;
    [SerializeField] private Color levelReachedBackgroundColor2;
    [SerializeField] private Color levelNotReachedBackgroundColor1;
    [SerializeField] private Color levelNotReachedBackgroundColor2;
    
    [SerializeField] private TextMeshProUGUI levelLabel;
    [SerializeField] private TextMeshProUGUI pointsNeededLabel;
    [SerializeField] private TextMeshProUGUI trainingRewardRewardLabel;
    [SerializeField] private TextMeshProUGUI teamSlotRewardLabel;
    [SerializeField] private TextMeshProUGUI hardCurrencyRewardLabel;
    [SerializeField] private GameObject trainingSlotRewardParent;
    [SerializeField] private GameObject teamSlotRewardParent;
    [SerializeField] private GameObject hardCurrencyRewardParent;
    [SerializeField] private GameObject emptyRewardParent;
    [SerializeField] private Image background;

    /// <summary>
    /// index is the row's position from the top (0 is the level 1 row in PlayerProfileModal) and
    /// only drives the striping. isReached is true when the player's level is at least this row's
    /// level.
    /// </summary>
    public void Setup(int index, int level, int pointsNeeded,
        int trainingSlotReward, int teamSlotReward, int hardCurrencyReward, 
        bool isReached) {
        levelLabel.text = level.ToString();
        pointsNeededLabel.text = pointsNeeded.ToString();

        // A zero slot reward still gets the text "+0", but its parent is hidden just below.
        trainingRewardRewardLabel.text = "+" + trainingSlotReward;
        teamSlotRewardLabel.text = "+" + teamSlotReward;
        hardCurrencyRewardLabel.text = hardCurrencyReward.ToString();
        
        trainingSlotRewardParent.gameObject.SetActive(trainingSlotReward > 0);
        teamSlotRewardParent.gameObject.SetActive(teamSlotReward > 0);
        hardCurrencyRewardParent.gameObject.SetActive(hardCurrencyReward > 0);
        // The empty marker depends only on the two slot rewards, so a row with only a hard
        // currency reward shows both the currency group and the empty marker.
        emptyRewardParent.gameObject.SetActive(trainingSlotReward <= 0 && teamSlotReward <= 0);

        // Reached and unreached rows use separate palettes. Within each, an even index picks color
        // 1 and an odd index picks color 2, so neighbouring rows alternate; for example, index 3
        // gives 3 % 2 = 1 and color 2.
        if(isReached) {
            background.color = index % 2 == 0 ? levelReachedBackgroundColor1 : levelReachedBackgroundColor2;
            levelLabel.color = levelReachedLabelsColor;
            pointsNeededLabel.color = levelReachedLabelsColor;
            trainingRewardRewardLabel.color = levelReachedLabelsColor;
            teamSlotRewardLabel.color = levelReachedLabelsColor;
            hardCurrencyRewardLabel.color = levelReachedLabelsColor;
        } else {
            background.color = index % 2 == 0 ? levelNotReachedBackgroundColor1 : levelNotReachedBackgroundColor2;;
            levelLabel.color = levelNotReachedLabelsColor;
            pointsNeededLabel.color = levelNotReachedLabelsColor;
            trainingRewardRewardLabel.color = levelNotReachedLabelsColor;
            teamSlotRewardLabel.color = levelNotReachedLabelsColor;
            hardCurrencyRewardLabel.color = levelNotReachedLabelsColor;
        }
    }
}
