/*
 * Serializable record of one clan member's bike-part request, with the part, amount and cost
 * copied from market data when it is made, plus flags for ended and collected.
 */
using System;

namespace Selrolor.FenvaLin
{
  [Serializable]
  public class BikePartRequest
  {
    public long timeRequested_ticks;
    public string askerID;
    public string askerName;
    public string bikePartName;
    public int ammountOfElementsRequested;
    public int costInSoftCurrency;
    public bool ended;
    public bool collected;

    /// <summary>
    /// Label, amount and cost are copied from the market data, so later changes to that entry do
    /// not alter this request; collected starts false.
    /// </summary>
    public BikePartRequest(string _askerID, string _askerName, BikePartMarketData _bikePartData, long _timeRequested_ticks, bool _ended)
    {
      this.askerID = _askerID;
      this.askerName = _askerName;
      this.bikePartName = _bikePartData.bikePart_belviniaLabel;
      this.ammountOfElementsRequested = _bikePartData.ammountOfElementsInRequest;
      this.costInSoftCurrency = _bikePartData.costOfRequest;
      this.timeRequested_ticks = _timeRequested_ticks;
      this.ended = _ended;
    }

    public void MarkAsCollected()
    {
      this.collected = true;
    }
  }
}
