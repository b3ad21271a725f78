using System;
using System.Collections;
using Selrolor.Belvinia;
using Selrolor.Belvinia.Entities;
using Selrolor.Belvinia.Services;

/// <summary>
/// Buying items and item packages with the player's currencies (the platform's exchange).
/// </summary>
public class BelviniaItemsRequests
{
    /// <param name="accountId">Account of the buying profile; the platform takes it from the session</param>
    public static void BuyItem(Item item, Price price, string accountId, string profileId, Action<BuyTransaction> onSuccess, Action<Exception> onFail, int quantity = 1)
    {
        Coroutiner.StartCoroutine(BuyCoroutine(Registry.ExchangeRequestFactory.PrepareBuyRequest(profileId, item.Label, "Item", price, (uint)quantity), onSuccess, onFail));
    }

    public static void BuyItemPackage(ItemPackage package, Price price, string accountId, string profileId, Action<BuyTransaction> onSuccess, Action<Exception> onFail, int quantity = 1)
    {
        Coroutiner.StartCoroutine(BuyCoroutine(Registry.ExchangeRequestFactory.PrepareBuyRequest(profileId, package.Label, "ItemPackage", price, (uint)quantity), onSuccess, onFail));
    }

    private static IEnumerator BuyCoroutine(IRequest<BuyTransaction> request, Action<BuyTransaction> onSuccess, Action<Exception> onFail)
    {
        yield return request.Send();

        if (request.IsSuccessful)
        {
            if (onSuccess != null)
            {
                onSuccess(request.Result);
            }
        }
        else if (onFail != null)
        {
            onFail(request.Error);
        }
    }
}
