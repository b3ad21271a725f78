/*
 * Plain data holder under the IAPPackage interface: a currency amount, display name, price text,
 * package id, image location and a callback.
 */
using Selrolor.Belvinia.Entities;

namespace FenvaLin.ResourcesManagement
{
    public class CurrencyPackage : IAPPackage
    {
        public int Value;
        public string Name;
        public string Price;
        public string PackageId;
        public System.Action Callback;

        public string ImageName;
        public string ImageBundle;
    }
}
