/*
 * Runs in-app purchases from the player's shop selection through to delivery. BuyIAP stores the
 * callbacks under the package's store id, asks the Belvinia server to start a transaction, and
 * then opens the store purchase. The store reports back in ProcessPurchase, and ValidatePurchase
 * sends the receipt to the server. The store purchase stays pending until OnTransactionVerify runs
 * the success callback and confirms it. CheckIfThereIsAnythingToGiveToPlayer matches store
 * receipts against server transactions still marked "started" to recover purchases that were paid
 * for but never delivered. The store controller and extension provider are static, so all
 * instances share one Unity Purchasing connection.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Purchasing;

using Selrolor.Belvinia.Services;
using Selrolor.Belvinia.Entities;

using GameAnalyticsSDK;

using Facebook.Unity;

using Selrolor.Belvinia;
using FenvaLin.ResourcesManagement;
using FenvaLin.Player;

namespace FenvaLin.Shop
{
    public class IAPManager : Singleton<IAPManager>, IStoreListener
    {
        /// <summary>
        /// Set only in OnInitialized; until both this and the extension provider are non-null,
        /// IsInitialized is false and every purchase attempt fails at once.
        /// </summary>
        private static IStoreController m_StoreController;
        private static IExtensionProvider m_StoreExtensionProvider;
        private   static IAppleConfiguration m_AppleConfig;

        /// <summary>
        /// While true, ProcessPurchase confirms each product the store replays, whether or not
        /// validation passed; OnTransactionRestored sets it back to false.
        /// </summary>
        protected bool isRestoringPurchases = false;
        /// <summary>
        /// Game launch time recorded when the last IAP was sent to the server for verification.
        /// </summary>
        public float LastIAPGameLaunchedTime = float.MinValue;

        /// <summary>
        /// Open purchases keyed by the package's store id. A second BuyIAP for the same id replaces
        /// the earlier entry and its callbacks. Entries are removed only in OnTransactionVerify.
        /// </summary>
        protected Dictionary<string, PurchaseData> purchaseProcesses = new Dictionary<string, PurchaseData>();
        /// <summary>
        /// Filled by CheckIfThereIsAnythingToGiveToPlayer with purchases that have a receipt and a
        /// matching server transaction still in "started" state; those entries carry no callbacks.
        /// </summary>
        public List<PurchaseData> BoughtItemsButNotGiven = new List<PurchaseData>();


        /// <summary>
        /// One open purchase: the shop package, the server transaction once it has started, the
        /// caller's callbacks, and the store product once the store has reported it.
        /// </summary>
        public class PurchaseData
        {
            public IAPPackage package;
            public IAPTransaction transaction;
            public Action onSuccessCallback;
            public Action<Exception> onFailedCallback;
            public Product product;
        }

        /// <summary>
        /// Registers every package from the Feature, HardCurrency and Packs shop lists with the
        /// store and starts Unity Purchasing. It returns early when already connected, so calling
        /// it again is harmless once OnInitialized has run.
        /// </summary>
        public void InitializePurchasing() 
        {
            // If we have already connected to Purchasing ...
            if (IsInitialized())
            {
                // ... we are done here.
                return;
            }

            // Create a builder, first passing in a suite of Unity provided stores.
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

            // The Google Play configuration must be set on the builder before
            // UnityPurchasing.Initialize takes it.
            builder.Configure<IGooglePlayConfiguration>().SetPublicKey("GOOGLE_PLAY_PUBLIC_KEY");

            // Add the seasons spending IAP-s
            var seasonsSpendIAPs = ItemDatabase.Instance.GetIAPShopList(IAPShopViewEnum.Feature);
            foreach (IAPPackage config in seasonsSpendIAPs)
            {
                // The store id becomes the product id, and the package's "Store_Type" property
                // picks the product type through ParseIAPType.
                builder.AddProduct(config.Content.StoreId, ParseIAPType(config.Properties["Store_Type"].ToString()));
            }

            // Add the power items (use parts, coachings)
            var usePowerItemIAPs = ItemDatabase.Instance.GetIAPShopList(IAPShopViewEnum.HardCurrency);
            foreach (IAPPackage config in usePowerItemIAPs)
            {
                builder.AddProduct(config.Content.StoreId, ParseIAPType(config.Properties["Store_Type"].ToString()));
            }

            // Add the create item shop (new bike, custom outfit)
            var iapShopIAPConfigs = ItemDatabase.Instance.GetIAPShopList(IAPShopViewEnum.Packs);
            foreach (IAPPackage config in iapShopIAPConfigs)
            {
                builder.AddProduct(config.Content.StoreId, ParseIAPType(config.Properties["Store_Type"].ToString()));
            }

            // Kick off the remainder of the set-up with an asynchrounous call, passing the configuration 
            // and this class' instance. Expect a response either in OnInitialized or OnInitializeFailed.
            UnityPurchasing.Initialize(this, builder);

            m_AppleConfig = builder.Configure<IAppleConfiguration>();
        }

        /// <summary>
        /// Both references arrive together in OnInitialized, so checking both covers the case where
        /// initialization failed or has not finished yet.
        /// </summary>
        protected bool IsInitialized()
        {
            // Only say we are initialized if both the Purchasing references are set.
            return ((m_StoreController != null) && (m_StoreExtensionProvider != null));
        }

        /// <summary>
        /// Expects BuyIAP or AddIAPToProcessingList to have registered productId first, because
        /// each failure branch reads the failure callback from purchaseProcesses by that key. On
        /// success the result arrives later through ProcessPurchase or OnPurchaseFailed, not
        /// through a return value.
        /// </summary>
        protected void BuyProductID(string productId) 
        {
            try 
            {
                // If Purchasing has been initialized ...
                if (IsInitialized()) 
                {
                    // ... look up the Product reference with the general product identifier and the Purchasing 
                    // system''s products collection.
                    Product product = m_StoreController.products.WithID(productId);

                    // If the look up found a product for this device's store and that product is ready to be sold ... 
                    if (product != null && product.availableToPurchase) 
                    {
                        // ... buy the product. Expect an asynchronous response, processed by ProcessPurchase() or OnPurchaseFailed()
                        // asynchronously.
                        m_StoreController.InitiatePurchase(product);
                    }
                    // Otherwise ...
                    else 
                    {
                        // Covers both a product id the store does not know and a product that is
                        // known but not currently purchasable.
                        if (purchaseProcesses[productId].onFailedCallback != null)
                            purchaseProcesses[productId].onFailedCallback(new Exception("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase"));
                    }
                }
                // Otherwise ...
                else 
                {
                    if (purchaseProcesses[productId].onFailedCallback != null)
                        purchaseProcesses[productId].onFailedCallback(new Exception("BuyProductID FAIL. Not initialized."));
                }
            }
            // Complete the unexpected error case.
            catch (Exception e) 
            {
                if(purchaseProcesses[productId].onFailedCallback != null)
                {
                    purchaseProcesses[productId].onFailedCallback(new Exception("BuyProductID: FAIL. Exception during purchase. " + e.Message));
                }
            }
        }

        /// <summary>
        /// On Apple platforms it asks the App Store to replay past transactions and hands off to
        /// ShopManager once that finishes; elsewhere it hands off to ShopManager at once. If
        /// purchasing is not initialized it only logs, and the callback is never invoked.
        /// </summary>
        public void RestorePurchases(Action callback = null)
        {
            // If Purchasing has not yet been set up ...
            if (!IsInitialized())
            {
                // ... report the situation and stop restoring. Consider either waiting longer, or retrying initialization.
                Debug.Log("RestorePurchases FAIL. Not initialized.");
                // Returning here skips the callback as well as the restore.
                return;
            }

            // If we are running on an Apple device ... 
            if ((Application.platform == RuntimePlatform.IPhonePlayer) || 
                (Application.platform == RuntimePlatform.OSXPlayer))
            {
                // ... begin restoring purchases
                Debug.Log("RestorePurchases started ...");

                // Fetch the Apple store-specific subsystem.
                var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();

                // Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
                // the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
                isRestoringPurchases = true;
                // The Apple restore result is not used for branching: whether success is true or
                // false, OnTransactionRestored clears the flag and continues with ShopManager.
                apple.RestoreTransactions((success) =>
                {
                    OnTransactionRestored(success, callback);
                });
            }
            else
            {
                // Other platforms skip the App Store replay, and ShopManager restores the
                // purchases directly.
                ShopManager.Instance.RestoreIAPPurchases(callback);
            }
        }

        // "Our IStoreListener implementation
        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            // After this, IsInitialized returns true and BuyProductID, GetStoreProduct and the
            // other store lookups start working.
            m_StoreController = controller;
            m_StoreExtensionProvider = extensions;
        }
        /// <summary>
        /// Failure is only logged, so IsInitialized stays false and later purchases are rejected
        /// with "Not initialized".
        /// </summary>
        public void OnInitializeFailed(InitializationFailureReason error)
        {
            Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
        }

        /// <summary>
        /// Store callback for every completed or replayed purchase. ValidatePurchase sends the
        /// receipt to the server and returns false in every path, so this returns Pending, and the
        /// store keeps the purchase open until OnTransactionVerify confirms it.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
        {
            PurchaseProcessingResult status = PurchaseProcessingResult.Pending;
            try
            {
                Debug.Log("[IAPManager] ProcessPurchase: " + args.purchasedProduct.definition.id);
                if (ValidatePurchase(args.purchasedProduct))
                {
                    status = PurchaseProcessingResult.Complete;
                }
                else
                {
                    // Invalid -- return 'Pending' status
                    status = PurchaseProcessingResult.Pending;
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("[IAPManager] catch: " + ex.Message);
                // A throw while reading the receipt is reported to the caller's failure callback
                // as an Unknown store failure, and the purchase stays pending.
                OnPurchaseFailed(args.purchasedProduct, PurchaseFailureReason.Unknown);
                status = PurchaseProcessingResult.Pending;
            }


            // During an Apple restore, replayed products are confirmed here at once, because they
            // have no open entry in purchaseProcesses to be verified against.
            if (isRestoringPurchases)
            {
                ConfirmPendingIAP(args.purchasedProduct);
            }

            return status;
        }

        /// <summary>
        /// Store callback for a cancelled or failed purchase; it logs the reason and forwards it to
        /// the failure callback of the matching open purchase, if one has a callback.
        /// </summary>
        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
            if (purchaseProcesses.ContainsKey(product.definition.id) && purchaseProcesses[product.definition.storeSpecificId].onFailedCallback != null)
                purchaseProcesses[product.definition.storeSpecificId].onFailedCallback(new Exception(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason)));
        }

        /// <summary>
        /// Finishes a pending store purchase, so the store stops replaying it through
        /// ProcessPurchase. A null product is only logged, which happens when verification arrives
        /// for an entry whose product was never set.
        /// </summary>
        public void ConfirmPendingIAP(Product product)
        {
            if (product != null)
            {
                Debug.Log("IAPManager::ConfirmPendingIAP - " + product.definition.id);
                m_StoreController.ConfirmPendingPurchase(product);
            }
            else
            {
                Debug.LogError("IAPManager::ConfirmPendingIAP - product is null!");
            }
        }

        // UI screen - Player had selected item he wants to buy
        public void BuyIAP(IAPPackage iappackage, Action onSuccess, Action<Exception> onFailed)
        {
            // Warns only; the call continues and the new callbacks replace the old ones.
            if (purchaseProcesses.ContainsKey(iappackage.Content.StoreId))
            {
                Debug.LogWarning(string.Format("[IAPManager] Overriding process:{0}", iappackage.Content.StoreId));
            }

            // Registration must come before the server call, because OnTransactionStart and
            // OnTransactionFail look the purchase up by store id.
            AddIAPToProcessingList(iappackage, onSuccess, onFailed);

            // A non-consumable or subscription that already has a receipt is confirmed first, so
            // the store does not block the new purchase as already owned. The server transaction
            // is then started the same way as in the else branch.
            if (IsProductBought(iappackage.Content.StoreId))
            {
                // GetProductBought returns null if no bought product matches, and
                // ConfirmPendingIAP then only logs.
                ConfirmPendingIAP(GetProductBought(iappackage.Content.StoreId));
                Singleton<BelviniaManager>.Instance.StartIAPTransaction(iappackage, (transaction) =>
                {
                    OnTransactionStart(iappackage, transaction);
                }, ex =>
                {
                    OnTransactionFail(iappackage, ex);
                });
            } 
            else
            {
                // Server step one: a started transaction must exist before the store purchase,
                // because ValidatePurchase later sends its id to the server with the receipt.
                Singleton<BelviniaManager>.Instance.StartIAPTransaction(iappackage, transaction =>
                {
                    OnTransactionStart(iappackage, transaction);
                }, ex =>
                {
                    OnTransactionFail(iappackage, ex);
                });
            }
        }

        /// <summary>
        /// Registers the purchase process of the IAP package with its callbacks, Belvinia transaction and store product.
        /// </summary>
        /// <param name="iappackage"></param>
        /// <param name="onSuccess"></param>
        public void AddIAPToProcessingList(IAPPackage iappackage, Action onSuccess, Action<Exception> onFailed, IAPTransaction belviniaTransaction = null, Product _product = null)
        {
            // The indexer assignment overwrites any existing entry for the same store id instead
            // of throwing as Add would.
            purchaseProcesses[iappackage.Content.StoreId] = new PurchaseData()
            {
                package = iappackage,
                transaction = belviniaTransaction,
                onSuccessCallback = onSuccess,
                onFailedCallback = onFailed,
                product = _product
            };
        }

        /// <summary>
        /// Sends the purchase to the server for verification. The purchase stays pending until the verification confirms it.
        /// </summary>
        /// <param name="product"></param>
        /// <returns></returns>
        public bool ValidatePurchase(Product product)
        {
            // Unknown or unregistered products fail here, so ProcessPurchase leaves them Pending.
            // Restored Apple purchases reach this check with no entry and are confirmed by
            // ProcessPurchase instead.
            if(product == null || product.definition == null || purchaseProcesses == null || !purchaseProcesses.ContainsKey(product.definition.id))
            {
                return false;
            }
            try
            {
                // The lookup uses the product's definition id, while BuyIAP registers under
                // Content.StoreId; the two must be equal for a purchase to be found.
                IAPPackage iappackage = purchaseProcesses[product.definition.id].package;
                Debug.Log(string.Format("[IAPManager] ProductLabel: {0} ProductID: {1} Price: {2} TransactionID: {3}", iappackage.Label, product.definition.id, product.metadata.localizedPriceString, product.transactionID));

                // The Unity IAP receipt is a JSON object whose "Payload" field holds the store's
                // own receipt.
                Hashtable receipt = MiniJSON.JsonDecode(product.receipt) as Hashtable;
                // Transaction id we fetched from this IAP System before buying the package ('Started Purchase' transaction)
                string transactionId = purchaseProcesses[product.definition.id].transaction.Id;

                // A mismatch between the stored product and the reported one is only logged;
                // validation goes on with the reported product.
                if (purchaseProcesses[product.definition.id].product != null && !purchaseProcesses[product.definition.id].product.definition.storeSpecificId.Equals(product.definition.storeSpecificId))
                {
                    Debug.LogError("IAPManager::ValidatePurchase - processed purchase is not the same as validated purchase!");
                }
                // Keeps the store product so that OnTransactionVerify can confirm it once the
                // server has verified the purchase.
                if (purchaseProcesses[product.definition.id].product == null)
                {
                    purchaseProcesses[product.definition.id].product = product;
                }

                // For Google Play, this payload is itself JSON with the "json" and "signature"
                // fields read below.
                string payload = receipt["Payload"].ToString();

                // Analytics item label: "unknown" with no added value, the single item's label
                // with one, and "PromoPack" with two or more.
                string fbValueToSum = "unknown";
                if (iappackage.Content.AddedValue.Count > 0)
                {
                    fbValueToSum = iappackage.Content.AddedValue[0].ItemLabel;
                    if(iappackage.Content.AddedValue.Count > 1)
                    {
                        fbValueToSum = "PromoPack";
                    }
                }

                // Builds a cost such as "4.99 USD" from the numeric price and ISO currency code.
                // Without a currency code it uses the store's formatted price string.
                string IAPCost = product != null && product.metadata != null && product.metadata.isoCurrencyCode != null ? (product.metadata.localizedPrice.ToString() + " " + product.metadata.isoCurrencyCode) : product.metadata.localizedPriceString;

                Hashtable payloadData = MiniJSON.JsonDecode(payload) as Hashtable;
                string fbJson = (string)payloadData["json"];
                string fbSignature = (string)payloadData["signature"];

                // Server step two: sends the started transaction id, the decoded payload and the
                // cost for verification. The outcome arrives asynchronously through
                // OnTransactionVerify or OnTransactionFail, after this method has already
                // returned.
                Singleton<BelviniaManager>.Instance.IAPBuy(
                    transactionId, 
                    payloadData, 
                    IAPCost,
                    transaction =>
                    {
                        OnTransactionVerify(iappackage, transaction, product);
                    },
                    ex =>
                    {
                        OnTransactionFail(iappackage, ex);
                    });

                // GameAnalytics takes the amount in minor units, so a price of 4.99 becomes
                // (int)(4.99 * 100) = 499.
                GameAnalyticsSDK.GameAnalytics.NewBusinessEventGooglePlay(product.metadata.isoCurrencyCode, (int)(product.metadata.localizedPrice * 100), fbValueToSum, iappackage.Content.StoreId, "Shop", fbJson, fbSignature);
                // Reports the same purchase to Tenjin as one unit at the localized price, with the
                // Google Play receipt json and signature.
                Tenjin.getInstance("TENJIN_API_KEY").Transaction(iappackage.Content.StoreId, product.metadata.isoCurrencyCode, 1, (double)product.metadata.localizedPrice, null, fbJson, fbSignature);

                for (int a = 0; a < iappackage.Content.AddedValue.Count; a++)
                {
                    // Logs one resource-source event per added item, with underscores removed from
                    // the label, so "gold_coins" is sent as "goldcoins".
                    GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, iappackage.Content.AddedValue[a].ItemLabel.Replace("_", string.Empty), iappackage.Content.AddedValue[a].Quantity, "Purchase", iappackage.Content.StoreId);
                }

                // This stamp is what LastIAPMade30MinsAgoIngame compares against; it is taken when
                // the receipt is sent, not when the server confirms it.
                LastIAPGameLaunchedTime = GameDataManager.Instance.GetGameLaunchTime();

            }
            catch (Exception e)
            {
                // Any exception, such as a receipt without "Payload" or a missing server
                // transaction, goes to BelviniaManager's error handling, and the purchase stays
                // pending.
                Singleton<BelviniaManager>.Instance.HandleErrors(e);
            }
            // Every path returns false. Completion comes through OnTransactionVerify confirming
            // the pending purchase, not through ProcessPurchase.
            return false;
        }

        /// <summary>
        /// Callback for a successfully started server transaction. It attaches the transaction to
        /// the open purchase and then opens the store purchase.
        /// </summary>
        protected void OnTransactionStart(IAPPackage iappackage, IAPTransaction transaction)
        {

            // If the entry has been replaced or removed, the transaction is dropped, and
            // BuyProductID will throw on the missing key, which its catch handler turns into a
            // failure report.
            if (purchaseProcesses.ContainsKey(iappackage.Content.StoreId))
            {
                purchaseProcesses[iappackage.Content.StoreId].transaction = transaction;
            }

            // once transaction is succesfully started, buy the product in the IAP Store.
            BuyProductID(iappackage.Content.StoreId);
        }

        /// <summary>
        /// Handles the purchase once the server verified it.
        /// </summary>
        /// <param name="iappackage">the IAP pack bought</param>
        /// <param name="transaction">validated transaction</param>
        /// <param name="product">IAP product he purchased</param>
        protected void OnTransactionVerify(IAPPackage iappackage, IAPTransaction transaction, Product product)
        {
            // The Facebook purchase event is sent only when the manager, package, product and its
            // metadata all exist; a missing package or product is logged and reported to
            // GameAnalytics as an error event.
            if (FacebookManager.Instance != null)
            { 
                if (iappackage != null)
                {
                    if (product != null)
                    {
                        if (product.metadata != null)
                        {
                            Debug.Log("IAPManager::OnTransactionVerify - Purchase event F sent successfully: " + product.metadata.localizedPrice);
                            FacebookManager.Instance.PurchaseMadeAnalytics((float)product.metadata.localizedPrice, product.metadata.isoCurrencyCode, iappackage.Label);
                        }
                    }
                    else
                    {
                        string log = "IAPManager::OnTransactionVerify - cant send IAP event data to facebook because product is null!";
                        Debug.LogError(log);
                        GameAnalyticsSDK.GameAnalytics.NewErrorEvent(GAErrorSeverity.Error, log);
                    }
                }
                else
                {
                    string log = "IAPManager::OnTransactionVerify - cant send IAP event data to facebook because iappackage is null!";
                    Debug.LogError(log);
                    GameAnalyticsSDK.GameAnalytics.NewErrorEvent(GAErrorSeverity.Error, log);
                }
            }

            // The FirstIAP design events are sent only while the player state says no IAP has been
            // made yet; this method itself does not set that flag.
            if (!Singleton<GameDataManager>.Instance.PlayerStateData.IsIAPAlreadyMade)
            {
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("FirstIAP:DayAfterInstall",(float) Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetNumberOfDaysFromProfileCreation());
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("FirstIAP:CareerSeason", Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetSeasonNumber());
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("FirstIAP:XPLevel", Singleton<GameDataManager>.Instance.PlayerStateData.XP);
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("FirstIAP:League:" + ((Singleton<BelviniaManager>.Instance.GetPlayerLeague() != null)? Singleton<BelviniaManager>.Instance.GetPlayerLeague().Name : "None"));
            }


            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("IAP:Competition:" + Singleton<GameDataManager>.Instance.PlayerStateData.LastPlayedCompetitionLocId);
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("IAP:MultiEvent:" + Singleton<GameDataManager>.Instance.PlayerStateData.LastPlayedMultiEventLocId);
            
            // Sent before the counter is incremented below, so the value counts only earlier
            // purchases; for a player's first purchase it is 0.
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("IAP:OtherIAPsDone", Singleton<GameDataManager>.Instance.PlayerStateData.InAppPurchasesMade);
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("IAP:XPLevel", Singleton<GameDataManager>.Instance.PlayerStateData.XP);
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("IAP:League:" + ((Singleton<BelviniaManager>.Instance.GetPlayerLeague() != null)? Singleton<BelviniaManager>.Instance.GetPlayerLeague().Name: "None"));

            Singleton<GameDataManager>.Instance.PlayerStateData.InAppPurchasesMade++;
            Singleton<GameDataManager>.Instance.PlayerStateData.LastIAPDate = ServerTime.Now;
            // The history records the package's configured "Proposed_Prize" property as a float,
            // not the price the store charged.
            float iapCost = System.Convert.ToSingle(iappackage.Properties["Proposed_Prize"]);
            Singleton<GameDataManager>.Instance.PlayerStateData.AddNewIAPToHistory(iapCost, ServerTime.Now);
            // The success callback runs before the store purchase is confirmed. If the callback
            // throws, the confirm and the removal below do not happen.
            if (purchaseProcesses.ContainsKey(iappackage.Content.StoreId))
            {
                if (purchaseProcesses[iappackage.Content.StoreId].onSuccessCallback != null)
                {
                    purchaseProcesses[iappackage.Content.StoreId].onSuccessCallback();
                }
                ConfirmPendingIAP(purchaseProcesses[iappackage.Content.StoreId].product);
            }
            else
            {
                Debug.LogError(string.Format("[IAPManager] ProcessPurchase: PASS. Product: {0}, But unable to recognize product.", iappackage.Content.StoreId));
            }
            // Removing the entry closes the purchase whether or not it was found, so a later store
            // replay of this product fails the lookup in ValidatePurchase.
            purchaseProcesses.Remove(iappackage.Content.StoreId);
            Singleton<GameDataManager>.Instance.PlayerStateData.RefreshPlayerType();
            // try to display the AFTER_PURCHASE promo if any
            Singleton<GameDataManager>.Instance.PlayerStateData.CheckForPromotions(null, PromotionWhenToStart.AFTER_PURCHASE);
           
        }

        /// <summary>
        /// Invokes our provided failure callback.
        /// </summary>
        /// <param name="iappackage">Iappackage.</param>
        /// <param name="ex">Ex.</param>
        protected void OnTransactionFail(IAPPackage iappackage, Exception ex)
        {
            // Failures for a store id with no open entry, or with no failure callback, are dropped
            // without a log.
            if (purchaseProcesses.ContainsKey(iappackage.Content.StoreId) && purchaseProcesses[iappackage.Content.StoreId].onFailedCallback != null)
            {
                purchaseProcesses[iappackage.Content.StoreId].onFailedCallback(ex);
            }
        }


        protected void OnTransactionRestored(bool success, Action callback)
        {
            // Cleared before the ShopManager hand-off, so purchases reported afterwards go through
            // normal validation instead of being confirmed at once.
            isRestoringPurchases = false;
            ShopManager.Instance.RestoreIAPPurchases(callback);
        }

        protected void OnTransactionDeferred(Product product)
        {
        }

        public Product GetStoreProduct(string storeID)
        {
            // Looks the product up by its store-specific id and returns null before initialization
            // instead of throwing.
            return m_StoreController != null ? m_StoreController.products.WithStoreSpecificID(storeID) : null;
        }
        public bool IsProductBought(string storeID)
        {
            // True only for non-consumables and subscriptions that have a receipt. Consumables
            // always count as not bought, because their receipt does not mean lasting ownership.
            Product product = GetStoreProduct(storeID);

            // It has a receipt and it is not a consumable
            return product != null && product.hasReceipt && product.definition.type != ProductType.Consumable;
        }

        /// <summary>
        /// Scans all store products for the first one with this store-specific id that
        /// IsProductBought accepts. Before initialization, reading products throws, and the
        /// exception is logged and null is returned.
        /// </summary>
        public Product GetProductBought(string storeID)
        {
            try
            {
                Product[] products = m_StoreController.products.all;
                for (int i = 0; i < products.Length; i++)
                {
                    if (products[i].definition.storeSpecificId == storeID && IsProductBought(products[i].definition.storeSpecificId))
                    {
                        return products[i];
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("IAPManager::GetProductBought - " + e.Message);
            }
            return null;
        }

        /// <summary>
        /// Unlike IsProductBought, this keeps only the NonConsumable type, so subscriptions with a
        /// receipt are not listed. Before initialization it returns an empty list.
        /// </summary>
        public List<string> GetBoughtNonConsumables()
        {
            List<string> boughtDevices = new List<string>();
            if (m_StoreController == null)
            {
                return boughtDevices;
            }
            foreach (Product item in m_StoreController.products.all)
            {
                if (item.definition.type == ProductType.NonConsumable && item.hasReceipt)
                {
                    boughtDevices.Add(item.definition.storeSpecificId);
                }
            }

            return boughtDevices;
        }

        /// <summary>
        /// Only the exact, case-sensitive string "Consumable" yields a consumable; every other
        /// value, including "consumable" or "Subscription", is registered as non-consumable.
        /// </summary>
        protected ProductType ParseIAPType(string type)
        {
            if (type.Equals("Consumable"))
            {
                return ProductType.Consumable;
            }
            else
            {
                // Non-Consumables and Subscriptions
                return ProductType.NonConsumable;
            }
        }

        /// <summary>
        /// Determines whether last IAP made was 30 mins ago (during one game session)
        /// </summary>
        /// <returns><c>true</c> if last IAP made 30 mins ago ingame; otherwise, <c>false</c>.</returns>
        public bool LastIAPMade30MinsAgoIngame()
        {
            // LastIAPGameLaunchedTime starts at float.MinValue, so this is false until
            // ValidatePurchase has stamped it. The limit is 30 * 60 = 1800 in GetGameLaunchTime's
            // units: a stamp of 1000 and a current value of 2500 give 1500 < 1800, which is true.
            if(LastIAPGameLaunchedTime > 0f)
            return (GameDataManager.Instance.GetGameLaunchTime() - LastIAPGameLaunchedTime < 30 * 60); // 30mins

            return false;
        }

        /// <summary>
        /// Coroutine that reconciles the server's transaction history with the store's receipts; it
        /// must be started with StartCoroutine. The callback is invoked at the end in every case,
        /// even when there is no player profile and nothing was checked.
        /// </summary>
        public IEnumerator CheckIfThereIsAnythingToGiveToPlayer(Action callback)
        {
            if (PlayerProfile.Instance != null && PlayerProfile.Instance.GetProfile() != null)
            {
                var req = Registry.IAPPurchaseHistoryRequestFactory.PrepareGetPlayersTransactionsRequest(PlayerProfile.Instance.GetProfile().Id);
                // Suspends the coroutine until the history request finishes; a failed request
                // leaves the started list empty, and everything below then has no transactions to
                // match.
                yield return req.Send();

                List<IAPTransaction> boughtItemsButNotGivenTransactions = new List<IAPTransaction>();
                if (req.IsFinished && req.IsSuccessful && req.Result != null)
                {
                    for (int i = 0; i < req.Result.Count; i++)
                    {
                        // Only transactions the server still marks "started" are candidates; any
                        // other status, or a null status, is ignored.
                        if (req.Result[i].Status != null && req.Result[i].Status.Equals("started"))
                        {
                            // When we start a transaction and the product already have a receipt, we have to invalidate the transaction
                            // We check this here and we process these transactions as cancelled (InvalidateIAPTransaction)
                            boughtItemsButNotGivenTransactions.Add(req.Result[i]);
                        }
                    }
                }
                if (boughtItemsButNotGivenTransactions != null && boughtItemsButNotGivenTransactions.Count > 0)
                {
                    // Sorting happens only when every transaction has a Created value; otherwise
                    // the server order is kept.
                    bool canSort = true;
                    for (int i = 0; i < boughtItemsButNotGivenTransactions.Count; i++)
                    {
                        if(boughtItemsButNotGivenTransactions[i].Created == null)
                        {
                            // this is NOT possible, but check it anyway
                            canSort = false;
                            break;
                        }
                    }
                    if (canSort == true)
                    {
                        // Sort to get the last transaction
                        boughtItemsButNotGivenTransactions = boughtItemsButNotGivenTransactions.OrderByDescending(t => t.Created).ToList();
                    }
                }
                // Before initialization the store products cannot be read, so no product is
                // matched or confirmed, and every started transaction falls through to
                // invalidation below.
                if(m_StoreController != null && m_StoreController.products != null && m_StoreController.products.all != null)
                {
                    foreach (var storeProduct in m_StoreController.products.all)
                    {
                        var hasReceipt = false;
                        if (storeProduct.hasReceipt)
                        {
                            hasReceipt = true;
                        }

                        // Get the pairing IAPTransaction for this Product
                        IAPTransaction transaction = boughtItemsButNotGivenTransactions.Find(t => t.Properties.StoreId.Equals(storeProduct.definition.storeSpecificId));
                        
                        // Receipt plus a started transaction means the purchase was paid but never
                        // delivered; it is queued in BoughtItemsButNotGiven with no callbacks.
                        if (hasReceipt && transaction != null)
                        {
                            // Have this product.. Transaction did not close correctly - we did not give it to player. Do it here.
                            IAPPackage package = ItemDatabase.Instance.GetIAPByStoreId((storeProduct.definition.storeSpecificId));
                            // If no package matches the store id, the transaction stays in the
                            // list and is invalidated below, even though a receipt exists.
                            if (package != null)
                            {
                                BoughtItemsButNotGiven.Add(new PurchaseData()
                                {
                                    package = package,
                                    transaction = transaction,
                                    onSuccessCallback = null,
                                    onFailedCallback = null,
                                    product = storeProduct
                                });
                                // Removing the matched transaction keeps it from being invalidated
                                // below and from pairing with another product.
                                boughtItemsButNotGivenTransactions.Remove(transaction);
                            }
                        }
                        else if(hasReceipt && transaction == null)
                        {
                            // Have this product but with NO transaction... Confirm that we processed the purchase so that it goes without
                            // "You own this already" check.
                            Debug.Log("No transaction, confirming pending purchase: " + storeProduct.definition.storeSpecificId);
                            // A receipt with no open server transaction has nothing left to
                            // deliver, so the store purchase is just finished, which stops
                            // ProcessPurchase from replaying it.
                            ConfirmPendingIAP(storeProduct);
                        }
                    }
                }

                // Lets clean up all transactions that could not be finished, so that no invisible transactions are left
                if (boughtItemsButNotGivenTransactions != null)
                {
                    // Whatever remains is a started transaction with no matching receipt. Each one
                    // is invalidated on the server so it does not stay open.
                    for (int i = 0; i < boughtItemsButNotGivenTransactions.Count; i++)
                    {
                        Debug.Log("Transaction started but no receipt - to be invalidated: " + boughtItemsButNotGivenTransactions[i].Properties.StoreId 
                            + ", transaction: " + boughtItemsButNotGivenTransactions[i].Id);
                        Singleton<BelviniaManager>.Instance.InvalidateIAPTransaction(boughtItemsButNotGivenTransactions[i].Id);
                    }
                }
            }
            // Runs after the whole reconciliation, or at once when there is no profile, so callers
            // can rely on it as the completion signal.
            if(callback != null)
            {
                callback();
            }
        }
    }
}
