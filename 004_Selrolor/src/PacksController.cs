/*
 * Builds the shop's pack cards, blocks any pack that can no longer give a cyclist still for sale,
 * and runs the buying and opening of packs. Start makes one card per visible pack and points each
 * card's confirm at openModal. openModal either goes through an in-app purchase via ShopManager or
 * checks and spends in-game currency via PlayerInventory. Both paths roll a ShopPackReward, add
 * its items to the inventory, then show the pack-open modal and send analytics, while
 * isBuyingPackInProgress ignores repeat confirms. The static GiveCyclistPack finds the controller
 * on the shop's "packs" page to grant a pack from outside the shop.
 */
using UnityEngine;
using System;
using Selrolor.Belvinia.Entities;
using System.Collections.Generic;
using FenvaLin.ResourcesManagement;
using FenvaLin.Player;
using FenvaLin.Shop;
using Selrolor.FenvaLin;

public class PacksController : MonoBehaviour {

    public ShopPackCardView cardPrefab;
    public RectTransform cardsContainer; 
    public ShopScreen shopScreen;
    public List<ShopPackCardView> cardsList;

    /// <summary>
    /// Looked up on first access and cached. While ModalManager.Instance is null or the lookup
    /// returns null, the field stays null and the lookup is tried again on the next access. The two
    /// modal properties below work the same way.
    /// </summary>
    private BuyShopPackModalController _BuyShopPackModal;
    public BuyShopPackModalController BuyShopPackModal {
        get {
            if (_BuyShopPackModal == null && ModalManager.Instance != null) {
                _BuyShopPackModal = ModalManager.Instance.GetModal<BuyShopPackModalController>("BuyShopPackModal");
            }
            return _BuyShopPackModal;
        }
    }

    private NotEnoughCashModalController _NotEnoughCashModal;
    /// <summary>
    /// Only the not-enough-cash branch of the single-argument openModal uses this modal.
    /// </summary>
    private NotEnoughCashModalController NotEnoughCashModal {
        get {
            if (_NotEnoughCashModal == null && ModalManager.Instance != null) {
                _NotEnoughCashModal = ModalManager.Instance.GetModal<NotEnoughCashModalController>("NotEnoughCashModal");
            }
            return _NotEnoughCashModal;
        }
    }

    private PackOpenModalController _PackOpenModal;
    public PackOpenModalController PackOpenModal {
        get {
            if (_PackOpenModal == null && ModalManager.Instance != null) {
                _PackOpenModal = ModalManager.Instance.GetModal<PackOpenModalController>("PackOpenModal");
            }
            return _PackOpenModal;
        }
    }

    /// <summary>
    /// Passed into every ShopPackReward built here. Start sets it to 2, and OnSettingsReceived
    /// replaces it once the server reply arrives, so rewards rolled before that reply use 2.
    /// </summary>
    public uint softCurrencyMultiplier { get; private set; }

    /// <summary>
    /// These flags and the role flags below are recomputed by CheckCyclistsAvailabilitySlow and
    /// read only by UpdateCardState.
    /// </summary>
    private bool bronzeRarityExists, silverRarityExists, goldRarityExists;

    private bool sprinterExists, climberExists, roulerExists, baroudeurExists;

    /// <summary>
    /// Set to true when a confirm starts a purchase and set back to false on each success, failure
    /// and exception branch. The confirm delegates do nothing while it is true, so a second tap
    /// during a pending request starts nothing.
    /// </summary>
    private bool isBuyingPackInProgress;
    /// <summary>
    /// Written by the IAP overload of openModal and read when ShopManager reports success, then
    /// handed to PackPurchaseComplete.
    /// </summary>
    private IAPPackage iAPPackageToOpen;
    private ShopPackItem shopPackToOpen;

    /// <summary>
    /// Initial values shown here are the base that Refresh and OnSettingsReceived later update.
    /// </summary>
    void Start() {
        softCurrencyMultiplier = 2;
        cardsList = new List<ShopPackCardView>();
        List<ShopPackItem> shopPacksList = ItemDatabase.Instance.GetShopPacksList();
        // Sorts ascending by OrderOnScreen. Cards are appended to the container in loop order, so
        // the lowest OrderOnScreen shows first.
        shopPacksList.Sort(delegate (ShopPackItem pack1, ShopPackItem pack2) {
            return pack1.OrderOnScreen.CompareTo(pack2.OrderOnScreen);
        });
        // Must run before the loop, because UpdateCardState reads the flags it sets, and those are
        // all false until it runs.
        CheckCyclistsAvailabilitySlow();
        for (int i = 0; i < shopPacksList.Count; i++) {
            if (shopPacksList[i].VisibleInShop) {
                // Packs not marked VisibleInShop and the hidden starter pack get no card at all,
                // so Refresh can never bring them back.
                if (IsStarterPackAndDontDisplayStarterPack(shopPacksList[i].IAPLabel))
                    continue;

                ShopPackCardView shopPackCardView = Instantiate(cardPrefab, cardsContainer.position, Quaternion.identity);
                // Passing false keeps the prefab's local layout values instead of preserving the
                // world position used at Instantiate.
                shopPackCardView.transform.SetParent(cardsContainer, false);
                shopPackCardView.buildCard(shopPacksList[i]);
                UpdateCardState(shopPackCardView);
                // Each card passes its own model, so the confirm opens the modal for the pack that
                // was tapped.
                shopPackCardView.confirmCallback = delegate (ShopPackItem model) {
                    openModal(model);
                };
                cardsList.Add(shopPackCardView);
            }
        }
        // The reply comes back later through OnSettingsReceived.
        BelviniaManager.Instance.GetPacksSettings(OnSettingsReceived, null);
    }

    /// <summary>
    /// Returns true only for the label "IAP_Starter-Pack", and then only when the pack is already
    /// collected or its time window has ended; every other label returns false. A .NET tick is 100
    /// ns, so one minute is 600,000,000 ticks. For example, 60 minutes adds 36,000,000,000 ticks to
    /// the tutorial finish time, and the pack stays visible until ServerTime.Now passes that point.
    /// </summary>
    private bool IsStarterPackAndDontDisplayStarterPack(string iAPLabel) {
        int starterPackAvailivilityInMinutes = GameDataManager.Instance.StarterPackAvailivilityInMinutes;
        long tutorialFinishTime = PlayerProfile.Instance.GetTutorialFinishTicks();
        bool starterPackAvailileTime = (starterPackAvailivilityInMinutes * 600000000L + tutorialFinishTime) > ServerTime.Now.Ticks;
        return !string.IsNullOrEmpty(iAPLabel) && iAPLabel.Equals("IAP_Starter-Pack") && (PlayerProfile.Instance.GetStartedPackFinishedAndCollected() || !starterPackAvailileTime);
    }

    /// <summary>
    /// Clears the shop loading state, recomputes availability against the current inventory and
    /// re-blocks or unblocks every existing card. The currency path calls it after a pack is
    /// granted, because the new cyclist may have used up the last one for sale.
    /// </summary>
    public void Refresh() {
        shopScreen.SetLoading(false);
        CheckCyclistsAvailabilitySlow();
        for (int i = 0; i < cardsList.Count; i++) {
            UpdateCardState(cardsList[i]);
        }
        ((FENVALINScreenManager)shopScreen.screenManager).refreshUI();
    }

    /// <summary>
    /// Uses the first card whose NameLocId matches. Returns Vector3.zero with a width of 0 when
    /// none matches.
    /// </summary>
    public Vector3 GetPositionOfCardAndCenterIfNecessary(string packLocalizationID, out float widthOfRectangle) {
        widthOfRectangle = 0f;
        for (int i = 0; i < cardsList.Count; i++) {
            if (cardsList[i].ShopPackItem.NameLocId.Equals(packLocalizationID)) {
                Vector3[] corners = new Vector3[4];
                cardsList[i].RectTransform.GetWorldCorners(corners);
                // corners[0] is the bottom-left world corner. When it lies left of x = 0, the
                // container is shifted right by that distance; for example, x = -120 adds 120 to
                // anchoredPosition.x before the card position is read.
                if (corners[0].x < 0)
                    cardsContainer.anchoredPosition += new Vector2(-corners[0].x, 0);

                return cardsList[i].GetCardPosition(out widthOfRectangle);
            }
        }
        return Vector3.zero;
    }

    /// <summary>
    /// A pack stays open when at least one role it can give (probability &gt; 0) still has a
    /// cyclist for sale, and at least one rarity it can give also does. The two checks are
    /// separate. A pack with only gold probability is blocked once no gold cyclist is left, even if
    /// sprinters remain.
    /// </summary>
    void UpdateCardState(ShopPackCardView card) {
        bool availible = (card.ShopPackItem.SprinterCardProbability > 0 && sprinterExists || card.ShopPackItem.ClimberCardProbability > 0 && climberExists || card.ShopPackItem.RoulerCardProbability > 0 && roulerExists || card.ShopPackItem.BarouderCardProbability > 0 && baroudeurExists)
            && (card.ShopPackItem.BronzeCardProbability > 0 && bronzeRarityExists || card.ShopPackItem.SilverCardProbability > 0 && silverRarityExists || card.ShopPackItem.GoldCardProbability > 0 && goldRarityExists);

        if (!availible) {
            card.BlockCard();
        } else {
            card.UnblockCard();
        }
    }

    /// <summary>
    /// For-sale cyclists are those marked AvailableInShop minus the ids the player has bought. The
    /// flags are reset before the loop so that a repeat call reflects new purchases. With an empty
    /// list, every flag stays false and UpdateCardState blocks every card.
    /// </summary>
    void CheckCyclistsAvailabilitySlow() {
        List<CyclistStaticData> cyclistsForSales = GameDataManager.Instance.CyclistsStaticDataList.FindAll(cyclist => cyclist.AvailableInShop);
        List<int> cyclistsBought = PlayerInventory.Instance.BoughtCyclistsIds;

        cyclistsForSales.RemoveAll(cyclist => cyclistsBought.Contains(cyclist.CyclistId));

        bronzeRarityExists = silverRarityExists = goldRarityExists = false;
        sprinterExists = climberExists = roulerExists = baroudeurExists = false;

        for (int i = 0; i < cyclistsForSales.Count; i++) {
            bronzeRarityExists |= cyclistsForSales[i].LeagueLevel == LeagueCategory.BRONZE;
            silverRarityExists |= cyclistsForSales[i].LeagueLevel == LeagueCategory.SILVER;
            goldRarityExists |= cyclistsForSales[i].LeagueLevel == LeagueCategory.GOLD;

            sprinterExists |= cyclistsForSales[i].Type == CyclistType.SPRINTER;
            climberExists |= cyclistsForSales[i].Type == CyclistType.CLIMBER;
            roulerExists |= cyclistsForSales[i].Type == CyclistType.ROULEUR;
            baroudeurExists |= cyclistsForSales[i].Type == CyclistType.BAROUDEUR;
        }
    }

    /// <summary>
    /// Linear search of the Packs IAP list for an exact label match, returning the first hit. When
    /// nothing matches, it logs an error and returns null.
    /// </summary>
    IAPPackage GetIAPPackegeFromLabel(string iAPLabel) {
        List<IAPPackage> packsList = ItemDatabase.Instance.GetIAPShopList(IAPShopViewEnum.Packs);
        for (int i = 0; i < packsList.Count; i++) {
            if (iAPLabel.Equals(packsList[i].Label)) {
                return packsList[i];
            }
        }
        Debug.LogError("ShopPackCardView::GetIAPPackage: pack that you are looking for is not in list of pack!");
        return null;
    }

    /// <summary>
    /// Packs with a real IAP label take the purchase overload. All other packs are paid in game
    /// currency, and only Prices[0] is checked for affordability before the buy modal opens.
    /// </summary>
    void openModal(ShopPackItem shopPackItem) {
        if (PackHasIAPLabel(shopPackItem.IAPLabel)) {
            IAPPackage package = GetIAPPackegeFromLabel(shopPackItem.IAPLabel);
            openModal(shopPackItem, package);
        } else {
            if (PlayerInventory.Instance.HasEnoughResourcesForPrice(shopPackItem.Prices[0])) {
                BuyShopPackModal.setData(shopPackItem, false);
                BuyShopPackModal.Open();
                isBuyingPackInProgress = false;
                // The delegate is replaced on every open, so confirming buys the pack for which
                // the modal was last opened.
                BuyShopPackModal.confirmCallback = delegate () {
                    if (!isBuyingPackInProgress) {
                        ShopPackReward reward = GetRandomRewardForSelectedCard(shopPackItem);
                        Helpers.ShowWaitingPopup(true);
                        isBuyingPackInProgress = true;
                        // Items are added before any currency is removed, and the currency removal
                        // starts only after AddItems reports success.
                        PlayerInventory.Instance.AddItems(reward.GenerateItemCollection(), delegate (bool itemsAdded) {
                            if (itemsAdded) {
                                ((MainScreen)(ScreenManager.Instance as FENVALINScreenManager).MainScreen).GetDailyRewardsContainer().Setup();
                                PlayerInventory.Instance.RemoveCurrencies(shopPackItem.GetSoftCurrencyPrice(), shopPackItem.GetHardCurrencyPrice(),
                                delegate (bool currencyRemoved) {
                                    // When the first removal reports false, one more removal is
                                    // requested, and its callback only refreshes the top bar. The
                                    // steps below run in either case.
                                    if (!currencyRemoved) {
                                        PlayerInventory.Instance.RemoveCurrencies(shopPackItem.GetSoftCurrencyPrice(), shopPackItem.GetHardCurrencyPrice(), delegate (bool b) {
                                            ((FENVALINScreenManager)ScreenManager.Instance).topUI.refresh();
                                        });
                                    }
                                    Helpers.ShowWaitingPopup(false);
                                    isBuyingPackInProgress = false;
                                    // Order matters: the buy modal closes before the open modal
                                    // shows the rolled reward. Refresh then re-evaluates card
                                    // blocking.
                                    BuyShopPackModal.Close();
                                    PackOpenModal.setData(shopPackItem.NameLocId, shopPackItem.RarityId, reward);
                                    PackOpenModal.Open();
                                    Refresh();
                                    SendPackRewardAnalytics(shopPackItem, reward);
                                });
                            } else {
                                // When items are not added, the buy modal stays open and the flag
                                // is cleared, so confirming again retries with a newly rolled
                                // reward.
                                isBuyingPackInProgress = false;
                                Helpers.ShowWaitingPopup(false);
                            }
                        }, delegate (Exception ex) {
                            BuyShopPackModal.Close();
                            Helpers.ShowWaitingPopup(false);
                            isBuyingPackInProgress = false;
                        });
                    }
                };
            } else {
                // Confirming this modal moves the shop page view to page index 1.
                NotEnoughCashModal.SetModalType(NotEnoughCashModalController.CashModalType.CASH);
                NotEnoughCashModal.Open();
                NotEnoughCashModal.confirmCallback = delegate () {
                    shopScreen.pageView.GoTo(1);
                };
            }
        }
    }

    /// <summary>
    /// An empty label or "-" means the pack has no IAP.
    /// </summary>
    private bool PackHasIAPLabel(string iAPLabel) {
        return !string.IsNullOrEmpty(iAPLabel) && !iAPLabel.Equals("-");
    }

    /// <summary>
    /// ShopManager's success callback leads to PackPurchaseComplete. Its failure callback clears
    /// the flag and loading state and closes the buy modal, so the player can reopen it and try
    /// again.
    /// </summary>
    void openModal(ShopPackItem shopPackItem, IAPPackage package) {
        iAPPackageToOpen = package;
        shopPackToOpen = shopPackItem;
        BuyShopPackModal.setData(shopPackItem, false);
        BuyShopPackModal.Open();
        isBuyingPackInProgress = false;
        BuyShopPackModal.confirmCallback = delegate () {
            if (!isBuyingPackInProgress) {
                shopScreen.SetLoading(true);
                isBuyingPackInProgress = true;
                ShopManager.Instance.BuyIAPPackage(iAPPackageToOpen, delegate () {
                    PackPurchaseComplete(shopPackToOpen, iAPPackageToOpen);
                }, delegate (Exception ex) {
                    isBuyingPackInProgress = false;
                    shopScreen.SetLoading(false);
                    BuyShopPackModal.Close();
                });
            }
        };
    }

    /// <summary>
    /// Also callable from outside this class with a pack and package. After the purchase sound and
    /// event, it rolls the reward and grants it the same way as the currency path.
    /// </summary>
    public void PackPurchaseComplete(ShopPackItem shopPackToOpen, IAPPackage iAPPackageToOpen) {
        SoundManager.Instance.PlaySound("BUY");

        // For example, "IAP_Starter-Pack" becomes "Starter-Pack", sent as
        // "Shop:CashDirect:Starter-Pack" when the shop was entered directly and as
        // "Shop:CashByPopup:Starter-Pack" otherwise.
        string iAPLabel = iAPPackageToOpen.Label.Replace("IAP_", string.Empty);
        if (shopScreen.directEnter) {
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Shop:CashDirect:" + iAPLabel);
        } else {
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Shop:CashByPopup:" + iAPLabel);
        }

        ShopPackReward reward = GetRandomRewardForSelectedCard(shopPackToOpen);
        Helpers.ShowWaitingPopup(true);
        isBuyingPackInProgress = true;
        PlayerInventory.Instance.AddItems(reward.GenerateItemCollection(), delegate (bool itemsAdded) {
            if (itemsAdded) {
                ((MainScreen)(ScreenManager.Instance as FENVALINScreenManager).MainScreen).GetDailyRewardsContainer().Setup();
                // Runs after any IAP pack is granted, not just the starter pack. RefreshShop then
                // rebuilds the shop state, so IsStarterPackAndDontDisplayStarterPack can apply the
                // new value.
                PlayerProfile.Instance.SetStarterPackAsFinishedAndCollected();
                AdsManager.Instance.RefreshPlayerConfiguration();
                shopScreen.RefreshShop();
                Helpers.ShowWaitingPopup(false);
                isBuyingPackInProgress = false;
                BuyShopPackModal.Close();
                PackOpenModal.setData(shopPackToOpen.NameLocId, shopPackToOpen.RarityId, reward);
                PackOpenModal.Open();
                SendPackRewardAnalytics(shopPackToOpen, reward);
            } else {
                isBuyingPackInProgress = false;
                Helpers.ShowWaitingPopup(false);
            }
        }, delegate (Exception ex) {
            BuyShopPackModal.Close();
            isBuyingPackInProgress = false;
            Helpers.ShowWaitingPopup(false);
        });
    }

    /// <summary>
    /// Deactivates only the first card flagged as the starter pack, then stops.
    /// </summary>
    void HideStartingPack() {
        for (int i = 0; i < cardsList.Count; i++) {
            if (cardsList[i].IsStarterPack) {
                cardsList[i].gameObject.SetActive(false);
                break;
            }
        }
    }

    /// <summary>
    /// Each call rolls a new random reward. Callers keep the returned object, so the reward
    /// granted, shown and reported is the same one.
    /// </summary>
    ShopPackReward GetRandomRewardForSelectedCard(ShopPackItem shopPackItem) {
        return new ShopPackReward(shopPackItem.GenerateCyclistRewardedSlow(true), shopPackItem.GenerateBikePartsReward(), shopPackItem.GenerateSoftCurrencyReward(), softCurrencyMultiplier);
    }

    /// <summary>
    /// Only the first setting is used. A null or empty list keeps the current multiplier. If
    /// Convert.ToUInt32 throws on a value it cannot convert, no assignment happens.
    /// </summary>
    void OnSettingsReceived(IList<Setting> settings) {
        if (settings != null && settings.Count > 0)
            softCurrencyMultiplier = Convert.ToUInt32(settings[0].Content.Data);
    }

    /// <summary>
    /// Builds its reward with the shop controller's multiplier and grants it without charging
    /// anything. With callCallbackOnlyAfterFinishingOpening, callback(true) waits for the pack-open
    /// modal's confirm; otherwise it fires right after the modal opens. On failure or an exception,
    /// it receives false. If the pack name is not found, the method only logs an error and callback
    /// is never called.
    /// </summary>
    public static void GiveCyclistPack(string packNameId, bool sendDefaultAnalytics, string multiplayerModeName, Action<bool> callback, bool callCallbackOnlyAfterFinishingOpening = false) {
        // Throws if there is no "packs" page or its container has no PacksController, since Find
        // and GetComponent results are used without checks.
        PacksController packsController = (((FENVALINScreenManager)ScreenManager.Instance).ShopScreen as ShopScreen).pageView.contentList.Find(c => c.label.Equals("packs")).container.GetComponent<PacksController>();
        ShopPackItem shopPackItem = ItemDatabase.Instance.GetShopPacksList().Find(item => item.NameLocId.Equals(packNameId));
        
        if (shopPackItem != null) {
            var reward = new ShopPackReward(shopPackItem.GenerateCyclistRewardedSlow(true), shopPackItem.GenerateBikePartsReward(), shopPackItem.GenerateSoftCurrencyReward(), packsController.softCurrencyMultiplier);

            Helpers.ShowWaitingPopup(true);
            PlayerInventory.Instance.AddItems(reward.GenerateItemCollection(), itemsAdded => {
                if (itemsAdded) {
                    packsController.PackOpenModal.setData(shopPackItem.NameLocId, shopPackItem.RarityId, reward);
                    packsController.PackOpenModal.Open();
                    if (callCallbackOnlyAfterFinishingOpening) {
                        packsController.PackOpenModal.confirmCallback = delegate () {
                            if (callback != null)
                                callback(true);
                        };
                    } else {
                        // Replacing the confirm with an empty delegate stops a callback left from
                        // an earlier call from firing.
                        packsController.PackOpenModal.confirmCallback = delegate () { };
                    }
                    Helpers.ShowWaitingPopup(false);

                    if(ScreenManager.Instance != null) {
                        ((FENVALINScreenManager)ScreenManager.Instance).refreshUI();
                    }
                    if (!callCallbackOnlyAfterFinishingOpening && callback != null)
                        callback(true);

                    // With a null mode name, only the default analytics below may be sent.
                    if (multiplayerModeName != null) {
                        string cyclistCategory = shopPackItem.NameLocId;

                        GameAnalyticsSDK.GameAnalytics.NewDesignEvent(multiplayerModeName + ":Rewards:" + cyclistCategory, 1);
                        if (reward.softCurrency > 0) {
                            // When no cyclist was rolled, the soft currency is reported scaled by
                            // 1 + multiplier; with a cyclist, it is reported as is. For example,
                            // 50 with a multiplier of 2 gives 150 without a cyclist and 50 with
                            // one.
                            uint softCurrenyAmount = reward.softCurrency * (reward.cyclistData == null ? (1 + reward.softCurrencyMultiplier) : 1);
                            GameAnalyticsSDK.GameAnalytics.NewDesignEvent(multiplayerModeName + ":Rewards:" + CurrencyType.C_SOFT.ToString().Replace("_", string.Empty), softCurrenyAmount);
                        }
                    }
                    
                    if (sendDefaultAnalytics)
                        SendPackRewardAnalytics(shopPackItem, reward);
                    }
                else {
                    Helpers.ShowWaitingPopup(false);
                    if (callback != null)
                        callback(false);
                }
            }, delegate (Exception ex) {
                Helpers.ShowWaitingPopup(false);
                if (callback != null)
                    callback(false);
            });
        } else {
            Debug.LogError("PacksController::GiveCyclistPack - shopPackItem is null for pack with name: " + (packNameId != null ? packNameId : "NULL"));
        }
    }

    /// <summary>
    /// The pack name is NameLocId with "ID_" removed. Any league other than bronze or silver is
    /// reported as "Gold", and any role other than the first three as "Baroudeur".
    /// </summary>
    public static void SendPackRewardAnalytics(ShopPackItem shopPackItem, ShopPackReward reward) {
        string packName = shopPackItem.NameLocId.Replace("ID_", string.Empty);
        if (reward.cyclistData != null) {
            string rarityName = reward.cyclistData.LeagueLevel == LeagueCategory.BRONZE ? "Bronze" : reward.cyclistData.LeagueLevel == LeagueCategory.SILVER ? "Silver" : "Gold";
            string cyclistCategory = reward.cyclistData.Type == CyclistType.SPRINTER ? "Sprinter" : reward.cyclistData.Type == CyclistType.CLIMBER ? "Climber" : reward.cyclistData.Type == CyclistType.ROULEUR ? "Rouler" : "Baroudeur";
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Packs:" + packName + ":" + rarityName + cyclistCategory);
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Packs:ReceivedCyclists:" + rarityName + cyclistCategory);
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Packs:ReceivedCyclists:" + rarityName + "Total");
        }
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Shop:Packs:" + packName);
        // A sink event is sent for each price currency whose amount is above zero, so free packs
        // send none.
        if (shopPackItem.GetSoftCurrencyPrice() > 0)
            GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, CurrencyType.C_SOFT.ToString().Replace("_", string.Empty), shopPackItem.GetSoftCurrencyPrice(), "Shop", "Pack");

        if (shopPackItem.GetHardCurrencyPrice() > 0)
            GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, CurrencyType.C_HARD.ToString().Replace("_", string.Empty), shopPackItem.GetHardCurrencyPrice(), "Shop", "Pack");

        if (reward.softCurrency > 0) {
            // The same scaling rule as in GiveCyclistPack applies, here reported as a source
            // event.
            uint softCurrenyAmount = reward.softCurrency * (reward.cyclistData == null ? (1 + reward.softCurrencyMultiplier) : 1);
            GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, CurrencyType.C_SOFT.ToString().Replace("_", string.Empty), softCurrenyAmount, "Shop", "Pack");
        }
        // For each part type in the reward, the event carries the player's current inventory count
        // at the current part level, not the amount just rewarded.
        int currentBikePartLevel = BikePartsRewardGenerator.GetBikePartLevel();
        foreach (KeyValuePair<BikePartType, uint> bikePart in reward.bikeParts) {
            int amount = PlayerInventory.Instance.GetAmountOfBikeParts(bikePart.Key, currentBikePartLevel);
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BikeParts:Quantity:" + bikePart.Key.ToString() + currentBikePartLevel, amount);
        }
    }
}
