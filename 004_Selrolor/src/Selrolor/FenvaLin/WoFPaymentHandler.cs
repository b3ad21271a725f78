/*
 * Buys wheel spin tokens through the shop's in-app purchase flow and reports prices and token
 * counts for a single-token package and a token pack. LoadSpinTokenIAP must run first, to find
 * both packages in the feature shop list by label. Until it does, the two buy methods do nothing
 * and the getters return an empty price and zero spins. A purchase shows a waiting popup, buys
 * through ShopManager and reloads the player inventory. It then calls the caller's success
 * callback and logs an analytics event, and each failure path calls the fail callback and hides
 * the popup.
 */
using Selrolor.Belvinia.Entities;
using System;
using FenvaLin.Player;
using FenvaLin.Shop;

namespace Selrolor.FenvaLin
{
    public class WoFPaymentHandler
    {
        public IAPPackage spinTokenPackage { get; private set; }
        public IAPPackage spinTokenPackPackage { get; private set; }

        private const string IAP_LABEL_NAME = "IAP_Spin_Token-1";
        private const string IAP_PACK_LABEL_NAME = "IAP_Spin_Token-5";

        public void BuySingleSpinToken(Action onSuccessCallback, Action onFailCallback)
        {
            // When the package was not loaded, neither callback runs and no popup is shown.
            if (spinTokenPackage != null)
            {
                BuySpinIAP(spinTokenPackage, onSuccessCallback, onFailCallback);
            }
        }

        public void BuySpinTokenPack(Action onSuccessCallback, Action onFailCallback)
        {
            if(spinTokenPackPackage != null)
            {
                BuySpinIAP(spinTokenPackPackage, onSuccessCallback, onFailCallback);
            }
        }

        /// <summary>
        /// After the purchase succeeds, the inventory is reloaded before onSuccessCallback runs, so
        /// the caller sees the new tokens in the local inventory; IAPFinishedCallback then hides
        /// the popup. If only the reload fails, the error goes to BelviniaManager and a server
        /// error popup is shown, even though the purchase step itself succeeded.
        /// </summary>
        public void BuySpinIAP(IAPPackage iap, Action onSuccessCallback, Action onFailCallback)
        {
            Helpers.ShowWaitingPopup(true);
            Singleton<ShopManager>.Instance.BuyIAPPackage(iap, delegate ()
            {
                Singleton<PlayerInventory>.Instance.LoadPlayerInventory(delegate
                {
                    if (onSuccessCallback != null)
                    {
                        onSuccessCallback();
                    }
                    IAPFinishedCallback(iap);
                }, delegate (Exception ex)
                {
                    Singleton<BelviniaManager>.Instance.HandleErrors(ex, null);
                    ((FENVALINScreenManager)ScreenManager.Instance).ShowServerErrorPopup();
                    if (onFailCallback != null)
                    {
                        onFailCallback();
                    }
                    Helpers.ShowWaitingPopup(false);
                });
            }, delegate (Exception ex)
            {
                // The purchase exception is not inspected; only the fail callback runs and the
                // popup is hidden.
                if (onFailCallback != null)
                {
                    onFailCallback();
                }
                Helpers.ShowWaitingPopup(false);
            });
        }

        /// <summary>
        /// Grants tokens straight to the inventory with no store purchase: 10 for the pack label
        /// and 1 for any other label, ignoring the quantity in the package content. It never shows
        /// the waiting popup, but it hides it on every path.
        /// </summary>
        public void BuySpinIAPEditor(IAPPackage iap, Action onSuccessCallback, Action onFailCallback)
        {
            ItemsCollection awardCollection = new ItemsCollection
            {
                { "SPIN_TOKEN", (iap.Label.Equals(IAP_PACK_LABEL_NAME) ? 10u : 1u) }
            };
            Singleton<PlayerInventory>.Instance.AddItems(awardCollection, delegate (bool success)
            {
                // A false result from AddItems is handled like an exception: the fail callback
                // runs and the popup is hidden.
                if (success)
                {
                    if (onSuccessCallback != null)
                    {
                        onSuccessCallback();
                    }
                    IAPFinishedCallback(iap);
                }
                else
                {
                    if (onFailCallback != null)
                    {
                        onFailCallback();
                    }
                    Helpers.ShowWaitingPopup(false);
                }
            }, delegate (Exception ex)
            {
                if (onFailCallback != null)
                {
                    onFailCallback();
                }
                Helpers.ShowWaitingPopup(false);
            });
        }

        private void IAPFinishedCallback(IAPPackage iap)
        {
            Singleton<AdsManager>.Instance.RefreshPlayerConfiguration();
            // Removes the prefix for the event name; for example, IAP_Spin_Token-5 is logged as
            // WoF:IAP:Spin_Token-5.
            string key = iap.Label.Replace("IAP_", string.Empty);
            
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("WoF:IAP:" + key);
            Helpers.ShowWaitingPopup(false);
        }

        public void LoadSpinTokenIAP()
        {
            // The search runs only while one of the two packages is unset. Labels matching neither
            // constant are ignored, and if a label appears twice, the last match wins.
            if (spinTokenPackage == null || spinTokenPackPackage == null)
            {
                System.Collections.Generic.List<IAPPackage> offerItemsList = Singleton<global::FenvaLin.ResourcesManagement.ItemDatabase>.Instance.GetIAPShopList(global::FenvaLin.ResourcesManagement.IAPShopViewEnum.Feature);
                for (int i = 0; i < offerItemsList.Count; i++)
                {
                    if (offerItemsList[i].Label.Equals(IAP_LABEL_NAME))
                    {
                        spinTokenPackage = offerItemsList[i];
                    }
                    else if (offerItemsList[i].Label.Equals(IAP_PACK_LABEL_NAME))
                    {
                        spinTokenPackPackage = offerItemsList[i];
                    }
                }
            }
        }

        public string GetSingleSpinTokenPriceString()
        {
            return GetIAPPriceString(spinTokenPackage);
        }

        public string GetSpinTokenPackPriceString()
        {
            return GetIAPPriceString(spinTokenPackPackage);
        }

        public string GetIAPPriceString(IAPPackage iap)
        {
            if (iap != null)
            {
                // The price comes from the Unity Purchasing product metadata for the package's
                // StoreId, so it is already localized. A missing product or metadata gives an
                // empty string.
                UnityEngine.Purchasing.Product storeProduct = Singleton<IAPManager>.Instance.GetStoreProduct(iap.Content.StoreId);
                return storeProduct != null && storeProduct.metadata != null ? storeProduct.metadata.localizedPriceString : string.Empty;
            }
            
            return string.Empty;
        }

        public int GetSingleSpinTokenSpinsAmount()
        {
            return GetSpinsAmountForIAP(spinTokenPackage);
        }

        public int GetSpinTokenPackSpinsAmount()
        {
            return GetSpinsAmountForIAP(spinTokenPackPackage);
        }

        /// <summary>
        /// Returns the quantity of the first SPIN_TOKEN entry in the package's added values, cast
        /// to int. It returns 0 when the package, its content or its list is null, or when no such
        /// entry exists.
        /// </summary>
        public int GetSpinsAmountForIAP(IAPPackage iap)
        {
            int wofAmount = 0;

            if (iap != null && iap.Content != null && iap.Content.AddedValue != null)
            {
                for (int i = 0; i < iap.Content.AddedValue.Count; i++)
                {
                    if (iap.Content.AddedValue[i].ItemLabel.Equals("SPIN_TOKEN"))
                    {
                        wofAmount = (int)iap.Content.AddedValue[i].Quantity;
                        break;
                    }
                }
            }

            return wofAmount;
        }
    }
}
