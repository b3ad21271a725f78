/*
 * A shop card for a ShopPackItem. buildCard fills the title, the price (a soft or hard amount, or
 * the store's localized IAP price), the pack icon, specialty markers, rarity card backgrounds, the
 * coin reward and a bike-part reward. It also resets the bike-part animation state. Update then
 * drives that animation: after a rest, the part icon flips horizontally and moves on to the next
 * part type. OnEnable hides the starter pack once its time window has passed or it has been
 * collected. BlockCard and UnblockCard switch between the locked and normal look, and
 * RefreshAdsModifier decides whether the ads badge shows.
 */
using TMPro;
using Selrolor.Belvinia.Entities;
using System.Collections.Generic;
using FenvaLin.Localization;
using FenvaLin.Player;
using FenvaLin.ResourcesManagement;
using FenvaLin.ResourcesManagement.Loading;
using FenvaLin.Shop;
using FenvaLin.TimeManagement;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using FenvaLin.VisualEffects;
using System;
using Selrolor.FenvaLin;

public class ShopPackCardView : MonoBehaviour
{
    private const string STARTER_PACK_LABEL = "IAP_Starter-Pack";
    /// <summary>
    /// Length in seconds of one icon flip: the first half shrinks the icon and the second half
    /// grows it back.
    /// </summary>
    private const float CARD_ANIM = 1f;
    /// <summary>
    /// Seconds the icon rests between flips. buildCard sets the first rest to a random value below
    /// this.
    /// </summary>
    private const float DELAY_BETWEEN_ROTATION = 3f;

    public TextMeshProUGUI Title;
    public GameObject LockedState;
    public GameObject Content;
    public RectTransform RectTransform;
    public Image PackIcon;
    
    public Image LeftBgPart;
    public Image RightBgPart;

    public Color LockedCardColor;
    public Color NormalCardColor;


    [Header("Cyclist")]
    public GameObject SprinterSpecialty;
    public GameObject ClimberSpecialty;
    public GameObject RoulerSpecialty;
    public GameObject BaroudeurSpecialty;

    [Space]
    public GameObject GroupOfThreeParent;
    public Image GroupOfThree_firstCard1;
    public Image GroupOfThree_firstCard2;

    public Image GroupOfThree_secondCard1;
    public Image GroupOfThree_secondCard2;

    public Image GroupOfThree_thirdCard1;
    public Image GroupOfThree_thirdCard2;

    [Space]
    public GameObject GroupOfTwoParent;
    public Image GroupOfTwo_firstCard1;
    public Image GroupOfTwo_firstCard2;
    public Image GroupOfTwo_secondCard1;
    public Image GroupOfTwo_secondCard2;

    [Space]
    public GameObject GroupOfOneParent;
    public Image GroupOfOne_firstCard1;
    public Image GroupOfOne_firstCard2;

    [Header("Coins")]
    public GameObject CoinsParent;
    public TextMeshProUGUI CoinsReward;

    [Header("BikeParts")]
    public BikePartRewardView BikePartRewardView;

    [Header("Button")]
    public TextMeshProUGUI PackPrice;
    public Text IAPPrice;
    public GameObject HardCurrencyIcon;
    public GameObject SoftCurrencyIcon;
    public GameObject plusParent;

    [Header("Ads Modifier")]
    public GameObject AdsModifierBackground;

    [Header("Sprites")]
    public Sprite BronzeCardBg;
    public Sprite SilverCardBg;
    public Sprite GoldCardBg;
    public Action<ShopPackItem> confirmCallback;

    public ShopPackItem ShopPackItem { get; private set; }
    public bool IsStarterPack { get; private set; }
    private Selrolor.Belvinia.Entities.IAPPackage iapPackage;

    private int currentBikePartType;
    /// <summary>
    /// bikePartTimer counts seconds since the last cycle started. bikePartChanged makes sure the
    /// part is swapped only once per flip. bikePartDelayBeforeRotation is the rest time before the
    /// next flip.
    /// </summary>
    private float bikePartTimer;
    private bool bikePartChanged;
    private float bikePartDelayBeforeRotation;

    void Update()
    {
        AnimateBikeParts();
    }

    /// <summary>
    /// Reads ShopPackItem every frame, so buildCard has to run before the first Update.
    /// </summary>
    private void AnimateBikeParts()
    {
        if (ShopPackItem.MaxNumberOfBikeParts > 0)
        {
            bikePartTimer += Time.deltaTime;
            if (bikePartTimer < bikePartDelayBeforeRotation)
                return;

            // This is the time into the flip. With a 3 s rest, a bikePartTimer of 3.25 gives 0.25,
            // which falls in the first half, so the icon's x scale is Lerp(1, 0, 0.5) = 0.5.
            float timer = bikePartTimer - bikePartDelayBeforeRotation;

            if (timer < CARD_ANIM / 2)
            {
                BikePartRewardView.Icon.transform.localScale = new Vector3(Mathf.Lerp(1f, 0f, timer / (CARD_ANIM / 2)), 1f, 1f);
            }
            else if (timer < CARD_ANIM)
            {
                // At the midpoint the icon is flat, so the part type advances here, once, before
                // the icon grows back. SetData gets false, so the amount shows without an "x".
                if (!bikePartChanged)
                {
                    currentBikePartType = (currentBikePartType + 1) % Enum.GetNames(typeof(BikePartType)).Length;
                    BikePartRewardView.SetData((BikePartType)currentBikePartType, ShopPackItem.MaxNumberOfBikeParts, false);
                    bikePartChanged = true;
                }
                BikePartRewardView.Icon.transform.localScale = new Vector3(Mathf.Lerp(0f, 1f, (timer - (CARD_ANIM / 2)) / (CARD_ANIM / 2)), 1f, 1f);
            }
            else
            {
                // After a full flip the scale snaps back to 1 and the timer restarts with the
                // fixed rest, so only the first rest is random.
                BikePartRewardView.Icon.transform.localScale = Vector3.one;
                bikePartTimer = 0f;
                bikePartChanged = false;
                bikePartDelayBeforeRotation = DELAY_BETWEEN_ROTATION;
            }
        }
        else if (BikePartRewardView.gameObject.activeSelf)
        {
            // A pack without bike parts hides the reward view and plusParent. Checking activeSelf
            // first means this happens once rather than on every frame.
            BikePartRewardView.gameObject.SetActive(false);
            plusParent.SetActive(false);
        }
    }

    public void onConfirm()
    {
        Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
        confirmCallback(ShopPackItem);
    }

    void OnEnable()
    {
        // Only a card whose label is the starter pack label is checked here. Any other pack is
        // left as it is.
        if (ShopPackItem != null && ShopPackItem.IAPLabel == STARTER_PACK_LABEL && DontDisplayStarterPack())
        {
            gameObject.SetActive(false);
        }
    }

    bool DontDisplayStarterPack()
    {
        int starterPackAvailivilityMins = GameDataManager.Instance.StarterPackAvailivilityInMinutes;
        var tutorial_finish_time = PlayerProfile.Instance.GetTutorialFinishTicks();
        // TimeSpan.TicksPerMinute is 600,000,000, so a 60-minute window adds 36,000,000,000 ticks
        // to the tutorial finish time. The pack can show only while that sum is still later than
        // ServerTime.Now.
        var standard_starter_pack_available_time_in_ticks = starterPackAvailivilityMins * TimeSpan.TicksPerMinute;
        bool starter_pack_can_be_shown_based_on_time = standard_starter_pack_available_time_in_ticks + tutorial_finish_time > ServerTime.Now.Ticks;

        if (!starter_pack_can_be_shown_based_on_time)
            return true;

        // Even inside the time window, a starter pack that has been finished and collected is
        // hidden.
        if (PlayerProfile.Instance.GetStartedPackFinishedAndCollected())
            return true;

        return false;
    }

    internal void buildCard(ShopPackItem _shopPack)
    {
        ShopPackItem = _shopPack;
        Title.text = Singleton<LocalizationManager>.Instance.GetLocalizedString(ShopPackItem.NameLocId);

        var softPrice = ShopPackItem.GetSoftCurrencyPrice();
        var hardPrice = ShopPackItem.GetHardCurrencyPrice();

        // An empty, null or "-" label means the pack is priced in soft or hard currency. Any other
        // label is looked up as an IAP package in the Packs shop list.
        bool containsIAPLabel = PackHasIAPLabel(_shopPack.IAPLabel);
        if (!containsIAPLabel)
        {
            // Shows the larger of the two prices, with the icon of whichever currency is larger.
            // Soft 0 and hard 50 shows "50" with the hard icon; equal prices show neither icon.
            PackPrice.text = Mathf.Max(softPrice, hardPrice).ToString();
            HardCurrencyIcon.SetActive(softPrice < hardPrice);
            SoftCurrencyIcon.SetActive(softPrice > hardPrice);
            IAPPrice.gameObject.SetActive(false);
            PackPrice.gameObject.SetActive(true);
        }
        else
        {
            PackPrice.gameObject.SetActive(false);
            HardCurrencyIcon.SetActive(false);
            SoftCurrencyIcon.SetActive(false);
            IAPPrice.gameObject.SetActive(true);
            // If the label is not in the list, iapPackage becomes null and IAPPrice keeps its
            // previous text.
            iapPackage = GetIAPPackege(ShopPackItem.IAPLabel);
            if (iapPackage != null)
            {
                Product storeProduct = IAPManager.Instance.GetStoreProduct(iapPackage.Content.StoreId);
                IAPPrice.text = storeProduct.metadata.localizedPriceString;
            }

            // IsStarterPack is set only here, and only to true. RefreshAdsModifier reads it
            // together with iapPackage.
            if (_shopPack.IAPLabel.Equals(STARTER_PACK_LABEL))
            {
                IsStarterPack = true;
            }
        }

        SpriteLoader.LoadSprite(PackIcon, "iap-packs-gfx", ShopPackItem.NameLocId, true, true);

        int iSpecialtyButtonsVisible = 0;
        SprinterSpecialty.SetActive(ShopPackItem.SprinterCardProbability != 0);
        iSpecialtyButtonsVisible += SprinterSpecialty.activeSelf
        ? 1
        : 0;
        ClimberSpecialty.SetActive(ShopPackItem.ClimberCardProbability != 0);
        iSpecialtyButtonsVisible += ClimberSpecialty.activeSelf
        ? 1 : 0;
        RoulerSpecialty.SetActive(ShopPackItem.RoulerCardProbability != 0);
        iSpecialtyButtonsVisible += RoulerSpecialty.activeSelf
        ? 1
        : 0;
        BaroudeurSpecialty.SetActive(ShopPackItem.BarouderCardProbability != 0);
        iSpecialtyButtonsVisible += BaroudeurSpecialty.activeSelf
        ? 1
        : 0;

        // Counts the rarities with a positive probability and shows the card group of that size.
        // With no such rarity, all three groups are hidden.
        int rarity_icon_visible_counter = 0;
        rarity_icon_visible_counter += ShopPackItem.BronzeCardProbability > 0 ? 1 : 0;
        rarity_icon_visible_counter += ShopPackItem.SilverCardProbability > 0 ? 1 : 0;
        rarity_icon_visible_counter += ShopPackItem.GoldCardProbability > 0 ? 1 : 0;

        GroupOfOneParent.SetActive(rarity_icon_visible_counter == 1);
        GroupOfTwoParent.SetActive(rarity_icon_visible_counter == 2);
        GroupOfThreeParent.SetActive(rarity_icon_visible_counter == 3);


        // Backgrounds per slot by RarityId: 1 gives bronze, silver, gold; 2 gives silver, bronze,
        // gold; any other value gives gold, silver, bronze. The group of one uses slot A, the
        // group of two uses A and B, and the group of three uses all three slots.
        Sprite spriteRarityCardA = ShopPackItem.RarityId == 1 ? BronzeCardBg :
                ShopPackItem.RarityId == 2 ? SilverCardBg : GoldCardBg;
        Sprite spriteRarityCardB = ShopPackItem.RarityId == 1 ? SilverCardBg :
                   ShopPackItem.RarityId == 2 ? BronzeCardBg : SilverCardBg;
        Sprite spriteRarityCardC = ShopPackItem.RarityId == 1 ? GoldCardBg :
                   ShopPackItem.RarityId == 2 ? GoldCardBg : BronzeCardBg;

        GroupOfThree_firstCard2.sprite = GroupOfThree_firstCard1.sprite = GroupOfTwo_firstCard2.sprite = GroupOfTwo_firstCard1.sprite = GroupOfOne_firstCard2.sprite = GroupOfOne_firstCard1.sprite = spriteRarityCardA;
        GroupOfThree_secondCard2.sprite = GroupOfThree_secondCard1.sprite = GroupOfTwo_secondCard2.sprite = GroupOfTwo_secondCard1.sprite = spriteRarityCardB;
        GroupOfThree_thirdCard2.sprite = GroupOfThree_thirdCard1.sprite = spriteRarityCardC;

        // The amount shown is the x of the last soft-currency entry, rounded, so 149.6 shows as
        // 150. Whether the coins show depends on the first entry's x being nonzero, so the list
        // must hold at least one entry.
        CoinsReward.text = Mathf.RoundToInt(ShopPackItem.SoftCurrencyRewards[ShopPackItem.SoftCurrencyRewards.Count - 1].x).ToString();
        CoinsParent.SetActive(ShopPackItem.SoftCurrencyRewards[0].x != 0f);

        // Each card gets its own timing from a random first rest below 3 s and a random starting
        // part from 0 to 4, since the int overload of Random.Range excludes 5.
        bikePartDelayBeforeRotation = UnityEngine.Random.Range(0f, DELAY_BETWEEN_ROTATION);
        bikePartTimer = 0f;
        bikePartChanged = false;
        currentBikePartType = UnityEngine.Random.Range(0, 5);
        BikePartRewardView.SetData((BikePartType)currentBikePartType, ShopPackItem.MaxNumberOfBikeParts, false);

        RefreshAdsModifier();
    }

    public void RefreshAdsModifier()
    {
        if (AdsModifierBackground != null)
        {
            // The badge needs both the starter-pack flag and AdsManager.NoAdsAfterIAP returning
            // true for the stored package. A pack without the flag hides it.
            if (IsStarterPack && Singleton<AdsManager>.Instance.NoAdsAfterIAP(iapPackage))
            {
                AdsModifierBackground.SetActive(true);
            }
            else
            {
                AdsModifierBackground.SetActive(false);
            }
        }
    }

    bool PackHasIAPLabel(string iAPLabel)
    {
        return !string.IsNullOrEmpty(iAPLabel) && !iAPLabel.Equals("-");
    }

    IAPPackage GetIAPPackege(string iAPLabel)
    {
        // A linear search by exact, case-sensitive label; the first match wins.
        List<IAPPackage> iaps = Singleton<ItemDatabase>.Instance.GetIAPShopList(IAPShopViewEnum.Packs);
        for (int i = 0; i < iaps.Count; i++)
        {
            if (iAPLabel.Equals(iaps[i].Label))
            {
                return iaps[i];
            }
        }
        Debug.LogError("ShopPackCardView::GetIAPPackage: pack that you are looking for is not in list of pack!");
        return null;
    }

    /// <summary>
    /// Returns the card's centre in world space as the mean of its four corners. Through
    /// widthOfRectangle it also returns the world-space width divided by Screen.width.
    /// </summary>
    public Vector3 GetCardPosition(out float widthOfRectangle)
    {
        Vector3[] vCorners = new Vector3[4];
        RectTransform.GetWorldCorners(vCorners);
        Vector3 vPosition = Vector3.zero;

        //get center
        float topMost = float.MaxValue;
        // topMost ends as the smallest corner x and lowestBottom as the largest, so their
        // difference is the horizontal extent. Corners at x 100 and 400 on a 1000-pixel-wide
        // screen give 0.3.
        float lowestBottom = float.MinValue;

        for (int i = 0; i < vCorners.Length; i++)
        {
            vPosition += vCorners[i];
            if (vCorners[i].x < topMost)
                topMost = vCorners[i].x;
            if (vCorners[i].x > lowestBottom)
                lowestBottom = vCorners[i].x;
        }
        widthOfRectangle = (lowestBottom - topMost) / Screen.width;

        return vPosition / vCorners.Length;
    }

    /// <summary>
    /// Hides the content, shows the locked overlay, tints both background halves with
    /// LockedCardColor and hides the ads badge. UnblockCard reverses this and lets
    /// RefreshAdsModifier decide the badge again.
    /// </summary>
    public void BlockCard()
    {
        Content.SetActive(false);
        LockedState.SetActive(true);        
        LeftBgPart.color = RightBgPart.color = LockedCardColor;
        AdsModifierBackground.SetActive(false);
    }

    public void UnblockCard()
    {
        Content.SetActive(true);
        LockedState.SetActive(false);
        LeftBgPart.color = RightBgPart.color =  NormalCardColor;
        RefreshAdsModifier();
    }

}
