using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Selrolor.Belvinia.Entities;
using System.Linq;
using UnityEngine.Purchasing;

using Selrolor.FenvaLin;
using FenvaLin.Shop;
using FenvaLin.ResourcesManagement;
using FenvaLin.Localization;
using TMPro;
using GameAnalyticsSDK;

public class PurchasePageController : MonoBehaviour {

	public GameObject cardPrefab;
	public RectTransform cardsContainer;

    public PurchaseCardView.PurchaseCardState pageStateCards;

	public ShopScreen shopScreen;

	public List<PurchaseCardView> cardsList ;

    public GameObject ShopNotInitializedCorrectlyInfoParent;
    public TextMeshProUGUI ShopNotInitializedLabel;

    void Start () {
        bool found = false;

        string key = "ID_SHOP_NOT_INITIALIZED_LOGIN_ITUNES";
#if UNITY_ANDROID
        key = "ID_SHOP_NOT_INITIALIZED_LOGIN_GOOGLE_PLAY";
#endif

        ShopNotInitializedLabel.text = LocalizationManager.Instance.GetLocalizedString(key);

        cardsList = new List<PurchaseCardView>();

		GameObject card ;

        PurchaseCardModel purchaseModel;

        List<IAPPackage> iapItemList = new List<IAPPackage>();

        switch (pageStateCards)
        {
            case PurchaseCardView.PurchaseCardState.GOLD:
                iapItemList = ItemDatabase.Instance.GetIAPShopList(IAPShopViewEnum.SoftCurrency);
                break;
            case PurchaseCardView.PurchaseCardState.MONEY:
                iapItemList = ItemDatabase.Instance.GetIAPShopList(IAPShopViewEnum.HardCurrency);
                break;
            case PurchaseCardView.PurchaseCardState.PACK:
                iapItemList = ItemDatabase.Instance.GetIAPShopList(IAPShopViewEnum.Packs);
                break;
        }

        int minValue = (int)iapItemList.Min(iap => iap.Content.AddedValue.Find(v => v.ItemLabel == "C_HARD").Quantity / Mathf.RoundToInt(float.Parse(iap.Properties["Proposed_Prize"].ToString())));

        for (int i = 0; i < iapItemList.Count; i++) {

            purchaseModel = new PurchaseCardModel();

            Product product = IAPManager.Instance.GetStoreProduct(iapItemList[i].Content.StoreId);

            if (product != null)
            {

                string[] imageSplit = iapItemList[i].Properties["Image"].ToString().Split(':');
                string bundle = imageSplit[0];
                string image = imageSplit[1];

                purchaseModel.price = product.metadata.localizedPriceString; 
                purchaseModel.description = product.metadata.localizedDescription;
                purchaseModel.title = product.metadata.localizedTitle;
                purchaseModel.image = image;
                purchaseModel.bundle = bundle;
                purchaseModel.storeId = iapItemList[i].Content.StoreId;
                purchaseModel.isNonConsumable = product.definition.type == ProductType.NonConsumable;
                purchaseModel.IAP = iapItemList[i];


                // iniciamos el componente que generará las cartas
                card = (GameObject)Instantiate(cardPrefab, cardsContainer.position, Quaternion.identity);
                card.transform.SetParent(cardsContainer, false);

                PurchaseCardView cardComponent = card.GetComponentInChildren<PurchaseCardView>();

                cardComponent.cardState = pageStateCards;

                if (pageStateCards == PurchaseCardView.PurchaseCardState.PACK)
                {
                    if (i == 0)
                    {
                        cardComponent.reduction = 100;
                    }
                    else if (i == 1)
                    {
                        cardComponent.reduction = 185;
                    }
                    else if (i == 2)
                    {
                        cardComponent.reduction = 250;
                    }
                }
                else if(pageStateCards == PurchaseCardView.PurchaseCardState.MONEY)
                {

                    int gemValue = minValue * Mathf.RoundToInt(float.Parse(iapItemList[i].Properties["Proposed_Prize"].ToString()));
                    int itemValue = (int)iapItemList[i].Content.AddedValue.Find(v => v.ItemLabel == "C_HARD").Quantity;

                    cardComponent.reduction = 100 * (itemValue - gemValue) / gemValue;
                }

                cardComponent.updateState();
                cardComponent.buildCard(purchaseModel);
                UpdateCardState(cardComponent);

                cardComponent.confirmCallback = delegate(PurchaseCardModel model)
                {
                    openModal(model);
                };


                cardsList.Add(cardComponent);

                found = true;
			}
		}

        ShopNotInitializedCorrectlyInfoParent.SetActive(!found);
    }

    void UpdateCardState(PurchaseCardView card)
    {
        card.RefreshAdsModifier();

        if (pageStateCards == PurchaseCardView.PurchaseCardState.PACK &&
            FenvaLin.Shop.ShopManager.Instance.IsIAPProductOwned(card.purchaseModel.IAP.Label)) 
        {
            card.BlockCard();
        }
    }

	void openModal(PurchaseCardModel purchaseModel){

        shopScreen.SetLoading(true);

        ShopManager.Instance.BuyIAPPackage(purchaseModel.IAP,
        ()=> 
        {
            SoundManager.Instance.PlaySound("BUY", false);

            AdsManager.Instance.RefreshPlayerConfiguration();

            shopScreen.RefreshShop();

            string productlabel = purchaseModel.IAP.Label.Replace("IAP_", string.Empty);

            if (shopScreen.directEnter)
            {
                GameAnalytics.NewDesignEvent("Shop:CashDirect:" + productlabel);
            }
            else
            {
                GameAnalytics.NewDesignEvent("Shop:CashByPopup:" + productlabel);
            }
        },    
        (error)=>
        {
            shopScreen.SetLoading(false);
        });

	}

    public void Refresh()
    {
        shopScreen.SetLoading(false);

        for (int i = 0; i < cardsList.Count; i++)
        {
            UpdateCardState(cardsList[i]);
        }

        (shopScreen.screenManager as FENVALINScreenManager).refreshUI();
    }
}
