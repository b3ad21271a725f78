/*
 * Builds an ads rewards profile from a server Setting. Plain numeric fields are read directly from
 * the content dictionary. The three frequency fields and the speedup tiers are stored as JSON
 * strings and parsed a second time with JSONProtocolSerializer. Each frequency yields a minimum
 * and maximum count of gameplays, and each speedup tier maps an inclusive bike part level range to
 * a modifier that GetSpeedupModifier looks up.
 */
using System.Collections.Generic;

using Selrolor.Belvinia.Entities;
using Selrolor.Belvinia.Protocol;

namespace Selrolor.FenvaLin
{
    public class AdsRewardsConfiguration
    {
        private const string CONFIG_NAME_FIELD_NAME = "config_name";
        private const string CURRENCY_MULTIPLIER_FIELD_NAME = "currency_multiplier";
        private const string MORALE_CARDS_FIELD_NAME = "morale_cards";
        private const string BIKE_PARTS_FIELD_NAME = "bike_parts";
        private const string INCREASE_REWARD_FREQUENCY_FIELD_NAME = "increase_reward_freq";
        private const string SPEEDUP_UPGRADE_TIERS_FIELD_NAME = "speedup_tiers";
        private const string SPEEDUP_FREQUENCY_FIELD_NAME = "speedup_freq";
        private const string STAMINA_REFILL_FIELD_NAME = "stamina_refill";
        private const string STAMINA_REFILL_FREQUENCY_FIELD_NAME = "refill_freq";
		
		public string configurationName{ get; private set; }

        public float softCurrencyMultiplier{ get; private set; }
        public int additionalMoraleCards{ get; private set; }
        public int additionalBikeParts{ get; private set; }
        public int minAmountOfGameplaysBetweenRewards{ get; private set; }
        public int maxAmountOfGameplaysBetweenRewards{ get; private set; }
        public List<SpeedupUpgradeTier> speedupUpgradeTiers{ get; private set; }
        public int minAmountOfGameplaysBetweenSpeedups{ get; private set; }
        public int maxAmountOfGameplaysBetweenSpeedups{ get; private set; }
        public int amountOFReceivedStaminaAfterRefill{ get; private set; }
        public int minAmountOfGameplaysBetweenRefill{ get; private set; }
        public int maxAmountOfGameplaysBetweenRefill{ get; private set; }
		
		public AdsRewardsConfiguration (Setting setting)
		{
			// One serializer instance parses all four nested JSON strings below.
			JSONProtocolSerializer serializer = new JSONProtocolSerializer();
			
			this.configurationName = setting.Label;
			
            Dictionary<string, object> data = setting.Content.Data as Dictionary<string, object>;
            this.softCurrencyMultiplier = System.Convert.ToSingle(data[CURRENCY_MULTIPLIER_FIELD_NAME]);
            this.additionalMoraleCards = System.Convert.ToInt32(data[MORALE_CARDS_FIELD_NAME]);
            this.additionalBikeParts = System.Convert.ToInt32(data[BIKE_PARTS_FIELD_NAME]);

            // The value must be a JSON string such as {"min": 2, "max": 5}; the as string cast
            // yields null for any other type. Both min and max keys are read with the indexer and
            // must be present.
            IDictionary<string, object> incRewardFreqData = serializer.DeserializeSingle(data[INCREASE_REWARD_FREQUENCY_FIELD_NAME] as string);
            this.minAmountOfGameplaysBetweenRewards = System.Convert.ToInt32(incRewardFreqData["min"]);
            this.maxAmountOfGameplaysBetweenRewards = System.Convert.ToInt32(incRewardFreqData["max"]);

            // Each top-level key is a tier name, and its value object holds speedup and a two-item
            // level_range. The list keeps the order in which the parsed dictionary enumerates.
            IDictionary<string, object> speedupUpgradeTiersData = serializer.DeserializeSingle(data[SPEEDUP_UPGRADE_TIERS_FIELD_NAME] as string);
            this.speedupUpgradeTiers = new List<SpeedupUpgradeTier>();
            foreach(KeyValuePair<string, object> speedupTier in speedupUpgradeTiersData)
            {
                this.speedupUpgradeTiers.Add(new SpeedupUpgradeTier(speedupTier));
            }

            IDictionary<string, object> speedupFreqData = serializer.DeserializeSingle(data[SPEEDUP_FREQUENCY_FIELD_NAME] as string);
            this.minAmountOfGameplaysBetweenSpeedups = System.Convert.ToInt32(speedupFreqData["min"]);
            this.maxAmountOfGameplaysBetweenSpeedups = System.Convert.ToInt32(speedupFreqData["max"]);

            this.amountOFReceivedStaminaAfterRefill = System.Convert.ToInt32(data[STAMINA_REFILL_FIELD_NAME]);

            IDictionary<string, object> staminaRefillFreqData = serializer.DeserializeSingle(data[STAMINA_REFILL_FREQUENCY_FIELD_NAME] as string);
            this.minAmountOfGameplaysBetweenRefill = System.Convert.ToInt32(staminaRefillFreqData["min"]);
            this.maxAmountOfGameplaysBetweenRefill = System.Convert.ToInt32(staminaRefillFreqData["max"]);      
		}

        /// <summary>
        /// Scans the tiers in list order and returns the first whose inclusive range holds level.
        /// With tiers 1–5 → 0.5 and 6–10 → 0.3, level 5 gives 0.5, level 6 gives 0.3 and level 11
        /// gives 0. Overlapping ranges resolve to the earlier tier.
        /// </summary>
        public float GetSpeedupModifier(int level)
        {
            for(int i = 0; i < speedupUpgradeTiers.Count; i++)
            {
                if(speedupUpgradeTiers[i].minBikePartLevel <= level && speedupUpgradeTiers[i].maxBikePartLevel >= level)
                {
                    return speedupUpgradeTiers[i].speedupModifier;
                }
            }

            return 0;
        }

        /// <summary>
        /// One row of the speedup_tiers table, built from a key/value pair of the parsed
        /// dictionary.
        /// </summary>
        public class SpeedupUpgradeTier
        {
            public string tierName{ get; private set; }
            public float speedupModifier{ get; private set; }
            public int minBikePartLevel{ get; private set; }
            public int maxBikePartLevel{ get; private set; }

            public SpeedupUpgradeTier(KeyValuePair<string, object> tierRow)
            {
                this.tierName = tierRow.Key;
                
                Dictionary<string, object> tierData = tierRow.Value as Dictionary<string, object>;

                this.speedupModifier = System.Convert.ToSingle(tierData["speedup"]);
                // level_range needs at least two entries. Index 0 is the lowest and index 1 the
                // highest level, and GetSpeedupModifier treats both as inclusive.
                this.minBikePartLevel = System.Convert.ToInt32( (tierData["level_range"] as List<object>)[0] );
                this.maxBikePartLevel = System.Convert.ToInt32( (tierData["level_range"] as List<object>)[1] );
            }
        }
    }
}
