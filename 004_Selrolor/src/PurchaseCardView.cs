/*
 * A purchase card with three layouts (gold, money and pack), each made of a panel and a
 * PurchaseContentView bundle of optional widgets. Callers set cardState and call updateState,
 * which shows the matching panel and picks currentContent. buildCard then writes the
 * PurchaseCardModel into whichever widgets that bundle has. It also sets the reduction badge from
 * the reduction field, refreshes the ads badge, loads the image, wires the confirm button and
 * unblocks the card. BlockCard and UnblockCard toggle the bundle's blocker overlay.
 */
using FenvaLin.Localization;
using FenvaLin.ResourcesManagement.Loading;
using TMPro;
using Selrolor.FenvaLin;
using UnityEngine;
using UnityEngine.UI;

public class PurchaseCardView : MonoBehaviour
{
    /// <summary>
    /// Chooses which of the three panels and content bundles updateState activates.
    /// </summary>
    public enum PurchaseCardState
    {
        GOLD,
        MONEY,
        PACK
    }

    public PurchaseCardState cardState;

    public RectTransform panelGold;
    public RectTransform panelMoney;
    public RectTransform panelPack;

    public RectTransform currentPanel;

    public PurchaseContentView moneyContent;
    public PurchaseContentView goldContent;
    public PurchaseContentView packContent;

    /// <summary>
    /// Only updateState sets this field, while buildCard, RefreshAdsModifier, BlockCard and
    /// UnblockCard all read it. updateState therefore has to run before any of them.
    /// </summary>
    public PurchaseContentView currentContent;


    /// <summary>
    /// Serializable so that each layout's widgets can be assigned in the Inspector. Apart from
    /// confirmButton and image, every field is checked before use, so any of them may be left
    /// empty.
    /// </summary>
    [System.Serializable]
    public class PurchaseContentView
    {
        public Text buttonLabel;
        public TextMeshProUGUI descriptionLabel;
        public TextMeshProUGUI titleLabel;
        public TextMeshProUGUI ReductionLabel;
        public TextMeshProUGUI ShadowReductionLabel;
        public TextMeshProUGUI SoftCurrencyLabel;
        public TextMeshProUGUI HardCurrencyLabel;
        public Button confirmButton;
        public Image image;

        public GameObject AdsModifierBackground;
        public GameObject ReductionBackground;
        public GameObject blocker;
    }

    public System.Action<PurchaseCardModel> confirmCallback;

    public PurchaseCardModel purchaseModel;

    /// <summary>
    /// The percentage shown in the reduction badge. Start resets it to 0, and a value of 0 or less
    /// hides the badge.
    /// </summary>
    public int reduction;

    private void Start()
    {
        reduction = 0; 
    }
    private void onConfirm()
    {
        Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");

        confirmCallback(purchaseModel);

    }

    /// <summary>
    /// All three panels are switched off first, so at most one is visible afterwards. A state
    /// outside the three values leaves every panel hidden and currentContent unchanged.
    /// </summary>
    public void updateState()
    {
        panelGold.gameObject.SetActive(false);
        panelMoney.gameObject.SetActive(false);
        panelPack.gameObject.SetActive(false);
        if (cardState == PurchaseCardState.GOLD)
        {
            panelGold.gameObject.SetActive(true);
            currentContent = goldContent;
        }
        else if (cardState == PurchaseCardState.MONEY)
        {
            panelMoney.gameObject.SetActive(true);
            currentContent = moneyContent;
        }
        else if (cardState == PurchaseCardState.PACK)
        {
            panelPack.gameObject.SetActive(true);
            currentContent = packContent;
        }
    }

    internal void buildCard(PurchaseCardModel _purchaseModel)
    {
        purchaseModel = _purchaseModel;
        
        // These checks rely on UnityEngine.Object's bool conversion, which is false for a widget
        // that is unassigned or destroyed.
        if (currentContent.buttonLabel)
        {
            currentContent.buttonLabel.text = purchaseModel.price;
        }

        if (currentContent.titleLabel)
        {
            currentContent.titleLabel.text = purchaseModel.title;
        }

        if (currentContent.descriptionLabel)
        {
            currentContent.descriptionLabel.text = purchaseModel.description;
        }

        if (currentContent.ReductionLabel)
        {

            if (reduction > 0)
            {
                if (currentContent.ReductionBackground != null)
                    currentContent.ReductionBackground.SetActive(true);
                currentContent.ReductionLabel.gameObject.SetActive(true);
                // This is TextMeshPro rich text. With reduction 25 the badge reads "free" and, on
                // the next line, "25%" drawn 20 size units larger. The shadow label copies the
                // same text.
                currentContent.ReductionLabel.text = "free\n<size=+20>" + reduction + "%</size>";
                if (currentContent.ShadowReductionLabel != null)
                {
                    currentContent.ShadowReductionLabel.gameObject.SetActive(true);
                    currentContent.ShadowReductionLabel.text = currentContent.ReductionLabel.text;
                }

            }
            else
            {
                currentContent.ReductionLabel.gameObject.SetActive(false);

                if (currentContent.ReductionBackground != null)
                    currentContent.ReductionBackground.SetActive(false);

                if (currentContent.ShadowReductionLabel != null)
                {

                    currentContent.ShadowReductionLabel.gameObject.SetActive(false);
                }
            }
        }
        else
        {
            // When the bundle has no reduction label, the background and the shadow are still
            // hidden, so neither can show on its own.
            if (currentContent.ReductionBackground != null)
                currentContent.ReductionBackground.SetActive(false);
            if (currentContent.ShadowReductionLabel != null)
            {
            
                currentContent.ShadowReductionLabel.gameObject.SetActive(false);
            }
        }

        RefreshAdsModifier();

        if (currentContent.SoftCurrencyLabel)
        {
            currentContent.SoftCurrencyLabel.text = purchaseModel.GetSoftCurrencyValue().ToString();
        }

        if (currentContent.HardCurrencyLabel)
        {
            currentContent.HardCurrencyLabel.text = purchaseModel.GetHardCurrencyValue().ToString();
        }

        SpriteLoader.LoadSprite(currentContent.image, purchaseModel.bundle, purchaseModel.image);

        // Clearing the listeners first stops repeated buildCard calls from stacking handlers,
        // which would fire confirmCallback several times per tap.
        currentContent.confirmButton.onClick.RemoveAllListeners();
        currentContent.confirmButton.onClick.AddListener(onConfirm);
        UnblockCard();
    }

    public void RefreshAdsModifier()
    {
        if (currentContent.AdsModifierBackground != null)
        {
            // The background shows only when AdsManager.NoAdsAfterIAP returns true for this
            // model's IAP. A bundle without the background skips the check.
            if (Singleton<AdsManager>.Instance.NoAdsAfterIAP(purchaseModel.IAP))
            {
                currentContent.AdsModifierBackground.SetActive(true);
            }
            else
            {
                currentContent.AdsModifierBackground.SetActive(false);
            }
        }
    }

    public void BlockCard()
    {
        if (currentContent.blocker != null) currentContent.blocker.SetActive(true);
    }

    public void UnblockCard()
    {
        if (currentContent.blocker != null) currentContent.blocker.SetActive(false);
    }
}
