/*
 * Turns a won wheel reward into inventory or profile changes and analytics events.
 * GiveRewardToPlayer first rebuilds the analytics dictionary from the configuration. It then
 * dispatches on the reward's flags to one of four granting paths, each reporting through the
 * success and failure callbacks from asynchronous results. Bike parts are generated once and kept
 * in bikeParts until a grant succeeds, so a retried grant gives the same parts. After a successful
 * grant, one design event is sent per distinct reward name in the configuration.
 */
using System;
using System.Collections.Generic;
using FenvaLin.Player;
using FenvaLin.ResourcesManagement;
using FenvaLin.Utils;
using Selrolor.WheelOfFortune;
using Selrolor.Belvinia.Entities;
using GameAnalyticsSDK;
using Selrolor.Dialog.Common;
using FenvaLin.Localization;

namespace Selrolor.FenvaLin
{
    public class WoFRewardSolver
    {
        private string prefixAnalytics;
        private Dictionary<string, int> possibleRewards;

        public WoFRewardSolver()
        {
        }

        /// <summary>
        /// The generated part assortment waiting to be granted; null means none is pending.
        /// </summary>
        public Dictionary<BikePartType, uint> bikeParts { get; private set ; }

        public void GenerateBikePartsIfNeeded(WoFRewardFenvaLin reward)
        {
            // Generates only when nothing is pending, so a retry reuses the set from the failed
            // attempt.
            if (bikeParts == null && reward.IsBikeParts)
            {
                bikeParts = BikePartsRewardGenerator.GenerateBikePartsReward((uint)reward.Quantity);
            }
        }

        public void GiveRewardToPlayer(WoFRewardFenvaLin reward, WoFConfiguration config, Action onSuccessCallback, Action onFailCallback)
        {
            // This must run before any grant, because the grant callbacks read prefixAnalytics and
            // possibleRewards.
            CreateRewardsDictionary(config);
            
            if (reward.IsBikeParts)
            {
                GenerateBikePartsIfNeeded(reward);
                GiveBikeParts(reward.Quantity, onSuccessCallback, onFailCallback);
            }
            else if (reward.IsStamina)
            {
                GiveStamina(reward.Quantity, onSuccessCallback, onFailCallback);
            }
            else if (reward.IsPack)
            {
                GiveCyclistPacks(reward.Name, onSuccessCallback, onFailCallback);
            }
            else
            {
                // The remaining cases are exactly soft currency, hard currency or spin token,
                // since any other non-pack reward is handled above.
                string rewardName = reward.IsSoftCurrency ? "C_SOFT" : reward.IsHardCurrency ? "C_HARD" : "SPIN_TOKEN";
                GiveCurrency(rewardName, reward.Quantity, onSuccessCallback, onFailCallback);
            }
        }

        void GiveCurrency(string currencyName, int quantity, Action onSuccessCallback,Action onFailCallback)
        {
            ItemsCollection items = new ItemsCollection();
            items.Add(currencyName, (uint)quantity);
            Singleton<PlayerInventory>.Instance.AddItems(items, (bool success) =>
            {
                if (success)
                {
                    onSuccessCallback();
                    // The resource event uses the currency name with underscores removed, so
                    // "C_SOFT" becomes "CSOFT".
                    GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, currencyName.Replace("_", string.Empty), quantity, "WoF", "Reward");
                    SendRewardsAnalytics(currencyName, quantity);
                }
                else
                {
                    onFailCallback();
                }
            }, (Exception ex) => {
                onFailCallback();
            });
        }

        void GiveStamina(int quantity, Action onSuccessCallback,Action onFailCallback)
        {
            Singleton<GameDataManager>.Instance.PlayerStateData.RefillTourTickets(quantity, false, onSuccessCallback, () => 
            {
                Singleton<PlayerProfile>.Instance.UpdateProfile(() => { });
                onSuccessCallback();
                SendRewardsAnalytics("ID_STAMINA", quantity);
            });
        }

        void GiveBikeParts(int quantity, Action onSuccessCallback,Action onFailCallback)
        {
            ItemsCollection items = new ItemsCollection();
            // Adds the assortment prepared in bikeParts, which GiveRewardToPlayer ensures via
            // GenerateBikePartsIfNeeded.
            BikePartsRewardGenerator.AddToItemsCollection(ref items, this.bikeParts);

            Singleton<PlayerInventory>.Instance.AddItems(items, (bool success) =>
            {
                if (success)
                {
                    onSuccessCallback();
                    // For each granted part type, sends the player's new total at the current bike
                    // part level, named "BikeParts:Quantity:" plus the type and the level.
                    int bikeLevel = BikePartsRewardGenerator.GetBikePartLevel();
                    foreach (var bp in this.bikeParts)
                    {
                        int amount = Singleton<PlayerInventory>.Instance.GetAmountOfBikeParts(bp.Key, bikeLevel);
                        GameAnalytics.NewDesignEvent("BikeParts:Quantity:" + bp.Key.ToString() + bikeLevel, amount);
                    }

                    SendRewardsAnalytics("BIKE_PARTS", quantity);
                    // Cleared only after success, so a failed AddItems keeps the same parts for
                    // the next attempt.
                    this.bikeParts = null;
                }
                else
                {
                    onFailCallback();
                }
            }, (Exception ex) => {
                onFailCallback();
            });
        }

        private void GiveCyclistPacks(string packName, Action onSuccessCallback,Action onFailCallback)
        {
            // The pack is found by matching the reward name against each shop pack's NameLocId.
            ShopPackItem packItem = Singleton<ItemDatabase>.Instance.GetShopPacksList().Find(item => item.NameLocId.Equals(packName));

            if (packItem != null)
            {
                // The pack grant's own result decides which callback runs, and a granted pack
                // counts as quantity 1 in analytics.
                PacksController.GiveCyclistPack(packName, true, null, (success) => {
                    if (success)
                    {
                        if (onSuccessCallback != null)
                        {
                            onSuccessCallback();
                        }

                        SendRewardsAnalytics(packName, 1);
                    }
                    else if (onFailCallback != null)
                    {
                        onFailCallback();
                    }
                }, false);
            }
            else //Temp solution - if player goes out and back to game and there is troubles with servers, we don't want him to lose a pack without reciving it 
            {
                onSuccessCallback();
                return;
            }
        }

        private void CreateRewardsDictionary(WoFConfiguration config)
        {
            // A price of 0 tokens marks a free spin, which selects the prefix used by every later
            // reward event.
            prefixAnalytics = config.PriceInTokens == 0 ? "WoF:FreeSpinReward:" : "WoF:PaidSpinReward:";
            possibleRewards = new Dictionary<string, int>();
            for (int i = 0; i < config.RewardsList.Count; i++)
            {
                // Duplicate reward names in the configuration collapse into one entry that starts
                // at 0.
                if (!possibleRewards.ContainsKey(config.RewardsList[i].Name))
                {
                    possibleRewards.Add(config.RewardsList[i].Name, 0);
                }
            }
        }

        private void SendRewardsAnalytics(string itemName, int quantity)
        {
            // Only the won item's entry is updated, and every entry is then sent. With configured
            // names C_SOFT, C_HARD and BIKE_PARTS, a paid spin winning 50 soft sends
            // WoF:PaidSpinReward:C_SOFT=50, C_HARD=0 and BIKE_PARTS=0. A name missing from the
            // dictionary changes no value.
            if (possibleRewards.ContainsKey(itemName))
            {
                possibleRewards[itemName] = quantity;
            }

            Dictionary<string, int>.Enumerator enumerator = possibleRewards.GetEnumerator();
            while (enumerator.MoveNext())
            {
                GameAnalytics.NewDesignEvent(prefixAnalytics + enumerator.Current.Key, enumerator.Current.Value);
            }
        }
    }
}
