using System;
using System.Collections;
using System.Collections.Generic;
using Selrolor.Belvinia;
using Selrolor.Belvinia.Entities;
using Selrolor.Belvinia.Services;

/// <summary>
/// In-app purchase requests: the IAP packages, and the platform's transaction of a purchase (started, then verified
/// with the store's receipt, or invalidated).
/// </summary>
public class BelviniaIAPRequests
{
    public IEnumerator GetIAPPackagesCoroutine(Action<IList<IAPPackage>> onSuccess, Action<Exception> onFail)
    {
        yield return BelviniaRelationRequests.SendCoroutine(Registry.IAPPackageResourceRequestFactory.PrepareGetResourcesRequest(new Criteria()), onSuccess, onFail);
    }

    public IEnumerator StartIAPTransactionCoroutine(IAPPackage package, Action<IAPTransaction> onSuccess, Action<Exception> onFail)
    {
        var profileId = FenvaLin.Player.PlayerProfile.Instance.GetProfile().Id;
        yield return BelviniaRelationRequests.SendCoroutine(Registry.IAPGoogleRequestFactory.PrepareStartTransactionRequest(profileId, package), onSuccess, onFail);
    }

    /// <summary>
    /// Cancels a started transaction whose purchase did not happen; callback is called either way.
    /// </summary>
    public IEnumerator InvalidateTransaction(string transactionId, Action callback)
    {
        var request = Registry.IAPGoogleRequestFactory.PrepareCancelTransactionRequest(transactionId);
        yield return request.Send();

        if (!request.IsSuccessful)
        {
            UnityEngine.Debug.LogError("BelviniaIAPRequests::InvalidateTransaction - " + transactionId + ": " + request.Error);
        }

        if (callback != null)
        {
            callback();
        }
    }

    public IEnumerator IAPBuyiOSCoroutine(string transactionID, string payload, string localizedPriceString, Action<IAPTransaction> onSuccess, Action<Exception> onFail)
    {
        yield return BelviniaRelationRequests.SendCoroutine(Registry.IAPAppleRequestFactory.PrepareVerifyPurchaseRequest(transactionID, payload, localizedPriceString), onSuccess, onFail);
    }

    /// <param name="payloadDecode">Google Play's purchase: its "json" purchase data and their "signature"</param>
    public IEnumerator IAPBuyGoogleCoroutine(string transactionID, Hashtable payloadDecode, string localizedPriceString, Action<IAPTransaction> onSuccess, Action<Exception> onFail)
    {
        var request = Registry.IAPGoogleRequestFactory.PrepareVerifyPurchaseRequest(transactionID, (string)payloadDecode["json"], (string)payloadDecode["signature"], localizedPriceString);
        yield return BelviniaRelationRequests.SendCoroutine(request, onSuccess, onFail);
    }
}
