/// <summary>
/// Ticket settings: refill interval in minutes, cap and refill price.
/// </summary>
public class TicketsStaticData
{

    public int MinutesToRefill;
    public int MaxTickets;
    public uint RefillPrice;

}
