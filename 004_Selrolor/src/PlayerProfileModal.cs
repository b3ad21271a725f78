using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Profile popup with the player's level, XP and a scroll list with one row per level, highest
/// level first. Rows are created on the first Setup and reused after that.
/// </summary>
public class PlayerProfileModal : AbstractModalController
{
    [SerializeField] private TextMeshProUGUI title;
    [SerializeField] private TextMeshProUGUI levelLabel;
    [SerializeField] private TextMeshProUGUI xpPointsLabel;
    [SerializeField] private TextMeshProUGUI progressBarText;
    [SerializeField] private Image progressBarFill;
    
    [SerializeField] private GameObject levelXpInfoPrefab;
    [SerializeField] private RectTransform levelXpInfoScrollviewParent;

    private bool notUpdatedScrollViewTextsWorkaroundFlag = false;
    private List<PlayerProfileXPLevelInfo> rows = new List<PlayerProfileXPLevelInfo>();

    public void Setup()
    {
        int level = GameDataManager.Instance.PlayerStateData.Level;
        int xp = GameDataManager.Instance.PlayerStateData.XP;
        // XP bounds of the current level, with 0 as the lower bound at level 1. Example: xpFrom
        // 100, xpTo 250, xp 160 gives the bar text "60 / 150".
        int xpFrom = level > 1 ? GameDataManager.Instance.PlayerStateData.XPNeededForPreviousLevel : 0;
        int xpTo = GameDataManager.Instance.PlayerStateData.XPNeededForNextLevel;
        
        title.text = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_XP_LEVEL_POPUP_TITLE").Replace("{1}", Singleton<FenvaLin.Player.PlayerProfile>.Instance.UniqueTeamName);
        levelLabel.text = level.ToString();
        xpPointsLabel.text = xp.ToString();
        progressBarText.text = (xp - xpFrom).ToString() + " / " + (xpTo - xpFrom).ToString();
        // The fill's width is LevelProgress as a fraction of its parent. It comes from
        // PlayerProfile, while the bar text comes from GameDataManager.
        progressBarFill.rectTransform.anchorMax = new Vector2(Singleton<FenvaLin.Player.PlayerProfile>.Instance.PlayerStateData.LevelProgress, 1f);
        progressBarFill.rectTransform.anchoredPosition = new Vector2(0f, 0f);

        // Rows are reused on later calls, so the number of levels in LevelStaticData must stay the
        // same between calls.
        bool instantiate = rows.Count <= 0;
        // Walks from the highest level down, so rows fill in descending level order. Level i + 2
        // is shown with row index i + 1 and reads ExpRequiredForNextLevel[i], so that array must
        // be at least as long as RewardsForLevels.
        for(int i = GameDataManager.Instance.LevelStaticData.RewardsForLevels.Length - 1; i >= 0; i--) {
            int lvl = i + 2;
            SetRow(instantiate, i + 1, lvl, 
                GameDataManager.Instance.LevelStaticData.ExpRequiredForNextLevel[i],
                GameDataManager.Instance.LevelStaticData.GetTrainingSlotRewardForLevel(i + 1), 
                GameDataManager.Instance.LevelStaticData.GetTeamSlotRewardForLevel(i + 1),
                GameDataManager.Instance.LevelStaticData.GetHardCurrencyRewardForLevel(i + 1));
        }
        // The level 1 row has no XP requirement and no rewards. It is set last, so it is the last
        // created row.
        SetRow(instantiate, 0, 1, 0, 0, 0, 0);
        
        Open();
        
        //For whatever reason, at this point Free Slots texts are not updated after level up (when in gameplay), 
        //but after adding +1 width of first row of grid layout group they become updated.
        //The texts are properly updated after opening this window again (when not in gameplay). 
        //New texts are defined for rows after the last one that was seen - I did not find any other reason why it happens.
        //Adding 1 or subtracting is not visible, and the only difference is whether text is updated or not (for some reason).
        notUpdatedScrollViewTextsWorkaroundFlag = !notUpdatedScrollViewTextsWorkaroundFlag;
        GridLayoutGroup layout = levelXpInfoScrollviewParent.GetComponent<GridLayoutGroup>();
        layout.cellSize += new Vector2(notUpdatedScrollViewTextsWorkaroundFlag ? 1 : -1, 0);
        
        levelXpInfoScrollviewParent.transform.localPosition = new Vector3(0, -2000, 0); //Handling scroll view updating in weird way
    }

    public override void TransitionOut(UIManager.IInteractiveElement _nextScreen = null, List<System.Action> callbacks = null)
    {
        Disable();
    }

    public void CustomClose() {
        onConfirm();
    }

    private void SetRow(bool instantiate, int index, int level, int pointsNeeded, int trainingSlots, int teamSlots, int hardCurrency) {
        PlayerProfileXPLevelInfo row = null;
        if(instantiate) {
            GameObject go = Instantiate(levelXpInfoPrefab);
            go.transform.SetParent(levelXpInfoScrollviewParent);
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = Vector3.zero;
            row = go.GetComponent<PlayerProfileXPLevelInfo>();
            rows.Add(row);
        } else {
            // rows is stored in reverse index order. With N rewards there are N + 1 rows, and
            // index k is rows[N - k]. Example: N = 3 puts index 3 at rows[0] and index 0 at
            // rows[3].
            row = rows[rows.Count - 1 - index];
        }
        // A row counts as reached when the player's level is at least the row's level.
        row.Setup(index, level, pointsNeeded, trainingSlots, teamSlots, hardCurrency, GameDataManager.Instance.PlayerStateData.Level >= level);
    }
}
