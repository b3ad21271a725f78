using UnityEngine;
using System.Collections.Generic;
using Selrolor.Belvinia.Entities;
using UnityEngine.Purchasing;
using System;
using FenvaLin.Shop;
using FenvaLin.Localization;
using FenvaLin.ResourcesManagement;

public class FeaturedController : MonoBehaviour
{
    public InfinityScroller featuredScroller;
    private List<FeaturedContentView> featuredContents;
    public List<FeaturedCardView> featuredCards;
    public List<PurchaseCardModel> purchaseModelList;
    public ShopScreen shopScreen;
    private bool firstEntry;

    public GameObject ShopNotInitializedCorrectlyInfoParent;
    public TMPro.TextMeshProUGUI ShopNotInitializedLabel;

    void Start()
    {
        bool isShopCorrectlyInitialized = false;
        string text = "ID_SHOP_NOT_INITIALIZED_LOGIN_ITUNES";
#if UNITY_ANDROID
        text = "ID_SHOP_NOT_INITIALIZED_LOGIN_GOOGLE_PLAY";
#endif
        ShopNotInitializedLabel.text = LocalizationManager.Instance.GetLocalizedString(text);

        firstEntry = true;
        PurchaseCardModel m;

        List<IAPPackage> items = new List<IAPPackage>();
        List<IAPPackage> SoftCurrency = ItemDatabase.Instance.GetIAPShopList(IAPShopViewEnum.SoftCurrency);
        List<IAPPackage> HardCurrency = ItemDatabase.Instance.GetIAPShopList(IAPShopViewEnum.HardCurrency);
        List<IAPPackage> Packs = ItemDatabase.Instance.GetIAPShopList(IAPShopViewEnum.Packs);
        items = ItemDatabase.Instance.GetIAPShopList(IAPShopViewEnum.Feature);
        if (SoftCurrency.Count >= 2) items.Add(SoftCurrency[SoftCurrency.Count - 2]);
        if (HardCurrency.Count >= 2) items.Add(HardCurrency[HardCurrency.Count - 2]);
        if (Packs.Count > 0) items.Add(Packs[0]);
        purchaseModelList = new List<PurchaseCardModel>();
        for (int i = 0, len = items.Count; i < len; i++)
        {//if some Dbase on Google Play not created then we have infinity loading
            Product product = IAPManager.Instance.GetStoreProduct(items[i].Content.StoreId);
            if (product != null)
            {
                string[] assetFileName = items[i].Properties["Image"].ToString().Split(':');
                string imageBundle = assetFileName[0];
                string image = assetFileName[1];
                m = new PurchaseCardModel();
                m.price = product.metadata.localizedPriceString;
                m.description = product.metadata.localizedDescription;
                m.title = product.metadata.localizedTitle;
                m.image = image;
                m.bundle = imageBundle;
                m.isNonConsumable = product.definition.type == ProductType.NonConsumable;
                m.storeId = items[i].Content.StoreId;
                m.IAP = items[i];
                purchaseModelList.Add(m);
                isShopCorrectlyInitialized = true; // At least one item has been loaded
            }
        }
        ShopNotInitializedCorrectlyInfoParent.SetActive(!isShopCorrectlyInitialized);
    }

    public void goTo(int i)
    {
        if (featuredScroller.page == i || featuredScroller.snapping)
            return;
        bool shouldDirect = featuredScroller.page > i;
        if (Mathf.Abs(featuredScroller.page) + Mathf.Abs(i) == 2)
            shouldDirect = !shouldDirect;
        featuredScroller.snapPage(shouldDirect);
        updatePage();
    }

    void updatePage()
    {
        for (int i = 0; i < featuredCards.Count; ++i)
        {
            featuredCards[i].unselected();
            if (i < purchaseModelList.Count)
                featuredCards[i].buildCard(purchaseModelList[i]);
            if (i < purchaseModelList.Count && 
                purchaseModelList[i].isNonConsumable && 
                ShopManager.Instance.IsIAPProductOwned(purchaseModelList[i].IAP.Label))
            {
                featuredContents[i].setAquired();
                featuredCards[i].setAquired();
            }
        }
        if (featuredScroller.page >= 0 && featuredScroller.page < featuredCards.Count)
            featuredCards[featuredScroller.page].selected();
    }

    void Update()
    {
        if (firstEntry && featuredScroller.cardPrefabList.Count > 0)
            configFirstStepEntry();
    }

    void configFirstStepEntry()
    {
        firstEntry = false;
        featuredContents = new List<FeaturedContentView>();
        FeaturedContentView c;
        for (int i = 0; i < featuredScroller.lanes[0].Count && i < purchaseModelList.Count; ++i)
        {
            c = featuredScroller.lanes[0][i].GetComponent<FeaturedContentView>();
            featuredContents.Add(c);
            c.buildCard(purchaseModelList[i]);
            PurchaseCardModel m = c.purchaseModel;
            c.confirmCallback = delegate { openModal(m); };
        }
        featuredScroller.changePageCallback = updatePage;
        updatePage();
    }

    void openModal(PurchaseCardModel purchaseModel)
    {
        shopScreen.SetLoading(true);
        ShopManager.Instance.BuyIAPPackage(purchaseModel.IAP, delegate
        {
            Singleton<SoundManager>.Instance.PlaySound("BUY");
            shopScreen.RefreshShop();
        }, delegate (Exception ex)
        {
            shopScreen.SetLoading(false);
        });
    }
}
