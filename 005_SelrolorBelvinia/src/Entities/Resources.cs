using System;
using System.Collections.Generic;
using System.Linq;

namespace Selrolor.Belvinia.Entities
{
    public class Item : BaseResource
    {
        public Configuration Content { get; set; }

        public Item()
        {
            Type = "Item";
        }

        public override IDictionary<string, object> ToDictionary()
        {
            var dict = base.ToDictionary();
            if (Content != null) dict["content"] = Content.ToDictionary();
            return dict;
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

            public IDictionary<string, object> ToDictionary()
            {
                var dict = new Dictionary<string, object> { { "name", Name }, { "description", Description }, { "zero_quantity_allowed_in_inventory", ZeroQuantityAllowedInInventory } };
                if (Price != null) dict["price"] = Price;
                if (SellPrice != null) dict["sell_price"] = SellPrice;
                if (UpgradePrices != null) dict["upgrade_prices"] = UpgradePrices.Select(p => p.ToDictionary()).ToList();
                if (AutoRefill != null) dict["autorefill"] = AutoRefill.ToDictionary();
                if (Produces != null) dict["produces"] = Produces.ToDictionary();
                return dict;
            }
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

        public override IDictionary<string, object> ToDictionary()
        {
            var dict = base.ToDictionary();
            if (Content != null) dict["content"] = Content.ToDictionary();
            return dict;
        }

        public class Configuration
        {
            public string Store { get; set; }
            public string StoreId { get; set; }
            public List<AddedValue> AddedValue { get; set; }

            public IDictionary<string, object> ToDictionary()
            {
                var dict = new Dictionary<string, object> { { "store", Store }, { "store_id", StoreId } };
                if (AddedValue != null) dict["added_value"] = Entities.AddedValue.ToListOfDictionaries(AddedValue);
                return dict;
            }
        }
    }

    public class ItemPackage : BaseResource
    {
        public Configuration Content { get; set; }

        public ItemPackage()
        {
            Type = "ItemPackage";
        }

        public override IDictionary<string, object> ToDictionary()
        {
            var dict = base.ToDictionary();
            if (Content != null) dict["content"] = Content.ToDictionary();
            return dict;
        }

        public class Configuration
        {
            public IList<AddedValue> Items { get; set; }
            public IList<Price> Price { get; set; }

            public IDictionary<string, object> ToDictionary()
            {
                var dict = new Dictionary<string, object>();
                if (Items != null) dict["items"] = AddedValue.ToListOfDictionaries(Items);
                if (Price != null) dict["price"] = Price;
                return dict;
            }
        }
    }

    public class PromotionPackage : BaseResource
    {
        public Configuration Content { get; set; }

        public PromotionPackage()
        {
            Type = "PromotionPackage";
        }

        public override IDictionary<string, object> ToDictionary()
        {
            var dict = base.ToDictionary();
            if (Content != null) dict["content"] = Content.ToDictionary();
            return dict;
        }

        public class Configuration
        {
            public IList<Discount> Discounts { get; set; }
            public DateTime Begin { get; set; }
            public DateTime End { get; set; }

            public IDictionary<string, object> ToDictionary()
            {
                var dict = new Dictionary<string, object> { { "begin", Begin }, { "end", End } };
                if (Discounts != null) dict["discounts"] = Discounts.Select(d => d.ToDictionary()).ToList();
                return dict;
            }
        }
    }

    public class Achievement : BaseResource
    {
        public Configuration Content { get; set; }

        public Achievement()
        {
            Type = "Achievement";
        }

        public override IDictionary<string, object> ToDictionary()
        {
            var dict = base.ToDictionary();
            if (Content != null) dict["content"] = Content.ToDictionary();
            return dict;
        }

        public class Configuration
        {
            public string Name { get; set; }
            public string Description { get; set; }
            public bool IsHidden { get; set; }
            public uint Requirement { get; set; }
            public uint Points { get; set; }
            public IList<AddedValue> Reward { get; set; }

            public IDictionary<string, object> ToDictionary()
            {
                var dict = new Dictionary<string, object> { { "name", Name }, { "description", Description }, { "is_hidden", IsHidden }, { "requirement", Requirement }, { "points", Points } };
                if (Reward != null) dict["reward"] = AddedValue.ToListOfDictionaries(Reward);
                return dict;
            }
        }
    }

    public class GachaConfig : BaseResource
    {
        public IDictionary<string, object> Content { get; set; }

        public GachaConfig()
        {
            Type = "GachaConfig";
        }

        public override IDictionary<string, object> ToDictionary()
        {
            var dict = base.ToDictionary();
            if (Content != null) dict["content"] = Content;
            return dict;
        }
    }

    public class JSONSchema : BaseResource
    {
        public Configuration Content { get; set; }

        public JSONSchema()
        {
            Type = "JSONSchema";
        }

        public override IDictionary<string, object> ToDictionary()
        {
            var dict = base.ToDictionary();
            if (Content != null) dict["content"] = Content.ToDictionary();
            return dict;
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

            // the schema goes as an object where the protocol is JSON, as the factory reads it
            public IDictionary<string, object> ToDictionary()
            {
                var dict = new Dictionary<string, object> { { "version", Version } };
                if (Schema != null) dict["schema"] = serializer.ProtocolType == TextProtocols.JSON ? (object)serializer.DeserializeSingle(Schema) : Schema;
                return dict;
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

        public override IDictionary<string, object> ToDictionary()
        {
            var dict = base.ToDictionary();
            if (Content != null) dict["content"] = Content.ToDictionary();
            return dict;
        }

        public class Configuration
        {
            public string RatingPropertyName { get; set; }
            public IList<League> Leagues { get; set; }

            public IDictionary<string, object> ToDictionary()
            {
                var dict = new Dictionary<string, object> { { "rating_property_name", RatingPropertyName } };
                if (Leagues != null) dict["leagues"] = Leagues.Select(l => l.ToDictionary()).ToList();
                return dict;
            }
        }
    }

    public class PeriodicRewardConfiguration : BaseResource
    {
        public Configuration Content { get; set; }

        public PeriodicRewardConfiguration()
        {
            Type = "PeriodicRewardSettings";
        }

        public override IDictionary<string, object> ToDictionary()
        {
            var dict = base.ToDictionary();
            if (Content != null) dict["content"] = Content.ToDictionary();
            return dict;
        }

        public class Configuration
        {
            public IList<RandomRewardConfiguration> RandomRewards { get; set; }
            public ExactRewardsConfiguration ExactRewards { get; set; }
            public IncrementalRewardConfiguration IncrementalRewards { get; set; }

            public IDictionary<string, object> ToDictionary()
            {
                var dict = new Dictionary<string, object>();
                if (RandomRewards != null) dict["random_rewards"] = RandomRewards.Select(r => r.ToDictionary()).ToList();
                if (ExactRewards != null) dict["exact_rewards"] = ExactRewards.ToDictionary();
                if (IncrementalRewards != null) dict["incremental_rewards"] = IncrementalRewards.ToDictionary();
                return dict;
            }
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

        public override IDictionary<string, object> ToDictionary()
        {
            var dict = base.ToDictionary();
            if (Content != null) dict["content"] = Content.ToDictionary();
            dict["version"] = Version;
            return dict;
        }

        public class Configuration
        {
            public SettingDataType Type { get; set; }
            public string SchemaLabel { get; set; }
            public object Data { get; set; }

            public IDictionary<string, object> ToDictionary()
            {
                return new Dictionary<string, object> { { "type", Type }, { "schema_label", SchemaLabel }, { "data", Data } };
            }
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

        public override IDictionary<string, object> ToDictionary()
        {
            var dict = base.ToDictionary();
            dict["content"] = Content;
            dict["version"] = Version;
            if (Path != null) dict["path"] = Path;
            if (MimeType != null) dict["mimetype"] = MimeType;
            return dict;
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
