/*
 * Front end for shop purchases. Item and package buys first check locally that the player's
 * resources cover the price; they then send a buy request with the profile's account and profile
 * ids, and route the result through OnPurchaseSuccess or OnPurchaseFail, which skip null
 * callbacks. Purchases of IAP packs are matched against the store's bought non-consumables to
 * block repeats, and restoring adds the contents of owned packs that the inventory lacks.
 * Ownership of a pack means that the inventory holds a key equal to the pack's label.
 */
using Selrolor.Belvinia.Entities;
using System;
using System.Collections.Generic;
using UnityEngine;
using Selrolor.FenvaLin;
using FenvaLin.Player;
using FenvaLin.ResourcesManagement;

namespace FenvaLin.Shop
{
    public class ShopManager : Singleton<ShopManager>
	{
        private List<string> boughtProductsIdList;

        public void BuyItem(InventoryItem item, Price price, Action onSuccess, Action<Exception> onFail, int quantity = 1) 
		{
			// When resources are short, no request is sent, and the caller gets an exception
			// through onFail, or nothing at all if onFail is null.
			if (Singleton<PlayerInventory>.Instance.HasEnoughResourcesForPrice (price)) {
				BelviniaItemsRequests.BuyItem (item.belviniaItem, price, Singleton<PlayerProfile>.Instance.GetProfile ().AccountId, Singleton<PlayerProfile>.Instance.GetProfile ().Id, bt => OnPurchaseSuccess (bt, onSuccess),
					ex => OnPurchaseFail (ex, onFail), quantity);
			} else if (onFail != null) {
				onFail (new Exception ("Not enough resources for this item"));
			}
		}

        public void BuyPackage(ItemPackage package, Price price, Action onSuccess, Action<Exception> onFail) 
		{
			if (Singleton<PlayerInventory>.Instance.HasEnoughResourcesForPrice (price)) {
				BelviniaItemsRequests.BuyItemPackage (package, price, Singleton<PlayerProfile>.Instance.GetProfile ().AccountId, Singleton<PlayerProfile>.Instance.GetProfile ().Id,
					bt => OnPurchaseSuccess (bt, onSuccess), ex => OnPurchaseFail (ex, onFail), 1);
			} else if (onFail != null) {
				onFail (new Exception ("Not enough resources for this package"));
			}
		}

		public void BuyIAPPackage (IAPPackage _package, Action onSuccess, Action<Exception> onFail) {
			// The waiting popup is shown first and is hidden on every exit path below, including
			// the early "already bought" return.
			Helpers.ShowWaitingPopup (true);

			List<string> ids = IAPManager.Instance.GetBoughtNonConsumables ();
			List<IAPPackage> iaps = ItemDatabase.Instance.GetIAPShopList(IAPShopViewEnum.Packs);

			foreach (string id in ids) {
				// Each owned store id is mapped to the pack whose StoreId matches it. Ids with no
				// matching pack yield null, so they never match a non-null _package.
				IAPPackage p = iaps.Find (iap => iap.Content.StoreId == id);
				if (p == _package) {
					Helpers.ShowWaitingPopup (false);
					if (onFail != null) {
						onFail(new Exception("Already bought this item"));
					}
					return;
				}
			}
			IAPManager.Instance.BuyIAP (_package, () => {
				Helpers.ShowWaitingPopup (false);
				onSuccess();
			}, (ex) => {
				Helpers.ShowWaitingPopup (false);
				onFail(ex);
			});
		}

		public void RestoreIAPPurchases(Action callback) {

			// Totals are gathered per item label across all restored packs. For example, two packs
			// that each add 100 of the same label end up as one entry of 200.
			ItemsCollection iaps = new ItemsCollection ();

			List<string> ids = IAPManager.Instance.GetBoughtNonConsumables ();
			List<IAPPackage> allIAPS = ItemDatabase.Instance.GetIAPShopList (IAPShopViewEnum.Packs);

			foreach (string id in ids) {
				Debug.Log("[Restore] StoreId: " + id);
				IAPPackage package = allIAPS.Find (iap => iap.Content.StoreId == id);
				if (package == null) {
					continue;
				}
				Debug.Log("[Restore] package.label: " + package.Label);
				// A pack is restored only when the inventory has no entry keyed by the pack's
				// label, so packs already marked as owned are skipped.
				if (!PlayerInventory.Instance.GetInventory().ContainsKey(package.Label)) {
					Debug.Log("[Restore] Restoring: " + package.Label);
					foreach (var item in package.Content.AddedValue) {
						if (iaps.ContainsKey(item.ItemLabel)) {
							iaps[item.ItemLabel] += item.Quantity;
						} else {
							iaps.Add(item.ItemLabel, item.Quantity);
						}
					}
				}
			}

			// The callback runs whether or not anything was restored. When items are added, it
			// runs only from the success handler, because the failure handler passed is null.
			if (iaps.Count > 0) {
				PlayerInventory.Instance.AddItems (iaps, success => {
					Debug.Log("[Restore] Restored purchases!");
					if (callback != null) {
						callback();
					}
				}, null, null);
			} else {
				Debug.Log("[Restore] Nothing to restore!");
				if (callback != null) {
					callback();
				}
			}
		}

        private void OnPurchaseSuccess(BuyTransaction bt, Action onSuccess) 
		{
            if (onSuccess != null) {
			    onSuccess();
            }
        }
			
        private void OnPurchaseFail(Exception ex, Action<Exception> onFail) 
		{
			// The failure is logged before it is forwarded, so it is recorded even when onFail is
			// null.
			Debug.LogError("[ShopManager] OnPurchaseFail. ex:" + ex.Message);
            if (onFail != null) {
                onFail(ex);
            }
		}

		
		public bool IsIAPProductOwned (string label)
		{
			Debug.Log("[IAP] final label: " + label);			
			Debug.Log("Player has item: " + PlayerInventory.Instance.GetInventory().ContainsKey(label));
			
			// The same label-key test that restore uses to decide whether a pack is already owned.
			return PlayerInventory.Instance.GetInventory().ContainsKey(label);
		}
    }
}
