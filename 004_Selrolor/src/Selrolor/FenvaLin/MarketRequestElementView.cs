/*
 * Draws one requestable bike part in the market grid with its level, request size, owned count and
 * per-item price, and wires its button according to the market's request limit and the player's
 * soft currency. Views are pooled and reused by ClanMarketMakingRequestsController, so Setup
 * rewrites what it shows.
 */
using FenvaLin.Localization;
using FenvaLin.Player;
using FenvaLin.ResourcesManagement;
using FenvaLin.ResourcesManagement.Loading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.FenvaLin
{
  public class MarketRequestElementView : MonoBehaviour
  {
    [SerializeField]
    private Image bikePartImage;
    [SerializeField]
    private TextMeshProUGUI itemsLevel;
    [SerializeField]
    private TextMeshProUGUI itemsInRequest;
    [SerializeField]
    private TextMeshProUGUI itemsInInventory;
    [SerializeField]
    private TextMeshProUGUI price;
    [SerializeField]
    private Button requestButton;
    [SerializeField]
    private RectTransform levelsPanel;
    [SerializeField]
    private Color notEnoughCoinsTextColor;
    private ClanMarketMakingRequestsController provider;
    private BikePartItem providedItem;

    public void Setup(ClanMarketMakingRequestsController _provider, BikePartItem item, BikePartMarketData marketData)
    {
      this.gameObject.SetActive(true);
      // Moving to last sibling keeps grid order equal to Setup call order.
      this.transform.SetAsLastSibling();
      this.provider = _provider;
      this.providedItem = item;
      SpriteLoader.LoadSprite(this.bikePartImage, item.BundleName, item.ImageName, false, false);
      this.itemsLevel.text = item.Level.ToString() + "<line-height=70%><size=80%> \nlvl";
      this.itemsInRequest.text = marketData.ammountOfElementsInRequest.ToString();
      this.itemsInInventory.text = Singleton<PlayerInventory>.Instance.GetAmountOfBikeParts(item.Type, item.Level).ToString();
      // Per-item price by integer division: a cost of 100 for 3 items shows 33.
      this.price.text = (marketData.costOfRequest / marketData.ammountOfElementsInRequest).ToString();
      // Frame images are shifted 15 units right; other types stay centred.
      this.bikePartImage.rectTransform.anchoredPosition = new Vector2((float) (item.Type == BikePartType.FRAME ? 15 : 0), 0.0f);
      this.SetStateOfButtonAndDescription(marketData.costOfRequest);
    }

    private void SetStateOfButtonAndDescription(int costOfRequest)
    {
      // Listeners are removed first because a reused view would otherwise keep its earlier
      // handler.
      this.requestButton.onClick.RemoveAllListeners();
      // Too few coins still leaves the button clickable, but it then opens the coin shortage modal
      // and the price is tinted; when no new request is allowed the button is simply disabled.
      if (this.provider.CanMakeNewRequest)
      {
        if (Singleton<PlayerInventory>.Instance.SoftCurrencyAmount >= costOfRequest)
        {
          this.requestButton.interactable = true;
          this.requestButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnRequestAvailableButtonClick));
        }
        else
        {
          this.price.color = this.notEnoughCoinsTextColor;
          this.requestButton.interactable = true;
          this.requestButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnNotEnoughCoinsClick));
        }
      }
      else
        this.requestButton.interactable = false;
    }

    private void OnNotEnoughCoinsClick()
    {
      ScreenManager.Instance.NotEnoughCashModal.SetModalType(NotEnoughCashModalController.CashModalType.COIN, true);
      ScreenManager.Instance.OpenInteractiveElement((InteractiveElement) ScreenManager.Instance.NotEnoughCashModal);
    }

    private void OnRequestAvailableButtonClick()
    {
      this.provider.MakeRequest(this.providedItem.ItemName);
    }
  }
}
