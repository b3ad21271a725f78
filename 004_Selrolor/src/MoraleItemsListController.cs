/*
 * Keeps a fixed row of four morale item cards in step with the player's inventory. Refresh
 * rebuilds the item list from the four inventory counts, creates the cards on first use and gives
 * each card one item. Clicking a card spends one of that item on the selected cyclist through
 * PlayerInventory. Once that succeeds, it applies the influence to the cyclist's morale data and
 * redraws both the cyclist card and this list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selrolor.FenvaLin;
using FenvaLin.Localization;
using FenvaLin.Player;
using UnityEngine;

public class MoraleItemsListController : MonoBehaviour
{
    [SerializeField] private MoraleController moraleController;
    [SerializeField] private TeamController teamController;
    [SerializeField] private GameObject prefab;
    [SerializeField] private GameObject parent;
    /// <summary>
    /// Reused between refreshes: it is cleared rather than reallocated.
    /// </summary>
    private List<MoraleItemData> itemsData;
    private List<GenericPromotionInShop> cardList;
    /// <summary>
    /// The last cyclist passed to Refresh. OnEnable reuses it, and item clicks do nothing while it
    /// is null.
    /// </summary>
    private CyclistData selectedCyclistData;

    private void OnEnable()
    {
        Refresh(selectedCyclistData);
    }

    private void Build()
    {
        Refresh(null);
    }

    public void Refresh(CyclistData _selectedCyclistData)
    {
        if (itemsData != null)
        {
            itemsData.Clear();
        }
        else
        {
            itemsData = new List<MoraleItemData>();
        }

        // Items are added in a fixed order (director attention, spa, sponsor, press conference),
        // and only when their count is above zero. With only spa at 2 and press conference at 1,
        // the list holds those two in that order.
        if (Singleton<PlayerInventory>.Instance.MoraleItemDirectorAttention > 0)
        {
            itemsData.Add(new MoraleItemData(MoraleItemType.ATTENTION_FROM_DIRECTOR, Singleton<PlayerInventory>.Instance.MoraleItemDirectorAttention, 0));
        }
        if (Singleton<PlayerInventory>.Instance.MoraleItemSpa > 0)
        {
            itemsData.Add(new MoraleItemData(MoraleItemType.SPA, Singleton<PlayerInventory>.Instance.MoraleItemSpa, 0));
        }
        if (Singleton<PlayerInventory>.Instance.MoraleItemSponsor > 0)
        {
            itemsData.Add(new MoraleItemData(MoraleItemType.SPONSOR, Singleton<PlayerInventory>.Instance.MoraleItemSponsor, 0));
        }
        if (Singleton<PlayerInventory>.Instance.MoraleItemPressConference > 0)
        {
            itemsData.Add(new MoraleItemData(MoraleItemType.PRESS_CONFERENCE, Singleton<PlayerInventory>.Instance.MoraleItemPressConference, 0));
        }

        selectedCyclistData = _selectedCyclistData;

        // Four cards are instantiated under parent the first time, and later refreshes reuse the
        // same four.
        if (cardList == null)
        {
            cardList = new List<GenericPromotionInShop>();
            for (int i = 0; i < 4; i++)
            {
                var card = Instantiate(prefab, parent.transform).GetComponent<GenericPromotionInShop>();
                cardList.Add(card);
            }
        }

        for (int i = 0; i < cardList.Count; i++)
        {
            // Card i gets item i, or null when there are fewer items; in the example above, cards
            // 0 and 1 show spa and press conference and cards 2 and 3 get null.
            cardList[i].SetupForMorale(itemsData.Count > i ? itemsData[i] : null, MoraleItemCardClicked, true);
        }

        // An empty item list shows the go-to-shop panel, and any item hides it.
        moraleController.ShowGoToShop(itemsData.Count <= 0);
    }

    public void ShowCyclistListToSelect()
    {
        if (teamController != null)
        {
            teamController.ToReplaceCards(ShopFilteringType.NONE, true, null);
        }
    }

    public void SimulateMoraleCardClicked()
    {
        if (cardList != null && cardList.Count>0)
        {
            MoraleItemCardClicked(cardList[0].MoraleData);
        }
    }

    private void MoraleItemCardClicked(MoraleItemData data)
    {
        if (selectedCyclistData != null)
        {
            var cyclistMoraleData = Singleton<BelviniaManager>.Instance.GetCyclistMoraleData(selectedCyclistData.StaticData.CyclistId);
            // The cap is looked up by the cyclist's league level. A total already equal to or
            // above it shows the warning modal instead of spending an item.
            if (cyclistMoraleData.GetMoraleTotalValue() < Singleton<GameDataManager>.Instance.MoraleMaxValue[selectedCyclistData.StaticData.LeagueLevel])
            {
                Helpers.ShowWaitingPopup(true);

                // The count is reduced by one asynchronously. Morale data is fetched again inside
                // the success callback, and the influence is applied only then. The waiting popup
                // is hidden in both callbacks, and the error path changes nothing else.
                Singleton<PlayerInventory>.Instance.ReduceMoraleItemsCount(data.Type, () =>
                {
                    var cyclistData = Singleton<BelviniaManager>.Instance.GetCyclistMoraleData(selectedCyclistData.StaticData.CyclistId);
                    cyclistData.ApplyInfluence(data.Type, true);

                    moraleController.RefreshCyclistCard();
                    Refresh(selectedCyclistData);
                    Helpers.ShowWaitingPopup(false);
                }, ex =>
                {
                    Helpers.ShowWaitingPopup(false);
                }, 1u);
            } else
            {
                ScreenManager.Instance.InfoModal.Setup(
                    LocalizationManager.Instance.GetLocalizedString("ID_MORALE_ASSIGN_MAX_WARNING_POPUP_TITLE"),
                   LocalizationManager.Instance.GetLocalizedString("ID_MORALE_ASSIGN_MAX_WARNING_POPUP_DESCRIPTION"), 
                   LocalizationManager.Instance.GetLocalizedString("ID_MORALE_ASSIGN_MAX_WARNING_POPUP_BUTTON"));
            }
        }
    }
}
