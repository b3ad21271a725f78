using System.Collections.Generic;
using FenvaLin.ResourcesManagement;
using Selrolor.Belvinia.Entities;
using Selrolor.FenvaLin;

// What an opened cyclist pack gives. Without a cyclist the soft currency is multiplied by 1 + softCurrencyMultiplier.
public class ShopPackReward
{
    public CyclistStaticData cyclistData;
    public Dictionary<BikePartType, uint> bikeParts;
    public uint softCurrency;
    public uint softCurrencyMultiplier;

    public ShopPackReward(CyclistStaticData _cyclistData, Dictionary<BikePartType, uint> _bikeParts, uint _softCurrency, uint _softCurrencyMultiplier)
    {
        cyclistData = _cyclistData;
        bikeParts = _bikeParts;
        softCurrency = _softCurrency;
        softCurrencyMultiplier = _softCurrencyMultiplier;
    }

    public ItemsCollection GenerateItemCollection()
    {
        ItemsCollection items = new ItemsCollection();

        if (cyclistData != null)
        {
            items.Add(ItemDatabase.Instance.GetCyclistItemByID(cyclistData.CyclistId).label, 1);
        }

        BikePartsRewardGenerator.AddToItemsCollection(ref items, bikeParts);

        uint soft = softCurrency * (cyclistData == null ? 1 + softCurrencyMultiplier : 1);
        if (soft > 0)
        {
            items.Add("C_SOFT", soft);
        }

        return items;
    }
}
