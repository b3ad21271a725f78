/*
 * Holds a read-only snapshot of one bike-part request for a clan market row. The constructor
 * copies the request's fields plus a donation count supplied by the caller. Whether the request
 * has ended is worked out again on every read, from the request time, the configured active window
 * and the current server time.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.FenvaLin
{
  public class ClanMarketElementData
  {
    string idOfRequester;
    string nameOfRequester;
    string nameOfBikePart;

    int ammountOfRequestedParts;
    int ammountOfReceivedParts;
    int costInSoftCurrency;

    string bikePart_belviniaLabel;
    bool ended;
    long timeOfRequest_ticks; //in ticks

    /// <summary>
    /// _ammountOfDonations is stored exactly as given. The list controller passes either the number
    /// of matching donations or 0 for a newly added request.
    /// </summary>
    public ClanMarketElementData(BikePartRequest _request, int _ammountOfDonations)
    {
      idOfRequester = _request.askerID;
      nameOfRequester = _request.askerName;
      nameOfBikePart = _request.bikePartName;

      ammountOfRequestedParts = _request.ammountOfElementsRequested;
      ammountOfReceivedParts = _ammountOfDonations;

      bikePart_belviniaLabel = _request.bikePartName;
      ended = _request.ended;
      costInSoftCurrency = _request.costInSoftCurrency;

      timeOfRequest_ticks = _request.timeRequested_ticks;
    }

    public string IdOfRequester
    {
      get
      {
        return idOfRequester;
      }
    }

    public string NameOfRequester
    {
      get
      {
        return nameOfRequester;
      }
    }

    public int AmmountOfRequestedParts
    {
      get
      {
        return ammountOfRequestedParts;
      }
    }

    public int AmmountOfReceivedParts
    {
      get
      {
        return ammountOfReceivedParts;
      }
    }

    public int CostInSoftCurrency
    {
      get
      {
        return costInSoftCurrency;
      }
    }

    public string NameOfBikePart
    {
      get
      {
        return nameOfBikePart;
      }
    }

    public bool Ended
    {
      get
      {
        // 600000000 ticks is one minute (10,000,000 ticks per second times 60). With a 30-minute
        // window, a request made at tick T reads as ended once server time passes T +
        // 18,000,000,000. Because this is recomputed on each get, the same instance can switch
        // from active to ended while it is displayed.
        return timeOfRequest_ticks + Singleton<GameDataManager>.Instance.ClanMarketTimeLimitations.minutesAfterRequestIsNotActive*600000000L < ServerTime.Now.Ticks;
      }
    }

    public long TimeOfRequest_ticks
    {
      get
      {
        return timeOfRequest_ticks;
      }
    }
  }
}
