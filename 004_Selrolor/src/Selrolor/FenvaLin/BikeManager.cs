/*
 * Keeps each owned cyclist's bike-upgrade state, the mechanics who work on upgrades and the bike
 * slots, and syncs the upgrade state with one server relation element. LoadData must run first: it
 * loads mechanic and bike-slot static data in a chain of nested callbacks, sends the daily
 * analytics, and then fetches the relation, whose entries fill the per-cyclist upgrade dictionary.
 * Starting, finishing, speeding up or shortening an upgrade changes a BikeUpgradeData, recomputes
 * each pending upgrade's mechanic and grant time through ReassignBikeUpgradesToMechanicsIfNeeded,
 * and writes entries back through SendRelationUpdate. A group of static helpers builds bike-part
 * reward lists, either every possible part or randomly weighted ones, and turns them into item
 * collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selrolor.Belvinia.Entities;
using FenvaLin.Player;
using FenvaLin.ResourcesManagement;
using FenvaLin.Shop;
using UnityEngine;

namespace Selrolor.FenvaLin
{
    /// <summary>
    /// Singleton that owns bike-upgrade state in memory; the upgrade dictionary is the local copy
    /// of the server relation and is written back only through SendRelationUpdate, so a change that
    /// is never sent is lost on the next LoadData.
    /// </summary>
    public class BikeManager : Singleton<BikeManager>
    {
        /// <summary>
        /// Set from outside and only read when the first claim of a session is reported to
        /// analytics.
        /// </summary>
        public int numberOfGameplaysBeforeClaim { get; set; }

        /// <summary>
        /// Soft-currency amount charged by the most recent successful UpgradeBikeForCyclist
        /// purchase, read from the price's "C_SOFT" entry.
        /// </summary>
        public int LastUpgradeCost { get; private set; }
        /// <summary>
        /// Hard-currency price of the most recent successful speed-up.
        /// </summary>
        public int LastSpeedupCost { get; private set; }

        /// <summary>
        /// Upgrade state keyed by cyclist item label; entries come from the server relation, from
        /// UpdateCyclistBikesData, or as defaults created on first lookup by
        /// GetCyclistBikeUpgradeData.
        /// </summary>
        private Dictionary<string, BikeUpgradeData> cyclistsBikesUpgrades = new Dictionary<string, BikeUpgradeData>();
        /// <summary>
        /// Cache of computed bike data keyed by cyclist id, filled lazily by
        /// GetCurrentBikeForCyclist; unlike the upgrade dictionary it is never sent to the server.
        /// </summary>
        private Dictionary<int, BikeData> cyclistsBikesData = new Dictionary<int, BikeData>();

        /// <summary>
        /// Both static lists are sorted by Number after loading, so a list position matches the
        /// mechanic index or the bike slot number minus one.
        /// </summary>
        private List<MechanicStaticData> mechanicsStaticData = new List<MechanicStaticData>();
        private List<BikeSlotStaticData> bikeSlotsStaticData = new List<BikeSlotStaticData>();

        /// <summary>
        /// The server relation element that holds all bike upgrades; it stays null until
        /// RelationFound runs, and while it is null every server write is refused.
        /// </summary>
        private Relation relationElementReference = null;
        /// <summary>
        /// Makes sure the first-claim analytics event is sent only once between two LoadData calls.
        /// </summary>
        private bool firstBikeUpgradeClaimOccured = false;

        public BikeManager()
        {

        }

        /// <summary>
        /// Resets all state and then runs the asynchronous loads in a fixed order: mechanics, then
        /// bike slots, then daily analytics, then the relation. Each step starts inside the success
        /// callback of the one before, so a failure at any stage only logs the error and every
        /// later stage, the relation fetch included, is skipped.
        /// </summary>
        public void LoadData()
        {
            // New containers are created instead of clearing the old ones, so lists handed out
            // earlier (for example by GetBikeSlotsStaticData) keep their old contents.
            cyclistsBikesUpgrades = new Dictionary<string, BikeUpgradeData>();
            cyclistsBikesData = new Dictionary<int, BikeData>();

            mechanicsStaticData = new List<MechanicStaticData>();
            bikeSlotsStaticData = new List<BikeSlotStaticData>();
            relationElementReference = null;

            firstBikeUpgradeClaimOccured = false;
            numberOfGameplaysBeforeClaim = 0;

            firstBikeUpgradeClaimOccured = false;

            BelviniaManager.Instance.LoadTrainingStaticData("Mechanic_", (IList<Item> mechanics) =>
            {
                mechanicsStaticData.Clear();

                for (int i = 0; i < mechanics.Count; ++i)
                {
                    mechanicsStaticData.Add(new MechanicStaticData(mechanics[i]));
                }

                // Sorting by Number makes the list position equal to the mechanic index used by
                // GetMechanicStaticData and the busy-time slots.
                mechanicsStaticData = mechanicsStaticData.OrderBy(m => m.Number).ToList();

                BelviniaManager.Instance.LoadTrainingStaticData("BikeSlot_", (IList<Item> bikeParts) =>
                {
                    bikeSlotsStaticData.Clear();

                    for (int i = 0; i < bikeParts.Count; ++i)
                    {
                        bikeSlotsStaticData.Add(new BikeSlotStaticData(bikeParts[i]));
                    }

                    // Sorted so that bike slot number N is at index N-1, which is what
                    // GetBikeSlotStaticData expects.
                    bikeSlotsStaticData = bikeSlotsStaticData.OrderBy(bp => bp.Number).ToList();

                    // The analytics step runs before the relation request, once both kinds of
                    // static data are present.
                    SendAnalyticsEventsOncePerDay();

                    // RelationFound runs on success; the false argument is passed through to the
                    // relation request.
                    BelviniaManager.Instance.GetSingleElementRelation("CyclistsBikes", RelationFound, (ex) =>
                    {
                        Debug.LogError("BikeManager::LoadData - relation load exeption: " + ex.ToString());
                    }, false);

                }, (ex) =>
                {
                    Debug.LogError("BikeManager::LoadData - bikeslots items load exception: " + ex.ToString());
                });

            }, (ex) =>
            {
                Debug.LogError("BikeManager::LoadData - mechanics items load exception: " + ex.ToString());
            });
        }

        /// <summary>
        /// Fills the upgrade dictionary from the relation's properties, where each property value
        /// is expected to be a nested dictionary for one cyclist. Values that are not dictionaries,
        /// or that lack a CyclistItemLabel, give null and are skipped; the cyclist label comes from
        /// inside the value, not from the property key. A repeated label overwrites the earlier
        /// entry.
        /// </summary>
        private void RelationFound(Relation element)
        {
            relationElementReference = element;


            foreach (KeyValuePair<string, object> pair in relationElementReference.Properties)
            {
                Dictionary<string, object> insideProperties = pair.Value as Dictionary<string, object>;

                BikeUpgradeData data = CreateCyclistBikeObject(insideProperties);

                if (data != null)
                {
                    if (cyclistsBikesUpgrades.ContainsKey(data.CyclistItemLabel))
                    {
                        cyclistsBikesUpgrades[data.CyclistItemLabel] = data;
                    }
                    else
                    {
                        cyclistsBikesUpgrades.Add(data.CyclistItemLabel, data);
                    }
                }

            }

            // Local notifications are rescheduled because the grant times they depend on have only
            // just arrived.
            NotificationScheduler.RescheduleLocalNotification();
        }

        /// <summary>
        /// Sends the totals and the per-day, per-week and per-month upgrade counters at most once
        /// every 24 hours of server time, measured from the timestamp stored in the player profile.
        /// </summary>
        private void SendAnalyticsEventsOncePerDay()
        {
            // sending analytics events once per day
            string lastTimeOfDailyAnalytics = Singleton<PlayerProfile>.Instance.GetLastTimeOfDailyBikeAnalytics();

            // Stays 0 on the very first run (no stored timestamp), so the first call only sends
            // totals and records the time, with no per-day events.
            int daysActive = 0;

            if (!string.IsNullOrEmpty(lastTimeOfDailyAnalytics))
            {
                // The stored string holds DateTime ticks, matching what is written by
                // SetLastTimeOfDailyBikeAnalytics below.
                DateTime time = new DateTime(Convert.ToInt64(lastTimeOfDailyAnalytics));

                if ((ServerTime.Now - time).TotalHours < 24)
                {
                    return;
                }
                else
                {
                    // Every call made at least 24 hours after the last one counts as one more
                    // active day, however many calendar days have passed.
                    daysActive = Singleton<PlayerProfile>.Instance.GetActiveDaysOfPlaying() + 1;
                    Singleton<PlayerProfile>.Instance.SetActiveDaysOfPlaying(daysActive, false);
                }
            }

            Singleton<PlayerProfile>.Instance.SetLastTimeOfDailyBikeAnalytics(ServerTime.Now.Ticks.ToString(), false);

            // Slot indices are zero-based, so the last unlocked index plus one is the number
            // unlocked; an index of -1 gives 0.
            int totalUnlockedBikeSlots = Singleton<PlayerInventory>.Instance.GetLastUnlockedBikeUpgradeSlotIndex() + 1;

            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BikeUpgrade:BikeSlots:TotalUnlocked", totalUnlockedBikeSlots);

            int totalUnlockedMechanicSlots = Singleton<PlayerInventory>.Instance.GetLastUnlockedMechanicSlotIndex() + 1;

            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BikeUpgrade:Mechanics:TotalUnlocked", totalUnlockedMechanicSlots);
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BikeUpgrade:Upgrades:TotalUpgrades", Singleton<PlayerProfile>.Instance.GetBikeUpgradesTotal());
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BikeUpgrade:SpeedUp:TotalSpeedUps", Singleton<PlayerProfile>.Instance.GetBikeSpeedupsTotal());

            // The daily counters are reported and reset to 0 only when an active day was counted,
            // so they keep adding up until the next report.
            if (daysActive > 0)
            {
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BikeUpgrade:SpeedUp:FromLastDay", Singleton<PlayerProfile>.Instance.GetBikeSpeedupsFromLastDay());
                Singleton<PlayerProfile>.Instance.SetBikeSpeedupsFromLastDay(0, false);

                int dailyUpgrades = Singleton<PlayerProfile>.Instance.GetBikeUpgradesFromLastDay();

                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BikeUpgrade:Upgrades:FromLastDay", dailyUpgrades);
                // The active-day number is appended to the event name, e.g.
                // "BikeUpgrade:Upgrades:ActiveDay14".
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BikeUpgrade:Upgrades:ActiveDay" + daysActive, dailyUpgrades);
                Singleton<PlayerProfile>.Instance.SetBikeUpgradesFromLastDay(0, false);

                // Weekly and monthly reports follow active days, not calendar time: on active day
                // 14 the week event is "ActiveWeek2", on active day 30 the month event is
                // "ActiveMonth1", and on active day 60 both fire ("ActiveWeek" is skipped since 60
                // is not a multiple of 7).
                if (daysActive % 7 == 0)
                {
                    int weeklyUpgrades = Singleton<PlayerProfile>.Instance.GetBikeUpgradesFromLastWeek();
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BikeUpgrade:Upgrades:ActiveWeek" + daysActive / 7, weeklyUpgrades);
                    Singleton<PlayerProfile>.Instance.SetBikeUpgradesFromLastWeek(0, false);
                }

                if (daysActive % 30 == 0)
                {
                    int monthlyUpgrades = Singleton<PlayerProfile>.Instance.GetBikeUpgradesFromLastMonth();
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BikeUpgrade:Upgrades:ActiveMonth" + daysActive / 30, monthlyUpgrades);
                    Singleton<PlayerProfile>.Instance.SetBikeUpgradesFromLastMonth(0, false);
                }
            }

            // The profile setters above are all called with false; this single UpdateProfile call
            // comes after them.
            Singleton<PlayerProfile>.Instance.UpdateProfile(null, null);
        }

        /// <summary>
        /// Uploads every cached upgrade entry in batches of up to 20 properties, each keyed "Bike_"
        /// plus the cyclist label. The success callback goes only with the last batch, and the
        /// error callback with every batch, so it can run once per failed batch.
        /// </summary>
        public void SendAllToServer(Action callback = null, Action<Exception> errorCallback = null)
        {
            if (cyclistsBikesUpgrades != null && cyclistsBikesUpgrades.Count > 0)
            {
                // Counts down as entries are added; a batch goes out whenever the remaining count
                // hits a multiple of 20. With 45 entries the first batch is sent after 25 entries
                // (45 - 25 = 20) and the second, carrying the callback, after the last 20.
                int count = cyclistsBikesUpgrades.Count;

                Dictionary<string, object> properties = new Dictionary<string, object>();

                foreach (KeyValuePair<string, BikeUpgradeData> pair in cyclistsBikesUpgrades)
                {
                    BikeUpgradeData data = pair.Value;

                    Dictionary<string, object> insideProperties = CreateInsideProperties(data);

                    properties.Add("Bike_" + data.CyclistItemLabel, insideProperties);

                    --count;

                    if (count % 20 == 0 || count == 0)
                    {
                        SendRelationUpdate(properties, count == 0 ? callback : null, errorCallback);
                        properties.Clear();
                        properties = new Dictionary<string, object>();
                    }
                }
            }
            else
            {
                // An empty dictionary is not treated as an error for the caller: the callback
                // still runs.
                Debug.LogError("BikeManager::UpdateDataOnServer - nothing to send");
                if (callback != null)
                {
                    callback();
                }
            }
        }

        /// <summary>
        /// Sends one partial update of the relation element with the given properties. If the
        /// relation was never loaded, the error goes to the global handler, and neither callback
        /// runs.
        /// </summary>
        private void SendRelationUpdate(Dictionary<string, object> properties, Action callback = null, Action<Exception> errorCallback = null)
        {
            if (relationElementReference != null)
            {
                BelviniaRelationRequests.UpdateRelationElement(relationElementReference.RelationId, relationElementReference.ElementId, properties, (success) =>
                {
                    if (callback != null)
                    {
                        callback();
                    }
                }, (ex) =>
                {
                    Debug.LogError("BikeManager::SendRelationUpdate - exception: " + ex.ToString());

                    if (errorCallback != null)
                    {
                        errorCallback(ex);
                    }
                });
            }
            else
            {
                Debug.LogError("BikeManager::SendRelationUpdate - relationElementReference is null!");
                Singleton<BelviniaManager>.Instance.HandleErrors(new Exception("Bike upgrades relation is null!"), null);
            }
        }

        /// <summary>
        /// Returns the cached entry for the label, creating and storing a default one if missing:
        /// no mechanic (-1), grant date now, speed-up factor 1 and all part labels null. The
        /// default is then part of what SendAllToServer uploads. A null label returns null without
        /// changing anything.
        /// </summary>
        public BikeUpgradeData GetCyclistBikeUpgradeData(string cyclistLabel)
        {
            if (cyclistLabel != null)
            {
                if(cyclistsBikesUpgrades.ContainsKey(cyclistLabel) == false)
                {
                    cyclistsBikesUpgrades.Add(cyclistLabel, new BikeUpgradeData(cyclistLabel, -1, ServerTime.Now, 1f, null, null, null, null, null, null));
                }

                return cyclistsBikesUpgrades[cyclistLabel];
            }
            return null;
        }


        /// <summary>
        /// Stores the entry under its cyclist label, replacing any old one. With save true only
        /// this one entry is written to the server; with save false the callback runs at once and
        /// the change waits for a later SendAllToServer.
        /// </summary>
        public void UpdateCyclistBikesData(BikeUpgradeData data, Action callback, Action<Exception> errorCallback, bool save = true)
        {
            if (cyclistsBikesUpgrades.ContainsKey(data.CyclistItemLabel))
            {
                cyclistsBikesUpgrades[data.CyclistItemLabel] = data;
            }
            else
            {
                cyclistsBikesUpgrades.Add(data.CyclistItemLabel, data);
            }

            if (save)
            {
                Dictionary<string, object> properties = new Dictionary<string, object>();

                Dictionary<string, object> insideProperties = CreateInsideProperties(data);

                properties.Add("Bike_" + data.CyclistItemLabel, insideProperties);

                SendRelationUpdate(properties, callback, errorCallback);
            }
            else
            {
                if (callback != null)
                {
                    callback();
                }
            }
        }

        /// <summary>
        /// Builds a BikeUpgradeData from one relation property. MechanicIndex,
        /// DateOfGrantingUpgrade, PartToBeGranted and SpeedupBasePrice are optional and default to
        /// -1, server now, null and 1. The five part labels are read with the dictionary indexer,
        /// which throws KeyNotFoundException if any is missing.
        /// </summary>
        private BikeUpgradeData CreateCyclistBikeObject(Dictionary<string, object> insideProperties)
        {
            if (insideProperties != null && insideProperties.ContainsKey("CyclistItemLabel"))
            {
                string cyclistLabel = insideProperties["CyclistItemLabel"].ToString();

                int mechanicIndex = insideProperties.ContainsKey("MechanicIndex") ? int.Parse(insideProperties["MechanicIndex"].ToString()) : -1;
                // The date is read back with the helper that matches the format written by
                // CreateInsideProperties.
                DateTime dateOfGrantingUpgrade = insideProperties.ContainsKey("DateOfGrantingUpgrade") ? Helpers.DateTimeParseFromStringSavedAsUniversalTime(insideProperties["DateOfGrantingUpgrade"].ToString()) : ServerTime.Now;

                string partToBeGranted = insideProperties.ContainsKey("PartToBeGranted") ? insideProperties["PartToBeGranted"].ToString() : null;

                string frame = insideProperties["FrameLabel"].ToString();
                string handlebar = insideProperties["HandlebarLabel"].ToString();
                string pedal = insideProperties["PedalLabel"].ToString();
                string shifter = insideProperties["ShifterLabel"].ToString();
                string wheel = insideProperties["WheelLabel"].ToString();

                float speedPriceFactor = insideProperties.ContainsKey("SpeedupBasePrice") ? Convert.ToSingle(insideProperties["SpeedupBasePrice"]) : 1f;

                return new BikeUpgradeData(cyclistLabel, mechanicIndex, dateOfGrantingUpgrade, speedPriceFactor, partToBeGranted, frame, handlebar, pedal, shifter, wheel);
            }
            return null;
        }

        /// <summary>
        /// Reverse of CreateCyclistBikeObject: turns one entry into the property dictionary sent to
        /// the server, with numbers stored as strings.
        /// </summary>
        private Dictionary<string, object> CreateInsideProperties(BikeUpgradeData bikeUpgradeData)
        {
            Dictionary<string, object> insideProperties = new Dictionary<string, object>();

            insideProperties.Add("CyclistItemLabel", bikeUpgradeData.CyclistItemLabel);

            insideProperties.Add("SpeedupBasePrice", bikeUpgradeData.SpeedUpPriceFactor.ToString());

            // Mechanic, grant date and pending part are written only while an upgrade is pending;
            // after a claim they are left out, so a reload gets the defaults (-1, now, null).
            if (bikeUpgradeData.PartToBeGranted != null)
            {
                insideProperties.Add("MechanicIndex", bikeUpgradeData.MechanicIndex.ToString());
                insideProperties.Add("DateOfGrantingUpgrade", bikeUpgradeData.DateOfGrantingUpgrade.ToString());
                insideProperties.Add("PartToBeGranted", bikeUpgradeData.PartToBeGranted);
            }

            insideProperties.Add("FrameLabel", bikeUpgradeData.FrameLabel);
            insideProperties.Add("HandlebarLabel", bikeUpgradeData.HandlebarLabel);
            insideProperties.Add("PedalLabel", bikeUpgradeData.PedalLabel);
            insideProperties.Add("ShifterLabel", bikeUpgradeData.ShifterLabel);
            insideProperties.Add("WheelLabel", bikeUpgradeData.WheelLabel);

            return insideProperties;
        }

        /// <summary>
        /// Starts an upgrade of the given part type to the next level. The grant time waits for the
        /// soonest-free mechanic's queue and then adds the upgrade's own time: a mechanic busy for
        /// 120 s and an upgrade of 300 s give now + 420 s. The order is: store the pending upgrade,
        /// then buy it, then reload the inventory, then run the callback and refresh the bike stats
        /// and UI. If the upgrade is not purchasable nothing happens and the callback never runs.
        /// </summary>
        public void UpgradeBikeForCyclist(string cyclistLabel, BikePartItem item, Action callback)
        {
            BikePartType type = item.Type;

            BikePartItem nextItem = GameDataManager.Instance.BikeStaticData.GetNextPart(type, item.GetItemLevel());

            // The upgrade item is found for the next part, not the current one, since its cost and
            // time belong to reaching that level.
            BikeUpgradeItem bikeUpgradeToDo = FindBikeUpgradeFromBikePart(nextItem);

            // The mechanic is chosen from all pending upgrades of every cyclist, since mechanics
            // are shared.
            MechanicTime mechanicTime = TakeMechanicAvailableTheSoonest(GetOngoingUpgrades());

            if (IsUpgradePurchasable(cyclistLabel, bikeUpgradeToDo))
            {
                // When the upgrade lists several prices, the first one the player can afford is
                // charged.
                Price price = PlayerInventory.Instance.GetFirstAffordablePrice(bikeUpgradeToDo);

                BikeUpgradeData upgradeData = GetCyclistBikeUpgradeData(cyclistLabel);

                TimeSpan timeSpan = Helpers.TimeSpanFromSeconds(mechanicTime.BusyTime + bikeUpgradeToDo.UpgradeTime);

                DateTime dateOfGrantingUpgrade = ServerTime.Now + timeSpan;

                // The pending upgrade is stored before the purchase; if the later BuyItem fails,
                // the error callback only logs and runs the callback.
                upgradeData.SetNewBikeUpgrade(type, mechanicTime.MechanicIndex, nextItem.label, bikeUpgradeToDo.SpeedUpPriceFactor, dateOfGrantingUpgrade, () =>
                {
                    // The cyclist id is looked up now, before the purchase and the inventory
                    // reload, and reused in both inventory callbacks.
                    int cyclistIdCache = BikeManager.GetCyclistIdFromCyclistItemLabel(cyclistLabel);

                    Singleton<ShopManager>.Instance.BuyItem(bikeUpgradeToDo, price, () =>
                    {
                        LastUpgradeCost = (int)price["C_SOFT"];

                        // The inventory is reloaded so the new part counts and currency balances
                        // are in place before the bike stats are recalculated and the UI
                        // refreshes.
                        Singleton<PlayerInventory>.Instance.LoadPlayerInventory(() =>
                        {
                            if (callback != null)
                            {
                                callback();
                            }

                            // recalculate bike simple params if possible
                            BikeData bikeData = GetCurrentBikeForCyclistAllowNull(cyclistIdCache);

                            if (bikeData != null)
                            {
                                bikeData.RecalculateParams();
                            }

                            (ScreenManager.Instance as FENVALINScreenManager).topUI.refresh();

                                // analytics economy events
                                foreach (KeyValuePair<string, uint> pair in price)
                            {
                                if (pair.Key.Contains("C_SOFT") || pair.Key.Contains("C_HARD"))
                                {
                                    // Underscores are removed from the currency key, so "C_SOFT"
                                    // is reported as "CSOFT".
                                    GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, pair.Key.Replace("_", string.Empty), pair.Value, "BikeUpgrade", "BikeUpgrade");

                                    // Each currency spend is reported a second time under
                                    // "AfterIAP" when the last in-game purchase was within the IAP
                                    // manager's 30-minute window.
                                    if (Singleton<IAPManager>.Instance.LastIAPMade30MinsAgoIngame())
                                    {
                                        GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, pair.Key.Replace("_", string.Empty), pair.Value, "AfterIAP", "BikeUpgrade");
                                    }
                                }
                            }

                            int bikePartLevel = nextItem.Level;
                            int partQuantity = PlayerInventory.Instance.GetAmountOfBikeParts(nextItem.Type, bikePartLevel);
                            // The event name joins the part type and level, e.g.
                            // "BikeParts:Quantity:FRAME3".
                            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BikeParts:Quantity:" + nextItem.Type.ToString() + bikePartLevel, partQuantity);


                        }, (ex) =>
                        {
                            // The callback, stat recalculation and UI refresh still run when the
                            // inventory reload fails, before the error is handled.
                            if (callback != null)
                            {
                                callback();
                            }

                            // recalculate bike simple params if possible
                            BikeData bikeData = GetCurrentBikeForCyclistAllowNull(cyclistIdCache);

                            if (bikeData != null)
                            {
                                bikeData.RecalculateParams();
                            }

                            (ScreenManager.Instance as FENVALINScreenManager).topUI.refresh();

                            BelviniaManager.Instance.HandleErrors(ex);
                        });

                    }, (ex) =>
                     {
                         Debug.LogError("BikeManager::UpgradeBikeForCyclist - exception: " + ex.ToString());
                         Singleton<BelviniaManager>.Instance.HandleErrors(ex);

                         if (callback != null)
                         {
                             callback();
                         }
                     }, 1);

                    NotificationScheduler.RescheduleLocalNotification();

                }, (ex) =>
                {
                    Debug.LogError("UpgradeBikeForCyclist - relation update exception: " + ex.ToString());
                    Singleton<BelviniaManager>.Instance.HandleErrors(ex);
                });
            }
        }

        /// <summary>
        /// Claims a finished upgrade, but only when a part is pending and its grant date has been
        /// reached; otherwise it does nothing and the callback does not run. After the claim the
        /// queues are recomputed, because the freed mechanic can take waiting upgrades, and the
        /// callback runs only after that recomputation succeeds.
        /// </summary>
        public void FinishBikeUpgrade(BikeUpgradeData bikeUpgradeData, Action callback)
        {
            if (bikeUpgradeData != null && bikeUpgradeData.PartToBeGranted != null)
            {
                if (bikeUpgradeData.DateOfGrantingUpgrade <= ServerTime.Now)
                {
                    // The part type is read before ClaimUpgrade, which may clear the pending part
                    // the analytics event name below depends on.
                    BikePartType partTypeGranted = bikeUpgradeData.BikePartToBeGranted;

                    bikeUpgradeData.ClaimUpgrade(() =>
                    {
                        ReassignBikeUpgradesToMechanicsIfNeeded(() =>
                        {
                            if (callback != null)
                            {
                                callback();
                            }

                            (ScreenManager.Instance as FENVALINScreenManager).topUI.refresh();

                        }, (ex) =>
                        {
                            Debug.LogError("Bike upgrade claim error when reassigning to different mechanics");

                            (((ScreenManager.Instance as FENVALINScreenManager).BikeScreen) as BikeScreen).ShowWaitingForServerOverlay(false);
                            Singleton<BelviniaManager>.Instance.HandleErrors(ex);
                        });

						// analytics - one bike claim done
						if (!firstBikeUpgradeClaimOccured) 
						{
							GameAnalyticsSDK.GameAnalytics.NewDesignEvent ("BikeUpgrade:TimeSinceStartup:Claiming", numberOfGameplaysBeforeClaim);
							firstBikeUpgradeClaimOccured = true;
						}

                        // The counters go up as soon as the claim succeeds, without waiting for
                        // the queue recomputation started above.
                        Singleton<PlayerProfile>.Instance.SetBikeUpgradesFromLastDay(Singleton<PlayerProfile>.Instance.GetBikeUpgradesFromLastDay() + 1, false);
                        Singleton<PlayerProfile>.Instance.SetBikeUpgradesFromLastWeek(Singleton<PlayerProfile>.Instance.GetBikeUpgradesFromLastWeek() + 1, false);
                        Singleton<PlayerProfile>.Instance.SetBikeUpgradesFromLastMonth(Singleton<PlayerProfile>.Instance.GetBikeUpgradesFromLastMonth() + 1, false);
                        Singleton<PlayerProfile>.Instance.SetBikeUpgradesTotal(Singleton<PlayerProfile>.Instance.GetBikeUpgradesTotal() + 1, false);
                        Singleton<PlayerProfile>.Instance.UpdateProfile(null, null);

                        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BikeUpgrade:Upgrades:SingleDone");
                        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BikeUpgrade:Upgrades:" + partTypeGranted.ToString());

                        NotificationScheduler.RescheduleLocalNotification();

                    }, (ex) =>
                    {
                        Debug.LogError("Bike upgrade claim error");

                        (((ScreenManager.Instance as FENVALINScreenManager).BikeScreen) as BikeScreen).ShowWaitingForServerOverlay(false);
                        Singleton<BelviniaManager>.Instance.HandleErrors(ex);
                    });
                }
            }
        }

        /// <summary>
        /// Finishes a pending upgrade at once for hard currency. Upgrades with 3 seconds or less
        /// left are ignored, and a player who cannot pay gets the not-enough-cash modal. The
        /// upgrade is claimed first and the currency removed afterwards, in the claim's success
        /// path.
        /// </summary>
        public void SpeedUpBikeUpgrade(BikeUpgradeData bikeUpgradeData, Action callback)
        {
            if (bikeUpgradeData != null && bikeUpgradeData.RemainingTimeInSeconds > 3)
            {
                if (PlayerInventory.Instance.HardCurrencyAmount >= bikeUpgradeData.SpeedUpPrice)
                {
                    // The price is saved before the claim, so the amount removed and reported is
                    // the one checked above.
                    int price = bikeUpgradeData.SpeedUpPrice;

                    BikePartType partType = bikeUpgradeData.BikePartToBeGranted;

                    bikeUpgradeData.ClaimUpgrade(() =>
                    {
                        // The soft amount is 0 and only the saved hard price is removed; only the
                        // success callback is given, so the queue recomputation and analytics
                        // below run only after the removal succeeds.
                        PlayerInventory.Instance.RemoveCurrencies(0, price, (success) =>
                        {
                            LastSpeedupCost = price;

                            ReassignBikeUpgradesToMechanicsIfNeeded(() =>
                            {
                                if (callback != null)
                                {
                                    callback();
                                }

                                (ScreenManager.Instance as FENVALINScreenManager).topUI.refresh();

                            }, (ex) =>
                            {
                                Debug.LogError("Bike upgrade speedup error when reassigning to different mechanics");

                                (((ScreenManager.Instance as FENVALINScreenManager).BikeScreen) as BikeScreen).ShowWaitingForServerOverlay(false);
                                Singleton<BelviniaManager>.Instance.HandleErrors(ex);
                            });

							// analytics - one bike claim done
							if (!firstBikeUpgradeClaimOccured) 
							{
								GameAnalyticsSDK.GameAnalytics.NewDesignEvent ("BikeUpgrade:TimeSinceStartup:Claiming", numberOfGameplaysBeforeClaim);
								firstBikeUpgradeClaimOccured = true;
							}

                            // analytics
                            GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "CHARD", price, "BikeUpgrade", "SpeedUpBikeUpgrade");

                            GameAnalyticsSDK.GameAnalytics.NewDesignEvent ("BikeUpgrade:SpeedUp:SingleDone");
                            GameAnalyticsSDK.GameAnalytics.NewDesignEvent ("BikeUpgrade:Upgrades:SingleDone");
                            GameAnalyticsSDK.GameAnalytics.NewDesignEvent ("BikeUpgrade:Upgrades:" + partType.ToString());

                            // analytics -update
                            Singleton<PlayerProfile>.Instance.SetBikeSpeedupsFromLastDay(Singleton<PlayerProfile>.Instance.GetBikeSpeedupsFromLastDay() + 1, false);
                            Singleton<PlayerProfile>.Instance.SetBikeSpeedupsTotal(Singleton<PlayerProfile>.Instance.GetBikeSpeedupsTotal() + 1, false);

                            Singleton<PlayerProfile>.Instance.SetBikeUpgradesFromLastDay(Singleton<PlayerProfile>.Instance.GetBikeUpgradesFromLastDay() + 1, false);
                            Singleton<PlayerProfile>.Instance.SetBikeUpgradesFromLastWeek(Singleton<PlayerProfile>.Instance.GetBikeUpgradesFromLastWeek() + 1, false);
                            Singleton<PlayerProfile>.Instance.SetBikeUpgradesFromLastMonth(Singleton<PlayerProfile>.Instance.GetBikeUpgradesFromLastMonth() + 1, false);
                            Singleton<PlayerProfile>.Instance.SetBikeUpgradesTotal(Singleton<PlayerProfile>.Instance.GetBikeUpgradesTotal() + 1, false);

                            Singleton<PlayerProfile>.Instance.UpdateProfile(null, null);

                            if (Singleton<IAPManager>.Instance.LastIAPMade30MinsAgoIngame())
                            {
                                GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "CHARD", price, "AfterIAP", "SpeedUpBikeUpgrade");
                            }

                        });

                        NotificationScheduler.RescheduleLocalNotification();

                    }, (ex) =>
                    {
                        Debug.LogError("Bike upgrade speed up error");
                        (((ScreenManager.Instance as FENVALINScreenManager).BikeScreen) as BikeScreen).ShowWaitingForServerOverlay(false);
                        Singleton<BelviniaManager>.Instance.HandleErrors(ex);
                    });
                }
                else
                {
                    // The second argument is passed as true when the cash modal is set up.
                    ScreenManager.Instance.NotEnoughCashModal.SetModalType(NotEnoughCashModalController.CashModalType.CASH, true);
                    ScreenManager.Instance.OpenInteractiveElement(ScreenManager.Instance.NotEnoughCashModal);
                }
            }
        }

        /// <summary>
        /// Cuts a pending upgrade's remaining time by the ad-reward amount: the item's full upgrade
        /// time times the speed-up modifier for its level, rounded. A 600 s upgrade with a 0.25
        /// modifier loses 150 s. The waiting popup stays up until the queue recomputation finishes
        /// or an error is handled.
        /// </summary>
        public void ReduceTimeOfBikeUpgrade(BikeUpgradeData bikeUpgradeData, Action callback)
        {
            if (bikeUpgradeData != null)
            {
                Helpers.ShowWaitingPopup(true);

                BikeUpgradeItem item = GetBikeUpgradeItemFromUpgradeData(bikeUpgradeData);

                int switchResetTime = Mathf.RoundToInt(item.UpgradeTime * AdsManager.Instance.rewardsConfiguration.GetSpeedupModifier(item.Level));

                bikeUpgradeData.ReduceUpgradeTime(Helpers.TimeSpanFromSeconds(switchResetTime), () =>
                {
                    ReassignBikeUpgradesToMechanicsIfNeeded(() =>
                    {
                        Helpers.ShowWaitingPopup(false);

                        (ScreenManager.Instance as FENVALINScreenManager).topUI.refresh();

                    }, (ex) =>
                    {
                        Debug.LogError("Bike upgrade speedup error when reassigning to different mechanics");
                        Helpers.ShowWaitingPopup(false);
                        Singleton<BelviniaManager>.Instance.HandleErrors(ex);
                    });

                    NotificationScheduler.RescheduleLocalNotification();

                }, (ex) =>
                {
                    Debug.LogError("Bike upgrade speed up error");
                    Helpers.ShowWaitingPopup(false);
                    Singleton<BelviniaManager>.Instance.HandleErrors(ex);
                }, false);
            }
        }

        /// <summary>
        /// Maps a part to its upgrade by position: the index of the part with the same level in
        /// that type's part list picks the upgrade at the same index in that type's upgrade list,
        /// so both lists must be kept in the same order.
        /// </summary>
        public BikeUpgradeItem FindBikeUpgradeFromBikePart(BikePartItem partItem)
        {
            if (partItem != null)
            {
                int index = ItemDatabase.Instance.GetBikePartList(partItem.Type).FindIndex((p) =>
                {
                    return p.Level == partItem.Level;
                });

                return ItemDatabase.Instance.GetBikeUpgradeList(partItem.Type)[index];
            }

            return null;
        }

        /// <summary>
        /// True when the part's current level for the upgrade's type is at most that type's maximum
        /// level and the player can afford the upgrade. Null arguments give false; a label with no
        /// entry gets a default one created first.
        /// </summary>
        public bool IsUpgradePurchasable(string cyclistLabel, BikeUpgradeItem upgradeItem)
        {
            if (cyclistLabel != null && upgradeItem != null)
            {
                BikeUpgradeData bikeUpgradeData = GetCyclistBikeUpgradeData(cyclistLabel);

                int maxLevelOfCurrentPart = GameDataManager.Instance.BikeStaticData.GetMaximumLevel(upgradeItem.Type);

                if (bikeUpgradeData.GetLevelOfBikePart(upgradeItem.Type) <= maxLevelOfCurrentPart)
                {
                    return PlayerInventory.Instance.CanPlayerAffordItem(upgradeItem);
                }
            }
            return false;
        }

        /// <summary>
        /// Returns 0 when at least one part type's next upgrade is covered by the bike parts the
        /// player owns. Otherwise it returns the lowest level among the next upgrades that lack
        /// parts. For example, if the frame's next upgrade is level 3 and needs 5 parts but 2 are
        /// owned, and the wheel's is level 2 and needs 4 but 1 is owned, the result is 2. It also
        /// returns 0 when no type has a next upgrade or the cyclist data is missing.
        /// </summary>
        public int CantAffordUpgradeBecauseOfBikeParts(CyclistData cyclistData)
        {
            if(cyclistData != null)
            {
                string cyclistLabel = cyclistData.BikeData.GetCyclistLabelThatHasThisBike();

                if(cyclistLabel != null)
                {
                    BikeUpgradeData bikeUpgradeData = GetCyclistBikeUpgradeData(cyclistLabel);

                    if(bikeUpgradeData != null)
                    {
                        int minLevel = int.MaxValue;

                        foreach (BikePartType type in BikePartType.GetValues(typeof(BikePartType)))
                        {
                            BikeUpgradeItem upgradeItem = FindNextBikeUpgradeItem(bikeUpgradeData, type);

                            if (upgradeItem != null)
                            {
                                int level = upgradeItem.Level;
                                int replacementCost = upgradeItem.UpgradeStartPriceBikePartCount;
                                // Parts are counted for the upgrade's own level and type, which is
                                // what the upgrade consumes.
                                int partsOwned = PlayerInventory.Instance.GetAmountOfBikeParts(type, level);

                                if (partsOwned >= replacementCost)
                                {
                                    return 0;
                                }
                                else
                                {
                                    if (level < minLevel)
                                    {
                                        minLevel = level;
                                    }
                                }
                            }
                        }

                        if (minLevel < int.MaxValue)
                        {
                            return minLevel;
                        }
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// True only if every part type is at or above its maximum level; any lower type returns
        /// false at once.
        /// </summary>
        public bool DoesBikeHaveMaxLevel(BikeData bikeData)
        {
            foreach (BikePartType type in BikePartType.GetValues(typeof(BikePartType)))
            {
                if (bikeData.GetCurrentLevel(type) < GameDataManager.Instance.BikeStaticData.GetMaximumLevel(type))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Overload that takes the currently fitted part, moves to the next part of that type and
        /// checks the matching upgrade for the bike's cyclist.
        /// </summary>
        public bool IsUpgradePurchasable(BikeData bikeData, BikePartItem currentPartItem)
        {
            BikePartItem nextItem = GameDataManager.Instance.BikeStaticData.GetNextPart(currentPartItem.Type, currentPartItem.Level);
            return IsUpgradePurchasable(bikeData.GetCyclistLabelThatHasThisBike(), FindBikeUpgradeFromBikePart(nextItem));
        }

        /// <summary>
        /// Reads the cache only and never creates an entry, so it returns null for a cyclist whose
        /// bike data has not been built yet.
        /// </summary>
        public BikeData GetCurrentBikeForCyclistAllowNull(int cyclistId)
        {
            if (!cyclistsBikesData.ContainsKey(cyclistId))
            {
                return null;
            }
            else
            {
                return cyclistsBikesData[cyclistId];
            }
        }

        /// <summary>
        /// For a cyclist the player does not own it returns a new BikeData that is not cached. For
        /// an owned one it builds, caches and recalculates the bike data on first request and
        /// returns the cached object after that.
        /// </summary>
        public BikeData GetCurrentBikeForCyclist(int cyclistId)
        {
            CyclistItem currentCyclist = PlayerInventory.Instance.GetOwnedCyclist(cyclistId);

            if (currentCyclist == null)
            {
                return new BikeData(null, true);
            }

            if (!cyclistsBikesData.ContainsKey(cyclistId))
            {
                BikeData bikeData = new BikeData(currentCyclist.label, false);
                cyclistsBikesData.Add(cyclistId, bikeData);
                bikeData.RecalculateParams();
            }

            return cyclistsBikesData[cyclistId];
        }

        /// <summary>
        /// Counts pending upgrades whose grant date lies strictly before server now, across all
        /// cyclists.
        /// </summary>
        public int HowManyPlayerRidersBikesUpgradesFinishedAwaitingClaim()
        {
            List<BikeUpgradeData> upgrades = GetOngoingUpgrades();

            int claimableCount = 0;

            for (int i = 0; i < upgrades.Count; ++i)
            {
                if (upgrades[i].PartToBeGranted != null && upgrades[i].DateOfGrantingUpgrade < ServerTime.Now)
                {
                    claimableCount++;
                }
            }

            return claimableCount;
        }

        /// <summary>
        /// True only when the cyclist has no pending upgrade, the cyclist's level allows it (or the
        /// tutorial flag is set), and at least one of the five part types has a next upgrade that
        /// can be bought.
        /// </summary>
        public bool CanBikeBeUpgraded(BikeData bikeData, CyclistData cyclistData)
        {
            if (bikeData != null)
            {
                string label = bikeData.GetCyclistLabelThatHasThisBike();

                if (label != null)
                {
                    BikeUpgradeData data = BikeManager.Instance.GetCyclistBikeUpgradeData(label);

                    if (data.PartToBeGranted == null)
                    {
                        if (TutorialController.OUTGAME_TUTORIAL_V || !BikeUpgradeImpossibleBecauseCyclistLevelTooLow(cyclistData))
                        {
                            // A part at maximum level has no next item and gives null, which
                            // IsUpgradePurchasable turns into false, so only types that can still
                            // go up count.
                            if (IsUpgradePurchasable(label, FindNextBikeUpgradeItem(data, BikePartType.PEDAL)) || IsUpgradePurchasable(label, FindNextBikeUpgradeItem(data, BikePartType.WHEEL)) || IsUpgradePurchasable(label, FindNextBikeUpgradeItem(data, BikePartType.HANDLEBAR)) || IsUpgradePurchasable(label, FindNextBikeUpgradeItem(data, BikePartType.FRAME)) || IsUpgradePurchasable(label, FindNextBikeUpgradeItem(data, BikePartType.SHIFTER)))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Upgrade lists are zero-based while levels start at 1, so the current level is also the
        /// index of the next level's entry: level 3 gives index 3, the fourth entry. A level past
        /// the list's end (the part is at maximum) gives null.
        /// </summary>
        private BikeUpgradeItem FindNextBikeUpgradeItem(BikeUpgradeData bikeUpgradeData, BikePartType type)
        {
            int nextItemIndex = bikeUpgradeData.GetLevelOfBikePart(type) - 1 + 1;

            List<BikeUpgradeItem> upgradesOfByType = ItemDatabase.Instance.GetBikeUpgradeList(type);

            if (nextItemIndex >= 0 && nextItemIndex < upgradesOfByType.Count)
            {
                return upgradesOfByType[nextItemIndex];
            }
            return null;
        }

        /// <summary>
        /// True as soon as any cyclist has any part above level 1, meaning at least one upgrade was
        /// claimed.
        /// </summary>
        public bool PlayerDidAnyBikeUpgrade()
        {
            foreach (KeyValuePair<string, BikeUpgradeData> pair in cyclistsBikesUpgrades)
            {
                if (pair.Value.FrameLevel > 1 ||
                    pair.Value.HandlebarLevel > 1 ||
                    pair.Value.PedalLevel > 1 ||
                    pair.Value.ShifterLevel > 1 ||
                    pair.Value.WheelLevel > 1)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Pending means a part is waiting to be granted; finished but unclaimed upgrades are
        /// included too.
        /// </summary>
        public List<BikeUpgradeData> GetOngoingUpgrades()
        {
            List<BikeUpgradeData> result = new List<BikeUpgradeData>();

            foreach (KeyValuePair<string, BikeUpgradeData> pair in cyclistsBikesUpgrades)
            {
                if (pair.Value.PartToBeGranted != null)
                {
                    result.Add(pair.Value);
                }
            }

            return result;
        }

        /// <summary>
        /// Allows the tutorial upgrade only when the player owns exactly one sprinter whose frame
        /// is still at level 1 and the upgrade from the first frame is purchasable.
        /// </summary>
        public bool PossibleToMakeTutorialBikeUpgrade()
        {
            List<CyclistStaticData> cyclistsStatic = GameDataManager.Instance.CyclistsStaticDataList.FindAll((c) =>
            {
                return PlayerInventory.Instance.BoughtCyclistsIds.Contains(c.CyclistId);
            });

            List<CyclistStaticData> cyclistsBought = cyclistsStatic != null ? cyclistsStatic.FindAll((c) =>
            {
                return c.Type == CyclistType.SPRINTER;
            }) : null;

            // in tutorial we have only one spirnter
            if (cyclistsBought != null && cyclistsBought.Count == 1)
            {
                BikeData bikeData = GetCurrentBikeForCyclist(cyclistsBought[0].CyclistId);

                int currentFrameLevel = bikeData.GetCurrentLevel(BikePartType.FRAME);

                // The first frame is at index 0, which is currentFrameLevel - 1 once the level is
                // known to be 1.
                return currentFrameLevel == 1 && IsUpgradePurchasable(bikeData, ItemDatabase.Instance.I_Frames[currentFrameLevel - 1]);
            }

            return false;
        }

        /// <summary>
        /// The index is zero-based into the list sorted by Number; an index at or past the end
        /// gives null.
        /// </summary>
        public MechanicStaticData GetMechanicStaticData(int index)
        {
            if (index < mechanicsStaticData.Count)
            {
                return mechanicsStaticData[index];
            }
            return null;
        }

        /// <summary>
        /// Buys the mechanic at the given index with its first price option. After the purchase the
        /// inventory is reloaded so the new mechanic counts as unlocked, and then pending upgrades
        /// are redistributed so the new mechanic can take queued ones. The callback runs on
        /// purchase or inventory failure and when no such mechanic exists, but not when the
        /// redistribution fails.
        /// </summary>
        public void BuyNewMechanic(int mechanicIndex, Action callback)
        {
            MechanicStaticData mechanicToBuy = GetMechanicStaticData(mechanicIndex);

            if (mechanicToBuy != null)
            {
                Singleton<ShopManager>.Instance.BuyItem(ItemDatabase.Instance.GetItem(mechanicToBuy.Name), mechanicToBuy.Price[0], () =>
                {
                    Singleton<PlayerInventory>.Instance.LoadPlayerInventory(() =>
                    {
                        BikeManager.Instance.ReassignBikeUpgradesToMechanicsIfNeeded(callback, (ex) =>
                        {
                            Debug.LogError("[Bike Manager] ReassignBikeUpgradesToMechanicsIfNeeded failed: " + ex.ToString());
                        });

                    }, (ex) =>
                    {
                        Debug.LogError("[Bike Manager] Load inventory failed: " + ex.ToString());
                        callback();
                    });

                    // analytics events
                    foreach (KeyValuePair<string, uint> pair in mechanicToBuy.Price[0])
                    {
                        if (pair.Key.Contains("C_SOFT") || pair.Key.Contains("C_HARD"))
                        {
                            GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, pair.Key.Replace("_", string.Empty), pair.Value, "MechanicSlot", "MechanicSlot");

                            if (Singleton<IAPManager>.Instance.LastIAPMade30MinsAgoIngame())
                            {
                                GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, pair.Key.Replace("_", string.Empty), pair.Value, "AfterIAP", "MechanicSlot");
                            }
                        }
                    }
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BikeUpgrade:Mechanics:UnlockedNewT");

                    // Mechanic indices are zero-based, so the event name uses the index plus one;
                    // the second mechanic reports "UnlockedNew2".
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BikeUpgrade:Mechanics:UnlockedNew" + (mechanicIndex + 1));
                }, (ex) =>
                {
                    Debug.LogError("[Bike Manager] Buying mechanic failed: " + ex.ToString());
                    callback();
                }, 1);
            }
            else
            {
                callback();
            }
        }

        /// <summary>
        /// Recomputes which mechanic works on each pending upgrade and when it will be granted,
        /// then uploads every entry. For each unlocked mechanic (at most 6) the upgrade with the
        /// least time left stays as its active job; all others are queued behind whichever mechanic
        /// becomes free soonest.
        /// </summary>
        public void ReassignBikeUpgradesToMechanicsIfNeeded(Action callback, Action<Exception> errorCallback)
        {
            // Finished upgrades (no time left) are left out, so their grant dates are never moved.
            List<BikeUpgradeData> ongoingUpgrades = GetOngoingUpgrades().FindAll((u) =>
            {
                return u.RemainingTimeInSeconds > 0;
            });

            List<BikeUpgradeData> currentOngoingUpgrades = new List<BikeUpgradeData>();

            int unlockedMechanics = Singleton<PlayerInventory>.Instance.GetLastUnlockedMechanicSlotIndex() + 1;

            // cache whole array of current upgrades
            List<List<BikeUpgradeData>> upgradesOfMechanic = new List<List<BikeUpgradeData>>();

            // Upgrades whose mechanic index is locked or at least 6 are never picked here, so they
            // stay in ongoingUpgrades and get reassigned in the second loop.
            for (int i = 0; i < 6 && i < unlockedMechanics; ++i)
            {
                List<BikeUpgradeData> currentUpgradeOfCurrentMechanic = ongoingUpgrades.FindAll((u) =>
                {
                    return u.MechanicIndex == i && u.RemainingTimeInSeconds > 0;
                });

                if (currentUpgradeOfCurrentMechanic != null && currentUpgradeOfCurrentMechanic.Count > 0)
                {
                    currentUpgradeOfCurrentMechanic = currentUpgradeOfCurrentMechanic.OrderBy((u) =>
                    {
                        return u.RemainingTimeInSeconds;
                    }).ToList();

                    upgradesOfMechanic.Add(currentUpgradeOfCurrentMechanic);

                    currentOngoingUpgrades.Add(currentUpgradeOfCurrentMechanic[0]);

                    // The active job's time left is capped at its full upgrade time: once it is at
                    // the front of a mechanic's queue it should need no more than its own
                    // duration.
                    int upgradeTime = GetBikeUpgradeItemFromUpgradeData(currentUpgradeOfCurrentMechanic[0]).UpgradeTime;

                    if (currentUpgradeOfCurrentMechanic[0].RemainingTimeInSeconds > upgradeTime)
                    {
                        currentUpgradeOfCurrentMechanic[0].DateOfGrantingUpgrade = ServerTime.Now + Helpers.TimeSpanFromSeconds(upgradeTime);
                    }

                    // Removing the active job leaves only queued upgrades in ongoingUpgrades for
                    // the second loop.
                    ongoingUpgrades.Remove(currentUpgradeOfCurrentMechanic[0]);
                }
                else
                {
                    upgradesOfMechanic.Add(new List<BikeUpgradeData>());
                }
            }

            // assign the rest to mechanics - active mechanics are taken into consideration
            for (int i = 0; i < ongoingUpgrades.Count; ++i)
            {
                MechanicTime mechanicTime = TakeMechanicAvailableTheSoonest(currentOngoingUpgrades);

                ongoingUpgrades[i].MechanicIndex = mechanicTime.MechanicIndex;
                ongoingUpgrades[i].DateOfGrantingUpgrade = ServerTime.Now + Helpers.TimeSpanFromSeconds(mechanicTime.BusyTime + GetBikeUpgradeItemFromUpgradeData(ongoingUpgrades[i]).UpgradeTime);

                currentOngoingUpgrades.Add(ongoingUpgrades[i]);
            }

            // Every entry is sent, not only the changed ones, because any grant date may have
            // moved.
            SendAllToServer(callback, errorCallback);
        }

        /// <summary>
        /// Looks up the upgrade item that produces the pending part, using the part label and the
        /// type derived from the entry. It returns null when nothing is pending, and also when the
        /// lookup fails, after logging that case.
        /// </summary>
        public BikeUpgradeItem GetBikeUpgradeItemFromUpgradeData(BikeUpgradeData upgradeData)
        {
            if (upgradeData.PartToBeGranted != null)
            {
                BikeUpgradeItem upgradeItem = FindBikeUpgradeItemByLabelAndType(upgradeData.PartToBeGranted, upgradeData.BikePartToBeGranted);

                if (upgradeItem == null)
                {
                    Debug.LogError("BikeManager::GetUpgradeTimeOf - upgradeItem not found! (label: " + upgradeData.PartToBeGranted + ", type: " + upgradeData.BikePartToBeGranted.ToString() + ")");
                }

                return upgradeItem;
            }

            return null;
        }

        /// <summary>
        /// Picks the unlocked mechanic with the shortest busy time. Each of the 6 slots starts at
        /// 0, and an upgrade's time left is written over its mechanic's slot in ascending order, so
        /// each slot ends up holding its mechanic's longest time left. Ties go to the lowest index.
        /// If no mechanic is unlocked the loop never runs and the result is mechanic 0 with
        /// int.MaxValue.
        /// </summary>
        public MechanicTime TakeMechanicAvailableTheSoonest(List<BikeUpgradeData> ongoingUpgrades)
        {
            List<int> currentMechanicsBusyTime = new List<int>();

            for (int i = 0; i < 6; ++i)
            {
                currentMechanicsBusyTime.Add(0);
            }

            // Sorting works on a new list, so the caller's list keeps its order.
            ongoingUpgrades = ongoingUpgrades.OrderBy((u) =>
            {
                return u.RemainingTimeInSeconds;
            }).ToList();

            for (int i = 0; i < ongoingUpgrades.Count; ++i)
            {
                BikeUpgradeData upgradeData = ongoingUpgrades[i];

                if (upgradeData.MechanicIndex >= 0 && upgradeData.MechanicIndex < currentMechanicsBusyTime.Count)
                {
                    currentMechanicsBusyTime[upgradeData.MechanicIndex] = upgradeData.RemainingTimeInSeconds;
                }
                else
                {
                    // Entries with no valid mechanic index are logged and add no busy time to any
                    // mechanic.
                    Debug.LogError("BikeManager::TakeMechanicAvailableTheSoonest - problem with bike upgrade data, mechanic not selected for upgrade: " + ((upgradeData.CyclistItemLabel != null) ? upgradeData.CyclistItemLabel : "CyclistLabel is NULL!"));
                }
            }

            int mechanicIndex = 0;
            int lowestTime = int.MaxValue;

            for (int i = 0; i < currentMechanicsBusyTime.Count && i <= Singleton<PlayerInventory>.Instance.GetLastUnlockedMechanicSlotIndex(); ++i)
            {
                if (lowestTime > currentMechanicsBusyTime[i])
                {
                    lowestTime = currentMechanicsBusyTime[i];
                    mechanicIndex = i;
                }
            }

            return new MechanicTime(mechanicIndex, lowestTime);
        }

        /// <summary>
        /// Bike slot numbers start at 1 and map to index number - 1; numbers outside the loaded
        /// range give null.
        /// </summary>
        public BikeSlotStaticData GetBikeSlotStaticData(int number)
        {
            int index = number - 1;

            if (index >= 0 && index < bikeSlotsStaticData.Count)
            {
                return bikeSlotsStaticData[index];
            }

            return null;
        }

        /// <summary>
        /// Buys the bike slot with the given 1-based number using its first price option, then
        /// reloads the inventory before running the callback. The callback also runs when the
        /// purchase or the reload fails and when the slot number is unknown.
        /// </summary>
        public void BuyNewBikeSlot(int bikeSlotNumber, Action callback)
        {
            BikeSlotStaticData bikeSlotToBuy = GetBikeSlotStaticData(bikeSlotNumber);

            if (bikeSlotToBuy != null)
            {
                Singleton<ShopManager>.Instance.BuyItem(ItemDatabase.Instance.GetItem(bikeSlotToBuy.Name), bikeSlotToBuy.Price[0], () =>
                {
                    Singleton<PlayerInventory>.Instance.LoadPlayerInventory(callback, (ex) =>
                    {
                        Debug.LogError("[Bike Manager] Load inventory failed: " + ex.ToString());
                        callback();
                    });

                    // analytics events
                    foreach (KeyValuePair<string, uint> pair in bikeSlotToBuy.Price[0])
                    {
                        if (pair.Key.Contains("C_SOFT") || pair.Key.Contains("C_HARD"))
                        {
                            GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, pair.Key.Replace("_", string.Empty), pair.Value, "BikeUpgradeSlot", "BikeUpgradeSlot");

                            if (Singleton<IAPManager>.Instance.LastIAPMade30MinsAgoIngame())
                            {
                                GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, pair.Key.Replace("_", string.Empty), pair.Value, "AfterIAP", "BikeUpgradeSlot");
                            }
                        }
                    }

                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BikeUpgrade:BikeSlots:UnlockedNewT");
                    // The event name uses the slot number as given, which already starts at 1.
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BikeUpgrade:BikeSlots:UnlockedNew" + bikeSlotNumber);

                }, (ex) =>
                {
                    Debug.LogError("[Bike Manager] Buying bike slot failed: " + ex.ToString());
                    callback();
                }, 1);
            }
            else
            {
                callback();
            }
        }

        /// <summary>
        /// Finds the upgrade item whose position in the type's upgrade list matches the position of
        /// the part with this label in the part list; if the label is not found the index is -1 and
        /// the result is null.
        /// </summary>
        private BikeUpgradeItem FindBikeUpgradeItemByLabelAndType(string label, BikePartType type)
        {
            int index = ItemDatabase.Instance.GetBikePartList(type).FindIndex((b) =>
            {
                return b.label.Equals(label);
            });

            List<BikeUpgradeItem> upgradesOfByType = ItemDatabase.Instance.GetBikeUpgradeList(type);

            if (index >= 0 && index < upgradesOfByType.Count)
            {
                return upgradesOfByType[index];
            }

            return null;
        }

        /// <summary>
        /// Searches only the player's owned cyclists; an unknown label is logged and gives -1.
        /// </summary>
        public static int GetCyclistIdFromCyclistItemLabel(string label)
        {
            List<CyclistItem> cyclists = Singleton<PlayerInventory>.Instance.GetOwnedCyclists();

            CyclistItem item = cyclists.Find((c) =>
            {
                return c.label.Equals(label);
            });

            if (item != null)
            {
                return item.CyclistId;
            }
            else
            {
                Debug.LogError("GetCyclistIdFromCyclistItemLabel - not found for label: " + label);
                return -1;
            }
        }

        /// <summary>
        /// Returns null for a cyclist the player does not own.
        /// </summary>
        public static string GetCyclistItemLabelFromCyclistId(int cyclistId)
        {
            CyclistItem item = Singleton<PlayerInventory>.Instance.GetOwnedCyclist(cyclistId);

            if (item != null)
            {
                return item.label;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Integer average of the cyclists' overall bike upgrade levels, rounded down: levels 3, 4
        /// and 4 give 11 / 3 = 3. An empty team divides by 1 and gives 0.
        /// </summary>
        public static int GetAverageBikeLevelOfTeam(TeamData teamData)
        {
            int upgradeLevelsSum = 0;

            for (int i = 0; i < teamData.Cyclists.Count; ++i)
            {
                upgradeLevelsSum += teamData.Cyclists[i].BikeData.GetOverallUpgradesLevel();
            }
            return upgradeLevelsSum / (teamData.Cyclists.Count > 0 ? teamData.Cyclists.Count : 1);
        }

        public static BikePartType FindBikePartTypeFromLabel(string label)
        {
            BikePartItem bikePartItem = FindBikePartItemFromLabel(label);

            if (bikePartItem != null)
            {
                return bikePartItem.Type;
            }

            return BikePartType.FRAME; // return frame by default
        }

        /// <summary>
        /// Searches each part type's list in enum order and returns the first part whose label
        /// matches exactly, or null.
        /// </summary>
        public static BikePartItem FindBikePartItemFromLabel(string label)
        {
            foreach (BikePartType partType in BikePartType.GetValues(typeof(BikePartType)))
            {
                BikePartItem item = ItemDatabase.Instance.GetBikePartList(partType).Find((i) =>
                {
                    return i.label.Equals(label);
                });

                if (item != null)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Gives the full, non-random reward set: every part type that has a positive selection
        /// chance, each at the highest reward level, grouped into item-and-quantity entries.
        /// </summary>
        public static List<BikePartItemReward> GetAllPossibleRewards(BikeRewardsConfigsStaticData config, int overrideCount = -1)
        {
            // get not unique items
            List<BikePartItem> itemsNotUnique = GetAllPossibleRewardsNotUnique(config, overrideCount);

            // make unique items from it
            List<BikePartItemReward> result = GetUniqueBikeRewardsList(itemsNotUnique);

            return result;
        }

        /// <summary>
        /// Random counterpart of GetAllPossibleRewards: parts are drawn by the config's type
        /// weights and level rules and then grouped into item-and-quantity entries.
        /// </summary>
        public static List<BikePartItemReward> RandomizeBikePartRewards(BikeRewardsConfigsStaticData config, int overrideCount = -1)
        {
            // get not unique items (random)
            List<BikePartItem> itemsNotUnique = RandomizeBikePartRewardsNotUnique(config, overrideCount);

            // make unique items from it
            List<BikePartItemReward> result = GetUniqueBikeRewardsList(itemsNotUnique);

            return result;
        }

        /// <summary>
        /// Builds a new collection keyed by item name; it relies on the rewards list being already
        /// grouped, since adding the same name twice to the new collection is not merged here.
        /// </summary>
        public static Selrolor.Belvinia.Entities.ItemsCollection ParseBikeRewardsToItemsCollection(List<BikePartItemReward> rewards)
        {
            Selrolor.Belvinia.Entities.ItemsCollection result = new Selrolor.Belvinia.Entities.ItemsCollection();

            for (int i = 0; i < rewards.Count; ++i)
            {
                result.Add(rewards[i].Item.ItemName, (uint)rewards[i].Quantity);
            }

            return result;
        }

        /// <summary>
        /// Merges the rewards into the given collection, adding to quantities for names already
        /// present, and returns that same collection.
        /// </summary>
        public static Selrolor.Belvinia.Entities.ItemsCollection ParseBikeRewardsToItemsCollection(List<BikePartItemReward> rewards, Selrolor.Belvinia.Entities.ItemsCollection addToCollection)
        {
            for (int i = 0; i < rewards.Count; ++i)
            {
                if (addToCollection.ContainsKey(rewards[i].Item.ItemName))
                {
                    addToCollection[rewards[i].Item.ItemName] += (uint)rewards[i].Quantity;
                }
                else
                {
                    addToCollection.Add(rewards[i].Item.ItemName, (uint)rewards[i].Quantity);
                }
            }

            return addToCollection;
        }

        /// <summary>
        /// Groups a list of parts into rewards with counts per type and level; a null or empty list
        /// gives an empty result. For example, two level-2 frames and one level-1 wheel become two
        /// rewards with quantities 2 and 1.
        /// </summary>
        public static List<BikePartItemReward> GetUniqueBikeRewardsList(List<BikePartItem> rewardsNotUnique)
        {
            List<BikePartItemReward> result = new List<BikePartItemReward>();

                if (rewardsNotUnique != null && rewardsNotUnique.Count > 0)
                {
                // sorting
                rewardsNotUnique = rewardsNotUnique.OrderBy((b) =>
                   {
                       // The type times 1000 plus the level orders by type first and by level
                       // within each type, as long as levels stay below 1000.
                       return (int)b.Type * 1000 + b.Level;
                }).ToList();

                // parsing list to unique items
                result.Add(new BikePartItemReward(rewardsNotUnique[0], 1));

                for (int i = 1; i < rewardsNotUnique.Count; ++i)
                {
                    // Equal type and level count as the same reward; the first item of each group
                    // is the one kept in the reward.
                    BikePartItemReward foundReward = result.Find((b) =>
                    {
                        return b.Item.Type == rewardsNotUnique[i].Type && b.Item.Level == rewardsNotUnique[i].Level;
                    });

                    if (foundReward != null)
                    {
                        ++foundReward.Quantity;
                    }
                    else
                    {
                        result.Add(new BikePartItemReward(rewardsNotUnique[i], 1));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// For each type with a positive selection chance, adds count copies of that type's part at
        /// the highest reward level. With chances [0.5, 0, 0.5, 0, 0] and count 3 the list holds 6
        /// parts, three of type 0 and three of type 2. An overrideCount of 0 or less falls back to
        /// the config's default count.
        /// </summary>
        public static List<BikePartItem> GetAllPossibleRewardsNotUnique(BikeRewardsConfigsStaticData config, int overrideCount = -1)
        {
            List<BikePartItem> result = new List<BikePartItem>();

            int count = overrideCount > 0 ? overrideCount : config.DefaultCountOfGivenBikeParts;

            for (int i = 0; i < config.BikePartsTypesSelectionProbability.Count; ++i)
            {
                if (config.BikePartsTypesSelectionProbability[i] > 0.0f)
                {
                    for (int j = 0; j < count; ++j)
                    {
                        // The chance list is indexed by the BikePartType value, so position i is
                        // cast directly to the type.
                        result.Add(FindBikePartItemOfTypeAndLevel((BikePartType)i, GetHighestBikeRewardPartLevel(config)));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Draws count parts. Unless the config asks for a separate draw per part, one type and one
        /// level are drawn once and every part uses them; with separate draws, both are drawn again
        /// for each part.
        /// </summary>
        public static List<BikePartItem> RandomizeBikePartRewardsNotUnique(BikeRewardsConfigsStaticData config, int overrideCount = -1)
        {
            List<BikePartItem> result = new List<BikePartItem>();

            int count = overrideCount > 0 ? overrideCount : config.DefaultCountOfGivenBikeParts;

            BikePartType selectedType = SelectRandomBikePartType(config);
            int selectedLevel = GetRandomBikeRewardPartLevel(config);

            for (int i = 0; i < count; ++i)
            {
                if (config.EachBikePartTypeSelectedSeparately)
                {
                    selectedType = SelectRandomBikePartType(config);
                    selectedLevel = GetRandomBikeRewardPartLevel(config);
                }

                result.Add(FindBikePartItemOfTypeAndLevel(selectedType, selectedLevel));
            }

            return result;
        }

        public List<BikeSlotStaticData> GetBikeSlotsStaticData()
        {
            return bikeSlotsStaticData;
        }

        /// <summary>
        /// Levels start at 1, so level N is read from index N - 1 of the type's part list.
        /// </summary>
        private static BikePartItem FindBikePartItemOfTypeAndLevel(BikePartType type, int level)
        {
            return ItemDatabase.Instance.GetBikePartList(type)[level - 1];
        }

        /// <summary>
        /// Players below level 10 get level 2; from level 10 on it is the player level divided by
        /// 5, rounded up: 10 gives 2, 11 gives 3 and 23 gives 5.
        /// </summary>
        public static int GetDefaultBikePartsRewardLevel()
        {
            int playerLvl = GameDataManager.Instance.PlayerStateData.Level;

            if(playerLvl < 10)
            {
                return 2;
            }

            return Mathf.CeilToInt(playerLvl / 5f);
        }

        /// <summary>
        /// The base cap is the position (starting at 1) of the first threshold that the player
        /// level does not exceed; a player above every threshold gets the number of thresholds, and
        /// an empty list leaves it at 1. With thresholds [5, 10, 20] and player level 12 the cap is
        /// 3, and HigherLevelRewards of 2 makes the result 5. The result never goes above 10.
        /// </summary>
        public static int GetHighestBikeRewardPartLevel(BikeRewardsConfigsStaticData config)
        {
            int levelCap = 1;

            for (int i = 0; i < config.BikePartsLevelsDependencyOnPlayerLevel.Count; ++i)
            {
                levelCap = i + 1;

                if (GameDataManager.Instance.PlayerStateData.Level <= config.BikePartsLevelsDependencyOnPlayerLevel[i])
                {
                    break;
                }
            }

            return Mathf.Min(10, levelCap + config.HigherLevelRewards);
        }


        /// <summary>
        /// Same base cap as GetHighestBikeRewardPartLevel, but the extra levels are random and also
        /// capped at 10.
        /// </summary>
        private static int GetRandomBikeRewardPartLevel(BikeRewardsConfigsStaticData config)
        {
            int levelCap = 1;

            for (int i = 0; i < config.BikePartsLevelsDependencyOnPlayerLevel.Count; ++i)
            {
                levelCap = i + 1;

                if (GameDataManager.Instance.PlayerStateData.Level <= config.BikePartsLevelsDependencyOnPlayerLevel[i])
                {
                    break;
                }
            }

            // A roll at or above the configured probability adds the roll times
            // HigherLevelRewards, rounded up. With probability 0.7 and HigherLevelRewards 3, a
            // roll of 0.8 adds ceil(2.4) = 3 levels and a roll of 0.5 adds none, so the bonus
            // happens with chance 1 minus the probability.
            if (config.HigherLevelRewards > 0)
            {
                float chance = UnityEngine.Random.Range(0.0f, 1.0f);

                if (chance >= config.HigherLevelRewardsProbability)
                {
                    levelCap += Mathf.CeilToInt(chance * config.HigherLevelRewards);
                }
            }

            return Mathf.Min(10, levelCap);
        }

        /// <summary>
        /// Weighted pick by running sum: with weights [0.2, 0, 0.5, 0.3] and a roll of 0.6 the sum
        /// reaches 0.7 at index 2, so type 2 is chosen. Zero weights are never chosen.
        /// </summary>
        private static BikePartType SelectRandomBikePartType(BikeRewardsConfigsStaticData config)
        {
            float randomVal = UnityEngine.Random.Range(0.0f, 1.0f);

            float acc = 0.0f;

            // Starting from the first type with a positive weight, used as the result when the
            // roll is larger than the sum of all weights.
            int resultIndex = config.BikePartsTypesSelectionProbability.FindIndex((v) => { return v > 0.0f; });

            for (int i = 0; i < config.BikePartsTypesSelectionProbability.Count; ++i)
            {
                float currentProb = config.BikePartsTypesSelectionProbability[i];

                acc += currentProb;

                if (currentProb > 0.0f && acc >= randomVal)
                {
                    resultIndex = i;
                    break;
                }
            }

            return (BikePartType)resultIndex;
        }

        /// <summary>
        /// Upgrades are blocked once the bike's overall upgrade level reaches the card level plus
        /// one: with card level 3 a bike at overall level 4 is blocked and one at level 3 is not.
        /// </summary>
        public static bool BikeUpgradeImpossibleBecauseCyclistLevelTooLow(CyclistData cyclist)
        {
            if (cyclist.TrainingData.CardLevel + 1 <= cyclist.BikeData.GetOverallUpgradesLevel())
            {
                return true;
            }

            return false;
        }
    }
}
