using static Helpers;
using Selrolor.WheelOfFortune;
using System;
using System.Collections.Generic;
using FenvaLin.Player;

namespace Selrolor.FenvaLin
{
    /// <summary>
    /// This class implements "IRewardKeeper" interface and is responsible for reading/saving pending reward
    /// that were not awarded to the player, because of connection issues. When connection is available
    /// pending rewards redeems them and calls RewardKeeper to delete this data.
    /// </summary>
    class WoFRewardKeeper : IRewardKeeper
    {
        /// <summary>
        /// Name of the property under which pending reward is saved.
        /// </summary>
        private const string PENDING_REWARD_ORDER_PROPERTY_NAME = "WoFPendingReward";
        /// <summary>
        /// Holds the configuration that was active when the pending reward was saved.
        /// </summary>
        private const string PENDING_CONFIGURATION_PROPERTY_NAME = "WoFPendingConfig";

        /// <summary>
        /// Clears pending reward - i.e. deletes the data saved within the property created for
        /// this purpose. It _doesn't_ update any wallet info on server, associated with it.
        /// 
        /// Should be called last, after player's reward was confirmed to be given.
        /// </summary>
        public void ClearPendingReward(Action onSaveSuccess, Action onSaveFailure)
        {
            // Clearing writes empty strings. Both getters read an empty value as "nothing
            // pending".
            Singleton<PlayerProfile>.Instance.SetProperty(PENDING_REWARD_ORDER_PROPERTY_NAME, string.Empty);
            Singleton<PlayerProfile>.Instance.SetProperty(PENDING_CONFIGURATION_PROPERTY_NAME, string.Empty);

            Singleton<PlayerProfile>.Instance.UpdateProfile(onSaveSuccess, onSaveFailure); //here we save changes - always call if saved reward is cleared
        }

        public WoFConfiguration GetPendingConfiguration()
        {
            string pendingConfigurationJson = Singleton<PlayerProfile>.Instance.GetPropertyAsString(PENDING_CONFIGURATION_PROPERTY_NAME);
            // Returns null when nothing is saved or no reward in the saved data is valid.
            return !String.IsNullOrEmpty(pendingConfigurationJson) ? GetWofConfigFromJson(pendingConfigurationJson) : null;
        }

        /// <summary>
        /// Reads pending reward from properties and prepares outcome to be given to the player.
        /// </summary>
        public WoFReward GetPendingReward()
        {
            string pendingRewardJson = Singleton<PlayerProfile>.Instance.GetPropertyAsString(PENDING_REWARD_ORDER_PROPERTY_NAME);
            return !String.IsNullOrEmpty(pendingRewardJson) ? GetWofRewardFromJson(pendingRewardJson) : null;
        }

        /// <summary>
        /// Saves the pending reward info - keeps it ready to be re-awarded to the player when needed.
        /// Saved info in the property is _not_ removed after the player claims the reward, you need to
        /// call ClearPendingReward to remove it.
        /// </summary>
        /// <param name="reward">The reward package.</param>
        public void SavePendingReward(WoFReward reward, WoFConfiguration configuration, Action onSaveSuccess, Action onSaveFailure)
        {
            // Both properties are set before the single UpdateProfile call, so they go out in one
            // save.
            Singleton<PlayerProfile>.Instance.SetProperty(PENDING_REWARD_ORDER_PROPERTY_NAME, GetJsonFromWoFReward(reward));
            Singleton<PlayerProfile>.Instance.SetProperty(PENDING_CONFIGURATION_PROPERTY_NAME, GetJsonFromWofConfiguration(configuration));

            Singleton<PlayerProfile>.Instance.UpdateProfile(onSaveSuccess, onSaveFailure);
        }

        /// <summary>
        /// A null reward is stored as an empty string, which reads back as no pending reward.
        /// </summary>
        private string GetJsonFromWoFReward(WoFReward reward)
        {
            if (reward != null)
            {
                var dict = new Dictionary<string, object>();
                dict.Add("order", reward.Order);
                dict.Add("name", reward.Name);
                dict.Add("quantity", reward.Quantity);
                dict.Add("probability", reward.Probability);

                return JSONUtility.SerializeSingle(dict);
            }

            return string.Empty;
        }

        private WoFReward GetWofRewardFromJson(string json)
        {
            IDictionary<string, object> deserialized = JSONUtility.DeserializeSingle(json);
            // A missing key falls back to -1, which the check below rejects. A present but
            // non-numeric value makes Int32.Parse throw.
            int order = deserialized != null && deserialized.ContainsKey("order") ? Int32.Parse(deserialized["order"].ToString()) : -1;
            string name = deserialized != null && deserialized.ContainsKey("name") ? deserialized["name"].ToString() : string.Empty;
            int quantity = deserialized != null && deserialized.ContainsKey("quantity") ? Int32.Parse(deserialized["quantity"].ToString()) : -1;
            float probbablity = deserialized != null && deserialized.ContainsKey("probability") ? float.Parse(deserialized["probability"].ToString()) : -1;
            // Order, quantity and probability must all be above zero and the name non-empty.
            // Otherwise the result is null, the same as nothing pending, so a reward with order 0
            // is never restored.
            if (order > 0 && quantity > 0 && probbablity > 0 && !String.IsNullOrEmpty(name))
            {
                return new WoFRewardFenvaLin(order, name, quantity, probbablity);
            }

            return null;
        }

        private string GetJsonFromWofConfiguration(WoFConfiguration config)
        {
            // A config with no rewards is stored as empty, which reads back as no pending config.
            if (config != null && config.RewardsList != null && config.RewardsList.Count > 0)
            {
                Dictionary<string, object> dictionary = new Dictionary<string, object>();
                dictionary.Add("price", config.PriceInTokens);

                //Add all rewards
                for (int i = 0; i < config.RewardsList.Count; i++)
                {
                    Dictionary<string, object> rewardDictionary = new Dictionary<string, object>();
                    rewardDictionary.Add("name", config.RewardsList[i].Name);
                    rewardDictionary.Add("quantity", config.RewardsList[i].Quantity);
                    rewardDictionary.Add("probability", config.RewardsList[i].Probability);

                    // Each reward is stored as a nested JSON string keyed by its Order, for
                    // example {"price":10,"3":"{...}"}. Two rewards with the same Order make
                    // Dictionary.Add throw.
                    dictionary.Add(config.RewardsList[i].Order.ToString(), JSONUtility.SerializeSingle(rewardDictionary));
                }

                return JSONUtility.SerializeSingle(dictionary);
            }

            return string.Empty;
        }

        private WoFConfiguration GetWofConfigFromJson(string json)
        {
            IDictionary<string, object> deserialized = JSONUtility.DeserializeSingle(json);
            if (deserialized != null && deserialized.ContainsKey("price"))
            {
                int price = Int32.Parse(deserialized["price"].ToString());
                // Removing "price" leaves only reward entries for the loop below.
                deserialized.Remove("price");

                //Check rewards
                IEnumerator<KeyValuePair<string, object>> iterator = deserialized.GetEnumerator();
                List<WoFReward> rewards = new List<WoFReward>();
                while (iterator.MoveNext())
                {
                    int order;
                    // A key that is not a number becomes -1, and the reward is dropped below.
                    order = Int32.TryParse(iterator.Current.Key, out order) ? order : -1;

                    // The value is itself a JSON string, so it is parsed a second time.
                    IDictionary<string, object> deserializedReward = JSONUtility.DeserializeSingle(iterator.Current.Value.ToString());
                    string name = deserializedReward != null && deserializedReward.ContainsKey("name") ? deserializedReward["name"].ToString() : string.Empty;
                    int quantity = deserializedReward != null && deserializedReward.ContainsKey("quantity") ? Int32.Parse(deserializedReward["quantity"].ToString()) : -1;
                    float probbablity = deserializedReward != null && deserializedReward.ContainsKey("probability") ? float.Parse(deserializedReward["probability"].ToString()) : -1;

                    if (order > 0 && quantity > 0 && probbablity > 0 && !String.IsNullOrEmpty(name))
                    {
                        rewards.Add(new WoFRewardFenvaLin(order, name, quantity, probbablity));
                    }
                }

                // Only the valid rewards survive. If none are valid, the result is null rather
                // than an empty configuration.
                return rewards.Count > 0 ? new WoFConfiguration(0, rewards, price) : null;
            }

            return null;
        }
    }
}
