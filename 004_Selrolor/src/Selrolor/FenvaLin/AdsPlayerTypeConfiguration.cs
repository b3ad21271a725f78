/*
 * Builds one ads player-type profile from a server Setting. The label becomes the name, and each
 * number is read from the setting's content dictionary by a fixed key. Every key is read with the
 * indexer, so a missing key throws KeyNotFoundException and the constructor does not return an
 * object.
 */
using System.Collections.Generic;
using UnityEngine;

using Selrolor.Belvinia.Entities;
using Selrolor.Belvinia.Protocol;

namespace Selrolor.FenvaLin
{
    public class AdsPlayerTypeConfiguration
    {
        private const string ACTIVE_DAYS_PLAYED_FIELD_NAME = "active_days";
        private const string VALUE_OF_MADE_IAPS_FIELD_NAME = "iap_value";
        private const string PERIOD_OF_IAPS_ACTIVITY_FIELD_NAME = "iap_period";
        private const string COMPETITION_ID_FIELD_NAME = "competitionId";
        private const string ETAPE_ID_FIELD_NAME = "etapeId";
        private const string PLAYER_TYPE_FIELD_NAME = "player_type";
        private const string DEFAULT_STAGFES_ADS_FIELD_NAME = "default_stages_ads";
        private const string SHORT_STAGES_ADS_FIELD_NAME = "short_stages_ads";
        private const string STAMINA_REFILL_FIELD_NAME = "stamina_refill";
        private const string UPGRADE_SPEEDUPS_FIELD_NAME = "upgrade_speedups";
        private const string RACE_REWARDS_FIELD_NAME = "race_rewards";

        public string configurationName { get; private set; }

        public int condition_ActiveDaysPlayed{ get; private set; }
        /// <summary>
        /// x is the first and y the second entry of the iap_value list.
        /// </summary>
        public Vector2 condition_PurchasedIAPsValue{ get; private set; }
        public int condition_PeriodOfIAPsActivity{ get; private set; }
        public int condition_StartedCompetitionID{ get; private set; }
        public int condition_StartedEtapeID{ get; private set; }
        public int spanBetweenAdsAfterDefaultStages{ get; private set; }
        public int spanBetweenAdsAfterShortStages{ get; private set; }
        public int staminaRefillMultiplier{ get; private set; }
        public int increaseRewardMultiplier{ get; private set; }
        public int speedupsUpgradeMultiplier{ get; private set; }
    
        public AdsPlayerTypeConfiguration (Setting setting)
        {
            this.configurationName = setting.Label;
            
            Dictionary<string, object> data = setting.Content.Data as Dictionary<string, object>;
            // System.Convert.ToInt32 rounds a fractional number to the nearest integer and breaks
            // ties toward the even one, so 2.5 becomes 2 and 3.5 becomes 4; the same applies to
            // every integer field here.
            this.condition_ActiveDaysPlayed = System.Convert.ToInt32(data[ACTIVE_DAYS_PLAYED_FIELD_NAME]);

            // Only a list of exactly two entries is used, so [5, 20] gives (5, 20), while a list
            // of any other length gives Vector2.zero. A value that is not a list makes
            // dataForRange null, and reading Count then throws.
            List<object> dataForRange = (data[VALUE_OF_MADE_IAPS_FIELD_NAME]) as List<object>;
            this.condition_PurchasedIAPsValue = dataForRange.Count == 2 ?
                new Vector2(System.Convert.ToSingle(dataForRange[0]), System.Convert.ToSingle(dataForRange[1])) :
                Vector2.zero;

            this.condition_PeriodOfIAPsActivity = System.Convert.ToInt32(data[PERIOD_OF_IAPS_ACTIVITY_FIELD_NAME]);
            this.condition_StartedCompetitionID = System.Convert.ToInt32(data[COMPETITION_ID_FIELD_NAME]);
            this.condition_StartedEtapeID = System.Convert.ToInt32(data[ETAPE_ID_FIELD_NAME]);
            this.spanBetweenAdsAfterDefaultStages = System.Convert.ToInt32(data[DEFAULT_STAGFES_ADS_FIELD_NAME]);
            this.spanBetweenAdsAfterShortStages = System.Convert.ToInt32(data[SHORT_STAGES_ADS_FIELD_NAME]);
            this.staminaRefillMultiplier = System.Convert.ToInt32(data[STAMINA_REFILL_FIELD_NAME]);
            this.increaseRewardMultiplier = System.Convert.ToInt32(data[RACE_REWARDS_FIELD_NAME]);
            this.speedupsUpgradeMultiplier = System.Convert.ToInt32(data[UPGRADE_SPEEDUPS_FIELD_NAME]);
        }
    }
}
