using System;
using System.Collections.Generic;

namespace Selrolor.Belvinia.Entities
{
    public class Item : BaseResource
    {
        public Configuration Content { get; set; }

        public Item()
        {
            Type = "Item";
        }

        public class Configuration
        {
            public string Name { get; set; }
            public string Description { get; set; }
            public bool ZeroQuantityAllowedInInventory { get; set; }
            public IList<Price> Price { get; set; }
            public IList<Price> SellPrice { get; set; }
            public List<UpgradePrice> UpgradePrices { get; set; }
            public AutoRefill AutoRefill { get; set; }
            public ProducerConfig Produces { get; set; }
        }
    }

    public class Currency : Item
    {
        public Currency()
        {
            Type = "Currency";
        }
    }

    public class IAPPackage : BaseResource
    {
        public Configuration Content { get; set; }

        public IAPPackage()
        {
            Type = "IAPPackage";
        }

        public class Configuration
        {
            public string Store { get; set; }
            public string StoreId { get; set; }
            public List<AddedValue> AddedValue { get; set; }
        }
    }

    public class ItemPackage : BaseResource
    {
        public Configuration Content { get; set; }

        public ItemPackage()
        {
            Type = "ItemPackage";
        }

        public class Configuration
        {
            public IList<AddedValue> Items { get; set; }
            public IList<Price> Price { get; set; }
        }
    }

    public class PromotionPackage : BaseResource
    {
        public Configuration Content { get; set; }

        public PromotionPackage()
        {
            Type = "PromotionPackage";
        }

        public class Configuration
        {
            public IList<Discount> Discounts { get; set; }
            public DateTime Begin { get; set; }
            public DateTime End { get; set; }
        }
    }

    public class Achievement : BaseResource
    {
        public Configuration Content { get; set; }

        public Achievement()
        {
            Type = "Achievement";
        }

        public class Configuration
        {
            public string Name { get; set; }
            public string Description { get; set; }
            public bool IsHidden { get; set; }
            public uint Requirement { get; set; }
            public uint Points { get; set; }
            public IList<AddedValue> Reward { get; set; }
        }
    }

    public class GachaConfig : BaseResource
    {
        public IDictionary<string, object> Content { get; set; }

        public GachaConfig()
        {
            Type = "GachaConfig";
        }
    }

    public class JSONSchema : BaseResource
    {
        public Configuration Content { get; set; }

        public JSONSchema()
        {
            Type = "JSONSchema";
        }

        public class Configuration
        {
            private readonly ITextProtocolSerializer serializer;

            public string Version { get; set; }
            public string Schema { get; set; }

            public Configuration(ITextProtocolSerializer serializer)
            {
                this.serializer = serializer;
            }
        }
    }

    public class LeaguesConfiguration : BaseResource
    {
        public Configuration Content { get; set; }

        public LeaguesConfiguration()
        {
            Type = "LeaguesConfiguration";
        }

        public class Configuration
        {
            public string RatingPropertyName { get; set; }
            public IList<League> Leagues { get; set; }
        }
    }

    public class PeriodicRewardConfiguration : BaseResource
    {
        public Configuration Content { get; set; }

        public PeriodicRewardConfiguration()
        {
            Type = "PeriodicRewardSettings";
        }

        public class Configuration
        {
            public IList<RandomRewardConfiguration> RandomRewards { get; set; }
            public ExactRewardsConfiguration ExactRewards { get; set; }
            public IncrementalRewardConfiguration IncrementalRewards { get; set; }
        }
    }

    public class Setting : BaseResource
    {
        public Configuration Content { get; set; }
        public uint Version { get; set; }

        public Setting()
        {
            Type = "Setting";
        }

        public class Configuration
        {
            public SettingDataType Type { get; set; }
            public string SchemaLabel { get; set; }
            public object Data { get; set; }
        }
    }

    public class CustomResource : BaseResource
    {
        public object Content { get; set; }
        public uint Version { get; set; }
        public string Path { get; set; }
        public string MimeType { get; set; }

        public void SetResourceType(string resourceType)
        {
            Type = resourceType;
        }
    }

    public class FileHandler : BaseResource
    {
        public string Path { get; set; }
        public string Mimetype { get; set; }
        public uint Version { get; set; }

        public FileHandler()
        {
            Type = "File";
        }

        public override IDictionary<string, object> ToDictionary()
        {
            var dict = base.ToDictionary();
            dict["mimetype"] = Mimetype;
            dict["version"] = Version;
            return dict;
        }
    }
}
