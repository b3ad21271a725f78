/*
 * Shows a fading confirmation dialog for one bike-part request, runs the caller's callback at most
 * once on confirm, then spins a loading indicator until StartClosing fades it out. While open it
 * registers itself with ClanSystem so the clan system can close it.
 */
using Selrolor.Social.Clans;
using System;
using System.Collections;
using FenvaLin.Localization;
using FenvaLin.ResourcesManagement;
using FenvaLin.ResourcesManagement.Loading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.FenvaLin
{
  public class MarketRequestConfirmationPopup : MonoBehaviour
  {
    [SerializeField]
    private float fadeSpeed = 3f;
    private Action<BikePartRequest> onConfirmClick;
    private BikePartRequest requestedBikePart;
    [SerializeField]
    private CanvasGroup canvasGroup;
    [SerializeField]
    private TextMeshProUGUI bodyText;
    [SerializeField]
    private TextMeshProUGUI priceOfRequest;
    [SerializeField]
    private Image bikePartImage;
    [SerializeField]
    private Button confirmationButton;
    [SerializeField]
    private Button cancelButton;
    [SerializeField]
    private GameObject loadingIndicator;
    private Coroutine loadingCoroutine;

    public void SetupDataAndOpen(BikePartRequest request, Action<BikePartRequest> onConfirmCallback)
    {
      this.requestedBikePart = request;
      this.onConfirmClick = onConfirmCallback;
      BikePartItem bikePartItem = Singleton<ItemDatabase>.Instance.GetItem(request.bikePartName) as BikePartItem;
      // Body reads the localized prompt, then amount, part name and level, for example an amount
      // of 5 at level 3 ends in "5 <name> lvl 3?"; the price shows the full request cost.
      this.bodyText.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_MARKET_REQUEST_CONFIRM_BODY") + " " + request.ammountOfElementsRequested + " " + bikePartItem.Name + " lvl " + bikePartItem.Level + "?";
      this.priceOfRequest.text = request.costInSoftCurrency.ToString();
      SpriteLoader.LoadSprite(this.bikePartImage, bikePartItem.BundleName, bikePartItem.ImageName, false, false);
      this.confirmationButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnConfirmButtonClick));
      this.Open();
    }

    /// <summary>
    /// The callback is cleared after running so repeated clicks cannot run it again; the confirm
    /// button is hidden and cancel disabled while the result is awaited.
    /// </summary>
    private void OnConfirmButtonClick()
    {
      if (this.onConfirmClick != null)
        this.onConfirmClick(this.requestedBikePart);
      this.onConfirmClick = null;
      this.cancelButton.interactable = false;
      this.confirmationButton.gameObject.SetActive(false);
      this.loadingCoroutine = this.StartCoroutine(this.LoadingIndicatorTurner());
    }

    /// <summary>
    /// Turns the indicator 200 degrees per second around z; unscaled time keeps it spinning when
    /// the time scale is 0. Runs until stopped on close.
    /// </summary>
    private IEnumerator LoadingIndicatorTurner()
    {
      while (true)
      {
        this.loadingIndicator.transform.eulerAngles += new Vector3(0.0f, 0.0f, Time.unscaledDeltaTime * 200f);
        yield return null;
      }
    }

    private void Open()
    {
      this.confirmationButton.gameObject.SetActive(true);
      this.gameObject.SetActive(true);
      this.cancelButton.interactable = true;
      this.StartCoroutine(this.FadeIn());
      ClanSystem.PopupOpened = true;
      ClanSystem.CloseAdditionalPopup = new Action(this.StartClosing);
    }

    /// <summary>
    /// ClanSystem flags are cleared at once, before the fade finishes.
    /// </summary>
    public void StartClosing()
    {
      this.StartCoroutine(this.FadeOutAndContiunueOnClose());
      ClanSystem.PopupOpened = false;
      ClanSystem.CloseAdditionalPopup = null;
    }

    /// <summary>
    /// Alpha rises by deltaTime times fadeSpeed each frame, so the default speed of 3 takes about a
    /// third of a second.
    /// </summary>
    private IEnumerator FadeIn()
    {
      float i = 0.0f;
      while (i < 1.0)
      {
        i += Time.deltaTime * this.fadeSpeed;
        this.canvasGroup.alpha = i;
        yield return null;
      }
    }

    /// <summary>
    /// Only after alpha reaches 0 is the listener removed, the spinner stopped and the object
    /// hidden.
    /// </summary>
    private IEnumerator FadeOutAndContiunueOnClose()
    {
      float i = 1f;
      while (i > 0.0)
      {
        i -= Time.deltaTime * this.fadeSpeed;
        this.canvasGroup.alpha = i;
        yield return null;
      }
      this.confirmationButton.onClick.RemoveListener(new UnityEngine.Events.UnityAction(this.OnConfirmButtonClick));
      this.onConfirmClick = null;
      if (this.loadingCoroutine != null)
        this.StopCoroutine(this.loadingCoroutine);
      this.gameObject.SetActive(false);
    }
  }
}
