using Selrolor.Belvinia.Entities;

// What a shop card shows of a real-money package: the store's price and texts, its image and the currencies it adds
public class PurchaseCardModel
{
    public string price;
    public string description;
    public string title;
    public string image;
    public string bundle;
    public string storeId;
    public bool isNonConsumable;
    public IAPPackage IAP;

    public int GetSoftCurrencyValue()
    {
        return GetAddedValue("C_SOFT");
    }

    public int GetHardCurrencyValue()
    {
        return GetAddedValue("C_HARD");
    }

    private int GetAddedValue(string itemLabel)
    {
        if (IAP == null || IAP.Content == null || IAP.Content.AddedValue == null)
        {
            return 0;
        }

        AddedValue value = IAP.Content.AddedValue.Find(v => v.ItemLabel == itemLabel);
        return value != null ? (int)value.Quantity : 0;
    }
}
