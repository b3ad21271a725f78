/*
 * Keeps a client-side copy of the player's inventory, fetched from the server as a
 * label-to-quantity collection, and derives typed views from it: currencies, owned cyclists,
 * mechanics, bike slots, bike parts by type, and the training and team slot items with the most
 * slots. LoadPlayerInventory starts a coroutine whose result goes to NewInventoryReceived, which
 * replaces the collection and rebuilds every derived list; most other members read that state, so
 * they expect a load to have finished. Adding or removing items sends a server request with an
 * idempotency id and, on success, reloads the whole inventory before calling back. Training and
 * team slot purchases go through ShopManager with the first affordable price, then reload the same
 * way.
 */
using GameAnalyticsSDK;
using Selrolor;
using Selrolor.Belvinia;
using Selrolor.Belvinia.Entities;
using Selrolor.Belvinia.Services;
using Selrolor.Resources;
using Selrolor.Social.Clans;
using Selrolor.FenvaLin;
using Selrolor.FenvaLin.Screens;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FenvaLin.Bike;
using FenvaLin.Message;
using FenvaLin.ResourcesManagement;
using FenvaLin.Shop;
using FenvaLin.Team;
using UnityEngine;


namespace FenvaLin.Player
{
    /// <summary>
    /// Singleton class containing the current player's inventory
    /// Remember to call LoadPlayerInventory() when the game starts
    /// </summary>
    public class PlayerInventory : Singleton<PlayerInventory>
    {
        /// <summary>
        /// Raw label-to-quantity collection from the last successful load; it is replaced as a
        /// whole on each load, and every quantity getter below reads from it.
        /// </summary>
        private ItemsCollection playerInventory;

        /// <summary>
        /// Training slot item with the largest "slots" property seen so far; NewInventoryReceived
        /// does not reset it, it only replaces it with an item that has more slots.
        /// </summary>
        private InventoryItem currentTrainingSlots;
        /// <summary>
        /// Team slot item with the largest "slots" property, kept the same way as the training slot
        /// item above.
        /// </summary>
        private InventoryItem currentTeamSlot;
        /// <summary>
        /// Set only when the loaded inventory holds a "C_SOFT" label; its label is the key that
        /// SoftCurrencyAmount and RemoveCurrencies use.
        /// </summary>
        private InventoryItem softCurrency;
        /// <summary>
        /// Set only when the loaded inventory holds a "C_HARD" label; its label is the key for
        /// HardCurrencyAmount and the currency add and remove calls.
        /// </summary>
        private InventoryItem hardCurrency;

        /// <summary>
        /// Cleared and refilled on every load from inventory labels containing "I_Cyclist_".
        /// </summary>
        private List<CyclistItem> ownedCyclists = new List<CyclistItem>();

        /// <summary>
        /// Bike part lists are grouped by part type during a load; GetBikePartsList hands out these
        /// same list instances, so a caller that changes one changes the inventory view until the
        /// next reload clears it.
        /// </summary>
        public List<BikePartItem> PlayerBikePartsFrames = new List<BikePartItem>();
        public List<BikePartItem> PlayerBikePartsHandlebars = new List<BikePartItem>();
        public List<BikePartItem> PlayerBikePartsPedals = new List<BikePartItem>();
        public List<BikePartItem> PlayerBikePartsShifters = new List<BikePartItem>();
        public List<BikePartItem> PlayerBikePartsWheels = new List<BikePartItem>();

        /// <summary>
        /// Built from inventory labels containing "Mechanic_"; the highest Number among them gives
        /// the last unlocked mechanic slot.
        /// </summary>
        private List<MechanicStaticData> ownedMechanics = new List<MechanicStaticData>();
        /// <summary>
        /// Built from inventory labels containing "BikeSlot_"; read by
        /// GetLastUnlockedBikeUpgradeSlotIndex and GetNextBikeSlotToUnlock.
        /// </summary>
        public List<BikeSlotStaticData> ownedBikeSlots = new List<BikeSlotStaticData>();

        /// <summary>
        /// Gets the ids of bought cyclists.
        /// </summary>
        /// <value>
        /// The bought cyclists ids.
        /// </value>
        public List<int> BoughtCyclistsIds { get { return ownedCyclists.Select(x => x.CyclistId).ToList(); } }

        /// <summary>
        /// Gets or sets the soft currency amount.
        /// </summary>
        /// <value>
        /// The soft currency amount.
        /// </value>
        public int SoftCurrencyAmount
        {
            // Needs a finished load that contained "C_SOFT", because the key comes from the
            // softCurrency item.
            get { return Convert.ToInt32(playerInventory[softCurrency.label]); }
            // Negative values are clamped before conversion, e.g. -5 is stored as 0; the setter
            // only changes the local collection and sends nothing to the server.
            set { playerInventory[softCurrency.label] = Convert.ToUInt32(value < 0 ? 0 : value); }
        }

        /// <summary>
        /// Gets or sets the hard currency amount.
        /// </summary>
        /// <value>
        /// The hard currency amount.
        /// </value>
        public int HardCurrencyAmount
        {
            // Reads the quantity stored under the hard currency item's label, so it has the same
            // load precondition as the soft currency getter.
            get { return Convert.ToInt32(playerInventory[hardCurrency.label]); }
            // Same clamp as the soft currency setter: negative input is stored as 0, and only the
            // local copy changes.
            set { playerInventory[hardCurrency.label] = Convert.ToUInt32(value < 0 ? 0 : value); }
        }


        public int ChancesTimeRanking
        {
            get
            {
                // A missing key counts as zero chances rather than throwing; the sprint and
                // mountain getters below follow the same pattern.
                return playerInventory.ContainsKey("CHANCE_LV_T") ? Convert.ToInt32(playerInventory["CHANCE_LV_T"]) : 0;
            }
        }

        public int ChancesSprintRanking
        {
            get
            {
                return playerInventory.ContainsKey("CHANCE_LV_S") ? Convert.ToInt32(playerInventory["CHANCE_LV_S"]) : 0;
            }
        }

        public int ChancesMountainRanking
        {
            get
            {
                return playerInventory.ContainsKey("CHANCE_LV_M") ? Convert.ToInt32(playerInventory["CHANCE_LV_M"]) : 0;
            }
        }

        public int MoraleItemDirectorAttention
        {
            // The four morale item getters read the same keys that GetMoraleItemKey returns, and
            // each yields 0 when the key is absent.
            get { return playerInventory.ContainsKey("Morale_DirectorAttention") ? Convert.ToInt32(playerInventory["Morale_DirectorAttention"]) : 0; }
        }

        public int MoraleItemSpa
        {
            get { return playerInventory.ContainsKey("Morale_Spa") ? Convert.ToInt32(playerInventory["Morale_Spa"]) : 0; }
        }

        public int MoraleItemSponsor
        {
            get { return playerInventory.ContainsKey("Morale_Sponsor") ? Convert.ToInt32(playerInventory["Morale_Sponsor"]) : 0; }
        }

        public int MoraleItemPressConference
        {
            get { return playerInventory.ContainsKey("Morale_PressConference") ? Convert.ToInt32(playerInventory["Morale_PressConference"]) : 0; }
        }

        /// <summary>
        /// Total morale points the player holds in cards, as the sum of each card count times that
        /// card's influence.
        /// </summary>
        public int AllMoraleItemsPointsCount
        {
            get
            {
                int allMoraleItemsPointsCount = 0;
                // Each term is count times influence; with, say, 2 director attention cards each
                // worth 5, this adds 10 to the total.
                allMoraleItemsPointsCount += MoraleItemDirectorAttention * CyclistMoraleData.MoraleInfluenceOfCard(MoraleInfluenceType.ATTENTION_FROM_DIRECTOR);
                allMoraleItemsPointsCount += MoraleItemSpa * CyclistMoraleData.MoraleInfluenceOfCard(MoraleInfluenceType.SPA);
                allMoraleItemsPointsCount += MoraleItemSponsor * CyclistMoraleData.MoraleInfluenceOfCard(MoraleInfluenceType.SPONSOR);
                allMoraleItemsPointsCount += MoraleItemPressConference * CyclistMoraleData.MoraleInfluenceOfCard(MoraleInfluenceType.PRESS_CONFERENCE);
                return allMoraleItemsPointsCount;
            }
        }

        #region Loading Inventory

        /// <summary>
        /// Clears the player invetory and download new one
        /// Should always be called when the game has started
        /// </summary>
        public void LoadPlayerInventory(Action onSuccess, Action<Exception> onFail = null)
        {
            // Needs the player profile to be loaded already, since its Id selects the inventory;
            // the results go to NewInventoryReceived or InventoryReceiveFailed.
            Coroutiner.StartCoroutine(GetPlayerInventoryInternal
                (PlayerProfile.Instance.GetProfile().Id,
                inventory => NewInventoryReceived(inventory, onSuccess),
                (ex) => InventoryReceiveFailed(ex, onFail)));
        }

        /// <summary>
        /// Coroutine that sends the get-inventory request and hands the item collection to the
        /// callback.
        /// </summary>
        private IEnumerator GetPlayerInventoryInternal(string profileId, Action<ItemsCollection> callback, Action<Exception> errorCallback)
        {
            var request = Registry.InventoryRequestFactory.PrepareGetInventoryRequest(profileId);
            yield return request.Send();

            if (request.IsSuccessful)
            {
                // A successful request with no result is reported to errorCallback as an error,
                // when one is given, instead of being treated as an empty inventory.
                if (request.Result != null)
                    callback(request.Result.Items);
                else if (errorCallback != null)
                    errorCallback(new Exception("Get inventory problem"));
            }
            else
            {
                // Transport or server errors go to BelviniaManager together with the caller's
                // error callback.
                BelviniaManager.Instance.HandleErrors(request.Error, errorCallback);
            }
        }

        public ItemsCollection GetInventory()
        {

            // The assertion only reports the problem; null is still returned when no load has
            // finished.
            Helpers.AssertError(playerInventory != null, "PlayerInventory::GetInventory - Inventory not loaded, returning null!");

            return playerInventory;
        }
        #endregion Loading Inventory

        #region Validating & Buying Upgrades

        /// <summary>
        /// Checks if the new training slot is available and is bought by player once again.
        /// </summary>
        public void UpgradeTrainingSlots(Action onSuccess, Action<Exception> onFail)
        {
            // When no bigger training slot exists, nothing is bought and neither callback runs.
            if (IsTrainingSlotUpgradeAvailable())
            {
                List<InventoryItem> trainingSlots = ItemDatabase.Instance.GetTrainingSlotsList();
                // The list entry whose index equals the current slot count is treated as the next
                // upgrade, e.g. with 2 slots owned the item at index 2 is bought.
                InventoryItem upgrade = trainingSlots[GetTrainingSlotsNumber()];

                Price cost = GetFirstAffordablePrice(upgrade);

                // After the purchase the inventory is reloaded, and onSuccess runs only once that
                // reload has finished, so callers see the new slot count.
                ShopManager.Instance.BuyItem(upgrade, cost, () => PlayerInventory.Instance.LoadPlayerInventory(onSuccess, onFail), onFail, 1);
            }
        }

        /// <summary>
        /// True when a next team slot exists and at least one of its prices is covered by the
        /// player's current resources.
        /// </summary>
        public bool IsNextTeamSlotAffordable()
        {
            var teamSlotsList = ItemDatabase.Instance.GetTeamSlotsList();
            // The current slot count is used as the index of the next slot: with 3 slots owned,
            // index 3 is checked, so the list needs more than 3 entries.
            int nextTeamSlotIndex = LastUnlockedTeamSlot();
            if (teamSlotsList.Count > nextTeamSlotIndex)
            {
                Price cost = GetFirstAffordablePrice(teamSlotsList[nextTeamSlotIndex]);
                if (cost != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks if the new team slot is available and is bought by player once again.
        /// </summary>
        public void BuyNextTeamSlot(Action onSuccess, Action<Exception> onFail)
        {
            // Buys the list entry whose index equals the current team slot count, i.e. the next
            // slot.
            BuyTeamSlot(LastUnlockedTeamSlot(), onSuccess, onFail);
        }

        public void BuyTeamSlot(int index, Action onSuccess, Action<Exception> onFail)
        {
            List<InventoryItem> teamSlotsList = ItemDatabase.Instance.GetTeamSlotsList();
            // The index must lie inside the team slot list, which comes from ItemDatabase.
            InventoryItem upgrade = teamSlotsList[index];

            Price cost = GetFirstAffordablePrice(upgrade);

            ShopManager.Instance.BuyItem(upgrade, cost, () => PlayerInventory.Instance.LoadPlayerInventory(onSuccess, onFail), onFail, 1);
            // The analytics event is sent right after the purchase starts, not after it succeeds;
            // the currency name drops underscores (e.g. "C_HARD" becomes "CHARD"), and the amount
            // is the first value of the price, with "UNDEFINED" and 0 when the price is empty.
            GameAnalytics.NewResourceEvent(GAResourceFlowType.Sink, cost.Keys.Count > 0 ? cost.Keys.First().Replace("_", string.Empty) : "UNDEFINED", (int)(cost.Values.Count > 0 ? cost.Values.First() : 0), "TeamSlot", "TeamSlotUnlock");

            //if last IAP was made 30 mins ingame ago 
            if(IAPManager.Instance.LastIAPMade30MinsAgoIngame())
            {
                GameAnalytics.NewResourceEvent(GAResourceFlowType.Sink, cost.Keys.Count > 0 ? cost.Keys.First().Replace("_", string.Empty) : "UNDEFINED", (int)(cost.Values.Count > 0 ? cost.Values.First() : 0), "AfterIAP", "TeamSlot");
            }

        }
        /// <summary>
        /// Bike slot Number is turned into a zero-based index: a highest Number of 3 gives index 2,
        /// and no owned slots gives -1.
        /// </summary>
        public int GetLastUnlockedBikeUpgradeSlotIndex()
        {
            return ownedBikeSlots.Count > 0 ? ownedBikeSlots.Max(bs => bs.Number) - 1 : -1;
        }

        /// <summary>
        /// Same mapping as for bike slots: highest mechanic Number minus one, or -1 when the player
        /// owns no mechanic.
        /// </summary>
        public int GetLastUnlockedMechanicSlotIndex()
        {
            return ownedMechanics.Count > 0 ? ownedMechanics.Max(m => m.Number) - 1 : -1;
        }

        public bool HasEnoughtBikePartsForUpgrade(BikeUpgradeItem upgrade)
        {
            // Compares the quantity held of the part with this upgrade's type and level against
            // the part count the upgrade needs to start.
            return GetAmountOfBikeParts(upgrade.Type, upgrade.Level) >= upgrade.UpgradeStartPriceBikePartCount;
        }

        public int GetAmountOfBikeParts(BikePartType type, int level)
        {
            // Finds the part definition of this level among parts listed in the loaded inventory,
            // then reads how many of it the player holds.
            BikePartItem bikePart = GetBikePartsList(type).Find(i => i.Level == level);

            if (bikePart != null)
            {
                return GetAmountOfItemsPlayerHas(bikePart.belviniaItem);
            }
            else
            {
                // A part that is not in the inventory counts as zero owned.
                return 0;
            }
        }

        /// <summary>
        /// Check if player ever purchased a bike part of that type and level
        /// </summary>
        public bool EverHadBikePartOfTypeAndLevel(BikePartType type, int level)
        {
            // Checks only that the part's label was present in the last loaded inventory; its
            // quantity is not looked at, so a key with quantity 0 still counts.
            BikePartItem bikePart = GetBikePartsList(type).Find(i => i.Level == level);

            return bikePart != null;
        }

        /// <summary>
        /// Returns the live list for the type, not a copy; any type outside the five handled cases
        /// gives null.
        /// </summary>
        public List<BikePartItem> GetBikePartsList(BikePartType type)
        {
            switch (type)
            {
                case BikePartType.PEDAL:
                    return PlayerBikePartsPedals;
                case BikePartType.WHEEL:
                    return PlayerBikePartsWheels;
                case BikePartType.HANDLEBAR:
                    return PlayerBikePartsHandlebars;
                case BikePartType.FRAME:
                    return PlayerBikePartsFrames;
                case BikePartType.SHIFTER:
                    return PlayerBikePartsShifters;
                default:
                    return null;
            }
        }

        #endregion Validating & Buying Upgrades

        /// <summary>
        /// Removes the given quantities on the server, then reloads the inventory before calling
        /// back with the server's result.
        /// </summary>
        public void RemoveItems(ItemsCollection items, Action<bool> callback, Action<Exception> errorCallback = null, string idempotencyId = null)
        {
            // One idempotency id is used for the whole request; a caller can pass its own so that
            // a repeated call carries the same id.
            idempotencyId = idempotencyId ?? Helpers.GenerateIdempotencyId();

            //remove items with zero quantity.
            items = RemoveZeroQuantityElements(items);

            // When nothing is left after zero quantities are pruned, no request is sent and the
            // callback gets true at once.
            if (items != null && items.Count>0)
            {
                Coroutiner.StartCoroutine
                (
                    RemoveItemsFromInventoryInternal(items, PlayerProfile.Instance.GetProfile().Id, idempotencyId,
                    success => LoadPlayerInventory(() => { if (callback!=null) callback(success); }, errorCallback),
                    errorCallback)
                );
            }
            else
            {
                if (callback != null)
                    callback(true);
            }
        }

        /// <summary>
        /// Removes zero-quantity entries from the passed collection itself and returns that same
        /// instance, so the caller's collection is changed as well.
        /// </summary>
        private ItemsCollection RemoveZeroQuantityElements(ItemsCollection items)
        {
            //remove zero quantity items from collection
            List<string> keysToRemove = new List<string>();
            // Keys are collected first and removed afterwards, so the collection is not modified
            // while it is being enumerated.
            foreach (KeyValuePair<string, uint> item in items)
            {
                if (item.Value == 0)
                {
                    keysToRemove.Add(item.Key);
                }
            }

            for (int i = 0; i < keysToRemove.Count; i++)
            {
                items.Remove(keysToRemove[i]);
            }


            return items;
        }

        /// <summary>
        /// Coroutine that builds and sends the remove request; it calls the callback only when the
        /// server returns a value.
        /// </summary>
        private IEnumerator RemoveItemsFromInventoryInternal(ItemsCollection itemsCollection, string profileId, string idempotencyId, Action<bool> callback, Action<Exception> errorCallback)
        {
            IRequest<bool?> request = null;

            try
            {
                request = Registry.InventoryRequestFactory.PrepareRemoveFromInventoryRequest(profileId, itemsCollection, idempotencyId);
            }
            catch (Exception ex)
            {
                // If building the request throws, the caller's errorCallback gets the exception
                // and HandleErrors is given null, so that callback is not called twice; the
                // coroutine then ends without sending anything.
                if (errorCallback != null)
                    errorCallback(ex);
                BelviniaManager.Instance.HandleErrors(ex, null);
            }

            if (request != null)
            {
                yield return request.Send();

                if (request.IsSuccessful)
                {
                    // A successful request without a value is reported as an error rather than as
                    // success or failure.
                    if (request.Result.HasValue)
                        callback(request.Result.Value);
                    else if (errorCallback != null)
                        errorCallback(new Exception("Remove from inventory problem"));
                }
                else
                {
                    BelviniaManager.Instance.HandleErrors(request.Error, errorCallback);
                }
            }
        }

        public void RemoveCurrencies(int softCurrencyAmount, int hardCurrencyAmount, Action<bool> callback)
        {
            // Forwards to the unsigned overload by casting both amounts.
            RemoveCurrencies((uint)softCurrencyAmount, (uint)hardCurrencyAmount, callback);
        }

        public void RemoveCurrencies(uint softCurrencyAmount, uint hardCurrencyAmount, Action<bool> callback)
        {
            // When both amounts are zero nothing is sent and the callback is never called.
            if (softCurrencyAmount > 0 || hardCurrencyAmount > 0)
            {
                ItemsCollection currencies = new ItemsCollection();

                if (softCurrencyAmount > 0)
                {
                    // Only non-zero currencies are put in the request.
                    currencies.Add(softCurrency.label, softCurrencyAmount);
                }

                if (hardCurrencyAmount > 0)
                {
                    currencies.Add(hardCurrency.label, hardCurrencyAmount);
                }

                // RemoveItems already reloads before its callback; this callback reloads again and
                // then always passes true, whatever the server result was, and no error callback
                // is given.
                RemoveItems
                (
                    currencies,
                    success => PlayerInventory.Instance.LoadPlayerInventory(() => { if (callback != null)  callback(true); }, null),
                    null,
                    null
                );
            }
        }

        /// <summary>
        /// Both currencies are added in one request; a zero amount is pruned in AddItems, so
        /// AddCurrencies(100, 0) sends only soft currency.
        /// </summary>
        public void AddCurrencies(int softCurrencyAmount, int hardCurrencyAmount, Action<bool> callback, Action<Exception> errorCallback = null, string idempotencyId = null)
        {
            ItemsCollection currencies = new ItemsCollection();

            currencies.Add(softCurrency.label, (uint)softCurrencyAmount);
            currencies.Add(hardCurrency.label, (uint)hardCurrencyAmount);

            AddItems(currencies, callback, errorCallback, idempotencyId);
        }

        /// <summary>
        /// Same flow as RemoveItems, but for adding: prune zero quantities, send one request with
        /// an idempotency id, reload, then call back.
        /// </summary>
        public void AddItems(ItemsCollection items, Action<bool> callback, Action<Exception> errorCallback = null, string idempotencyId = null)
        {
            idempotencyId = idempotencyId ?? Helpers.GenerateIdempotencyId();

            //remove all items with quantity zero
            items = RemoveZeroQuantityElements(items);

            if (items != null && items.Count > 0)
            {
                Coroutiner.StartCoroutine(
                AddItemsToInventoryInternal(items, PlayerProfile.Instance.GetProfile().Id, idempotencyId, 
                    success => 
                    {
                        if (success)
                        {
                            // On success the inventory is reloaded first, so the callback sees the
                            // new quantities.
                            LoadPlayerInventory(() => { if (callback != null) callback(success); }, errorCallback);
                        }
                        else
                        {
                            Debug.LogError("[PlayerInventory] Unknown reason of failing adding items for player");
                            // A false result from the server is passed to error handling, and the
                            // success callback is not called.
                            BelviniaManager.Instance.HandleErrors(new Exception("[PlayerInventory] Unknown reason of failing adding items for player"), errorCallback);
                        }
                    }, 
                    ex => 
                    {
                        Debug.LogError("[PlayerInventory] Fail to add items: " + ex.Message);

                        // A PreconditionFailedException is handled like success: the inventory is
                        // reloaded and the callback receives true.
                        if(ex is PreconditionFailedException)
                        {
                            LoadPlayerInventory(() => { if (callback != null) callback(true); }, errorCallback);
                        }
                        else
                        {
                            // Every other failure goes to BelviniaManager with the caller's error
                            // callback.
                            BelviniaManager.Instance.HandleErrors(ex, errorCallback);
                        }
                    }));
            }
            else
            {
                // An empty or all-zero request counts as success without a server call.
                if (callback != null)
                    callback(true);
            }
        }

        /// <summary>
        /// Coroutine that builds and sends the add request; its error handling has the same shape
        /// as the remove coroutine.
        /// </summary>
        private IEnumerator AddItemsToInventoryInternal(ItemsCollection itemsCollection, string profileId, string idempotencyId, Action<bool> callback, Action<Exception> errorCallback)
        {
            IRequest<bool?> request = null;

            try
            {
                request = Registry.InventoryRequestFactory.PrepareAddToInventoryRequest(profileId, itemsCollection, idempotencyId);
            }
            catch (Exception ex)
            {
                // The caller's errorCallback gets the build exception directly, and HandleErrors
                // is given null so the callback is not called twice.
                if (errorCallback != null)
                    errorCallback(ex);
                BelviniaManager.Instance.HandleErrors(ex, null);
            }

            if (request != null)
            {
                yield return request.Send();

                if (request.IsSuccessful)
                {
                    // Only a request that succeeded and carries a value reaches the callback; a
                    // missing value becomes an error.
                    if (request.Result.HasValue)
                        callback(request.Result.Value);
                    else if (errorCallback != null)
                        errorCallback(new Exception("Add to inventory problem"));
                }
                else
                {
                    BelviniaManager.Instance.HandleErrors(request.Error, errorCallback);
                }
            }
        }

        #region EndOfLoading
        /// <summary>
        /// Refresh all inventory variables and downloads items data.
        /// </summary>
        /// <param name="inventory">The inventory.</param>
        private void NewInventoryReceived(ItemsCollection inventory, Action onSuccess)
        {
            // The new collection replaces the old one before the derived lists are rebuilt from
            // it.
            playerInventory = inventory;

            // Derived lists are emptied so that items no longer in the inventory disappear; the
            // slot and currency item fields are not cleared here.
            ownedCyclists.Clear();
            ownedMechanics.Clear();
            ownedBikeSlots.Clear();

            PlayerBikePartsFrames.Clear();
            PlayerBikePartsHandlebars.Clear();
            PlayerBikePartsPedals.Clear();
            PlayerBikePartsShifters.Clear();
            PlayerBikePartsWheels.Clear();

            /// Workaround to remove from inventory any duplicate training slot
            ItemsCollection itemsToRemove = new ItemsCollection();

            Helpers.AssertError(playerInventory != null, "PlayerInventory::NewInventoryReceived - playerInventory in NULL!");
            // Each label is looked up in ItemDatabase and sorted by the first branch that matches,
            // so the order of these checks decides where a label goes.
            foreach (var item in playerInventory)
            {
                InventoryItem serverItem = ItemDatabase.Instance.GetItem(item.Key);

                if (serverItem != null)
                {
                    // Currency labels are matched exactly; the other branches use substring
                    // matches on the label.
                    if (serverItem.label.Equals("C_SOFT"))
                    {
                        softCurrency = serverItem;
                    }
                    else if (serverItem.label.Equals("C_HARD"))
                    {
                        hardCurrency = serverItem;
                    }
                    else if (serverItem.label.Contains("I_Cyclist_"))
                    {
                        ownedCyclists.Add(serverItem as CyclistItem);
                    }
                    else if (serverItem.label.Contains("TrainingSlots_"))
                    {
                        // Keeps the training slot item with the most slots: with 2 slots held and
                        // an item worth 3, the item worth 3 becomes current.
                        int currentItemSlots =  Convert.ToInt32(serverItem.belviniaItem.Properties["slots"]);
                        int currentTrainingSlots = this.currentTrainingSlots != null ? Convert.ToInt32(this.currentTrainingSlots.belviniaItem.Properties["slots"]) : 0;

                        if (currentTrainingSlots < currentItemSlots)
                        {
                            this.currentTrainingSlots = serverItem;
                        }

                        //Start is for workaround
                        if (!itemsToRemove.ContainsKey(serverItem.label))
                        {
                            // Every training slot label is counted here; the one that ends up
                            // current is dropped from this collection after the loop, and the rest
                            // are removed from the server.
                            itemsToRemove.Add(serverItem.label, 1);
                        }
                        else
                        {
                            itemsToRemove[serverItem.label] = itemsToRemove[serverItem.label] + 1;
                        }
                        //End workaround
                    }
                    else if (serverItem.label.Contains("TeamSlot_"))
                    {
                        // Keeps the team slot item with the largest "slots" value, in the same way
                        // as training slots, but without queuing any removal.
                        int currentItemSlots = Convert.ToInt32(serverItem.belviniaItem.Properties["slots"]);
                        int currentTeamSlot = this.currentTeamSlot != null ? Convert.ToInt32(this.currentTeamSlot.belviniaItem.Properties["slots"]) : 0;

                        if (currentTeamSlot < currentItemSlots)
                        {
                            this.currentTeamSlot = serverItem;
                        }
                    }
                    else if (serverItem.label.Contains("C_TrainConfig"))
                    {
                        // Training config items are skipped and kept only in the raw collection.
                        continue;
                    }
                    else if (serverItem.label.Contains("Mechanic_"))
                    {
                        ownedMechanics.Add(new MechanicStaticData(serverItem.belviniaItem));
                    }
                    else if (serverItem.label.Contains("BikeSlot_"))
                    {
                        ownedBikeSlots.Add(new BikeSlotStaticData(serverItem.belviniaItem));
                    }
                    else if (serverItem is BikePartItem)
                    {
                        BikePartItem bikePartItem = serverItem as BikePartItem;

                        switch (bikePartItem.Type)
                        {
                            case BikePartType.FRAME:
                                PlayerBikePartsFrames.Add(bikePartItem);
                                break;

                            case BikePartType.HANDLEBAR:
                                PlayerBikePartsHandlebars.Add(bikePartItem);
                                break;

                            case BikePartType.PEDAL:
                                PlayerBikePartsPedals.Add(bikePartItem);
                                break;

                            case BikePartType.SHIFTER:
                                PlayerBikePartsShifters.Add(bikePartItem);
                                break;

                            case BikePartType.WHEEL:
                                PlayerBikePartsWheels.Add(bikePartItem);
                                break;
                        }
                    }
                }
                else
                {
                    // Labels missing from ItemDatabase are logged unless the key is empty; they
                    // stay in the raw collection but in no derived list.
                    if (item.Key != null && item.Key != string.Empty)
                    {
                        Debug.LogError("[PlayerInventory] Fail to load item: " + item.Key + ", value: " + item.Value);
                    }
                }
            }

            //Start is for workaround            
            var currentTrainingSlotKey = currentTrainingSlots != null ? currentTrainingSlots.label : null;
            // The entries are copied to an array first so that keys can be removed from
            // itemsToRemove while looping.
            var itemVals = itemsToRemove.ToArray();
            for (int i=0;i< itemVals.Length;i++)
            {
                // The current training slot label is kept, so only the lower training slot items
                // are removed.
                if (itemVals[i].Key == currentTrainingSlotKey)
                {
                    itemsToRemove.Remove(itemVals[i].Key);
                }
            }

            if (itemsToRemove.Count > 0)
            {
                // With something to remove, onSuccess waits for the removal and the reload it
                // triggers, so the caller sees the inventory without the removed entries.
                RemoveItems(itemsToRemove, ( res) =>
                {
                    if (onSuccess != null)
                    {
                        onSuccess();
                    }
                }); 
            }
            else
            {
                // Otherwise onSuccess runs right away, before the clan hooks below are attached.
                if (onSuccess != null)
                {
                    onSuccess();
                }
            }

            // Each hook is attached only when nothing is subscribed yet, so repeated loads do not
            // add the same handler again.
            if (CreateClan.RemoveClanCreationCostFromTheCurrentPlayer == null)
            {
                CreateClan.RemoveClanCreationCostFromTheCurrentPlayer += RemoveCurrencies;
            }

            if(CreateClan.ClanCreationCallback == null)
            {
                CreateClan.ClanCreationCallback += () => ResetClanGoalHistory();
            }
        }

        /// <summary>
        /// Runs after a clan is created: it sets the join date to server time, resets the clan goal
        /// history and refreshes the clan goal in the top UI.
        /// </summary>
        private void ResetClanGoalHistory()
        {
            PlayerProfile.Instance.SetClanJoinDate(ServerTime.Now);

            if (PlayerProfile.Instance.ClanGoalHistory != null)
            {
                PlayerProfile.Instance.ClanGoalHistory.Reset();
                // With a saved history the UI refresh waits for the save to finish; without one it
                // refreshes at once.
                PlayerProfile.Instance.ClanGoalHistory.Save(() => (ScreenManager.Instance as FENVALINScreenManager).topUI.RefreshClanGoal(), true);               
            }
            else
            {
                (ScreenManager.Instance as FENVALINScreenManager).topUI.RefreshClanGoal();
            }

            GameAnalytics.NewDesignEvent("Club:Created");
        }

        private void InventoryReceiveFailed(Exception ex, Action<Exception> onFail)
        {
            // The failure is logged here even when the caller gave no fail callback.
            Debug.LogError("[PlayerInventory] InventoryReceiveFailed. ex:" + ex.Message);
            if (onFail != null)
                onFail(ex);
        }

        #endregion EndOfLoading

        /// <summary>
        /// Maps a morale item type to its inventory key; any other type gives null.
        /// </summary>
        public string GetMoraleItemKey(MoraleItemType type)
        {
            string moraleItemKey = null;
            switch (type)
            {
                case MoraleItemType.ATTENTION_FROM_DIRECTOR:
                    moraleItemKey = "Morale_DirectorAttention";
                    break;
                case MoraleItemType.SPA:
                    moraleItemKey = "Morale_Spa";
                    break;
                case MoraleItemType.SPONSOR:
                    moraleItemKey = "Morale_Sponsor";
                    break;
                case MoraleItemType.PRESS_CONFERENCE:
                    moraleItemKey = "Morale_PressConference";
                    break;
            }
            return moraleItemKey;
        }

        public void ReduceMoraleItemsCount(MoraleItemType type, Action callback, Action<Exception> errorCallback, uint value = 1)
        {
            string itemKey = GetMoraleItemKey(type);

            // An unknown type has no key, so nothing is removed and neither callback runs.
            if (itemKey != null)
            {
                Singleton<PlayerInventory>.Instance.RemoveItems
                (
                    new ItemsCollection { { itemKey, value } },
                    success =>
                    {
                        // A false result from the server is turned into an exception for
                        // errorCallback.
                        if (success)
                        {
                            if (callback != null) callback();
                        }
                        else
                        {
                            if (errorCallback != null) errorCallback(new Exception("PlayerInventory::RemoveItemsFromInventory for ReduceMoraleItemsCount failed"));
                        }
                    },
                    (ex) =>
                    {
                        if (errorCallback != null) errorCallback(ex);
                    }
                );
            }
        }

        /// <summary>
        /// Slot count of the current training slot item, or 0 before any training slot is known; it
        /// also serves as the index of the next upgrade.
        /// </summary>
        public int GetTrainingSlotsNumber()
        {
            if (currentTrainingSlots == null)
            {
                return 0;
            }
            else
            {
                return Convert.ToInt32(currentTrainingSlots.belviniaItem.Properties["slots"]);
            }
        }

        /// <summary>
        /// Gets the owned cyclists.
        /// </summary>
        /// <returns></returns>
        public List<CyclistItem> GetOwnedCyclists()
        {
            // Returns the live list that is rebuilt on each load, not a copy.
            return ownedCyclists;
        }

        /// <summary>
        /// Gets the owned cyclist.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns></returns>
        public CyclistItem GetOwnedCyclist(int id)
        {
            // Returns null when no owned cyclist has this id.
            var cyclist = ownedCyclists.Find(x => x.CyclistId == id);
            
            return cyclist;
        }

        /// <summary>
        /// Checks if player's invetory contains the specified item.
        /// </summary>
        /// <param name="_item">The item.</param>
        /// <returns></returns>
        public bool ContainsItem(InventoryItem _item)
        {
            // Looks up every inventory label through ItemDatabase and compares each result with
            // the item, returning on the first match.
            foreach (var item in playerInventory)
            {
                InventoryItem serverItem = ItemDatabase.Instance.GetItem(item.Key);

                if (serverItem == _item)
                {
                    return true;
                }
            }

            return false;
        }

        public bool IsTrainingSlotUpgradeAvailable()
        {
            var trainingSlotsList = ItemDatabase.Instance.GetTrainingSlotsList();
            var trainingSlots = GetTrainingSlotsNumber();

            // An upgrade exists when any training slot item offers more slots than the current
            // count, whatever its place in the list.
            bool anyNext = trainingSlotsList.Any(e => Convert.ToInt32(e.belviniaItem.Properties["slots"]) > trainingSlots);
            if (anyNext)
            {
                return true;
            }
            return false;
        }

        public int LastUnlockedTeamSlot()
        {
            // Gives the current team slot count, which callers use as the index of the next team
            // slot; 0 when no team slot item is known.
            if (currentTeamSlot == null)
            {
                return 0;
            }
            else
            {
                return Convert.ToInt32(currentTeamSlot.belviniaItem.Properties["slots"]);
            }
        }

        #region UpgradeAvailable

        /// <summary>
        /// Checks if player has enough resources for the price.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if enough resources; otherwise, <c>false</c>.
        /// </returns>
        public bool HasEnoughResourcesForPrice(Price price)
        {
            // Every entry of the price must be present and covered: with a price of 500 soft
            // currency and only 300 held, this returns false; an empty price returns true.
            foreach (var item in price)
            {
                if (!playerInventory.ContainsKey(item.Key)) return false;
                else if (playerInventory.ContainsKey(item.Key) && Convert.ToInt32(playerInventory[item.Key]) < Convert.ToInt32(item.Value)) return false;
            }

            return true;
        }

        public bool CanPlayerAffordItem(InventoryItem item)
        {
            // Any single affordable price is enough; an item with no prices cannot be afforded.
            foreach (var itemPrice in item.Prices)
            {
                if (HasEnoughResourcesForPrice(itemPrice) == true)
                {
                    return true;
                }
            }

            return false;
        }

        public Price GetFirstAffordablePrice(InventoryItem item)
        {
            // Prices are tried in order, so the earlier affordable price wins; null means none can
            // be paid.
            foreach (var itemPrice in item.Prices)
            {
                if (PlayerInventory.Instance.HasEnoughResourcesForPrice(itemPrice) == true)
                {
                    return itemPrice;
                }
            }

            return null;
        }

        #endregion UpgradeAvailable
        #region HaveItem

        public int GetAmountOfItemsPlayerHas(Item item)
        {
            // A null item or a label missing from the inventory both give 0.
            if (item != null && playerInventory.ContainsKey(item.Label)) return Convert.ToInt32(playerInventory[item.Label]);
            else return 0;
        }
        public int GetAmountOfItemsPlayerHas(string itemLabel)
        {
            // A null or empty label, or a label missing from the inventory, gives 0.
            if (!String.IsNullOrEmpty(itemLabel) && playerInventory.ContainsKey(itemLabel)) return Convert.ToInt32(playerInventory[itemLabel]);
            else return 0;
        }
        #endregion HaveItem

        public BikeSlotStaticData GetNextBikeSlotToUnlock()
        {
            List<BikeSlotStaticData> bikeSlotsSD = BikeManager.Instance.GetBikeSlotsStaticData();
            int lastUnlockedBikeSlot = GetLastUnlockedBikeUpgradeSlotIndex();
            int nextBikeSlot = lastUnlockedBikeSlot + 1;
            // Returns the slot right after the last unlocked one: with 3 slots owned (index 2) and
            // 5 defined, index 3 is returned; with no owned slots (index -1) or no further slot,
            // it returns null.
            if (lastUnlockedBikeSlot >= 0 && nextBikeSlot < bikeSlotsSD.Count)
            {
                return bikeSlotsSD[nextBikeSlot];
            }
            return null;
        }
    }
}
