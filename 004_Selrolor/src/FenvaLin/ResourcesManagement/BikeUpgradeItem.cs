using System;
using Selrolor.Belvinia.Entities;

namespace FenvaLin.ResourcesManagement
{
    // The upgrade of a bike to the part of one type and level, read from that part's item: its soft currency
    // price and the properties "UpgradeBikeParts" (parts of that level it takes), "UpgradeTime" (seconds),
    // "SpeedUpPriceFactor" and the effects the part gives ("FlatEffect", "MountainEffect", "FinishingEffect",
    // "AerodynamicsEffect").
    public class BikeUpgradeItem : InventoryItem
    {
        public BikeUpgradeItem(BikePartItem part) : base(part.belviniaItem)
        {
            Type = part.Type;
            Level = part.Level;
            UpgradeStartPriceSoftCurrency = GetSoftCurrencyPrice();
            UpgradeStartPriceBikePartCount = GetIntProperty("UpgradeBikeParts");
            UpgradeTime = GetIntProperty("UpgradeTime");
            SpeedUpPriceFactor = Convert.ToSingle(belviniaItem.Properties["SpeedUpPriceFactor"]);
            FlatEffectInfluence = GetIntProperty("FlatEffect");
            MountainEffectInfluence = GetIntProperty("MountainEffect");
            FinishingEffectInfluence = GetIntProperty("FinishingEffect");
            AerodynamicsEffectInfluence = GetIntProperty("AerodynamicsEffect");
        }

        public BikePartType Type { get; private set; }
        public int Level { get; private set; }
        public int UpgradeStartPriceSoftCurrency { get; private set; }
        public int UpgradeStartPriceBikePartCount { get; private set; }
        public int UpgradeTime { get; private set; }
        public float SpeedUpPriceFactor { get; private set; }
        public int FlatEffectInfluence { get; private set; }
        public int MountainEffectInfluence { get; private set; }
        public int FinishingEffectInfluence { get; private set; }
        public int AerodynamicsEffectInfluence { get; private set; }

        private int GetIntProperty(string name)
        {
            return Convert.ToInt32(belviniaItem.Properties[name]);
        }
    }
}
