/*
 * Shows a confirmation modal for buying a shop pack and fills it from a ShopPackItem. setData
 * turns the rider rarity and speciality icons, the coin range, the bike part preview and the buy
 * button on or off. onConfirm hides the buttons, shows the loader and runs the confirmCallback
 * that the caller supplied. A pack counts as an in-app purchase when its IAP label is neither
 * empty nor "-". For those packs the button shows the store's localized price instead of a coin
 * amount. isIAP and the looked-up package stay in fields so RefreshAdsModifier can read them after
 * setData. Open only resets the close button, confirm button and loader, so the content shown is
 * whatever setData last wrote.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Selrolor.Belvinia.Entities;
using FenvaLin.ResourcesManagement;
using FenvaLin.ResourcesManagement.Loading;
using FenvaLin.Shop;
using FenvaLin.Localization;
using FenvaLin.Defines;
using Selrolor.FenvaLin;
using UnityEngine.Purchasing;

public class BuyShopPackModalController : AbstractModalController
{
    public GameObject loader;
    private bool thinking;

    [SerializeField]
    private TextMeshProUGUI titleLabel;
    [SerializeField]
    private GameObject descriptionContainer;
    [SerializeField]
    private GameObject contentContainer;
    [SerializeField]
    private GameObject buttonContainer;

    [Header("RiderPart")]
    public GameObject RiderParent;
    public GameObject BronzeRarity;
    public GameObject SilverRarity;
    public GameObject GoldRarity;
    public GameObject SprintSpeciality;
    public GameObject ClimberSpeciality;
    public GameObject RoulerSpeciality;
    public GameObject BaroudeurSpeciality;

    [Header("SoftCurrencyReward")]
    public GameObject SoftCurrencyReward;
    public TextMeshProUGUI MinCoinsReward;
    public TextMeshProUGUI MaxCoinsReward;

    [Header("BikePartsReward")]
    public GameObject BikePartsParent;
    public TextMeshProUGUI NumberOfBikeParts;
    public TextMeshProUGUI BikePartRewardLevel;
    public Image FrameImage;
    public Image HandlebarsImage;
    public Image PedalsImage;
    public Image WheelsImage;
    public Image ShiftersImage;

    [Header("ConfirmButton")]
    public TextMeshProUGUI CurrencyAmount;
    public TextMeshProUGUI CurrencyAmountShadow;
    public GameObject HardCurrencyImage;
    public GameObject SoftCurrencyImage;
    public Text IAPPrice;
    public GameObject buyLabel;
    public GameObject buyLabelShadow;

    [Header("Ads Modifier")]
    public GameObject AdsModifierBackground;

    private bool isIAP;
    private IAPPackage iapPackage;

    public override void Open(UnityEngine.Object param = null)
    {
        base.Open(param);

        // The close button is hidden while the mandatory tutorial runs, so the modal cannot be
        // dismissed during it.
        buttonClose.gameObject.SetActive(!TutorialController.IsMandatoryTutorialInProgress());
        confirmButton.gameObject.SetActive(true);
        loader.SetActive(false);
    }

    public override void onConfirm()
    {
        Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
        thinking = true;
        // Both buttons are deactivated before the callback runs, so they cannot be pressed again
        // while the purchase is in progress; only Open brings them back and hides the loader.
        buttonClose.gameObject.SetActive(false);
        confirmButton.gameObject.SetActive(false);
        loader.SetActive(true);
        confirmCallback.Invoke();
    }

    internal void setData(ShopPackItem shopPackItem, bool justPreview = false)
    {
        // justPreview switches to the content title and hides the description and button
        // containers, leaving only the pack contents visible.
        titleLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString(justPreview ? "ID_BUY_SHOP_CONTENT_TITLE" : "ID_BUY_SHOPPACK");
        descriptionContainer.SetActive(!justPreview);
        contentContainer.SetActive(true);
        buttonContainer.SetActive(!justPreview);

        // This flag decides both the button layout below and whether RefreshAdsModifier can show
        // its background.
        isIAP = PackHasIAPLabel(shopPackItem.IAPLabel);

        //BelviniaCyclistCard
        BronzeRarity.SetActive(shopPackItem.BronzeCardProbability != 0);
        SilverRarity.SetActive(shopPackItem.SilverCardProbability != 0);
        GoldRarity.SetActive(shopPackItem.GoldCardProbability != 0);
        // The rider section is shown when at least one rarity has a nonzero probability; for
        // example bronze 0.7, silver 0.3 and gold 0 shows the section with the bronze and silver
        // icons only.
        RiderParent.SetActive(BronzeRarity.activeSelf || SilverRarity.activeSelf || GoldRarity.activeSelf);

        // Speciality icons are toggled from their own probabilities, independently of the rarity
        // checks above.
        SprintSpeciality.SetActive(shopPackItem.SprinterCardProbability != 0);
        ClimberSpeciality.SetActive(shopPackItem.ClimberCardProbability != 0);
        RoulerSpeciality.SetActive(shopPackItem.RoulerCardProbability != 0);
        BaroudeurSpeciality.SetActive(shopPackItem.BarouderCardProbability != 0);

        //CoinReward
        if (shopPackItem.SoftCurrencyRewards.Count > 0)
        {
            // Only the x component of each reward is used, rounded to an int; values 99.6, 250 and
            // 500.4 give min 100 and max 500. The Count check matters because LINQ Max and Min
            // throw on an empty sequence.
            int maxCoins = shopPackItem.SoftCurrencyRewards.Max(r => Mathf.RoundToInt(r.x));
            int minCoins = shopPackItem.SoftCurrencyRewards.Min(r => Mathf.RoundToInt(r.x));
            // A non-empty list whose largest amount rounds to 0 or less still hides the coin
            // section.
            SoftCurrencyReward.SetActive(maxCoins > 0);
            MinCoinsReward.text = minCoins.ToString();
            MaxCoinsReward.text = maxCoins.ToString();
        }
        else
        {
            SoftCurrencyReward.SetActive(false);
        }

        //BikeParts
        if (shopPackItem.MaxNumberOfBikeParts > 0)
        {
            BikePartsParent.SetActive(true);
            // The level is used below as a 1-based index into each part list, so level 1 selects
            // entry 0 and level 3 selects entry 2.
            int bikePartLevel = BikePartsRewardGenerator.GetBikePartLevel();
            // Shows the pack's maximum part count followed by " x", for example "5 x".
            NumberOfBikeParts.text = shopPackItem.MaxNumberOfBikeParts + " x";
            BikePartRewardLevel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_LEVEL") + " " + bikePartLevel;
            BikePartItem bikePart_Frame = Singleton<ItemDatabase>.Instance.GetBikePartList(BikePartType.FRAME)[bikePartLevel - 1];
            BikePartItem bikePart_Handlebar = Singleton<ItemDatabase>.Instance.GetBikePartList(BikePartType.HANDLEBAR)[bikePartLevel - 1];
            BikePartItem bikePart_Pedal = Singleton<ItemDatabase>.Instance.GetBikePartList(BikePartType.PEDAL)[bikePartLevel - 1];
            BikePartItem bikePart_Shifter = Singleton<ItemDatabase>.Instance.GetBikePartList(BikePartType.SHIFTER)[bikePartLevel - 1];
            BikePartItem bikePart_Wheel = Singleton<ItemDatabase>.Instance.GetBikePartList(BikePartType.WHEEL)[bikePartLevel - 1];

            // Each part image is loaded from the bundle and image names of the item chosen for
            // that level.
            SpriteLoader.LoadSprite(FrameImage, bikePart_Frame.BundleName, bikePart_Frame.ImageName);
            SpriteLoader.LoadSprite(HandlebarsImage, bikePart_Handlebar.BundleName, bikePart_Handlebar.ImageName);
            SpriteLoader.LoadSprite(PedalsImage, bikePart_Pedal.BundleName, bikePart_Pedal.ImageName);
            SpriteLoader.LoadSprite(ShiftersImage, bikePart_Shifter.BundleName, bikePart_Shifter.ImageName);
            SpriteLoader.LoadSprite(WheelsImage, bikePart_Wheel.BundleName, bikePart_Wheel.ImageName);
        }
        else
        {
            BikePartsParent.SetActive(false);
        }

        //Setup button
        if (!isIAP)
        {
            SetupButton_NotIAP();
            int softCurrencyPrice = shopPackItem.GetSoftCurrencyPrice();
            int hardCurrencyPrice = shopPackItem.GetHardCurrencyPrice();
            // The displayed price is the larger of the two prices, and the icon belongs to the
            // larger one; soft 0 and hard 50 shows "50" with the hard currency icon, and equal
            // prices show neither icon.
            CurrencyAmountShadow.text = CurrencyAmount.text = Mathf.Max(softCurrencyPrice, hardCurrencyPrice).ToString();
            HardCurrencyImage.SetActive(hardCurrencyPrice > softCurrencyPrice);
            SoftCurrencyImage.SetActive(hardCurrencyPrice < softCurrencyPrice);
        }
        else
        {
            SetupButton_IAP();
            // A label missing from the Packs list yields null, which hides the price text instead
            // of querying the store.
            iapPackage = GetIAPPackege(shopPackItem.IAPLabel);
            if (iapPackage != null)
            {
                Product product = IAPManager.Instance.GetStoreProduct(iapPackage.Content.StoreId);
                IAPPrice.text = product.metadata.localizedPriceString;
            }
            else
            {
                IAPPrice.gameObject.SetActive(false);
            }
        }

        // This runs after isIAP and iapPackage are set. iapPackage is not cleared for non-IAP
        // packs, but the isIAP test comes first, so a package left from an earlier IAP pack is
        // never passed to AdsManager.
        RefreshAdsModifier();
    }

    /// <summary>
    /// IAP layout: only the store price text stays visible, and the coin amount, both currency
    /// icons and the buy labels are hidden.
    /// </summary>
    private void SetupButton_IAP()
    {
        IAPPrice.gameObject.SetActive(true);
        CurrencyAmount.gameObject.SetActive(false);
        CurrencyAmountShadow.gameObject.SetActive(false);
        HardCurrencyImage.SetActive(false);
        SoftCurrencyImage.SetActive(false);
        buyLabel.SetActive(false);
        buyLabelShadow.SetActive(false);
    }

    /// <summary>
    /// Non-IAP layout: the currency icons are not touched here because setData sets them from the
    /// prices right after this call.
    /// </summary>
    private void SetupButton_NotIAP()
    {
        IAPPrice.gameObject.SetActive(false);
        CurrencyAmount.gameObject.SetActive(true);
        CurrencyAmountShadow.gameObject.SetActive(true);
        buyLabel.SetActive(true);
        buyLabelShadow.SetActive(true);
    }

    /// <summary>
    /// Linear search of the Packs list for the first package whose Label equals the given label
    /// exactly; it logs an error and returns null when there is no match.
    /// </summary>
    private IAPPackage GetIAPPackege(string iAPLabel)
    {
        List<IAPPackage> iAPList = Singleton<ItemDatabase>.Instance.GetIAPShopList(IAPShopViewEnum.Packs);
        for (int i = 0; i < iAPList.Count; i++)
            if (iAPLabel.Equals(iAPList[i].Label))
                return iAPList[i];
        Debug.LogError("ShopPackCardView::GetIAPPackage: pack that you are looking for is not in list of pack!");
        return null;
    }

    private void RefreshAdsModifier()
    {
        // The background field may be left unassigned, in which case nothing is toggled.
        if(AdsModifierBackground != null)
        {
            if (isIAP && AdsManager.Instance.NoAdsAfterIAP(iapPackage))
            {
                AdsModifierBackground.SetActive(true);
            }
            else
            {
                AdsModifierBackground.SetActive(false);
            }
        }
    }

    private bool PackHasIAPLabel(string iAPLabel)
    {
        // Both an empty label and the "-" marker mean the pack is bought with in-game currency.
        return !string.IsNullOrEmpty(iAPLabel) && !iAPLabel.Equals("-");
    }
}
