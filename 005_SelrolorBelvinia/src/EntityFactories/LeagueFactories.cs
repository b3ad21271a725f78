using System;
using System.Collections.Generic;
using Selrolor.Belvinia.Entities;

namespace Selrolor.Belvinia.EntityFactories
{
    public class LeaderboardFactory : IEntityFactory<Leaderboard>
    {
        public Leaderboard FromDictionary(IDictionary<string, object> dict)
        {
            var result = new Leaderboard();
            result.Id = (string)dict["id"];
            result.Name = dict.ContainsKey("name") ? (string)dict["name"] : null;
            result.Type = dict.ContainsKey("type") ? (string)dict["type"] : null;
            return result;
        }
    }

    public class LeagueLeaderboardFactory : IEntityFactory<LeagueLeaderboard>
    {
        public LeagueLeaderboard FromDictionary(IDictionary<string, object> dict)
        {
            var result = new LeagueLeaderboard();
            result.Id = (string)dict["id"];
            result.Name = dict.ContainsKey("name") ? (string)dict["name"] : null;

            object expires;
            if (dict.TryGetValue("expires", out expires) && expires != null)
            {
                result.Expires = Utils.Utils.FromISODateTimeFormat((string)expires);
            }
            return result;
        }
    }

    public class LeagueFactory<T> : IEntityFactory<T> where T : League, new()
    {
        public T FromDictionary(IDictionary<string, object> dict)
        {
            var result = new T();

            foreach (var kvp in dict)
            {
                var value = kvp.Value;

                switch (kvp.Key)
                {
                    case "id":
                        result.Id = (string)value;
                        break;
                    case "name":
                        result.Name = (string)value;
                        break;
                    case "min_rating":
                        result.MinRating = Convert.ToInt32(value);
                        break;
                    case "max_rating":
                        result.MaxRating = Convert.ToInt32(value);
                        break;
                    case "rewards":
                        result.Rewards = ConvertToRewards((IList<object>)value);
                        break;
                }
            }

            return result;
        }

        private IList<RewardConfiguration> ConvertToRewards(IList<object> list)
        {
            var result = new List<RewardConfiguration>();
            foreach (var dict in Utils.Utils.TryConvertToListOfDictionaries(list))
            {
                result.Add(new RewardConfiguration { Rewards = ItemsCollection.FromDictionary((IDictionary<string, object>)dict["rewards"]) });
            }
            return result;
        }
    }

    public class InventoryFactory : IEntityFactory<Inventory>
    {
        public Inventory FromDictionary(IDictionary<string, object> dict)
        {
            var result = new Inventory();
            result.Id = dict.ContainsKey("id") ? (string)dict["id"] : null;
            result.ProfileId = dict.ContainsKey("profile_id") ? (string)dict["profile_id"] : null;
            result.Items = ItemsCollection.FromDictionary((IDictionary<string, object>)dict["items"]);
            return result;
        }
    }

    public class ItemUpgradeFactory : IEntityFactory<ItemUpgrade>
    {
        public ItemUpgrade FromDictionary(IDictionary<string, object> dict)
        {
            var result = new ItemUpgrade();
            result.Id = (string)dict["id"];
            result.ItemLabel = (string)dict["item_label"];
            result.StartDate = Utils.Utils.FromISODateTimeFormat((string)dict["start_date"]);
            result.EndDate = Utils.Utils.FromISODateTimeFormat((string)dict["end_date"]);
            result.UpgradePrice = dict.ContainsKey("upgrade_price") ? UpgradePrice.FromDictionary((IDictionary<string, object>)dict["upgrade_price"]) : null;
            return result;
        }
    }

    public class ClanFactory : IEntityFactory<Clan>
    {
        public Clan FromDictionary(IDictionary<string, object> dict)
        {
            var result = new Clan();
            result.Id = (string)dict["id"];
            result.Name = dict.ContainsKey("name") ? (string)dict["name"] : null;
            result.Properties = dict.ContainsKey("properties") ? (IDictionary<string, object>)dict["properties"] : null;
            result.Members = dict.ContainsKey("members") ? new List<object>((IList<object>)dict["members"]).ConvertAll(m => (string)m) : null;
            return result;
        }
    }

    public class GachaConfigFactory : ResourceFactory<GachaConfig>
    {
        public override GachaConfig FromDictionary(IDictionary<string, object> dict)
        {
            var result = base.FromDictionary(dict);

            object value;
            if (dict.TryGetValue(ResourceFields.Content.Value, out value))
            {
                result.Content = value as IDictionary<string, object>;
                if (result.Content == null) ThrowUnexpectedContentStructure();
            }
            return result;
        }
    }

    // Transactions whose properties are kept as they came.
    public class SellTransactionFactory : TransactionFactory<SellTransaction>
    {
        public override SellTransaction FromDictionary(IDictionary<string, object> dict)
        {
            var result = base.FromDictionary(dict);
            result.Properties = dict.ContainsKey("properties") ? (IDictionary<string, object>)dict["properties"] : null;
            return result;
        }
    }

    public class ItemUpgradeTransactionFactory : TransactionFactory<ItemUpgradeTransaction>
    {
        public override ItemUpgradeTransaction FromDictionary(IDictionary<string, object> dict)
        {
            var result = base.FromDictionary(dict);
            var properties = dict.ContainsKey("properties") ? (IDictionary<string, object>)dict["properties"] : null;
            if (properties != null)
            {
                result.Properties = new ItemUpgradeTransaction.Details
                {
                    ItemLabel = properties.ContainsKey("item_label") ? (string)properties["item_label"] : null,
                    SpeedupFee = properties.ContainsKey("speedup_fee") ? Price.FromDictionary((IDictionary<string, object>)properties["speedup_fee"]) : new Price(),
                };
            }
            return result;
        }
    }

    public class GachaRewardTransactionFactory : TransactionFactory<GachaRewardTransaction>
    {
        public override GachaRewardTransaction FromDictionary(IDictionary<string, object> dict)
        {
            var result = base.FromDictionary(dict);
            result.Properties = dict.ContainsKey("properties") ? (IDictionary<string, object>)dict["properties"] : null;
            return result;
        }
    }

    public class RefillAndProducersStatusTransactionFactory : TransactionFactory<RefillAndProducersStatusTransaction>
    {
        public override RefillAndProducersStatusTransaction FromDictionary(IDictionary<string, object> dict)
        {
            var result = base.FromDictionary(dict);
            result.Properties = dict.ContainsKey("properties") ? (IDictionary<string, object>)dict["properties"] : null;
            return result;
        }
    }

    public class GenericTransactionFactory : TransactionFactory<GenericTransaction>
    {
        public override GenericTransaction FromDictionary(IDictionary<string, object> dict)
        {
            var result = base.FromDictionary(dict);
            result.Properties = dict.ContainsKey("properties") ? (IDictionary<string, object>)dict["properties"] : null;
            return result;
        }
    }
}
