/*
 * Drives the morale screen. On start it picks the owned cyclist with the highest sum of
 * StatFlatEase and StatMountainEase and shows that cyclist on a card view created once from a
 * prefab. It passes the same cyclist to MoraleItemsListController, which lists the player's morale
 * items and applies them. The list controller calls back into this class to redraw the card after
 * an item is used and to toggle the go-to-shop panel when no items are left.
 */
using DG.Tweening;
using Facebook.Unity;
using FullSerializer.Internal;
using Selrolor.Belvinia.Entities;
using FenvaLin.Localization;
using FenvaLin.ResourcesManagement;
using FenvaLin.ResourcesManagement.Loading;
using UnityEngine;
using UnityEngine.UI;
using Selrolor.FenvaLin;
using System;
using System.Linq;
using FenvaLin.Configuration;
using FenvaLin.ConstantResources;
using FenvaLin.Notifications;
using FenvaLin.Player;
using TMPro;


public class MoraleController : MonoBehaviour
{
    [SerializeField] private GameObject cyclistCardContainer;
    [SerializeField] private GameObject cyclistCardPanel;
    [SerializeField] private GameObject emptyCardPanel;
    [SerializeField] private MoraleItemsListController moraleItemsList;
    [SerializeField] private GameObject cyclistCardPrefab;
    [SerializeField] private GameObject cyclistCardReplaceButton;
    [SerializeField] private GameObject noMoraleCardsGoToShopParent;

    private CyclistCardView cyclistCard;
    private CyclistData cyclistData;

    /// <summary>
    /// Toggled on each OnEnable so the one-unit card nudge alternates direction.
    /// </summary>
    private bool dissapearingLabelsFixFlag = false;

    private void OnEnable()
    {
        if (cyclistCard != null)
        {
            // Moves the card by -1 on every axis on one enable and by +1 on the next, so every
            // second enable returns it to where it started.
            cyclistCard.transform.position = cyclistCard.transform.position + (dissapearingLabelsFixFlag ? Vector3.one : (Vector3.one * -1f));
            dissapearingLabelsFixFlag = !dissapearingLabelsFixFlag;
        }
    }

    // Use this for initialization
    void Start()
    {
        // Selection runs now and again one second later. Invoke finds the method by its string
        // name, so renaming SelectBestCyclist silently stops the delayed call.
        SelectBestCyclist();
        Invoke("SelectBestCyclist", 1f);
    }

    private void SelectBestCyclist()
    {
        // Keeps only static cyclists whose id is in the bought list and sorts them by StatFlatEase
        // + StatMountainEase, highest first. With sums of 90 and 100, the cyclist with 100 is
        // chosen.
        var cyclist = Singleton<GameDataManager>.Instance.CyclistsStaticDataList.FindAll(c => Singleton<PlayerInventory>.Instance.BoughtCyclistsIds.Contains(c.CyclistId))
            .OrderByDescending(cv => cv.StatFlatEase + cv.StatMountainEase)
            .ToList()[0];
        SetCyclist(new CyclistData(cyclist, null));
    }

    /// <summary>
    /// Null shows the empty panel and hides the card. The items list is refreshed in both cases, so
    /// it always holds the current selection.
    /// </summary>
    public void SetCyclist(CyclistData _cyclistData)
    {
        cyclistData = _cyclistData;
        cyclistCardPanel.SetActive(cyclistData != null);
        emptyCardPanel.SetActive(cyclistData == null);

        // The card is created on the first call and reused afterwards, with its RectTransform
        // anchors and offsets set so it stretches over the whole container.
        if (cyclistCard == null)
        {
            cyclistCard = Instantiate(cyclistCardPrefab).GetComponent<CyclistCardView>();
            
            cyclistCard.isSellingEnabled = true;
            cyclistCard.forMoraleScreen = true;

            cyclistCard.transform.SetParent(cyclistCardContainer.transform);
            cyclistCard.transform.localPosition = Vector3.zero;
            cyclistCard.transform.localScale = Vector3.one;
            RectTransform prefabRect = cyclistCard.gameObject.GetComponent<RectTransform>();
            prefabRect.anchorMin = new Vector2(0f, 0f);
            prefabRect.anchorMax = new Vector2(1f, 1f);
            prefabRect.anchoredPosition = new Vector2(0f, 0f);
            prefabRect.offsetMin = new Vector2(0f, 0f);
            prefabRect.offsetMax = new Vector2(0f, 0f);


            // remove prior callback
            cyclistCard.actionButton.onClick.RemoveAllListeners();
            cyclistCard.actionButton.onClick.AddListener(CyclistCardClicked);
        }

        // show/hide info panel
        cyclistCard.gameObject.SetActive(cyclistData != null);

        // data population
        if (cyclistData != null)
        {
            cyclistCard.buildCard(cyclistData, true);
        }

        // Passing the cyclist here is what makes morale item clicks apply to it.
        moraleItemsList.Refresh(cyclistData);
    }

    public void RefreshCyclistCard()
    {
        if (cyclistCard != null)
        {
            cyclistCard.update();
        }
    }

    public void CyclistCardClicked()
    {
    }

    /// <summary>
    /// Delegates to the list controller, which opens the team controller's card picker.
    /// </summary>
    public void ReplaceCardThatIsBeingBoosted()
    {
        moraleItemsList.ShowCyclistListToSelect();
        
    }

    public void HideCyclistChangeButton()
    {
        cyclistCardReplaceButton.gameObject.SetActive(false);
    }

    public void ShowGoToShop(bool show = true)
    {
        noMoraleCardsGoToShopParent.SetActive(show);
    }

    public void GoToMoraleShopButtonClicked()
    {
        ScreenManager.Instance.Change(((FENVALINScreenManager)ScreenManager.Instance).ShopScreen);
        ((FENVALINScreenManager)ScreenManager.Instance).ShopScreen.OverrideStarterContentId = 6;
    }

    public bool IsCyclistSelected()
    {
        return cyclistData != null;
    }

    public void SimulateMoraleCardClicked()
    {
        moraleItemsList.SimulateMoraleCardClicked();
    }

    public void Refresh()
    {
        moraleItemsList.Refresh(cyclistData);
    }
}
