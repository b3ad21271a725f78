/*
 * Shows one morale item as a card inside a modal and buys it with soft currency. Setup stores the
 * item, creates the card on first use and opens the modal. Selecting the card or calling
 * CustomConfirm checks the balance, removes the coins and then adds the items, closing the modal
 * once the inventory call reports success.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;

using Selrolor.FenvaLin;
using System;
using FenvaLin.Player;
using FenvaLin.Shop;
using GameAnalyticsSDK;
using Selrolor.Belvinia.Entities;
using FENVALIN;

public class MoraleItemBuyConfirmationPopup : AbstractModalController
{

	[SerializeField]
	private GameObject prefab;
	[SerializeField]
	private RectTransform parent;

	private GenericPromotionInShop card;
	private MoraleItemData moraleItemData;

	public void Setup (MoraleItemData data)
	{
		
		moraleItemData = data;

		if (moraleItemData != null) {
			// The card is created once and reused by later Setup calls.
			if (card == null) {

				GameObject myCard = Instantiate (prefab, new Vector3 (), Quaternion.identity) as GameObject;
				myCard.transform.SetParent (parent.transform, false);
				myCard.transform.localScale = Vector3.one;
				myCard.transform.localPosition = Vector3.zero;
				card = myCard.GetComponent<GenericPromotionInShop> ();
			}

			card.SetupForMorale(moraleItemData,CardSelected,false);
		}

		// Opens even when data is null.
		Open ();
	}

	private void CardSelected (MoraleItemData moraleItemData)
	{
		CustomConfirm ();
	}

	public void CustomConfirm ()
	{
		if (moraleItemData != null) {
			
			if (PlayerInventory.Instance.SoftCurrencyAmount >= moraleItemData.Cost) {
				Helpers.ShowWaitingPopup(true);
				// The waiting popup stays up across both asynchronous calls and is hidden on each
				// failure path as well as on success.
				PlayerInventory.Instance.RemoveCurrencies(moraleItemData.Cost,0,  (bool success) =>
					{
						if (success)
						{
							Selrolor.Belvinia.Entities.ItemsCollection collection=new Selrolor.Belvinia.Entities.ItemsCollection();
							// Each purchase adds 5 of the item's type.
							collection.Add(MoraleItemTypeHelper.GetMoraleItemLabel(moraleItemData.Type),5);
							Singleton<PlayerInventory>.Instance.AddItems(collection,(bool result)=>
								{
									if (result)
									{
										Singleton<SoundManager>.Instance.PlaySound("BUY");

									(ScreenManager.Instance as FENVALINScreenManager).refreshUI ();
									Close (null);
									Helpers.ShowWaitingPopup(false);
									}
									else
									{
									Helpers.ShowWaitingPopup(false);
									}
								}
								,null,null);

							// Analytics go out as soon as the coins are removed, without waiting
							// for AddItems; casting the item type to MoraleInfluenceType looks up
							// its morale value.
							int moraleValue=Singleton<GameDataManager> .Instance.MoraleInfluences[(MoraleInfluenceType)moraleItemData.Type];
							GameAnalytics.NewDesignEvent("Shop:Morale:Plus" + moraleValue);
							GameAnalytics.NewResourceEvent (GAResourceFlowType.Sink, "C_SOFT".Replace ("_", string.Empty), moraleItemData.Cost, "Morale", "BuyMoraleItem");
							if (IAPManager.Instance.LastIAPMade30MinsAgoIngame ()) {
								GameAnalytics.NewResourceEvent (GAResourceFlowType.Sink, "C_SOFT".Replace ("_", string.Empty), moraleItemData.Cost, "AfterIAP", "Morale");
							}
						} else {
						Helpers.ShowWaitingPopup(false);
						}
					});
			} else {
				Close (null);
				NotEnoughCashModalController buyCashModalController = ScreenManager.Instance.NotEnoughCashModal;

				buyCashModalController.SetModalType (NotEnoughCashModalController.CashModalType.COIN);
				ScreenManager.Instance.OpenInteractiveElement (buyCashModalController);
			}
		} else {
			Debug.LogError ("MoraleItemBuyConfirmationPopup::CustomConfirm - moraleItemData is null!");
		}
	}

	public void CustomClose ()
	{
		Close (null);
	}

	/// <summary>
	/// Only disables the modal; the next screen and the callbacks are ignored.
	/// </summary>
	public override void TransitionOut (UIManager.IInteractiveElement _nextScreen = null, List<Action> callbacks = null)
	{
		Disable ();
	}

}
