using System;
using System.Collections.Generic;
using System.Linq;
using FenvaLin.Player;
using Selrolor.Belvinia.Entities;
using Selrolor.FenvaLin;
using UnityEngine;

namespace FenvaLin.ResourcesManagement
{
    // A cyclist pack of the shop: an item package whose properties, named as the members below, say what the pack
    // may hold. "SoftCurrencyRewards" lists [amount, probability] pairs; "IAPLabel" names the IAP package that
    // sells it ("-" when it is bought with currencies, at its package price).
    public class ShopPackItem
    {
        public ShopPackItem(ItemPackage package)
        {
            Package = package;
            IDictionary<string, object> properties = package.Properties;

            NameLocId = properties["NameLocId"].ToString();
            IAPLabel = properties["IAPLabel"].ToString();
            RarityId = Convert.ToUInt32(properties["RarityId"]);
            OrderOnScreen = Convert.ToInt32(properties["OrderOnScreen"]);
            VisibleInShop = Convert.ToBoolean(properties["VisibleInShop"]);
            MaxNumberOfBikeParts = Convert.ToUInt32(properties["MaxNumberOfBikeParts"]);
            BronzeCardProbability = Convert.ToSingle(properties["BronzeCardProbability"]);
            SilverCardProbability = Convert.ToSingle(properties["SilverCardProbability"]);
            GoldCardProbability = Convert.ToSingle(properties["GoldCardProbability"]);
            SprinterCardProbability = Convert.ToSingle(properties["SprinterCardProbability"]);
            ClimberCardProbability = Convert.ToSingle(properties["ClimberCardProbability"]);
            RoulerCardProbability = Convert.ToSingle(properties["RoulerCardProbability"]);
            BarouderCardProbability = Convert.ToSingle(properties["BarouderCardProbability"]);
            SoftCurrencyRewards = ((IList<object>)properties["SoftCurrencyRewards"]).Cast<IList<object>>()
                .Select(r => new Vector2(Convert.ToSingle(r[0]), Convert.ToSingle(r[1]))).ToList();
            Prices = package.Content.Price.ToList();
        }

        public ItemPackage Package { get; private set; }
        public string NameLocId { get; private set; }
        public string IAPLabel { get; private set; }
        public uint RarityId { get; private set; }
        public int OrderOnScreen { get; private set; }
        public bool VisibleInShop { get; private set; }
        public uint MaxNumberOfBikeParts { get; private set; }
        public float BronzeCardProbability { get; private set; }
        public float SilverCardProbability { get; private set; }
        public float GoldCardProbability { get; private set; }
        public float SprinterCardProbability { get; private set; }
        public float ClimberCardProbability { get; private set; }
        public float RoulerCardProbability { get; private set; }
        public float BarouderCardProbability { get; private set; }
        public List<Vector2> SoftCurrencyRewards { get; private set; }
        public List<Price> Prices { get; private set; }

        public int GetSoftCurrencyPrice()
        {
            return GetPrice("C_SOFT");
        }

        public int GetHardCurrencyPrice()
        {
            return GetPrice("C_HARD");
        }

        private int GetPrice(string currency)
        {
            Price price = Prices.Find(p => p.ContainsKey(currency));
            return price != null ? (int)price[currency] : 0;
        }

        // A cyclist available in the shop, drawn with the weights of its rarity and speciality;
        // null when the pack holds none the player may get.
        public CyclistStaticData GenerateCyclistRewardedSlow(bool excludeOwnedCyclists = false)
        {
            List<int> owned = excludeOwnedCyclists ? PlayerInventory.Instance.BoughtCyclistsIds : new List<int>();
            List<CyclistStaticData> candidates = GameDataManager.Instance.CyclistsStaticDataList.FindAll(c =>
                c.AvailableInShop && !owned.Contains(c.CyclistId) && GetCyclistWeight(c) > 0f);

            float roll = UnityEngine.Random.Range(0f, candidates.Sum(c => GetCyclistWeight(c)));
            foreach (CyclistStaticData candidate in candidates)
            {
                roll -= GetCyclistWeight(candidate);
                if (roll <= 0f)
                {
                    return candidate;
                }
            }
            return candidates.Count > 0 ? candidates[candidates.Count - 1] : null;
        }

        private float GetCyclistWeight(CyclistStaticData cyclist)
        {
            float rarity = cyclist.LeagueLevel == LeagueCategory.BRONZE ? BronzeCardProbability
                : cyclist.LeagueLevel == LeagueCategory.SILVER ? SilverCardProbability
                : cyclist.LeagueLevel == LeagueCategory.GOLD ? GoldCardProbability : 0f;
            float speciality = cyclist.Type == CyclistType.SPRINTER ? SprinterCardProbability
                : cyclist.Type == CyclistType.CLIMBER ? ClimberCardProbability
                : cyclist.Type == CyclistType.ROULEUR ? RoulerCardProbability
                : cyclist.Type == CyclistType.BAROUDEUR ? BarouderCardProbability : 0f;
            return rarity * speciality;
        }

        public Dictionary<BikePartType, uint> GenerateBikePartsReward()
        {
            return BikePartsRewardGenerator.GenerateBikePartsReward(MaxNumberOfBikeParts);
        }

        // One of the soft currency amounts, drawn with their probabilities
        public uint GenerateSoftCurrencyReward()
        {
            float roll = UnityEngine.Random.Range(0f, SoftCurrencyRewards.Sum(r => r.y));
            foreach (Vector2 reward in SoftCurrencyRewards)
            {
                roll -= reward.y;
                if (roll <= 0f)
                {
                    return (uint)Mathf.RoundToInt(reward.x);
                }
            }
            return SoftCurrencyRewards.Count > 0 ? (uint)Mathf.RoundToInt(SoftCurrencyRewards[SoftCurrencyRewards.Count - 1].x) : 0;
        }
    }
}
