/*
 * Builds the clan market's request grid for one bike-part type at a time and turns a button press
 * into a paid request. Setup must run first: it stores the player's identity, builds five
 * level-sorted lists of parts the player may request, and shows the remembered tab. Each tab
 * switch or refresh deactivates every pooled view, then reactivates them in order, followed by
 * locked placeholder panels up to nine slots. A request goes from MakeRequest through the
 * confirmation popup to OnRequestConfirmed, which charges soft currency and, on success, hands the
 * request to the market controller and redraws the grid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Selrolor.Social.Clans;
using FenvaLin.Localization;
using FenvaLin.Player;
using FenvaLin.ResourcesManagement;
using FenvaLin.ResourcesManagement.Loading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.FenvaLin
{
  public class ClanMarketMakingRequestsController : MonoBehaviour
  {
    /// <summary>
    /// Total slots in the grid; requestable parts fill the first ones and locked panels pad the
    /// rest up to this count.
    /// </summary>
    private const int MAX_ITEMS_IN_REQUEST_VIEW = 9;
    /// <summary>
    /// Per-type lists rebuilt by SetupListsOfBikepartsPlayerCanRequest;
    /// GetBikePartsPlayerCanRequest picks one of them by type.
    /// </summary>
    private List<BikePartItem> framesPlayerCanRequest = new List<BikePartItem>();
    private List<BikePartItem> wheelsPlayerCanRequest = new List<BikePartItem>();
    private List<BikePartItem> pedalsPlayerCanRequest = new List<BikePartItem>();
    private List<BikePartItem> shiftersPlayerCanRequest = new List<BikePartItem>();
    private List<BikePartItem> handleBarsPlayerCanRequest = new List<BikePartItem>();
    [SerializeField]
    private MarketRequestConfirmationPopup requestConfirmationPopup;
    [SerializeField]
    private ClanMarketController marketController;
    [SerializeField]
    private MarketRequestElementView makeRequestViewPrefab;
    [SerializeField]
    private LockedMarketRequestPanelView lockedRequestVievPrefab;
    [SerializeField]
    private Transform container;
    [SerializeField]
    private List<MarketTabsAdjuster> sideTabs;
    [SerializeField]
    private Sprite selectedTabSprite;
    [SerializeField]
    private Sprite notSelectedTabSprite;
    private List<BikePartItem> currentlySelectedPartTypeList;
    private int currentlySelectedListsIndex;
    private string playersID;
    private string playersName;
    /// <summary>
    /// Pool of request views; currentMarketRequestElementId is the next unused one and goes back to
    /// 0 on Clear.
    /// </summary>
    private List<MarketRequestElementView> cachedMarketRequestElementViews;
    private int currentMarketRequestElementId;
    /// <summary>
    /// Second pool for locked panels, with its own next-unused index, also reset on Clear.
    /// </summary>
    private List<LockedMarketRequestPanelView> cachedLockedMarketRequestPanelView;
    private int currentLockedMarketRequestPanelId;

    private List<BikePartMarketData> listWithBikePartsSpecyfications
    {
      get
      {
        return Singleton<GameDataManager>.Instance.BikePartsMarketDataList;
      }
    }

    /// <summary>
    /// Read by each MarketRequestElementView to decide whether its button can start a request.
    /// </summary>
    public bool CanMakeNewRequest
    {
      get
      {
        return this.marketController.CanMakeNewRequest;
      }
    }

    public void Setup(string _playersID, string _playersName)
    {
      this.playersID = _playersID;
      this.playersName = _playersName;
      this.SetupListsOfBikepartsPlayerCanRequest();
      // On the first call the index is still 0, so the frame tab opens; later calls reopen the
      // last selected tab.
      this.SelectTab(this.currentlySelectedListsIndex);
    }

    /// <summary>
    /// Redraws the current tab without switching, so button states reflect the new balance and
    /// request limit after a purchase.
    /// </summary>
    private void Refresh()
    {
      this.Clear();
      this.SetViewElements(this.currentlySelectedPartTypeList);
    }

    /// <summary>
    /// Hides every pooled view and rewinds both pool indices, so the next draw reuses views from
    /// the start instead of creating new ones; no object is destroyed.
    /// </summary>
    public void Clear()
    {
      if (this.cachedMarketRequestElementViews != null)
      {
        for (int index = 0; index < this.cachedMarketRequestElementViews.Count; ++index)
          this.cachedMarketRequestElementViews[index].gameObject.SetActive(false);
      }
      this.currentMarketRequestElementId = 0;
      if (this.cachedLockedMarketRequestPanelView != null)
      {
        for (int index = 0; index < this.cachedLockedMarketRequestPanelView.Count; ++index)
          this.cachedLockedMarketRequestPanelView[index].gameObject.SetActive(false);
      }
      this.currentLockedMarketRequestPanelId = 0;
    }

    /// <summary>
    /// Any type without its own list logs an error and falls back to the frame list.
    /// </summary>
    private List<BikePartItem> GetBikePartsPlayerCanRequest(BikePartType type)
    {
      switch (type)
      {
        case BikePartType.FRAME:
          return this.framesPlayerCanRequest;
        case BikePartType.HANDLEBAR:
          return this.handleBarsPlayerCanRequest;
        case BikePartType.PEDAL:
          return this.pedalsPlayerCanRequest;
        case BikePartType.SHIFTER:
          return this.shiftersPlayerCanRequest;
        case BikePartType.WHEEL:
          return this.wheelsPlayerCanRequest;
        default:
          Debug.LogError("ClanMarketMakingRequestsController:: GetBikePartsPlayerCanRequest: asked for unknown bike parts category!");
          return this.framesPlayerCanRequest;
      }
    }

    /// <summary>
    /// Each list is sorted ascending by level, which is the order its views are drawn in.
    /// </summary>
    private void SetupListsOfBikepartsPlayerCanRequest()
    {
      this.framesPlayerCanRequest = this.FilterItemsPlayerCanRequestByType(BikePartType.FRAME);
      this.framesPlayerCanRequest = Enumerable.ToList(Enumerable.OrderBy(this.framesPlayerCanRequest, o => o.Level));
      this.handleBarsPlayerCanRequest = this.FilterItemsPlayerCanRequestByType(BikePartType.HANDLEBAR);
      this.handleBarsPlayerCanRequest = Enumerable.ToList(Enumerable.OrderBy(this.handleBarsPlayerCanRequest, o => o.Level));
      this.pedalsPlayerCanRequest = this.FilterItemsPlayerCanRequestByType(BikePartType.PEDAL);
      this.pedalsPlayerCanRequest = Enumerable.ToList(Enumerable.OrderBy(this.pedalsPlayerCanRequest, o => o.Level));
      this.wheelsPlayerCanRequest = this.FilterItemsPlayerCanRequestByType(BikePartType.WHEEL);
      this.wheelsPlayerCanRequest = Enumerable.ToList(Enumerable.OrderBy(this.wheelsPlayerCanRequest, o => o.Level));
      this.shiftersPlayerCanRequest = this.FilterItemsPlayerCanRequestByType(BikePartType.SHIFTER);
      this.shiftersPlayerCanRequest = Enumerable.ToList(Enumerable.OrderBy(this.shiftersPlayerCanRequest, o => o.Level));
    }

    public void SelectTab(int index)
    {
      this.currentlySelectedListsIndex = index;
      BikePartType type = BikePartType.FRAME;
      // 0 frame, 1 handlebar, 2 pedal, 3 shifter, 4 wheel; any other index shows frames, but the
      // raw index is stored and passed to SwapTabImages, so with five tabs an index of 7 leaves
      // every tab inactive.
      switch (this.currentlySelectedListsIndex)
      {
        case 0:
        default:
          type = BikePartType.FRAME;
          break;
        case 1:
          type = BikePartType.HANDLEBAR;
          break;
        case 2:
          type = BikePartType.PEDAL;
          break;
        case 3:
          type = BikePartType.SHIFTER;
          break;
        case 4:
          type = BikePartType.WHEEL;
          break;
      }
      this.Clear();
      List<BikePartItem> listOfParts = this.GetBikePartsPlayerCanRequest(type);
      this.currentlySelectedPartTypeList = listOfParts;
      this.SetViewElements(listOfParts);
      this.SwapTabImages(this.currentlySelectedListsIndex);
    }

    /// <summary>
    /// Only the tab at the given index is marked active; all others are set inactive.
    /// </summary>
    private void SwapTabImages(int index)
    {
      for (int tabIndex = 0; tabIndex < this.sideTabs.Count; ++tabIndex)
      {
        if (tabIndex == index)
          this.sideTabs[tabIndex].SetAsActive();
        else
          this.sideTabs[tabIndex].SetAsInactive();
      }
    }

    /// <summary>
    /// Keeps database parts of this type whose level is above 1 and at most the highest level the
    /// player owns of that type. Example: owned levels 1 and 3 give maxLevel 3, so database levels
    /// 2 and 3 pass; owning none gives maxLevel 0 and an empty list.
    /// </summary>
    private List<BikePartItem> FilterItemsPlayerCanRequestByType(BikePartType type)
    {
      List<BikePartItem> bikePartList = Singleton<ItemDatabase>.Instance.GetBikePartList(type);
      List<BikePartItem> bikePartsList = Singleton<PlayerInventory>.Instance.GetBikePartsList(type);
      int maxLevel = bikePartsList != null && bikePartsList.Count > 0 ? Enumerable.Max(bikePartsList, part => part.Level) : 0;
      return bikePartList.FindAll(part => part.Level > 1 && part.Level <= maxLevel);
    }

    private void SetViewElements(List<BikePartItem> listOfParts)
    {
      // One request view per part, each paired with its market data looked up by name.
      foreach (BikePartItem bikePartItem in listOfParts)
      {
        BikePartMarketData itemsMarketData = this.GetItemsMarketData(bikePartItem);
        this.GetFreeMarketRequestElementView().Setup(this, bikePartItem, itemsMarketData);
      }
      // An empty list draws no locked panels either.
      if (listOfParts == null || listOfParts.Count <= 0)
        return;
      BikePartType type = listOfParts[0].Type;
      List<BikePartItem> bikePartList = Singleton<ItemDatabase>.Instance.GetBikePartList(type);
      // Locked panels come from the full database list sorted by level, at positions starting
      // where the requestable parts end. Example: 3 requestable parts give locked panels for
      // sorted entries 3 to 8, six in all.
      bikePartList = Enumerable.ToList(Enumerable.OrderBy(bikePartList, o => o.Level));
      for (int index = listOfParts.Count; index < MAX_ITEMS_IN_REQUEST_VIEW; ++index)
        this.GetFreeLockedMarketRequestPanelView().Setup(bikePartList[index].BundleName, bikePartList[index].ImageName);
    }

    /// <summary>
    /// Returns the next pooled view, creating one under the container only when the pool has run
    /// out; either way the index moves forward by one.
    /// </summary>
    private MarketRequestElementView GetFreeMarketRequestElementView()
    {
      if (this.cachedMarketRequestElementViews == null)
        this.cachedMarketRequestElementViews = new List<MarketRequestElementView>();
      if (this.currentMarketRequestElementId >= this.cachedMarketRequestElementViews.Count)
      {
        MarketRequestElementView element = UnityEngine.Object.Instantiate<MarketRequestElementView>(this.makeRequestViewPrefab, this.container);
        this.cachedMarketRequestElementViews.Add(element);
        ++this.currentMarketRequestElementId;
        return element;
      }
      int marketRequestElementId = this.currentMarketRequestElementId;
      ++this.currentMarketRequestElementId;
      return this.cachedMarketRequestElementViews[marketRequestElementId];
    }

    private LockedMarketRequestPanelView GetFreeLockedMarketRequestPanelView()
    {
      if (this.cachedLockedMarketRequestPanelView == null)
        this.cachedLockedMarketRequestPanelView = new List<LockedMarketRequestPanelView>();
      if (this.currentLockedMarketRequestPanelId >= this.cachedLockedMarketRequestPanelView.Count)
      {
        LockedMarketRequestPanelView marketRequestPanelView = UnityEngine.Object.Instantiate<LockedMarketRequestPanelView>(this.lockedRequestVievPrefab, this.container);
        this.cachedLockedMarketRequestPanelView.Add(marketRequestPanelView);
        ++this.currentLockedMarketRequestPanelId;
        return marketRequestPanelView;
      }
      int requestPanelViewId = this.currentLockedMarketRequestPanelId;
      ++this.currentLockedMarketRequestPanelId;
      return this.cachedLockedMarketRequestPanelView[requestPanelViewId];
    }

    /// <summary>
    /// Matches the item's ItemName against the market data label; List.Find yields null when
    /// nothing matches.
    /// </summary>
    private BikePartMarketData GetItemsMarketData(BikePartItem item)
    {
      return this.listWithBikePartsSpecyfications.Find(p => p.bikePart_belviniaLabel == item.ItemName);
    }

    /// <summary>
    /// The request is stamped with server time and marked not ended; nothing is charged here, only
    /// when the popup's confirm callback runs.
    /// </summary>
    public void MakeRequest(string bikePartName)
    {
      BikePartRequest bikePartData = null;
      BikePartMarketData partFromListOfSpecyfications = this.GetPartFromListOfSpecyfications(bikePartName);
      // A name missing from the market data list logs an error and opens no popup.
      if (partFromListOfSpecyfications != null)
      {
        bikePartData = new BikePartRequest(this.playersID, this.playersName, partFromListOfSpecyfications, ServerTime.Now.Ticks, false);
        this.requestConfirmationPopup.SetupDataAndOpen(bikePartData, data => this.OnRequestConfirmed(data));
      }
      else
        Debug.LogError("ClanMarketController::MakeRequset Selected item was not found in the spreadsheet!");
    }

    /// <summary>
    /// Linear scan returning the first entry with this label, or null.
    /// </summary>
    private BikePartMarketData GetPartFromListOfSpecyfications(string bikePartName)
    {
      for (int index = 0; index < this.listWithBikePartsSpecyfications.Count; ++index)
      {
        if (bikePartName.Equals(this.listWithBikePartsSpecyfications[index].bikePart_belviniaLabel))
          return this.listWithBikePartsSpecyfications[index];
      }
      return null;
    }

    /// <summary>
    /// Removes the request's soft-currency cost, passing 0 as the second amount, and waits for the
    /// callback; on success the market controller records the request and the grid is redrawn, on
    /// failure a localized error is shown, and in both cases the popup begins closing.
    /// </summary>
    private void OnRequestConfirmed(BikePartRequest bikePartData)
    {
      Singleton<PlayerInventory>.Instance.RemoveCurrencies(bikePartData.costInSoftCurrency, 0, successfull =>
      {
        if (successfull)
        {
          this.marketController.OnBikepartRequestSuccesfull(bikePartData);
          this.Refresh();
        }
        else
          this.marketController.ErrorPopup.Show(Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_MARKET_SERVER_ERROR_BIKE_PART_REQUEST"));
        this.requestConfirmationPopup.StartClosing();
      });
    }
  }
}
