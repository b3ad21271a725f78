/*
 * Lets the player claim the purchase held in an IAPManager.PurchaseData. Setup stores the data and
 * opens this modal through the screen manager, but only when product and transaction are both
 * present. ClaimClicked registers the package on IAPManager's processing list with
 * ClaimingFinished and ClaimingError as callbacks, then asks IAPManager to validate the product.
 * ClaimClicked also starts a 30-second timer that Update counts down; at zero it hides the waiting
 * popup, reports a Timeout error and closes. ClaimingFinished sends a starter pack to the packs
 * page, a promotion purchase to its promotion data, and anything else to an inventory reload.
 */
using Selrolor.Belvinia.Entities;
using System;
using FenvaLin.ResourcesManagement;
using FenvaLin.Localization;
using FenvaLin.Shop;
using FenvaLin.UI;
using UnityEngine;
using Selrolor.FenvaLin;
using FenvaLin.Player;
using UnityEngine.Purchasing;

namespace Selrolor.FenvaLin
{
    public class IAPGrantedClaimModal : AbstractModalController
    {
        private IAPManager.PurchaseData purchaseData;

        /// <summary>
        /// A value of zero or below means no timeout is running; any positive value is seconds
        /// left.
        /// </summary>
        private float timeoutTimer = -1.0f;

        #region unity
        private void Update()
        {
            if (timeoutTimer > 0.0f)
            {
                // Unscaled time keeps the countdown going even when Time.timeScale is zero.
                timeoutTimer -= Time.unscaledDeltaTime;

                if (timeoutTimer <= 0.0f)
                {
                    Helpers.ShowWaitingPopup(false);
                    ClaimingError(new Exception("Timeout"));
                    Close();
                }
            }
        } 
        #endregion

        public void Setup(IAPManager.PurchaseData _purchaseData)
        {
            purchaseData = _purchaseData;
            // Clearing the timer stops a timeout from an earlier claim from firing against this
            // new purchase.
            timeoutTimer = -1.0f;

            // Without product or transaction the data is still stored, but the modal is not
            // opened.
            if (purchaseData != null && purchaseData.product != null && purchaseData.transaction != null)
            {
                Debug.LogWarning(purchaseData.package.Label.ToString());
                ScreenManager.Instance.OpenInteractiveElement(this);
            }
        }

        public void ClaimClicked() {
            // The timer is armed before the null check, so it also runs when the claim cannot
            // start.
            timeoutTimer = 30;

            if(purchaseData != null && purchaseData.product != null) {
                Debug.Log("IAPGrantedClaimModal::ClaimClicked - product: " + purchaseData.product.definition.storeSpecificId + " - transaction: " + purchaseData.transaction);

                Helpers.ShowWaitingPopup(true);

                // The package is put on the processing list with both callbacks before
                // ValidatePurchase is called on the same product, so the callbacks are in place
                // before validation begins.
                Singleton<IAPManager>.Instance.AddIAPToProcessingList(purchaseData.package, ClaimingFinished, ClaimingError, purchaseData.transaction, purchaseData.product);
                Singleton<IAPManager>.Instance.ValidatePurchase(purchaseData.product);
            } else {
                Debug.LogError("IAPGrantedClaimModal::ClaimClicked - purchaseData or product is null!");
            }

            // The modal closes on both branches; the waiting popup remains until a callback or the
            // timeout hides it.
            Close();
        }

        #region callbacks
        #region ClaimingFinished
        private void ClaimingFinished() {
            Debug.Log("IAPGrantedClaimModal::ClaimingFinished - product: " + purchaseData.product.definition.storeSpecificId);

            var starterPackShopItem = Singleton<ItemDatabase>.Instance.GetStarterPackShopItem();
            
            // A starter pack is recognised by comparing the package label with the starter pack
            // item's IAPLabel.
            if (this.purchaseData != null && purchaseData.package != null && purchaseData.package.Label != null && purchaseData.package.Label.Equals(starterPackShopItem.IAPLabel))
            {
                ((ScreenManager.Instance as FENVALINScreenManager)).refreshUI();

                // The packs page is found among the shop page's content entries by the label
                // "packs", and its PacksController is read from that entry's container.
                PacksController packsController = ((((ScreenManager.Instance as FENVALINScreenManager).ShopScreen) as ShopScreen).pageView.contentList.Find(c => c.label.Equals("packs")).container.GetComponent<PacksController>());
                if (packsController != null)
                {
                    // Completion is handed to the packs controller; the waiting popup is hidden
                    // here only on the branch where no controller is found.
                    packsController.PackPurchaseComplete(starterPackShopItem, purchaseData.package);

                }
                else
                {
                    Helpers.ShowWaitingPopup(false);
                    Debug.LogError("IAPGrantedClaimModal::ClaimingFinished - packsController is null!");
                }
            }
            else
            {
                PromotionStaticData promotionData = null;

                if(purchaseData != null && purchaseData.package != null && purchaseData.package.Label != null)
                {
                    // A promotion is matched when the label equals its default IAP price id,
                    // falling back to its other-group price id.
                    promotionData = GameDataManager.Instance.PromotionsStaticDataList.Find(p => p.PriceIAPDefault.Equals(purchaseData.package.Label));

                    if (promotionData == null)
                    {
                        promotionData = GameDataManager.Instance.PromotionsStaticDataList.Find(p => p.PriceIAPOtherGroup.Equals(purchaseData.package.Label));
                    }
                }

                if (promotionData != null)
                {
                    // The player's running promotion is matched by the same two price ids, in the
                    // same order.
                    PromotionData playerPromotion = GameDataManager.Instance.PlayerStateData.CurrentPlayerPromotions.Find(p => p.StaticData.PriceIAPDefault.Equals(purchaseData.package.Label));

                    if (playerPromotion == null)
                    {
                        playerPromotion = GameDataManager.Instance.PlayerStateData.CurrentPlayerPromotions.Find(p => p.StaticData.PriceIAPOtherGroup.Equals(purchaseData.package.Label));
                    }

                    if (playerPromotion != null)
                    {
                        playerPromotion.PurchaseConfirmed(null, false, true);
                    }
                    else
                    {
                        var promotionMiniDataStatic = GameDataManager.Instance.PromotionsStaticDataList.Find(p => p.PriceIAPDefault.Equals(purchaseData.package.Label));

                        if (promotionMiniDataStatic == null)
                        {
                            promotionMiniDataStatic = GameDataManager.Instance.PromotionsStaticDataList.Find(p => p.PriceIAPOtherGroup.Equals(purchaseData.package.Label));
                        }

                        if (promotionMiniDataStatic != null)
                        {
                            // With no running promotion, a fresh PromotionData is started from the
                            // static id. If it has no bike part special data, it is started again
                            // with the last argument true before the purchase is confirmed.
                            PromotionData promotionMiniData = new PromotionData();
                            promotionMiniData.StartPromotion(promotionMiniDataStatic.Id, false, false, false, false);
                            if (promotionMiniData.BikePartsSpecialData == null || promotionMiniData.BikePartsSpecialData.Count <= 0)
                            {
                                promotionMiniData = new PromotionData();
                                promotionMiniData.StartPromotion(promotionMiniDataStatic.Id, false, false, false, true);
                            }
                            promotionMiniData.PurchaseConfirmed(null, false, true);
                        }
                    }
                }
                else
                {
                    // Other purchases reload the inventory; success refreshes the UI and hides the
                    // popup, while failure only hides the popup.
                    PlayerInventory.Instance.LoadPlayerInventory(() =>
                    {
                        ((ScreenManager.Instance as FENVALINScreenManager)).refreshUI();
                        Helpers.ShowWaitingPopup(false);
                    }, (ex) =>
                    {
                        Helpers.ShowWaitingPopup(false);
                    });
                }
            }
        }
        #endregion

        #region ClaimingError
        /// <summary>
        /// Hides the waiting popup, passes the exception to BelviniaManager.HandleErrors, and logs
        /// it only when it is not null.
        /// </summary>
        private void ClaimingError(Exception ex) {
            Helpers.ShowWaitingPopup(false);

            Singleton<BelviniaManager>.Instance.HandleErrors(ex);

            if (ex != null) Debug.LogError(ex.ToString());
        } 
        #endregion
        #endregion
    }
}
