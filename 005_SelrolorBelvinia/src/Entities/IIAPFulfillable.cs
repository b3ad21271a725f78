/*
 * Marks a dictionary-convertible type that also exposes a read-only IAPFulfillmentReference.
 */
namespace Selrolor.Belvinia.Entities {
    public interface IIAPFulfillable : IDictConvertable {
        IAPFulfillmentReference Fulfillment {get;}
    }
}
