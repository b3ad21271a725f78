using System;
using System.Collections.Generic;

namespace Selrolor.Belvinia.Entities
{
    public abstract class Transaction : Entity
    {
        public string ProfileId { get; set; }
        public string AccountId { get; set; }
        public string ApplicationId { get; set; }
        public string Status { get; set; }
        public string Type { get; set; }
        public DateTime Created { get; set; }
    }

    public class IAPTransaction : Transaction
    {
        public Details Properties { get; set; }

        public class Details
        {
            public string PackageId { get; set; }
            public string StoreId { get; set; }
        }
    }

    public class BuyTransaction : Transaction
    {
        public Details Properties { get; set; }

        public class Details
        {
            public string PurchasableLabel { get; set; }
            public string PromotionPackageLabel { get; set; }
            public string ResourceType { get; set; }
            public Price RequestedPrice { get; set; }
            public uint Quantity { get; set; }
        }
    }

    public class AchievementRewardTransaction : Transaction
    {
        public Details Properties { get; set; }

        public class Details
        {
            public ItemsCollection Reward { get; set; }
        }
    }

    public class CreditTransaction : Transaction
    {
        public Details Properties { get; set; }

        public class Details
        {
            public string ItemLabel { get; set; }
            public uint ItemQuantity { get; set; }
        }
    }

    public class PeriodicRewardTransaction : Transaction
    {
        public Details Properties { get; set; }

        public class Details
        {
            public uint SequenceIndex { get; set; }
            public ItemsCollection Reward { get; set; }
        }
    }

    // Transactions whose properties the SDK hands on as they came.
    public class SellTransaction : Transaction
    {
        public IDictionary<string, object> Properties { get; set; }
    }

    public class ItemUpgradeTransaction : Transaction
    {
        public Details Properties { get; set; }

        public class Details
        {
            public string ItemLabel { get; set; }
            public Price SpeedupFee { get; set; }
        }
    }

    public class GachaRewardTransaction : Transaction
    {
        public IDictionary<string, object> Properties { get; set; }
    }

    public class RefillAndProducersStatusTransaction : Transaction
    {
        public IDictionary<string, object> Properties { get; set; }
    }

    public class GenericTransaction : Transaction
    {
        public IDictionary<string, object> Properties { get; set; }
    }
}
