/*
 * Wraps a catalog Item for a bike slot, taking its label, its price list and a slot number
 * converted from the item's slotNumber property. Only the first Price entry is used for unlocking,
 * read as C_HARD if present, else C_SOFT.
 */
using System.Collections.Generic;
using Selrolor.Belvinia;
using Selrolor.Belvinia.Entities;

public class BikeSlotStaticData
{
    public BikeSlotStaticData(Item item)
    {
        Name = item.Label;
        Price = item.Content.Price;
        Number = System.Convert.ToInt32(item.Properties["slotNumber"]);
    }

    public string Name { get; private set; }

    public IList<Price> Price { get; private set; }

    public int Number { get; private set; }

    public Price GetUnlockPrice()
    {
        if (Price != null)
            return Price[0];
        
        return null;
    }

    public string GetPrintableUnlockPrice()
    {
        // Example: a first price holding only C_SOFT 250 prints "250", and one holding neither key
        // prints "0".
        if(Price != null)
            return (Price[0].ContainsKey("C_HARD") ? Price[0]["C_HARD"] : (Price[0].ContainsKey("C_SOFT") ? Price[0]["C_SOFT"] : 0)).ToString();

        return "0";
    }

    public bool ShouldDisplayCurrencyIconAsCash()
    {
        if(Price != null)
            return Price[0].ContainsKey("C_HARD");

        return false;
    }
}
