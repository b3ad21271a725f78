/*
 * Shows a modal with a sample cyclist card and the player's current chance count for one ranking
 * jersey. Awake creates the card from PrefabCard, so Setup must run after Awake. Setup then fills
 * the label, card and icon for the given jersey and opens the modal.
 */
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using System;
using FenvaLin.Localization;
using FenvaLin.Player;

using TMPro;

public class CyclistCardRewardInfoModal : AbstractModalController {

    public CyclistCardView Card;
    public GameObject PrefabCard;
    public RectTransform RectCardContainer;

    public TextMeshProUGUI AquiredChancesLabel;
    public Image ChangeIcon;
    public Sprite TimeChanceIcon;
    public Sprite SprintChanceIcon;
    public Sprite MountainChanceIcon;

    /// <summary>
    /// Replaces any Card set in the Inspector with a new instance of PrefabCard. The instance is
    /// parented with worldPositionStays false, so it takes its layout from RectCardContainer rather
    /// than keeping its world transform.
    /// </summary>
    private void Awake() {
        GameObject o = Instantiate(PrefabCard, Vector3.zero, Quaternion.identity) as GameObject;
        Card = o.GetComponent<CyclistCardView>();
        o.transform.SetParent(RectCardContainer.transform, false);
    }

    /// <summary>
    /// Each supported jersey uses its own chance counter, fixed cyclist id and icon. Any other
    /// JerseyType value changes nothing and leaves the modal closed. If no cyclist matches the id,
    /// Find returns null, and that null is passed into CyclistData.
    /// </summary>
    public void Setup(JerseyType jersey)
    {
        if (jersey == JerseyType.TIME_RANKING_JERSEY)
        {
            AquiredChancesLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_CARD_REWARD_CLOSUP_POPUP_CURRENT_AMOUNT").Replace("{0}", PlayerInventory.Instance.ChancesTimeRanking.ToString());
            Card.buildCard(new CyclistData(GameDataManager.Instance.CyclistsStaticDataList.Find(cs => cs.CyclistId == 454), null), true);
            Card.HideAllStates();
            ChangeIcon.sprite = TimeChanceIcon;
            Open();
        }
        else if (jersey == JerseyType.SPRINT_RANKING_JERSEY)
        {

            AquiredChancesLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_CARD_REWARD_CLOSUP_POPUP_CURRENT_AMOUNT").Replace("{0}", PlayerInventory.Instance.ChancesSprintRanking.ToString());
            Card.buildCard(new CyclistData(GameDataManager.Instance.CyclistsStaticDataList.Find(cs => cs.CyclistId == 455), null), true);
            Card.HideAllStates();
            ChangeIcon.sprite = SprintChanceIcon;
            Open();
        }
        else if (jersey == JerseyType.MOUNTAIN_RANKING_JERSEY)
        {
            AquiredChancesLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_CARD_REWARD_CLOSUP_POPUP_CURRENT_AMOUNT").Replace("{0}", PlayerInventory.Instance.ChancesMountainRanking.ToString());
            Card.buildCard(new CyclistData(GameDataManager.Instance.CyclistsStaticDataList.Find(cs => cs.CyclistId == 456), null), true);
            Card.HideAllStates();
            ChangeIcon.sprite = MountainChanceIcon;
            Open();
        }
    }
}
