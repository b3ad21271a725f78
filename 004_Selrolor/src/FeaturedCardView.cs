/*
 * Fills a featured purchase card from a PurchaseCardModel. buildCard hides the acquired marker,
 * stores the model, writes the price and title, and loads the image. selected, unselected and
 * setAquired then toggle the highlight and the acquired marker.
 */
using FenvaLin.Localization;
using FenvaLin.ResourcesManagement.Loading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FeaturedCardView : MonoBehaviour
{
    public Button contentButton;

    public CanvasGroup canvasGroup;

    public Text labelPrice;
    public TextMeshProUGUI labelDescription;
    public TextMeshProUGUI labelPriceReduction;


    public PurchaseCardModel purchaseModel;

    public Image SelectedImage;
    public Image IAPImage;
    public GameObject AquiredButton;

    public void selected()
    {
        SelectedImage.gameObject.SetActive(true);
    }
    public void unselected()
    {
        SelectedImage.gameObject.SetActive(false);
    }
    public void setAquired()
    {
        AquiredButton.SetActive(true);
    }
    internal void buildCard(PurchaseCardModel _purchaseModel)
    {
        // Every build starts with the acquired marker hidden, so setAquired has to be called after
        // buildCard for the marker to show.
        AquiredButton.SetActive(false);
        purchaseModel = _purchaseModel;
        labelPrice.text = purchaseModel.price;
        labelDescription.text = purchaseModel.title;
        SpriteLoader.LoadSprite(IAPImage, purchaseModel.bundle, purchaseModel.image);

        int softCurrency = purchaseModel.GetSoftCurrencyValue();
        int premiumCurrency = purchaseModel.GetHardCurrencyValue();

        // The reduction label appears only when the model gives both soft and hard currency above
        // zero. Its localized format string receives the fixed value 100.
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
