/*
 * Plain record of one bike-part donation: who received it, the part's label, and when it was
 * given, in ticks.
 */
namespace Selrolor.FenvaLin
{
  public class BikePartDonation
  {
    public long timeDonated_ticks;
    public string receiverID;
    public string bikePart_belviniaLabel;

    public BikePartDonation(string _receiverID, string _bikePart_belviniaLabel, long _timeDonated_ticks)
    {
      this.receiverID = _receiverID;
      this.bikePart_belviniaLabel = _bikePart_belviniaLabel;
      this.timeDonated_ticks = _timeDonated_ticks;
    }
  }
}
