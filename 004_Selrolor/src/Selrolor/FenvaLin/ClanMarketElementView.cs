/*
 * Renders one clan market row: the requester's name, a donated/requested count, the part image and
 * level, a countdown, and a donate button. The button's sprite and interactivity depend on whether
 * the request is fulfilled, ended, the player's own, or matched by a part the player owns. SetData
 * is the entry point and runs again after each donate click. A click raises a local click counter
 * so the shown count and fulfilment move ahead of server data, grants soft currency, removes the
 * part in the currency callback, and appends a donation record to the player's profile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameAnalyticsSDK;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Selrolor.Belvinia;
using Selrolor.Belvinia.Entities;
using FenvaLin.Player;
using FenvaLin.ResourcesManagement;
using FenvaLin.ResourcesManagement.Loading;
using FenvaLin.Localization;
using FenvaLin.Game.Events;

namespace Selrolor.FenvaLin
{
  public class ClanMarketElementView : MonoBehaviour
  {
    /// <summary>
    /// Pedal images are shifted this many units right, and wheel images are scaled by
    /// WHEELS_IMAGE_SCALE, inside SetData.
    /// </summary>
    const int PEDALS_IMAGE_OFFSET = 25;
    const float WHEELS_IMAGE_SCALE = 0.76f;

    System.Action<ClanMarketElementData> onDonateClickAction;


    [SerializeField] TextMeshProUGUI membersName;
    [SerializeField] TextMeshProUGUI bikePartName;
    [SerializeField] TextMeshProUGUI donatedAndRequestedPartsCount;
    [SerializeField] Image bikePartImage;
    [SerializeField] Button donateButton;
    [SerializeField] TextMeshProUGUI statusText;
    [SerializeField] Sprite activeButtonSprite;
    [SerializeField] Sprite fullfilledButtonSprite;
    [SerializeField] Sprite cantDonateButtonSprite;
    [SerializeField] TextMeshProUGUI timer;
    [SerializeField] GameObject timerContainer;
    /// <summary>
    /// Handle of the running countdown, kept so OnDisable can stop it.
    /// </summary>
    Coroutine timeCoroutine;

    ClanMarketElementData providedElementData;
    BikePartItem referencedBikePart;

    int costOfSingleDonation;
    /// <summary>
    /// Counts donate clicks made on this row instance and is added to the server's received count
    /// on every SetData. It is never reset, so it carries across re-renders of the same instance.
    /// </summary>
    int donationClicks = 0; //pary their buttons instantly, that method fixes lack of time to refresh data on server

    private void OnDisable()
    {
      if (timeCoroutine != null)
        StopCoroutine(timeCoroutine);
    }

    public void SetData(ClanMarketElementData data)
    {
      // SetData runs again after every click, so old listeners are removed first. Otherwise
      // SetButtonListener would stack another DonatedClickReaction and one click would donate
      // several times.
      donateButton.onClick.RemoveAllListeners();

      providedElementData = data;

      IfPlayersRequestPlaceAsFirstSibling(providedElementData.IdOfRequester);

      // With 0 requested parts the divisor becomes 1 instead of 0. Otherwise cost 300 for 3 parts
      // gives 100 per donation, and integer division drops remainders, so 100 for 3 gives 33.
      int zeroPartCountIncrementation = 0;
      if (data.AmmountOfRequestedParts == 0)
        zeroPartCountIncrementation++;
      costOfSingleDonation = data.CostInSoftCurrency / (data.AmmountOfRequestedParts + zeroPartCountIncrementation);

      membersName.text = data.NameOfRequester;
      // The shown count is clamped to the requested total, so 4 received plus 2 clicks on a
      // request for 5 shows 5/5 rather than 6/5.
      int donatedParts = data.AmmountOfReceivedParts + donationClicks;
      if (donatedParts > data.AmmountOfRequestedParts)
        donatedParts = data.AmmountOfRequestedParts;
      donatedAndRequestedPartsCount.text = donatedParts.ToString() + "/" + data.AmmountOfRequestedParts.ToString();

      // If the name doesn't resolve to a BikePartItem, the image and level text keep their
      // previous content and PlayerHasNeededBikePart returns false, so the button can't become
      // active.
      referencedBikePart = ItemDatabase.Instance.GetItem(data.NameOfBikePart) as BikePartItem;
      if (referencedBikePart != null)
      {
        SpriteLoader.LoadSprite(bikePartImage, referencedBikePart.BundleName, referencedBikePart.ImageName);
        if (referencedBikePart.Type == BikePartType.WHEEL)
        {
          bikePartImage.transform.localScale = new Vector2(WHEELS_IMAGE_SCALE, WHEELS_IMAGE_SCALE);
        }
        else if (referencedBikePart.Type == BikePartType.PEDAL)
        {
          bikePartImage.rectTransform.anchoredPosition = new Vector2(PEDALS_IMAGE_OFFSET, 0);
        }
        bikePartName.text = referencedBikePart.Level.ToString() + " lvl";
      }

      // Fulfilled once server plus local donations reach the requested count. Unlike the display
      // count this isn't clamped, so 5 donated of 3 requested is fulfilled, and a request for 0
      // parts is always fulfilled.
      int forAlongestFulfillCheckRequestedParts = data.AmmountOfRequestedParts;
      int forAlongestFulfillCheckDonatedParts = data.AmmountOfReceivedParts + donationClicks;
      bool fullfilled;
      if (forAlongestFulfillCheckRequestedParts - forAlongestFulfillCheckDonatedParts > 0)
        fullfilled = false;
      else
        fullfilled = true;

      IfValidStartTimer(data.Ended, data.TimeOfRequest_ticks);
      SetButtonStatus(data.Ended, fullfilled, costOfSingleDonation);
      SetButtonListener();
    }

    /// <summary>
    /// Moves the row to the top of its parent when the current player's profile id matches the
    /// requester id.
    /// </summary>
    private void IfPlayersRequestPlaceAsFirstSibling(string idOfRequester)
    {
      if (idOfRequester.Equals(PlayerProfile.Instance.GetProfile().Id))
      {
        this.transform.SetAsFirstSibling();
      }
    }

    private void IfValidStartTimer(bool ended, long ticks)
    {
      if (ended)
        timerContainer.SetActive(false);
      else
      {
        timerContainer.SetActive(true);
        // Same expiry rule as ClanMarketElementData.Ended: the request time plus the active window
        // in minutes times 600,000,000 ticks per minute.
        long endTicks = ticks + GameDataManager.Instance.ClanMarketTimeLimitations.minutesAfterRequestIsNotActive * 600000000L;
        long remainingTime = endTicks - ServerTime.Now.Ticks;

        // Dividing by 10,000,000 converts ticks to seconds. For example, 5,430 seconds is 90
        // minutes; since that exceeds 3,600 the text is "1h : 30m". For 125 seconds the text is
        // "2m : 5s".
        int remainingSeconds = (int)(remainingTime / 10000000L);
        int minutesLeft = remainingSeconds / 60;
        if (remainingSeconds > 3600)
        {
          int hoursLeft = minutesLeft /60;
          int minutesWithoutHours = minutesLeft % 60;
          timer.text = hoursLeft + "h : " + minutesWithoutHours + "m";
        }
        else
        {
          int secondsWithoutMinutes = remainingSeconds % 60;
          timer.text = minutesLeft + "m : " + secondsWithoutMinutes + "s";
        }

        // A per-second countdown starts only when under an hour remains; longer times stay as a
        // static hours/minutes label until SetData runs again. At exactly 3,600 seconds the label
        // reads "60m : 0s" but no coroutine starts.
        if (remainingSeconds < 3600)
          timeCoroutine = StartCoroutine(CountingTimeCoroutine(remainingSeconds));
      }
    }

    /// <summary>
    /// Counts down locally from secondsLeft to 0 inclusive, one second per step, without rechecking
    /// server time, then hides the timer container. It does not change the button state.
    /// </summary>
    IEnumerator CountingTimeCoroutine(int secondsLeft)
    {
      WaitForSeconds delay = new WaitForSeconds(1);
      
      while (secondsLeft >= 0)
      {
        int minutesLeft = secondsLeft / 60;
        int secondsWithoutMinutes = secondsLeft % 60;
        timer.text = minutesLeft + "m : " + secondsWithoutMinutes + "s";

        secondsLeft--;
        yield return delay;
      }

      timerContainer.SetActive(false);
    }

    /// <summary>
    /// Chooses the button state in priority order. A fulfilled request comes first. Another
    /// player's request is next: active only if not ended and the player owns a matching part. The
    /// player's own request is last and is never donatable. The own-request test compares display
    /// names, while IfPlayersRequestPlaceAsFirstSibling compares profile ids.
    /// </summary>
    void SetButtonStatus(bool ended, bool fullfilled, int costOfSingleDonation)
    {
      if (fullfilled)
      {
        SetButtonFullfilledOrSelfRequestState();
        statusText.text = LocalizationManager.Instance.GetLocalizedString("ID_CLAN_MARKET_FULLFILLED");
      }
      else if (!providedElementData.NameOfRequester.Equals(PlayerProfile.Instance.GetProfile().Name))
      {
        if (!ended)
        {
          if (PlayerHasNeededBikePart())
          {
            SetButtonActiveState();
            // The donate label shows the per-donation soft-currency reward on a second line.
            statusText.text = LocalizationManager.Instance.GetLocalizedString("ID_CLAN_MARKET_DONATE") + "\n" + costOfSingleDonation.ToString();
          }
          else
          {
            SetButtonDontHavePartState();
            statusText.text = LocalizationManager.Instance.GetLocalizedString("ID_CLANS_MARKET_CANT_DONATE");
          }
        }
        else
        {
          SetButtonEndedState();
          statusText.text = LocalizationManager.Instance.GetLocalizedString("ID_CLAN_MARKET_REQUEST_ENDED");
        }
      }
      else
      {
        if (ended)
        {
          SetButtonEndedState();
          statusText.text = LocalizationManager.Instance.GetLocalizedString("ID_CLAN_MARKET_REQUEST_ENDED");        }
        else
        {
          SetButtonDontHavePartState();
          statusText.text = LocalizationManager.Instance.GetLocalizedString("ID_CLANS_MARKET_MY_REQUEST");
        }

        
      }
    }

    void SetButtonActiveState()
    {
      donateButton.interactable = true;
      donateButton.image.sprite = activeButtonSprite;
    }
    void SetButtonFullfilledOrSelfRequestState()
    {
      donateButton.interactable = false;
      donateButton.image.sprite = fullfilledButtonSprite;
    }
    void SetButtonEndedState()
    {
      donateButton.interactable = false;
      donateButton.image.sprite = cantDonateButtonSprite;
    }
    void SetButtonDontHavePartState()
    {
      donateButton.interactable = false;
      donateButton.image.sprite = cantDonateButtonSprite;
    }

    /// <summary>
    /// Matches by part type and level, not by item name; any owned count above zero qualifies.
    /// </summary>
    bool PlayerHasNeededBikePart()
    {
      if (referencedBikePart != null && PlayerInventory.Instance.GetAmountOfBikeParts(referencedBikePart.Type, referencedBikePart.Level) > 0)
      {
        return true;
      }
      else
        return false;
    }

    void SetButtonListener()
    {
      donateButton.onClick.AddListener(DonatedClickReaction);
    }

    /// <summary>
    /// The counter is raised before anything else so the re-render at the end already counts this
    /// donation. The currency grant and part removal go through an inventory callback, and the
    /// final SetData checks part ownership with whatever the inventory holds at that moment.
    /// </summary>
    void DonatedClickReaction()
    {
      donationClicks++;
      AddSoftCurrency_RemoveBikePartInCallback();
      MakeDonation();
      RefreshElementsView();
    }

    void AddSoftCurrency_RemoveBikePartInCallback()
    {
      // Grants costOfSingleDonation of the first currency and 0 of the second. The bike part is
      // removed only if the callback reports proceed.
      PlayerInventory.Instance.AddCurrencies(costOfSingleDonation, 0, RemoveBikePartFromInventory);
    }

    /// <summary>
    /// Refreshes the top UI, removes one item of the referenced part by item name, and logs an
    /// analytics design event whose id has underscores stripped from the item name.
    /// </summary>
    void RemoveBikePartFromInventory(bool proceed)
    {
      if (proceed)
      {
        (ScreenManager.Instance as FENVALINScreenManager).topUI.refresh();

        ItemsCollection toRemove = new ItemsCollection();
        toRemove.Add(referencedBikePart.ItemName, 1);
        Singleton<PlayerInventory>.Instance.RemoveItems(toRemove, null);
        GameAnalytics.NewDesignEvent("Club:MarketDonations:"+referencedBikePart.ItemName.Replace("_", string.Empty), 1);
      }
    }

    /// <summary>
    /// Merges the player's stored donation records from slots 0 to 5 into one collection and
    /// appends a record for this requester and part at the current server time. The collection is
    /// then written back through SaveToJSON for slots 1 to 5.
    /// </summary>
    void MakeDonation()
    {
      string clanMemberDonationsLevel1 = PlayerProfile.Instance.GetBikePartDonations(0);
      string clanMemberDonationsLevel2 = PlayerProfile.Instance.GetBikePartDonations(1);
      string clanMemberDonationsLevel3 = PlayerProfile.Instance.GetBikePartDonations(2);
      string clanMemberDonationsLevel4 = PlayerProfile.Instance.GetBikePartDonations(3);
      string clanMemberDonationsLevel5 = PlayerProfile.Instance.GetBikePartDonations(4);
      string clanMemberDonationsLevel6 = PlayerProfile.Instance.GetBikePartDonations(5);

      ClanMembersBikePartDonations partsDonated = new ClanMembersBikePartDonations();
      partsDonated.donations = new List<BikePartDonation>();
      // Null slots are skipped; each non-null slot is loaded into the same collection with
      // LoadFromJSON(…, true).
      if (clanMemberDonationsLevel1 != null)
        partsDonated.LoadFromJSON(clanMemberDonationsLevel1, true);
      if (clanMemberDonationsLevel2 != null)
        partsDonated.LoadFromJSON(clanMemberDonationsLevel2, true);
      if (clanMemberDonationsLevel3 != null)
        partsDonated.LoadFromJSON(clanMemberDonationsLevel3, true);
      if (clanMemberDonationsLevel4 != null)
        partsDonated.LoadFromJSON(clanMemberDonationsLevel4, true);
      if (clanMemberDonationsLevel5 != null)
        partsDonated.LoadFromJSON(clanMemberDonationsLevel5, true);
      if (clanMemberDonationsLevel6 != null)
        partsDonated.LoadFromJSON(clanMemberDonationsLevel6, true);

      if (partsDonated != null && partsDonated.donations != null)
      {
        partsDonated.donations.Add(new BikePartDonation(providedElementData.IdOfRequester, providedElementData.NameOfBikePart, ServerTime.Now.Ticks));
      }
      else if (partsDonated == null)
      {
        partsDonated = new ClanMembersBikePartDonations();
        partsDonated.donations = new List<BikePartDonation>();
        partsDonated.donations.Add(new BikePartDonation(providedElementData.IdOfRequester, providedElementData.NameOfBikePart, ServerTime.Now.Ticks));
      }
      else if (partsDonated.donations == null)
      {
        partsDonated.donations = new List<BikePartDonation>();
        partsDonated.donations.Add(new BikePartDonation(providedElementData.IdOfRequester, providedElementData.NameOfBikePart, ServerTime.Now.Ticks));
      }

      // Each of slots 1 to 5 is written with the collection's SaveToJSON output for that same
      // number, passing false as the third argument.
      PlayerProfile.Instance.SetBikePartDonations(partsDonated.SaveToJSON(1), 1, false);
      PlayerProfile.Instance.SetBikePartDonations(partsDonated.SaveToJSON(2), 2, false);
      PlayerProfile.Instance.SetBikePartDonations(partsDonated.SaveToJSON(3), 3, false);
      PlayerProfile.Instance.SetBikePartDonations(partsDonated.SaveToJSON(4), 4, false);
      PlayerProfile.Instance.SetBikePartDonations(partsDonated.SaveToJSON(5), 5, false);
    }

    /// <summary>
    /// Re-renders from the unchanged data snapshot. Only donationClicks differs, which is what
    /// moves the count and fulfilment ahead of server data.
    /// </summary>
    void RefreshElementsView()
    {
      SetData(providedElementData);
    }
  }
}
