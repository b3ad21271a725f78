using System;
using System.Collections.Generic;
using System.Linq;

namespace Selrolor.Belvinia.Entities
{
    // Amounts by item (or currency) label.
    public class ItemsCollection : Dictionary<string, uint>
    {
        public static ItemsCollection FromDictionary(IDictionary<string, object> dict)
        {
            var result = new ItemsCollection();
            foreach (var kvp in dict)
            {
                result.Add(kvp.Key, Convert.ToUInt32(kvp.Value));
            }
            return result;
        }
    }

    // Amounts by currency label; an item may have several alternative prices.
    public class Price : Dictionary<string, uint>
    {
        public static Price FromDictionary(IDictionary<string, object> dict)
        {
            var result = new Price();
            foreach (var kvp in dict)
            {
                result.Add(kvp.Key, Convert.ToUInt32(kvp.Value));
            }
            return result;
        }

        public static IList<Price> FromListOfDictionaries(IList<IDictionary<string, object>> list)
        {
            var result = new List<Price>();
            foreach (var dict in list)
            {
                result.Add(FromDictionary(dict));
            }
            return result;
        }
    }

    // An item and the quantity of it a package or reward gives.
    public class AddedValue
    {
        public string ItemLabel { get; set; }
        public uint Quantity { get; set; }

        public static List<AddedValue> FromListOfDictionaries(IList<IDictionary<string, object>> list)
        {
            var result = new List<AddedValue>();
            foreach (var dict in list)
            {
                result.Add(new AddedValue
                {
                    ItemLabel = (string)dict["item_label"],
                    Quantity = Convert.ToUInt32(dict["quantity"]),
                });
            }
            return result;
        }

        public static List<IDictionary<string, object>> ToListOfDictionaries(IEnumerable<AddedValue> values)
        {
            return values.Select(v => (IDictionary<string, object>)new Dictionary<string, object> { { "item_label", v.ItemLabel }, { "quantity", v.Quantity } }).ToList();
        }
    }

    // A promotion price for a purchasable.
    public class Discount
    {
        public string PurchasableLabel { get; set; }
        public IList<Price> Price { get; set; }

        public static IList<Discount> FromListOfDictionaries(IList<IDictionary<string, object>> list)
        {
            var result = new List<Discount>();
            foreach (var dict in list)
            {
                var prices = Utils.Utils.TryConvertToListOfDictionaries((IList<object>)dict["price"]);
                result.Add(new Discount
                {
                    PurchasableLabel = (string)dict["purchasable_label"],
                    Price = Entities.Price.FromListOfDictionaries(prices),
                });
            }
            return result;
        }

        public IDictionary<string, object> ToDictionary()
        {
            return new Dictionary<string, object> { { "purchasable_label", PurchasableLabel }, { "price", Price } };
        }
    }

    // The price and duration of an item upgrade, and the hard price of skipping its whole duration.
    public class UpgradePrice
    {
        public Price Price { get; set; }
        public Price BaseSpeedupPrice { get; set; }
        public uint DurationSeconds { get; set; }

        public static UpgradePrice FromDictionary(IDictionary<string, object> dict)
        {
            return new UpgradePrice
            {
                Price = Entities.Price.FromDictionary((IDictionary<string, object>)dict["price"]),
                BaseSpeedupPrice = Entities.Price.FromDictionary((IDictionary<string, object>)dict["base_speedup_price"]),
                DurationSeconds = Convert.ToUInt32(dict["duration"]),
            };
        }

        public IDictionary<string, object> ToDictionary()
        {
            return new Dictionary<string, object> { { "price", Price }, { "base_speedup_price", BaseSpeedupPrice }, { "duration", DurationSeconds } };
        }
    }

    // An item refilled by the server: Quantity every IntervalSeconds up to Max.
    public class AutoRefill
    {
        public uint Quantity { get; set; }
        public uint IntervalSeconds { get; set; }
        public uint Max { get; set; }

        public static AutoRefill FromDictionary(IDictionary<string, object> dict)
        {
            return new AutoRefill
            {
                Quantity = Convert.ToUInt32(dict["quantity"]),
                IntervalSeconds = Convert.ToUInt32(dict["interval"]),
                Max = Convert.ToUInt32(dict["max"]),
            };
        }

        public IDictionary<string, object> ToDictionary()
        {
            return new Dictionary<string, object> { { "quantity", Quantity }, { "interval", IntervalSeconds }, { "max", Max } };
        }
    }

    // An item that produces another item: Quantity of ItemLabel every IntervalSeconds.
    public class ProducerConfig
    {
        public string ItemLabel { get; set; }
        public uint Quantity { get; set; }
        public uint IntervalSeconds { get; set; }

        public static ProducerConfig FromDictionary(IDictionary<string, object> dict)
        {
            return new ProducerConfig
            {
                ItemLabel = (string)dict["item_label"],
                Quantity = Convert.ToUInt32(dict["quantity"]),
                IntervalSeconds = Convert.ToUInt32(dict["interval"]),
            };
        }

        public IDictionary<string, object> ToDictionary()
        {
            return new Dictionary<string, object> { { "item_label", ItemLabel }, { "quantity", Quantity }, { "interval", IntervalSeconds } };
        }
    }

    public class ServerVersion
    {
        public string Version { get; set; }

        public static ServerVersion FromDictionary(IDictionary<string, object> dict)
        {
            return new ServerVersion { Version = (string)dict["version"] };
        }
    }

    public class PeriodicRewardResetInfo
    {
        public DateTime NextReset { get; set; }

        public static PeriodicRewardResetInfo ConvertToSingle(IDictionary<string, object> dict)
        {
            return new PeriodicRewardResetInfo { NextReset = Utils.Utils.FromISODateTimeFormat((string)dict["next_reset"]) };
        }
    }

    public class RandomRewardConfiguration
    {
        public string Label { get; set; }
        public ItemsCollection Items { get; set; }

        public IDictionary<string, object> ToDictionary()
        {
            return new Dictionary<string, object> { { "items", Items }, { "reward_label", Label } };
        }
    }

    public class IncrementalRewardConfiguration
    {
        public float Multiplier { get; set; }
        public int MaxMultiplier { get; set; }
        public ItemsCollection Items { get; set; }

        public IDictionary<string, object> ToDictionary()
        {
            return new Dictionary<string, object> { { "multiplier", Multiplier }, { "max_multiplier", MaxMultiplier }, { "items", Items } };
        }
    }

    public class ExactReward
    {
        public uint Day { get; set; }
        public ItemsCollection Items { get; set; }
    }

    public class ExactRewardsConfiguration
    {
        public OnReachingMax OnReachingMaxReward { get; set; }
        public Mode OnDaySkipped { get; set; }
        public List<ExactReward> Rewards { get; set; }

        public IDictionary<string, object> ToDictionary()
        {
            var dict = new Dictionary<string, object> { { "on_reaching_max", OnReachingMaxReward.ToText() }, { "mode", OnDaySkipped.ToText() } };
            if (Rewards != null) dict["rewards"] = Rewards.Select(r => new Dictionary<string, object> { { "day", r.Day }, { "items", r.Items } }).ToList();
            return dict;
        }
    }

    // What the sequence of exact rewards does after its last day.
    public enum OnReachingMax
    {
        Restart,
        RepeatLast,
    }

    // What the sequence of exact rewards does when a day is skipped.
    public enum Mode
    {
        Reset,
        Continue,
    }

    public static class OnReachingMaxExtensions
    {
        public static OnReachingMax FromString(string text)
        {
            switch (text)
            {
                case "restart": return OnReachingMax.Restart;
                case "repeat_last": return OnReachingMax.RepeatLast;
                default: throw new ArgumentException("Unknown on_reaching_max: " + text);
            }
        }

        public static string ToText(this OnReachingMax value)
        {
            return value == OnReachingMax.Restart ? "restart" : "repeat_last";
        }
    }

    public static class ModeExtensions
    {
        public static Mode FromString(string text)
        {
            switch (text)
            {
                case "reset": return Mode.Reset;
                case "continue": return Mode.Continue;
                default: throw new ArgumentException("Unknown mode: " + text);
            }
        }

        public static string ToText(this Mode value)
        {
            return value == Mode.Reset ? "reset" : "continue";
        }
    }

    public sealed class MessageStatus
    {
        public string Value { get; private set; }

        internal MessageStatus(string value)
        {
            Value = value;
        }
    }

    public static class MessageStatuses
    {
        public static MessageStatus FromString(string text)
        {
            return new MessageStatus(text);
        }
    }

    public sealed class MessageDeliveryMode
    {
        public string Value { get; private set; }

        internal MessageDeliveryMode(string value)
        {
            Value = value;
        }
    }

    public static class MessageDeliveryModes
    {
        public static readonly MessageDeliveryMode Message = new MessageDeliveryMode("message");

        public static MessageDeliveryMode FromString(string text)
        {
            return text == Message.Value ? Message : new MessageDeliveryMode(text);
        }
    }

    public sealed class OAuthProvider
    {
        public string Value { get; private set; }

        internal OAuthProvider(string value)
        {
            Value = value;
        }
    }

    public static class OAuthProviders
    {
        public static OAuthProvider FromString(string text)
        {
            return new OAuthProvider(text);
        }
    }
}
