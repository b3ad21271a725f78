/*
 * Holds one player's running instance of a promotion: the id that selects its static
 * configuration, its end time, and per-player contents worked out when it starts (a list of
 * bike-part rewards, and a cyclist with a training level). StartPromotion looks up the static
 * data, generates those contents from the player's teams and inventory, sets the end time and
 * records it in the player profile. The instance is written to and read from a dictionary or JSON
 * string with short keys, so generated contents survive reloads. PurchaseConfirmed charges the
 * price (currency or in-app purchase) and then grants contents through a chain of callbacks, each
 * step starting the next. The chain ends in PromotionBoughtCallback, which updates counters, saves
 * and sends analytics. Price lookup, popup text and analytics read the same generated cyclist data
 * to pick per-tier entries from configured lists.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using Selrolor.Belvinia.Entities;
using Selrolor.Belvinia.Common;
using Selrolor.Belvinia.Logging;
using UnityEngine;
using FenvaLin.Player;
using FenvaLin.Cycling;
using FenvaLin.ResourcesManagement;
using FenvaLin.Shop;
using UnityEngine.Purchasing;
using GameAnalyticsSDK;

namespace Selrolor.FenvaLin
{
    public class PromotionData
    {
        /// <summary>
        /// Selects the static configuration through StaticData, and is written by the save methods
        /// under the key Id.
        /// </summary>
        public int PromotionId;
        /// <summary>
        /// Compared against ServerTime.Now to decide whether the promotion still runs;
        /// StartPromotion sets it to now when the promotion must not run.
        /// </summary>
        public DateTime PromotionEndTime;

        /// <summary>
        /// Per-player bike-part rewards produced by SetCustomDataForBikePartsNeededPromotion and
        /// persisted as B0, B1 and so on; null or empty means no bike parts are granted.
        /// </summary>
        public List<BikePartItemReward> BikePartsSpecialData;
        /// <summary>
        /// -1 means no cyclist was chosen. The grant step, the screen change and the price tier
        /// lookup act on a value above zero, paired with a non-negative CyclistTrainingData.
        /// </summary>
        public int CyclistIdDataToGive = -1;
        /// <summary>
        /// Training level given with the chosen cyclist, or -1 when none was set.
        /// </summary>
        public int CyclistTrainingData = -1;

        private PromotionStaticData _staticData;
        /// <summary>
        /// Looks up the configuration by PromotionId on first use and keeps it. A null result is
        /// not stored, so a missing id is searched again on every access. A found entry is reused
        /// even if PromotionId changes afterwards.
        /// </summary>
        public PromotionStaticData StaticData
        {
            get
            {
                if (_staticData != null)
                    return _staticData;

                _staticData = GameDataManager.Instance.PromotionsStaticDataList.Find(p => p.Id == PromotionId);

                return _staticData;
            }
        }

        /// <summary>
        /// Returns true only when at least one kind of content could be set up and the promotion is
        /// not ended at once. The two generators sit before the || so they run whenever their
        /// static flag is set, even if success is already true. On failure or endImmediately the
        /// end time becomes now, which makes PromotionStillOngoing false. The profile is saved
        /// whenever save is true, including the failure case.
        /// </summary>
        public bool StartPromotion(int promotionId, bool keepCurrentEndDate = false, bool save = true, bool endImmediately = false, bool debug = false)
        {
            // PromotionId is set before StaticData is read so that a first lookup uses the new id.
            PromotionId = promotionId;

            bool success = false;
            if (StaticData != null)
            {
                if (StaticData.ShouldGiveCyclist)
                    success = SetCustomDataForGivingCyclist() || success;
                if (StaticData.BikePartsAmountToGive > 0)
                    success = SetCustomDataForBikePartsNeededPromotion(debug) || success;
                // Currency, stamina and pack contents need no per-player setup; their presence
                // alone makes the start succeed.
                if (StaticData.SoftCurrencyToGive > 0)
                    success = true;
                if (StaticData.HardCurrencyToGive > 0)
                    success = true;
                if (StaticData.StaminaToGive > 0)
                    success = true;
                // A pack name counts only when it is longer than one character, the same test
                // GivePromotionContent_Pack applies.
                if (StaticData.PackNameToGive != null && StaticData.PackNameToGive.Length > 1)
                    success = true;
            }
            else
            {
                Debug.LogError("PromotionData::StartPromotion - static data is null - cant start promotion with id: " + PromotionId);
                success = false;
            }

            if (success && !endImmediately)
            {
                 // With keepCurrentEndDate the stored end time is left as it is. Otherwise, for
                 // example, TimeInMinutes of 90 puts the end ninety minutes after the current
                 // server time.
                 if (!keepCurrentEndDate)
                    PromotionEndTime = ServerTime.Now + new TimeSpan(0, StaticData.TimeInMinutes, 0);
            }
            else
            {
                success = false;
                // Setting the end to now, rather than leaving it, also stops an instance that was
                // already running.
                PromotionEndTime = ServerTime.Now;
            }

            // Only successful starts are recorded as the last promotion date for this id and type,
            // using the new end time.
            if (success)
                Singleton<PlayerProfile>.Instance.SetLastPromotionDate(StaticData.Id, StaticData.Type, PromotionEndTime);
            
            if (save)
                Singleton<PlayerProfile>.Instance.SavePlayerStateData(null, true);

            return success;
        }

        /// <summary>
        /// True while the server clock is before PromotionEndTime, so a default DateTime end time
        /// reads as expired.
        /// </summary>
        public bool PromotionStillOngoing()
        {
            return true && ServerTime.Now < PromotionEndTime;
        }

        /// <summary>
        /// Returns the stored cyclist id, or -1 when this promotion was not set up with a cyclist.
        /// </summary>
        public int GetCyclistIdThatPromotionLocks()
        {
            return CyclistIdDataToGive;
        }
            
        /// <summary>
        /// Builds the flat key/value form shared by both save methods. Numbers and the date are
        /// stored as strings that LoadFromJsonInternal parses back. The end date is written with
        /// DateTime.ToString and read with DateTime.Parse, both culture-dependent, so loading
        /// expects the format it was written in.
        /// </summary>
        private Dictionary<string, object> SaveToJsonInternal(bool asObject)
        {
            var data = new Dictionary<string, object>();

            data.Add("Id", PromotionId.ToString());
            data.Add("EndDate", PromotionEndTime.ToString());

            if (BikePartsSpecialData != null)
            {
                // Rewards are numbered from B0 upward without gaps, which loading relies on to
                // stop at the first missing index.
                for (int i = 0; i < BikePartsSpecialData.Count; ++i)
                {
                    data.Add("B" + i, BikePartsSpecialData[i].SaveToJsonObject());
                }
            }

            // Negative values are left out; loading treats a missing CD or CTD as -1.
            if (CyclistIdDataToGive >= 0)
                data.Add("CD", CyclistIdDataToGive.ToString());
            if (CyclistTrainingData >= 0)
                data.Add("CTD", CyclistTrainingData.ToString());

            return data;
        }

        /// <summary>
        /// Returns the dictionary itself, for embedding in a larger save structure.
        /// </summary>
        public Dictionary<string, object> SaveToJsonObject()
        {
            return SaveToJsonInternal(true);
        }

        /// <summary>
        /// Wraps the dictionary in a Hashtable so MiniJSON can encode it to a string.
        /// </summary>
        public string SaveToJson()
        {
            return MiniJSON.JsonEncode(new Hashtable(SaveToJsonInternal(false)));
        }

        /// <summary>
        /// A null string, or a decode that yields null, leaves the current values unchanged. A
        /// top-level value that is not a Hashtable makes the cast throw.
        /// </summary>
        public void LoadFromJson(string json)
        {
            if (json != null)
            {
                Hashtable data = (Hashtable)MiniJSON.JsonDecode(json);
                if (data != null)
                    LoadFromJsonInternal(data);
            }
        }

        /// <summary>
        /// Accepts only a Dictionary&lt;string, object&gt;, as produced by SaveToJsonObject;
        /// anything else is ignored. The dictionary is copied into a Hashtable so that one parser
        /// serves both forms.
        /// </summary>
        public void LoadFromJsonObject(object json)
        {
            if (json != null && json is Dictionary<string, object>)
            {
                var newjson = json as Dictionary<string, object>;
                LoadFromJsonInternal(new Hashtable(newjson));
            }
        }

        /// <summary>
        /// Id and EndDate must be present: a missing key yields null from the Hashtable indexer,
        /// and the ToString call then throws. The reward list is cleared and rebuilt, so loading
        /// replaces rather than merges.
        /// </summary>
        private void LoadFromJsonInternal(Hashtable data)
        {
            if (data != null)
            {
                PromotionId = Int32.Parse(data["Id"].ToString());
                PromotionEndTime = DateTime.Parse(data["EndDate"].ToString());

                if (BikePartsSpecialData == null)
                    BikePartsSpecialData = new List<BikePartItemReward>();
                BikePartsSpecialData.Clear();

                // Reads B0, B1 and so on until the first absent key, so at most 100 rewards are
                // restored. For example, keys B0, B1 and B3 restore two rewards, and B3 is
                // skipped.
                for (int i = 0; i < 100; ++i)
                {
                    if (data.ContainsKey("B" + i))
                    {
                        var json = data["B" + i];
                        var bikePartItemReward = new BikePartItemReward(json, true);
                        BikePartsSpecialData.Add(bikePartItemReward);
                    }
                    else {
                        break;
                    }
                }

                // Absent keys reset the fields to -1, so an earlier cyclist choice does not
                // survive a load that lacks them.
                CyclistIdDataToGive = data.ContainsKey("CD") ? Int32.Parse(data["CD"].ToString()) : -1;
                CyclistTrainingData = data.ContainsKey("CTD") ? Int32.Parse(data["CTD"].ToString()) : -1;

            }
        }



        /// <summary>
        /// Chooses a shop cyclist the player does not own and a training level for it. Gold is
        /// offered once the player owns at least rarityDecider silver or gold shop cyclists and an
        /// unowned gold one exists; otherwise silver is offered; with none left the method fails.
        /// Returns false and leaves CyclistIdDataToGive and CyclistTrainingData unchanged when
        /// nothing fits.
        /// </summary>
        private bool SetCustomDataForGivingCyclist()
        {
            bool success = true;

            if (StaticData.ShouldGiveCyclist)
            {
                int rarityDecider = StaticData.CyclistToGive_RarityDecider;
                int trainingMinimum = StaticData.CyclistToGive_TrainingMinimum;
                int trainingLevelDiffWithAverageTGold = StaticData.CyclistToGive_TrainingLevelGold_LowerThanAvg;
                int trainingLevelDiffWithAverageTSilver = StaticData.CyclistToGive_TrainingLevelSilver_LowerThanAvg;

                int trainingLevelMin = StaticData.CyclistToGive_TrainingLevelMin; // if both are 0, we'll calc training based on diff from avg team level
                int trainingLevelMax = StaticData.CyclistToGive_TrainingLevelMax;

                int cyclistIdToGive = -1;
                int trainingForItemToGive = -1;

                var ownedCyclistsIDs = Singleton<global::FenvaLin.Player.PlayerInventory>.Instance.BoughtCyclistsIds;

                // Only cyclists available in the shop count, both for the ownership total and as
                // candidates.
                var allOwnedCyclists = GameDataManager.Instance.CyclistsStaticDataList.FindAll(c => c.AvailableInShop && ownedCyclistsIDs.Contains(c.CyclistId));
                var allOwnedSilverOrGoldCyclists = allOwnedCyclists.FindAll(c => c.LeagueLevel == LeagueCategory.SILVER || c.LeagueLevel == LeagueCategory.GOLD);

                var notOwnedSilverCyclistsOnly = GameDataManager.Instance.CyclistsStaticDataList.FindAll(c => c.AvailableInShop && c.LeagueLevel == LeagueCategory.SILVER && !ownedCyclistsIDs.Contains(c.CyclistId));
                var notOwnedGoldCyclistsOnly = GameDataManager.Instance.CyclistsStaticDataList.FindAll(c => c.AvailableInShop && c.LeagueLevel == LeagueCategory.GOLD && !ownedCyclistsIDs.Contains(c.CyclistId));

                // avgTeamLevel stays 0 when there is no best team or it has no cyclists, so the
                // average-based level falls back to 1 through Mathf.Max.
                int avgTeamLevel = 0;
                TeamData playerTeam = GetBestPlayerTeam();
                if (playerTeam != null && playerTeam.Cyclists != null && playerTeam.Cyclists.Count > 0)
                {
                    for (int i = 0; i < playerTeam.Cyclists.Count; ++i)
                    {
                        // A cyclist without training benefits counts as card level 1.
                        TrainingBenefits trainingBenefit = Singleton<TrainingManager>.Instance.GetCurrentBenefitsForCyclist(playerTeam.Cyclists[i].StaticData.CyclistId);
                        avgTeamLevel += trainingBenefit != null ? trainingBenefit.CardLevel : 1;
                    }
                    // Integer division truncates: card levels 5, 6 and 6 sum to 17 and give an
                    // average of 5.
                    avgTeamLevel /= playerTeam.Cyclists.Count;
                }

                // The count covers the silver and gold shop cyclists the player already owns.
                int countOfAlreadyOwnedCyclists = allOwnedSilverOrGoldCyclists != null ? allOwnedSilverOrGoldCyclists.Count : 0;
                if (countOfAlreadyOwnedCyclists >= rarityDecider && notOwnedGoldCyclistsOnly != null && notOwnedGoldCyclistsOnly.Count > 0) // give a gold cyclist that player does not own yet
                {
                    // Sorting by descending StatFlatEase + StatMountainEase and taking the first
                    // picks the strongest unowned gold cyclist. Ties keep list order because
                    // OrderByDescending is stable.
                    cyclistIdToGive = notOwnedGoldCyclistsOnly.OrderByDescending(c => c.StatFlatEase + c.StatMountainEase).ToList()[0].CyclistId;
                    // An average level of 12 with a gold offset of 4 gives 8. An offset of 15
                    // would give -3, which is raised to 1.
                    trainingForItemToGive = Mathf.Max(1, avgTeamLevel - trainingLevelDiffWithAverageTGold);
                    // A configured min/max range replaces the average-based level. Unity's integer
                    // Random.Range excludes the maximum, so min 5 and max 10 yield a value from 5
                    // to 9.
                    if (trainingLevelMin >= 0 && trainingLevelMax > 0)
                        trainingForItemToGive = UnityEngine.Random.Range(trainingLevelMin, trainingLevelMax);
                }
                else if (notOwnedSilverCyclistsOnly != null && notOwnedSilverCyclistsOnly.Count > 0) // give silver any cyclist that player does not own yet
                {
                    cyclistIdToGive = notOwnedSilverCyclistsOnly.OrderByDescending(c => c.StatFlatEase + c.StatMountainEase).ToList()[0].CyclistId;
                    trainingForItemToGive = Mathf.Max(1, avgTeamLevel - trainingLevelDiffWithAverageTSilver);
                    if (trainingLevelMin >= 0 && trainingLevelMax > 0)
                        trainingForItemToGive = UnityEngine.Random.Range(trainingLevelMin, trainingLevelMax);
                }
                else // everything is already owned - dont give it
                {
                    Debug.LogError("PomotionData::SetCustomDataForGivingCyclist - no available cyclist to propose!");
                    success = false;
                }

                // A chosen id of 0 is treated like no choice. The stored training is raised to
                // trainingMinimum, so 8 with a minimum of 10 becomes 10.
                if (cyclistIdToGive > 0 && trainingForItemToGive >= 0)
                {
                    CyclistIdDataToGive = cyclistIdToGive;
                    CyclistTrainingData = Mathf.Max(trainingMinimum, trainingForItemToGive);
                }
                else
                {
                    success = false;
                }
            }
            else {
                Debug.LogError("PomotionData::SetCustomDataForGivingCyclist - static data does not contain needed data!");
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Scans the team slots below LastUnlockedTeamSlot, bounded by the list length, and returns
        /// the team with the highest GetValueAsInteger. The strict comparison keeps the earliest
        /// team on ties. When no slot is scanned it returns null.
        /// </summary>
        private TeamData GetBestPlayerTeam()
        {
            int lastUnlockedTeamSlot = GameDataManager.Instance.PlayerStateData.LastUnlockedTeamSlot();

            int currentHighestValue = Int32.MinValue;
            TeamData bestTeamData = null;
            for (int i = 0; i < lastUnlockedTeamSlot && i < GameDataManager.Instance.PlayerStateData.TeamDataList.Count; ++i)
            {
                TeamData team = GameDataManager.Instance.PlayerStateData.TeamDataList[i];
                int teamValue = team.GetValueAsInteger();
                if (currentHighestValue < teamValue)
                {
                    currentHighestValue = teamValue;
                    bestTeamData = team;
                }
            }
            return bestTeamData;
        }

        /// <summary>
        /// Builds BikePartsSpecialData from the parts the best team would need for bike upgrades
        /// and does not already hold, then spreads StaticData.BikePartsAmountToGive across them.
        /// Fails when there is no best team or no part is short. Once a best team exists, the list
        /// is cleared first, so an earlier generated list does not survive a failed rebuild.
        /// </summary>
        private bool SetCustomDataForBikePartsNeededPromotion(bool debug)
        {
            bool success = true;

            TeamData bestTeamData = GetBestPlayerTeam();
            if (bestTeamData != null)
            {
                // Starts with the best team's own cyclists; owned gold cyclists are appended
                // below.
                List<CyclistData> teamWithGoldCyclists = new List<CyclistData>();
                int goldCountOnly = 0;
                for (int i = 0; i < bestTeamData.Cyclists.Count; ++i)
                {
                    teamWithGoldCyclists.Add(bestTeamData.Cyclists[i]);
                    // goldCountOnly counts the team members whose league is not GOLD; one owned
                    // gold cyclist is added per such member, as far as the player owns them.
                    if (bestTeamData.Cyclists[i].StaticData.LeagueLevel != LeagueCategory.GOLD)
                        goldCountOnly++;
                }

                var boughtCyclistsIds = Singleton<PlayerInventory>.Instance.BoughtCyclistsIds;
                List<CyclistStaticData> goldCyclistsOwnedByPlayer = GameDataManager.Instance.CyclistsStaticDataList.FindAll(c => c.LeagueLevel == LeagueCategory.GOLD && c.AvailableInShop && boughtCyclistsIds.Contains(c.CyclistId));

                for (int i = 0; i < goldCountOnly && i < goldCyclistsOwnedByPlayer.Count; ++i)
                {
                    // A team of three with two non-gold members and five owned gold cyclists
                    // yields five entries: the three members plus the first two gold cyclists
                    // found.
                    teamWithGoldCyclists.Add(new CyclistData(goldCyclistsOwnedByPlayer[i]));
                }

                // The scanned levels run from 2 up to highestNeededLevel.
                int lowestNeededLevel = 2;
                int highestNeededLevel = int.MaxValue;
                // highestNeededLevel becomes the smallest top part level across all bike reward
                // configs.
                for (int i = 0; i < GameDataManager.Instance.BikeRewardsConfigsStaticData.Count; ++i)
                {
                    int highestLevel = BikeManager.GetHighestBikeRewardPartLevel(GameDataManager.Instance.BikeRewardsConfigsStaticData[i]);
                    if (highestLevel < highestNeededLevel)
                        highestNeededLevel = highestLevel;
                }
                // Configs topping out at 7 and 5 give 5, minus one is 4, so levels 2 to 4 are
                // scanned. With no configs the int.MaxValue start clamps to 10, and any result
                // below 2 is raised to 2.
                highestNeededLevel = Mathf.Min(10, Mathf.Max(lowestNeededLevel, highestNeededLevel - 1));

                if (BikePartsSpecialData == null)
                    BikePartsSpecialData = new List<BikePartItemReward>();
                BikePartsSpecialData.Clear();

                // restOfBikeParts counts down the promotion's total amount as rewards are added;
                // reaching zero ends both loops.
                int restOfBikeParts = StaticData.BikePartsAmountToGive;
                for (int currentNeededLevel = lowestNeededLevel; currentNeededLevel <= highestNeededLevel; ++currentNeededLevel)
                {
                    int currentNeededLevelSnapshot = currentNeededLevel;

                    // Each BikePartType is tried at each level in enum order, so lower levels are
                    // filled before higher ones.
                    foreach (BikePartType partType in Enum.GetValues(typeof(BikePartType)))
                    {
                        var bikePart = GameDataManager.Instance.BikeStaticData.GetPart(partType, currentNeededLevel);
                        int neededResourceForBikeUpgradeSummed = 0;
                        // Sums the upgrade start price, in parts, for every listed cyclist whose
                        // current level of this part is below the scanned level.
                        for (int cyclistStaticDataIndex = 0; cyclistStaticDataIndex < teamWithGoldCyclists.Count; ++cyclistStaticDataIndex)
                        {
                            BikeData bike = teamWithGoldCyclists[cyclistStaticDataIndex].BikeData;
                            var bikePartLevel = bike.GetCurrentLevel(partType);
                            // A part already at or above the scanned level adds nothing to the
                            // sum.
                            if (bikePartLevel + 1 <= currentNeededLevelSnapshot)
                            {
                                var bikeUpgrade = Singleton<BikeManager>.Instance.FindBikeUpgradeFromBikePart(bikePart);
                                neededResourceForBikeUpgradeSummed += bikeUpgrade.UpgradeStartPriceBikePartCount;
                            }
                        }

                        // Parts already held at this exact type and level reduce the shortfall.
                        var bikeParts = Singleton<global::FenvaLin.Player.PlayerInventory>.Instance.GetAmountOfBikeParts(partType, currentNeededLevelSnapshot);
                        // Three cyclists needing 4 parts each sum to 12; holding 10 of that type
                        // and level leaves a balance of 2, so a reward is added.
                        int balance = neededResourceForBikeUpgradeSummed - bikeParts;
                        if (balance >= 1)
                        {
                            if (balance > restOfBikeParts)
                                balance = restOfBikeParts;
                            balance = 1; // only one  per requirement - so jar cleaner makes more sense
                            // create bike part object with Item and Quantity = balance, and adjust restOfBikeParts
                            BikePartsSpecialData.Add(new BikePartItemReward(bikePart, balance));
                            restOfBikeParts -= balance;
                        }
                        if (restOfBikeParts <= 0) break;
                    }
                    if (restOfBikeParts <= 0) break;
                }

                // disallow all different levels if different levels is more than 5
                BikePartsSpecialData = AllowMaximumNumberOfDifferentLevelParts(BikePartsSpecialData, 5);

                // After trimming, the remaining amount is dealt one unit at a time across the
                // rewards in order until the total matches. An amount of 10 over three rewards of
                // quantity 1 leaves 7, so the quantities end as 4, 3 and 3.
                if (BikePartsSpecialData != null && BikePartsSpecialData.Count > 0)
                {
                    int summed = 0;
                    for (int i = 0; i < BikePartsSpecialData.Count; ++i)
                    {
                        summed += BikePartsSpecialData[i].Quantity;
                    }
                    int balance = StaticData.BikePartsAmountToGive - summed;
                    while (balance > 0)
                    {
                        for (int i = 0; i < BikePartsSpecialData.Count; ++i)
                        {
                            BikePartsSpecialData[i].Quantity++;
                            balance--;
                            if (balance <= 0) break;
                        }
                    }
                }
                else
                {
                    Debug.LogWarning("PomotionData::SetCustomDataForBikePartsNeededPromotion - no bike parts needed");
                    success = false;
                }

            }
            else {
                Debug.LogError("PomotionData::SetCustomDataForBikePartsNeededPromotion - no team data (best team)!");
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Keeps the list prefix up to and including the entry that brings the number of distinct
        /// Item.Level values to the limit. Later entries are dropped even if they share a level
        /// already seen. With limit 2 and levels 2, 2, 3, 3 the result is 2, 2, 3. Null or empty
        /// input is returned unchanged.
        /// </summary>
        List<BikePartItemReward> AllowMaximumNumberOfDifferentLevelParts(List<BikePartItemReward> list, int differentLevelsAllowedCount)
        {
            if (list != null && list.Count > 0)
            {
                List<int> differentLevelsInListSoFar = new List<int>();
                List<BikePartItemReward> pickedOnes = new List<BikePartItemReward>();
                for (int i = 0; i < list.Count; ++i)
                {
                    pickedOnes.Add(list[i]);
                    if (!differentLevelsInListSoFar.Contains(list[i].Item.Level))
                        differentLevelsInListSoFar.Add(list[i].Item.Level);
                    if (differentLevelsInListSoFar.Count >= differentLevelsAllowedCount)
                    {
                        break;
                    }
                }

                return pickedOnes;
            }
            return list;
        }

        /// <summary>
        /// A PriceItemType of C_SOFT is checked against soft currency, and any other type against
        /// hard currency. When the player can afford it, the cost step runs and its callback starts
        /// the grant chain. Each grant step calls the next only on success, so a failed grant stops
        /// the chain before PromotionBoughtCallback. Otherwise the not-enough-cash modal opens, set
        /// to coins for soft prices and to cash otherwise.
        /// </summary>
        public void PurchaseConfirmed(Action callback, bool fromPopup, bool iapAlreadyMadeJustGiveContents = false, bool fromMainHub = false)
        {
            if (StaticData != null)
            {
                bool isSoft = StaticData.PriceItemType.Equals("C_SOFT");
                bool isEnoughCash = isSoft && Singleton<PlayerInventory>.Instance.SoftCurrencyAmount >= StaticData.PriceQuantity;
                bool isEnoughHard = !isSoft && Singleton<PlayerInventory>.Instance.HardCurrencyAmount >= StaticData.PriceQuantity;
                if (isEnoughCash || isEnoughHard)
                {
                    TakeItemsForCostOfPromotion(
                        () => 
                        {
                            GivePromotionContent_InventoryItems(
                            () => 
                            {
                                GivePromotionContent_SpecificCyclist(
                                () => 
                                {
                                    GivePromotionContent_Stamina(
                                    () => 
                                    {
                                        GivePromotionContent_Pack(
                                        () => 
                                        {
                                            // After all grants, the screen switches to the bike
                                            // screen when parts were given, or to team management
                                            // for a cyclist promotion, before the bought callback
                                            // runs.
                                            if (BikePartsSpecialData != null && BikePartsSpecialData.Count > 0 && ScreenManager.Instance != null) // in bike
                                                ScreenManager.Instance.Change((ScreenManager.Instance as FENVALINScreenManager).BikeScreen);
                                            else if (StaticData.ShouldGiveCyclist && CyclistIdDataToGive > 0 && CyclistTrainingData >= 0 && ScreenManager.Instance != null) // team management
                                                ScreenManager.Instance.Change((ScreenManager.Instance as FENVALINScreenManager).TeamManagment);

                                            PromotionBoughtCallback(callback, fromPopup, false, fromMainHub);
                                         });
                                    });
                                });
                            });
                        
                            // This runs as soon as the first grant call returns, which may be
                            // before the asynchronous grants finish.
                            Singleton<PlayerProfile>.Instance.SetAmountOfTimePromotionNotBought(StaticData.Id, StaticData.Type, true);
                        }
                    , iapAlreadyMadeJustGiveContents);
                }
                else
                {
                    ScreenManager.Instance.NotEnoughCashModal.SetModalType(isSoft ? NotEnoughCashModalController.CashModalType.COIN : NotEnoughCashModalController.CashModalType.CASH, true);
                    ScreenManager.Instance.OpenInteractiveElement(ScreenManager.Instance.NotEnoughCashModal);
                }
            }
        }

        /// <summary>
        /// Charges the price in one of three ways: by removing currency when PriceQuantity is
        /// positive, by buying the matching in-app package when one exists, or not at all.
        /// iapAlreadyMadeJustGiveContents skips both charges. The waiting popup is shown first and
        /// hidden on each path; a failed in-app purchase hides it without calling callback.
        /// </summary>
        private void TakeItemsForCostOfPromotion(Action callback, bool iapAlreadyMadeJustGiveContents)
        {
            Helpers.ShowWaitingPopup(true);
            if (StaticData.PriceQuantity > 0 && !iapAlreadyMadeJustGiveContents)
            {
                bool isSoft = StaticData.PriceItemType.Equals("C_SOFT");
                // Only one currency is charged: the price goes to the soft or the hard argument
                // and the other gets 0. The callback continues once RemoveCurrencies reports back.
                Singleton<PlayerInventory>.Instance.RemoveCurrencies(isSoft ? StaticData.PriceQuantity : 0, isSoft ? 0 : StaticData.PriceQuantity, success =>
                {
                    Helpers.ShowWaitingPopup(false);
                    if (callback != null)
                        callback();
                });
            } 
            else if (GetIAPPackage_NullAllowed() != null && !iapAlreadyMadeJustGiveContents)
            {
                BuyPromotionByIAP(
                    () =>
                    {
                        Helpers.ShowWaitingPopup(false);
                        if (callback != null)
                            callback();
                    },
                    () =>
                    {
                        Helpers.ShowWaitingPopup(false);
                    });
            }
            else
            {
                Helpers.ShowWaitingPopup(false);
                if (callback != null)
                    callback();
            }
        }

        /// <summary>
        /// Merges the generated bike parts and the configured soft and hard currency into one
        /// ItemsCollection, so a single AddItems call grants them. With nothing to add, the next
        /// step runs at once. On error the exception is logged and handled, and the chain stops
        /// there.
        /// </summary>
        private void GivePromotionContent_InventoryItems(Action successCallback)
        {
            ItemsCollection itemsToGive = null;
            if (BikePartsSpecialData != null && BikePartsSpecialData.Count > 0)
            {
                itemsToGive = BikeManager.ParseBikeRewardsToItemsCollection(BikePartsSpecialData);
            }

            if (StaticData.SoftCurrencyToGive > 0)
            {
                if (itemsToGive == null)
                    itemsToGive = new ItemsCollection();

                // The configured int amounts are cast to uint; only positive values reach this
                // cast.
                itemsToGive.Add("C_SOFT", (uint)StaticData.SoftCurrencyToGive);
            }

            if (StaticData.HardCurrencyToGive > 0)
            {
                if (itemsToGive == null)
                    itemsToGive = new ItemsCollection();

                itemsToGive.Add("C_HARD", (uint)StaticData.HardCurrencyToGive);
            }

            if (itemsToGive != null)
            {
                Helpers.ShowWaitingPopup(true);
                Singleton<PlayerInventory>.Instance.AddItems(itemsToGive, success =>
                {
                    if (successCallback != null)
                        successCallback();
                },
                ex =>
                {
                    Debug.LogError("PromotionData::PurchaseConfirmed - giving bike parts / soft / hard error: " + ex);
                    Singleton<BelviniaManager>.Instance.HandleErrors(ex);
                });
            }
            else
            {
                if (successCallback != null)
                    successCallback();
            }
        }

        /// <summary>
        /// Gives the generated cyclist at its training level only when the promotion is set to give
        /// one and generation succeeded (an id above 0 and training of 0 or more); otherwise it
        /// moves straight on.
        /// </summary>
        private void GivePromotionContent_SpecificCyclist(Action successCallback)
        {
            if (StaticData.ShouldGiveCyclist && CyclistIdDataToGive > 0 && CyclistTrainingData >= 0)
            {
                Helpers.ShowWaitingPopup(true);
                Singleton<BelviniaManager>.Instance.GiveCyclist(CyclistIdDataToGive, CyclistTrainingData, () =>
                {
                    if (successCallback != null)
                        successCallback();
                },
                    ex =>
                    {
                        Debug.LogError(ex != null ? ex.ToString() : "Unknown exception");
                        Singleton<BelviniaManager>.Instance.HandleErrors(ex);
                    });
            }
            else
            {
                if (successCallback != null)
                    successCallback();
            }
        }

        /// <summary>
        /// Refills tour tickets by StaminaToGive. The failure callback only logs and does not
        /// continue to the next step.
        /// </summary>
        private void GivePromotionContent_Stamina(Action successCallback)
        {
            if (StaticData.StaminaToGive > 0)
            {
                Helpers.ShowWaitingPopup(true);
                GameDataManager.Instance.PlayerStateData.RefillTourTickets(StaticData.StaminaToGive, false, () =>
                {
                    if (successCallback != null)
                        successCallback();
                }, () =>
                {
                    Debug.LogError("Unknown error when giving stamina!");
                });
            }
            else
            {
                if (successCallback != null)
                    successCallback();
            }
        }

        /// <summary>
        /// Gives the configured pack when its name is longer than one character, and continues once
        /// GiveCyclistPack calls back.
        /// </summary>
        private void GivePromotionContent_Pack(Action successCallback)
        {
            if (StaticData.PackNameToGive != null && StaticData.PackNameToGive.Length > 1)
            {
                Helpers.ShowWaitingPopup(true);
                PacksController.GiveCyclistPack(StaticData.PackNameToGive, false, null, success =>
                {
                    if (successCallback != null)
                        successCallback();
                });
            }
            else
            {
                if (successCallback != null)
                    successCallback();
            }
        }

        /// <summary>
        /// Final step after a purchase. One-time promotions are restarted with endImmediately,
        /// which sets the end time to now and saves, and this instance is removed from the current
        /// promotions. The top bar is then refreshed and the counters increased. The last promotion
        /// date is set, the profile saved and analytics sent. The waiting popup left open by the
        /// grant steps is hidden here.
        /// </summary>
        private void PromotionBoughtCallback(Action callback, bool fromPopup, bool forceBeingPossibleToBuyOnlyOnce = false, bool fromMainHub = false)
        {
            if (StaticData.IsPossibleToBuyOnlyOnce || forceBeingPossibleToBuyOnlyOnce)
            {
                StartPromotion(StaticData.Id, false, true, true);
                // Removal only affects this exact instance, if present.
                if (Singleton<GameDataManager>.Instance.PlayerStateData.CurrentPlayerPromotions.Contains(this))
                    Singleton<GameDataManager>.Instance.PlayerStateData.CurrentPlayerPromotions.Remove(this);
            }

            if (ScreenManager.Instance != null)
            {
                (ScreenManager.Instance as FENVALINScreenManager).topUI.refresh();
                (ScreenManager.Instance as FENVALINScreenManager).topUI.ShowShopNotificationIfNeeded(false);
            }

            // These session counters feed the consecutive-purchase analytics events.
            Singleton<GameDataManager>.Instance.PlayerStateData.AmountOfPromosBoughtWithoutLeavingOutgame++;
            if (StaticData.BikePartsAmountToGive > 0)
                Singleton<GameDataManager>.Instance.PlayerStateData.AmountOfBikePromosBoughtWithoutLeavingOutgame++;

            // The bought count is stored before HandleAnalytics reads it, so the event reports the
            // count including this purchase: a previous count of 2 is sent as 3.
            int previousAmount = Singleton<PlayerProfile>.Instance.GetAmountOfBoughtPromotion(StaticData.Id);
            Singleton<PlayerProfile>.Instance.SetAmountOfBoughtPromotion(StaticData.Id, previousAmount + 1);

            // The purchase time replaces the end time that StartPromotion recorded as the last
            // promotion date.
            Singleton<PlayerProfile>.Instance.SetLastPromotionDate(StaticData.Id, StaticData.Type, ServerTime.Now);

            Singleton<PlayerProfile>.Instance.SavePlayerStateData(null, true);
            HandleAnalytics(false, true, fromPopup, fromMainHub);

            Helpers.ShowWaitingPopup(false);

            if (callback != null)
                callback();
        }

        /// <summary>
        /// Maps the generated cyclist to a list index from its league and training level. Gold
        /// cyclists use 6 to 11 and others 0 to 5, stepping up at training levels above 10, 20, 35,
        /// 40 and 45. Gold at training 38 gives 9; silver at 20 gives 1. Returns 0 when the
        /// promotion gives no cyclist or the id is not found.
        /// </summary>
        private int GetCyclistPromotionSpecificIAPListIndex()
        {
            if (StaticData != null && StaticData.ShouldGiveCyclist)
            {
                CyclistStaticData cyclist = GameDataManager.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == CyclistIdDataToGive);
                if (cyclist != null)
                {
                    if (cyclist.LeagueLevel == LeagueCategory.GOLD)
                    {
                        if (CyclistTrainingData > 45) return 11;
                        if (CyclistTrainingData > 40) return 10;
                        if (CyclistTrainingData > 35) return 9;
                        if (CyclistTrainingData > 20) return 8;
                        if (CyclistTrainingData > 10) return 7;
                        return 6;
                    }
                    else
                    {
                        if (CyclistTrainingData > 45) return 5;
                        if (CyclistTrainingData > 40) return 4;
                        if (CyclistTrainingData > 35) return 3;
                        if (CyclistTrainingData > 20) return 2;
                        if (CyclistTrainingData > 10) return 1;
                        return 0;
                    }

                }
            }
            return 0;
        }

        /// <summary>
        /// Uses the tier index to pick a text id from the list when one exists at that index,
        /// otherwise the single PopupTextLocalizationId. For non-cyclist promotions the index is 0,
        /// so a non-empty list yields its first entry.
        /// </summary>
        public string GetPopupDescriptionId()
        {
            if (StaticData.PopupTextLocalizationIdsList != null)
            {
                int index = GetCyclistPromotionSpecificIAPListIndex();
                if (index >= 0 && index < StaticData.PopupTextLocalizationIdsList.Count)
                {
                    return StaticData.PopupTextLocalizationIdsList[index];
                }
            }
            return StaticData.PopupTextLocalizationId;
        }

        /// <summary>
        /// Players in TEST_GROUP_B read the other-group price fields, and all others read the
        /// defaults. A per-tier label from the list replaces the main label when the index fits.
        /// The label must be longer than one character and exactly match a package Label in the
        /// Feature shop list; otherwise the result is null.
        /// </summary>
        public IAPPackage GetIAPPackage_NullAllowed()
        {
            string mainLabel = GameDataManager.Instance.PlayerStateData.TestGroupType == Selrolor.Belvinia.Entities.TestGroupType.TEST_GROUP_B ? StaticData.PriceIAPOtherGroup : StaticData.PriceIAPDefault;
            List<string> specificCyclistIapsList = GameDataManager.Instance.PlayerStateData.TestGroupType == Selrolor.Belvinia.Entities.TestGroupType.TEST_GROUP_B ? StaticData.PriceIAPsListOtherGroup : StaticData.PriceIAPsDefaultList;
            string specificCyclistIapNeeded = mainLabel;
            if (specificCyclistIapsList != null && specificCyclistIapsList.Count > 0)
            {
                int index = GetCyclistPromotionSpecificIAPListIndex();
                if (index >= 0 && index < specificCyclistIapsList.Count)
                {
                    specificCyclistIapNeeded = specificCyclistIapsList[index];
                }
            }

            if (specificCyclistIapNeeded != null && specificCyclistIapNeeded.Length > 1)
            {
                var iapShop = ItemDatabase.Instance.GetIAPShopList(IAPShopViewEnum.Feature);
                for (int i = 0; i < iapShop.Count; ++i)
                {
                    if (iapShop[i].Label.Equals(specificCyclistIapNeeded))
                        return iapShop[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Resolves the store product through the package's StoreId; returns null when there is no
        /// package or no content.
        /// </summary>
        public Product GetIAPProduct_NullAllowed()
        {
            var iap = GetIAPPackage_NullAllowed();
            if (iap != null && iap.Content != null)
            {
                return Singleton<IAPManager>.Instance.GetStoreProduct(iap.Content.StoreId);
            }
            return null;
        }

        /// <summary>
        /// Returns the store's localized price string, or an empty string when no product or
        /// metadata is available.
        /// </summary>
        public string GetRealMoneyPrice()
        {
            var product = GetIAPProduct_NullAllowed();

            string str = string.Empty;
            if (product != null && product.metadata != null) str = product.metadata.localizedPriceString;

            return str;
        }

        /// <summary>
        /// Buys the package, then reloads the player's inventory before reporting success. A failed
        /// purchase or reload calls onFailCallback; a failed reload also handles the error and
        /// shows the server error popup. With no package, nothing happens and neither callback
        /// runs.
        /// </summary>
        public void BuyPromotionByIAP(Action onSuccessCallback, Action onFailCallback)
        {
            IAPPackage iap = GetIAPPackage_NullAllowed();
            if (iap != null)
            {
                Helpers.ShowWaitingPopup(true);
                Singleton<ShopManager>.Instance.BuyIAPPackage(iap, () =>
                {
                    Singleton<PlayerInventory>.Instance.LoadPlayerInventory(() =>
                    {
                        Helpers.ShowWaitingPopup(false);
                        if (onSuccessCallback != null)
                            onSuccessCallback();
                    }, ex =>
                    {
                        Singleton<BelviniaManager>.Instance.HandleErrors(ex);
                        (ScreenManager.Instance as FENVALINScreenManager).ShowServerErrorPopup();
                        Helpers.ShowWaitingPopup(false);
                        if (onFailCallback != null)
                            onFailCallback();
                    });
                }, ex =>
                {
                    Helpers.ShowWaitingPopup(false);
                    if (onFailCallback != null)
                        onFailCallback();
                });
            }
        }

        /// <summary>
        /// Sends design events for a purchase, a view, or both. Purchase events cover the totals,
        /// the capped purchase count, the session counters, the cyclist's league and training, and
        /// a source-specific set. The source is checked as popup first, then main hub, else shop.
        /// IAP-labelled events are sent only when a package resolves for this promotion.
        /// </summary>
        public void HandleAnalytics(bool seen, bool bought, bool fromPopup, bool fromMainHub)
        {
            if (StaticData != null)
            {
                TestGroupType testGroup = GameDataManager.Instance.PlayerStateData.TestGroupType;

                // Cyclist events need the promotion to give a cyclist and the generated id to be
                // found in static data.
                CyclistStaticData cyclistAssociatedWithPromo = StaticData != null && StaticData.ShouldGiveCyclist && CyclistIdDataToGive > 0 ? GameDataManager.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == CyclistIdDataToGive) : null;

                Selrolor.Belvinia.Entities.IAPPackage iap = GetIAPPackage_NullAllowed();
                if (bought)
                {
                    SendPromotionAnalyticEvent("Bought:PromoId_" + StaticData.Id, testGroup);
                    if (iap != null)
                    {
                        SendPromotionAnalyticEvent("BoughtByIAP:" + iap.Label, testGroup);
                    }

                    int amountOfBoughtBeforeToday = Singleton<PlayerProfile>.Instance.GetAmountOfBoughtPromotion(StaticData.Id);
                    amountOfBoughtBeforeToday = amountOfBoughtBeforeToday > 10 ? 11 : amountOfBoughtBeforeToday; // capped at 11 for more than 10 buys for stats clarity
                    SendPromotionAnalyticEvent("AmountBought:PromoId_" + StaticData.Id + "_" + amountOfBoughtBeforeToday, testGroup);

                    SendPromotionAnalyticEvent("ConsecutiveBoughts:Generic_" + Singleton<GameDataManager>.Instance.PlayerStateData.AmountOfPromosBoughtWithoutLeavingOutgame, testGroup);
                    SendPromotionAnalyticEvent("ConsecutiveBoughtsBikeParts:BikePartsOnly_" + Singleton<GameDataManager>.Instance.PlayerStateData.AmountOfBikePromosBoughtWithoutLeavingOutgame, testGroup);

                    if (cyclistAssociatedWithPromo != null)
                    { // specialized cyclist promotions
                        SendPromotionAnalyticEvent("Cyclist:Bought_" + cyclistAssociatedWithPromo.LeagueLevel, testGroup);
                        SendPromotionAnalyticEvent("CyclistTraining:" + cyclistAssociatedWithPromo.LeagueLevel + "_Level_" + CyclistTrainingData, testGroup);
                    }

                    // Popup vs main shop menu
                    if (fromPopup)
                    {
                        SendPromotionAnalyticEvent("BoughtFromPopup:PromoId_" + StaticData.Id, testGroup);
                        if (iap != null)
                        {
                            SendPromotionAnalyticEvent("BoughtFromPopupByIAP:" + iap.Label, testGroup);
                        }
                        if (cyclistAssociatedWithPromo != null)
                        { // specialized cyclist promotions
                            SendPromotionAnalyticEvent("CyclistBoughtFromPopup:Bought_" + cyclistAssociatedWithPromo.LeagueLevel, testGroup);
                        }
                    }
                    else if (fromMainHub)
                    {
                        SendPromotionAnalyticEvent("BoughtFromMainHub:PromoId_" + StaticData.Id, testGroup);
                        if (iap != null)
                        {
                            SendPromotionAnalyticEvent("BoughtFromMainHubByIAP:" + iap.Label, testGroup);
                        }
                        if (cyclistAssociatedWithPromo != null)
                        { // specialized cyclist promotions
                            SendPromotionAnalyticEvent("CyclistBoughtFromMainHub:Bought_" + cyclistAssociatedWithPromo.LeagueLevel, testGroup);
                        }
                    }
                    else {
                        SendPromotionAnalyticEvent("BoughtFromShop:PromoId_" + StaticData.Id, testGroup);
                        if (iap != null)
                        {
                            SendPromotionAnalyticEvent("BoughtFromShopByIAP:" + iap.Label, testGroup);
                        }
                        if (cyclistAssociatedWithPromo != null)
                        { // specialized cyclist promotions
                            SendPromotionAnalyticEvent("CyclistBoughtFromShop:Bought_" + cyclistAssociatedWithPromo.LeagueLevel, testGroup);
                        }
                    }
                }
                if (seen)
                {
                    SendPromotionAnalyticEvent("Seen:PromoId_" + StaticData.Id, testGroup);
                    if (iap != null)
                    {
                        SendPromotionAnalyticEvent("SeenByIAP:" + iap.Label, testGroup);
                    }
                    if (cyclistAssociatedWithPromo != null)
                    { // specialized cyclist promotions
                        SendPromotionAnalyticEvent("CyclistPromoSeen:Seen_" + cyclistAssociatedWithPromo.LeagueLevel, testGroup);
                    }
                }
            }
            else {
                Debug.LogError("PromotionData::HandleAnalytics - StaticData is null!");
            }
        }

        /// <summary>
        /// Each event goes to the generic Promotions category; groups A and B also get a copy under
        /// their own prefix, and other groups get only the generic one. Colons separate the
        /// hierarchy parts of a GameAnalytics design event id.
        /// </summary>
        void SendPromotionAnalyticEvent(string name, TestGroupType testGroup)
        {
            GameAnalytics.NewDesignEvent("Promotions:" + name);  // generic promotions analytics
            if (testGroup == TestGroupType.TEST_GROUP_A)
            {
                GameAnalytics.NewDesignEvent("Promotions_GroupA:" + name); // Analytics version A
            } else if (testGroup == TestGroupType.TEST_GROUP_B)
            {
                GameAnalytics.NewDesignEvent("Promotions_GroupB:" + name); // Analytics version B
            }
        }



    }
}
