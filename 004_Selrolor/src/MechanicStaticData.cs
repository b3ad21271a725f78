/*
 * Takes a mechanic's label, price list and slot number from an Item; slotNumber goes through
 * Convert.ToInt32, so any convertible property value is accepted.
 */
using System.Collections.Generic;
using Selrolor.Belvinia.Entities;

public class MechanicStaticData
{
    public string               Name { get; private set; }
    public IList<Price>         Price { get; private set; }
    public int                  Number { get; private set; }
   
    public MechanicStaticData(Item item)
    {
        Name = item.Label;
        Price = item.Content.Price;
        Number = System.Convert.ToInt32(item.Properties["slotNumber"]);
    }
}
