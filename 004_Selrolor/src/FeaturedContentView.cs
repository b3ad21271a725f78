/*
 * Detail panel for a featured purchase. buildCard fills the title, price, image and the amount for
 * each currency from a PurchaseCardModel. The confirm button is wired once in Start; pressing it
 * plays a sound and then calls confirmCallback.
 */
using FenvaLin.Localization;
using FenvaLin.ResourcesManagement.Loading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FeaturedContentView : MonoBehaviour

{

    public TextMeshProUGUI labelDescription;
    public TextMeshProUGUI labelPriceReduction;
    public TextMeshProUGUI labelGold;
    public TextMeshProUGUI labelCash;
    public Text labelPrice;


    public Button confirmButton;

    /// <summary>
    /// onConfirm invokes this directly, so it has to be assigned before the button can be pressed.
    /// </summary>
    public System.Action confirmCallback;

    public PurchaseCardModel purchaseModel;

    public Image IAPImage;
    public GameObject AquiredButton;
    private void Start()
    {
        // Start runs once, so the listener is added a single time even when buildCard is called
        // for several models in turn.
        confirmButton.onClick.AddListener(onConfirm);
    }

    private void onConfirm()
    {
        Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");

        confirmCallback();

    }

    public void setAquired()
    {
        AquiredButton.SetActive(true);
    }

    public void buildCard(PurchaseCardModel _purchaseModel)
    {
        AquiredButton.SetActive(false);
        purchaseModel = _purchaseModel;
        labelDescription.text = purchaseModel.title;
        labelPrice.text = purchaseModel.price;
        SpriteLoader.LoadSprite(IAPImage, purchaseModel.bundle, purchaseModel.image);

        int softCurrency = purchaseModel.GetSoftCurrencyValue();
        int premiumCurrency = purchaseModel.GetHardCurrencyValue();

        // Each currency row is toggled through the label's parent object, so a value of 0 or less
        // hides the icon and the number together. A model with 200 soft and 0 hard currency shows
        // only the gold row.
        if (softCurrency > 0)
        {
            labelGold.transform.parent.gameObject.SetActive(true);
            labelGold.text = softCurrency.ToString();
        }
        else
        {
            labelGold.transform.parent.gameObject.SetActive(false);
        }

        if (premiumCurrency > 0)
        {
            labelCash.transform.parent.gameObject.SetActive(true);
            labelCash.text = premiumCurrency.ToString();
        }
        else
        {
            labelCash.transform.parent.gameObject.SetActive(false);
        }

        if (softCurrency > 0 && premiumCurrency > 0)
        {
            labelPriceReduction.gameObject.SetActive(true);
            labelPriceReduction.text = string.Format(Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_PRICE_REDUCTION"), 100);
        }
        else
        {
            labelPriceReduction.gameObject.SetActive(false);
        }
    }
}
