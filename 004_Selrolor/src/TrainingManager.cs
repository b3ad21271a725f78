/*
 * Manages cyclist training: it loads the per-league training configuration items, keeps each
 * cyclist's training state in one server relation element, and matches that relation against the
 * server's running item upgrades. Initialize must complete first. It applies the speed-up factors,
 * builds TrainingStaticDataList and then runs RefreshTrainingBenefits, which fetches the relation,
 * rebuilds cyclistsBenefits, adds missing entries for owned cyclists and reloads the running
 * trainings. Starting, finishing or speeding up one cyclist writes that cyclist's relation entry
 * first and calls the server upgrade operation only after that write succeeds. While those
 * requests are pending, the slot and cyclist are marked busy in two public lists. Results reach
 * callers through callbacks and the ShouldRefreshUI flag.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Selrolor.Belvinia.Entities;
using FenvaLin.ResourcesManagement;
using Selrolor.Belvinia;
using FenvaLin.Player;
using JSON = Selrolor.Belvinia.Protocol.JSON;
using GameAnalyticsSDK;
using FenvaLin.Shop;
using System.Linq;
using Selrolor.FenvaLin;

/// <summary>
/// Singleton that holds the player's training state in memory; every network step below is
/// asynchronous and reports back through callbacks.
/// </summary>
public class TrainingManager : Singleton<TrainingManager>
{
    #region fields
    /// <summary>
    /// Key of a cyclist's entry in the relation properties is this prefix plus the cyclist id. Each
    /// cyclist therefore has at most one entry, and every write for that cyclist replaces it.
    /// </summary>
    private const string CYCLIST_TRAINING_PREFIX = "CyclistTraining_";

    /// <summary>
    /// Keys inside one relation entry. The start date is stored as DateTime ticks in a string. The
    /// current item may be the literal string "null" when no level has been completed yet.
    /// </summary>
    private const string TRAIN_RELATION_CURRENT_ITEM_NAME = "currentItemLabel";
    private const string TRAIN_RELATION_TARGET_ITEM_NAME = "targetItemLabel";
    private const string TRAIN_RELATION_START_DATE_NAME = "startDate";
    private const string TRAIN_RELATION_CYCLIST_ID_NAME = "cyclistId";
    private const string TRAIN_RELATION_TARGET_LEVEL_NAME = "targetLevel";
    private const string TRAIN_RELATION_SLOT_NAME = "slot";
    #endregion

    /// <summary>
    /// One value per league index, each taken from the highest training level of that league;
    /// rebuilt on every static data load.
    /// </summary>
    public List<float> MaxFlatTrainingEffect;
    public List<float> MaxMountainTrainingEffect;
    public List<float> MaxCooperationTrainingEffect;
    public List<float> MaxDeterminationTrainingEffect;
    public List<float> MaxFinishingTrainingEffect;

    /// <summary>
    /// Running trainings, rebuilt from scratch each time OnGetRunningTrainings handles a server
    /// response.
    /// </summary>
    private List<TrainingState> trainings = new List<TrainingState>();
    /// <summary>
    /// Completed training level per cyclist id, built from the relation's current-item labels.
    /// </summary>
    private Dictionary<int, TrainingBenefits> cyclistsBenefits = new Dictionary<int, TrainingBenefits>();
    /// <summary>
    /// Outer index is league minus one and inner index is level minus one once each list is sorted.
    /// For example, league 2 level 3 is at [1][2].
    /// </summary>
    public List<List<TrainingStaticData>> TrainingStaticDataList = new List<List<TrainingStaticData>>();

    /// <summary>
    /// Set to true by the refresh paths so UI code can react; here only the bulk speed-up sets it
    /// back to false.
    /// </summary>
    public bool ShouldRefreshUI = false;

    /// <summary>
    /// Slots and cyclist ids with a request in flight, maintained through SaveBusySlotAndCyclist.
    /// </summary>
    public List<int> SlotsWithOngoingRequests = new List<int>();
    public List<int> CyclistIdWithOngoingRequests = new List<int>();

    /// <summary>
    /// Only reset here, in Initialize.
    /// </summary>
    public List<CyclistData> TrainingPopupsQueue = new List<CyclistData>();
    public List<CyclistData> TrainingPopupsQueueFromSpeedUp = new List<CyclistData>();
    /// <summary>
    /// The single "CyclistsTraining" relation element, stored by RefreshTrainingBenefits.
    /// SendRelationUpdate cannot write anything until the first refresh has set it.
    /// </summary>
    private Relation relationElementReference;
    /// <summary>
    /// Number of relation writes still pending in CheckCompletenessOfBenefits; the last one to
    /// succeed runs the callback.
    /// </summary>
    private int correctingTrainingsRequestCounter = 0; // only for fixing afected trainings
    /// <summary>
    /// Hard currency fee from the most recent successful speed-up response.
    /// </summary>
    public uint LastSpeedupCost { get; private set; }

    /// <summary>
    /// Resets all state, then chains three requests: settings, static data, then the benefits
    /// refresh. The callback receives true only if all three succeed. It receives false at the
    /// first failure, and none of the later steps run after that.
    /// </summary>
    public void Initialize(Action<bool> callback)
    {
        // Clearing everything first keeps data from an earlier call from mixing with the new load.
        trainings = new List<TrainingState>();
        cyclistsBenefits = new Dictionary<int, TrainingBenefits>();
        TrainingStaticDataList = new List<List<TrainingStaticData>>();

        ShouldRefreshUI = false;

        relationElementReference = null;

        SlotsWithOngoingRequests = new List<int>();
        CyclistIdWithOngoingRequests = new List<int>();

        TrainingPopupsQueue = new List<CyclistData>();
        TrainingPopupsQueueFromSpeedUp = new List<CyclistData>();

        correctingTrainingsRequestCounter = 0;

        // The order matters. RefreshTrainingBenefits indexes TrainingStaticDataList when it parses
        // relation entries, so the static data must be loaded before it runs.
        BelviniaManager.Instance.GetTrainingSettings(
            (settings) =>
            {
                SetTrainingSettings(settings);

                LoadTrainingStaticData(() =>
                {
                    RefreshTrainingBenefits(() =>
                    {
                        if (callback != null)
                            callback(true);
                    }, (ex) =>
                    {
                        Debug.LogError("[GetTrainingBenefits] Exception: " + ex.Message);
                        if (callback != null)
                            callback(false);
                    });
                }, (ex) =>
                {
                    if (callback != null)
                        callback(false);
                });
            },
            (ex) =>
            {
                Debug.LogError("[GetSettings] Exception: " + ex.Message);
                if (callback != null)
                    callback(false);
            }
            );
    }


    /// <summary>
    /// Loads every item labelled under "C_TrainConfig". A failure is logged first and then passed
    /// to errorCallback when one is given.
    /// </summary>
    public void LoadTrainingStaticData(Action callback, Action<Exception> errorCallback = null)
    {
        BelviniaManager.Instance.LoadTrainingStaticData("C_TrainConfig", (data) => OnLoadTrainingStaticData(data, callback), (ex) =>
        {
            OnLoadTrainingStaticDataFail(ex);
            if (errorCallback != null)
                errorCallback(ex);
        });
    }

    /// <summary>
    /// Fetches the server's running item upgrades and hands them to OnGetRunningTrainings. That
    /// step reads relationElementReference, so a refresh must have stored it already.
    /// </summary>
    public void GetRunningTrainings(Action callback, Action<Exception> errorCallback = null)
    {
        BelviniaManager.Instance.GetRunningTrainings((results) => OnGetRunningTrainings(results, callback), errorCallback);
    }

    /// <summary>
    /// Returns the live list, not a copy, so callers see later rebuilds and can change it.
    /// </summary>
    public List<TrainingState> GetCurrentTrainings()
    {
        return trainings;
    }

    public bool IsCyclistInTraining(int cyclistId)
    {
        return trainings.Exists(tr => tr.CyclistId == cyclistId);
    }


    /// <summary>
    /// cyclistLevel is one-based. A value of 0 or less returns an empty benefits object with level
    /// 0, and a level past the league's list returns null. For example, league value 2 with level 3
    /// gives listIndex 1 and entry [1][2].
    /// </summary>
    public TrainingBenefits GetBenefitsForCyclistCard(LeagueCategory league, int cyclistLevel)
    {
        cyclistLevel--;
        if (cyclistLevel < 0)
        {
            return new TrainingBenefits(null, 0, null);
        }
        else
        {
            int listIndex = (int)league - 1;
            if (listIndex < TrainingStaticDataList.Count && cyclistLevel < TrainingStaticDataList[listIndex].Count)
            {
                return TrainingStaticDataList[listIndex][cyclistLevel].Benefits;
            }
            else
            {
                return null;
            }
        }
    }

    /// <summary>
    /// The next level is the stored CardLevel plus one, or 1 when the cyclist has no entry. It is
    /// clamped to the league size, so a maxed cyclist is priced at the last level: with 10 levels,
    /// CardLevel 10 gives 11, which is clamped to 10 and read from index 9. A cyclist unknown to
    /// ItemDatabase yields false.
    /// </summary>
    public bool CanTrainCyclist(CyclistStaticData cyclistData)
    {
        CyclistItem cyclistItem = ItemDatabase.Instance.GetCyclistItemByID(cyclistData.CyclistId);
        Price price = null;
        if (cyclistItem != null)
        {
            int targetLevel = cyclistsBenefits.ContainsKey(cyclistItem.CyclistId) ? Convert.ToInt32(cyclistsBenefits[cyclistItem.CyclistId].CardLevel) + 1 : 1;
            targetLevel = Mathf.Clamp(targetLevel, 0, TrainingStaticDataList[(int)cyclistData.LeagueLevel - 1].Count);
            price = TrainingStaticDataList[(int)cyclistData.LeagueLevel - 1][targetLevel - 1].TrainingPrice;
        }

        return price != null ? PlayerInventory.Instance.HasEnoughResourcesForPrice(price) : false;
    }

    /// <summary>
    /// Uses the same level lookup as CanTrainCyclist and returns only the "C_SOFT" part of the
    /// price, or 0 when the cyclist is unknown.
    /// </summary>
    public uint GetCostOfTraining(CyclistStaticData cyclistData)
    {
        CyclistItem cyclistItem = ItemDatabase.Instance.GetCyclistItemByID(cyclistData.CyclistId);
        Price price = null;
        if (cyclistItem != null)
        {
            int targetLevel = cyclistsBenefits.ContainsKey(cyclistItem.CyclistId) ? Convert.ToInt32(cyclistsBenefits[cyclistItem.CyclistId].CardLevel) + 1 : 1;
            targetLevel = Mathf.Clamp(targetLevel, 0, TrainingStaticDataList[(int)cyclistData.LeagueLevel - 1].Count);
            price = TrainingStaticDataList[(int)cyclistData.LeagueLevel - 1][targetLevel - 1].TrainingPrice;
        }

        return (price != null ? price["C_SOFT"] : 0);
    }

    /// <summary>
    /// Uses the first running training for the cyclist and its current speed-up price. The result
    /// is false when the cyclist is not training.
    /// </summary>
    public bool CanSpeedUpCyclist(CyclistStaticData cyclistData)
    {
        CyclistItem cyclistItem = ItemDatabase.Instance.GetCyclistItemByID(cyclistData.CyclistId);
        Price price = null;
        if (trainings != null && cyclistItem != null)
        {
            foreach (var tr in trainings)
            {
                if (tr.CyclistId == cyclistItem.CyclistId)
                {
                    price = tr.GetCurrentSpeedUpPrice();
                    break;
                }
            }
        }

        return price != null ? PlayerInventory.Instance.HasEnoughResourcesForPrice(price) : false;
    }

    /// <summary>
    /// Writes an entry whose current and target items are both targetItem, with a fixed early start
    /// date and slot 1, and then refreshes. No server upgrade is started. The completed level is
    /// set directly, because OnGetTrainingBenefits derives CardLevel from the current item.
    /// </summary>
    public void SetHigherTrainingLevelAsDefaultForCyclist(int cyclistId, int targetLevel, Item targetItem, Action callback, Action<Exception> errorCallback)
    {
        Dictionary<string, object> trainState = new Dictionary<string, object>();
        trainState.Add(TRAIN_RELATION_CURRENT_ITEM_NAME, targetItem.Label);
        trainState.Add(TRAIN_RELATION_TARGET_ITEM_NAME, targetItem.Label);
        trainState.Add(TRAIN_RELATION_START_DATE_NAME, new DateTime(2000, 1, 1).Ticks.ToString());
        trainState.Add(TRAIN_RELATION_CYCLIST_ID_NAME, cyclistId);
        trainState.Add(TRAIN_RELATION_TARGET_LEVEL_NAME, targetLevel);
        trainState.Add(TRAIN_RELATION_SLOT_NAME, 1);

        Dictionary<string, object> instanceToSend = new Dictionary<string, object>();
        instanceToSend.Add(CYCLIST_TRAINING_PREFIX + cyclistId, trainState);

        SendRelationUpdate(instanceToSend, () =>
        {
            RefreshTrainingBenefits(() =>
            {
                if (callback != null)
                {
                    callback();
                }
            }, errorCallback);
        }, errorCallback);
    }

    /// <summary>
    /// Starts training the cyclist's next level in three steps. It first writes the relation entry,
    /// then asks the server to start the upgrade, and on success it reloads the inventory,
    /// refreshes benefits and sends analytics. The slot and cyclist are marked busy before the
    /// first request, and each exit path clears the mark.
    /// </summary>
    public void TrainCyclist(CyclistStaticData cyclistData, int slot, Action callback, Action<Exception> errorCallback = null)
    {
        // start local training
        CyclistItem cyclistItem = ItemDatabase.Instance.GetCyclistItemByID(cyclistData.CyclistId);
        // CardLevel 3 gives targetLevel 4, so targetItem is index 3 and currentItem is index 2,
        // the completed level 3. A cyclist with no entry gets targetLevel 1 and no current item.
        int targetLevel = cyclistsBenefits.ContainsKey(cyclistItem.CyclistId) ? Convert.ToInt32(cyclistsBenefits[cyclistItem.CyclistId].CardLevel) + 1 : 1;
        Item targetItem = TrainingStaticDataList[(int)cyclistData.LeagueLevel - 1][targetLevel - 1].Item;
        Item currentItem = targetLevel > 1 ? TrainingStaticDataList[(int)cyclistData.LeagueLevel - 1][targetLevel - 2].Item : null;


        Dictionary<string, object> trainState = new Dictionary<string, object>();
        // The string "null" marks a cyclist with no completed level; OnGetTrainingBenefits skips
        // such entries.
        trainState.Add(TRAIN_RELATION_CURRENT_ITEM_NAME, currentItem != null ? currentItem.Label : "null");
        trainState.Add(TRAIN_RELATION_TARGET_ITEM_NAME, targetItem.Label);
        // Stored in server time. OnGetRunningTrainings later pairs this entry with the upgrade by
        // target label and by a start date no later than the upgrade's own.
        trainState.Add(TRAIN_RELATION_START_DATE_NAME, ServerTime.Now.Ticks.ToString());
        trainState.Add(TRAIN_RELATION_CYCLIST_ID_NAME, cyclistItem.CyclistId);
        trainState.Add(TRAIN_RELATION_TARGET_LEVEL_NAME, targetLevel);
        trainState.Add(TRAIN_RELATION_SLOT_NAME, slot);

        Dictionary<string, object> instanceToSend = new Dictionary<string, object>();
        instanceToSend.Add(CYCLIST_TRAINING_PREFIX + cyclistItem.CyclistId, trainState);

        SaveBusySlotAndCyclist(slot, cyclistData.CyclistId, true);

        // Writing the relation before starting the upgrade means that, when the upgrade appears on
        // the server, an entry with an earlier or equal start date already exists to match it.
        SendRelationUpdate(instanceToSend, () =>
        {
            BelviniaManager.Instance.StartTraining(targetItem, (itemUpgrade) =>
            {
                // Without a screen manager the inventory is reloaded but the top UI is not
                // refreshed.
                if (ScreenManager.Instance != null)
                {
                    PlayerInventory.Instance.LoadPlayerInventory(() => (ScreenManager.Instance as FENVALINScreenManager).topUI.refresh());
                }
                else
                {
                    PlayerInventory.Instance.LoadPlayerInventory(null);
                }

                //this will be called after the response from the server
                int slotNumber = slot;
                int cyclistId = cyclistData.CyclistId;
                // The busy marks are cleared only after the benefits refresh has finished, on both
                // its success and its error path.
                RefreshTrainingBenefits(() =>
                {
                    if (callback != null)
                    {
                        callback();
                    }

                    SaveBusySlotAndCyclist(slotNumber, cyclistId, false);

                }, (ex) =>
                {
                    if (ex != null)
                    {
                        Debug.LogError(ex.ToString());
                    }

                    if (errorCallback != null)
                        errorCallback(ex);

                    SaveBusySlotAndCyclist(slotNumber, cyclistId, false);
                });

                // Training end times changed, so local notifications are rescheduled.
                NotificationScheduler.RescheduleLocalNotification();

                // analytics
                GameAnalytics.NewDesignEvent("Training:" + cyclistData.LeagueLevel + ":XP", Singleton<GameDataManager>.Instance.PlayerStateData.XP);
                GameAnalytics.NewDesignEvent("Training:" + cyclistData.LeagueLevel + ":CareerSeason", PlayerProfile.Instance.GetSeasonNumber());
                GameAnalytics.NewDesignEvent("Training:" + cyclistData.LeagueLevel + ":League:" + (BelviniaManager.Instance.GetPlayerLeague() != null ? BelviniaManager.Instance.GetPlayerLeague().Name : "None"));

                // The analytics cost is read from the target level's static data, not from the
                // server response.
                uint cost = TrainingStaticDataList[(int)cyclistData.LeagueLevel - 1][targetLevel - 1].SoftCurrencyPrice;
                // The resource name is the currency key with its underscore removed.
                GameAnalytics.NewResourceEvent(GAResourceFlowType.Sink, "C_SOFT".Replace("_", string.Empty), cost, "Training", "BuyTraining");
                // A second sink event is sent under "AfterIAP" when IAPManager reports
                // LastIAPMade30MinsAgoIngame.
                if (IAPManager.Instance.LastIAPMade30MinsAgoIngame())
                {
                    GameAnalytics.NewResourceEvent(GAResourceFlowType.Sink, "C_SOFT".Replace("_", string.Empty), cost, "AfterIAP", "Training");
                }
            }, (ex) =>
            {
                // The relation entry has already been written at this point; only the busy marks
                // are cleared before the error is passed on.
                if (ex != null)
                {
                    Debug.LogError(ex.ToString());
                }
                SaveBusySlotAndCyclist(slot, cyclistData.CyclistId, false);
                if (errorCallback != null)
                    errorCallback(ex);
            });
        },
        (ex) =>
        {
            if (ex != null)
            {
                Debug.LogError(ex.ToString());
            }
            SaveBusySlotAndCyclist(slot, cyclistData.CyclistId, false);
            if (errorCallback != null)
                errorCallback(ex);
        });

        // Runs as soon as the requests are sent, whatever their outcome.
        PlayerProfile.Instance.SetStepDone("CyclistTrainStart");
    }

    /// <summary>
    /// Writes the given entries into the stored relation element. A reply with success false
    /// becomes a generic exception passed to errorCallback. When no element is stored yet, the
    /// error goes to HandleErrors and neither callback runs.
    /// </summary>
    private void SendRelationUpdate(Dictionary<string, object> properties, Action callback = null, Action<Exception> errorCallback = null)
    {
        if (relationElementReference != null)
        {
            BelviniaRelationRequests.UpdateRelationElement(relationElementReference.RelationId,
                    relationElementReference.ElementId, properties,
                    (success) =>
                    {
                        if (success)
                        {
                            if (callback != null)
                            {
                                callback();
                            }
                        }
                        else if (errorCallback != null)
                        {
                            errorCallback(new Exception("Training unidentified error"));
                        }
                    },
                    (ex) =>
                    {
                        Debug.LogError("TrainingManager::SendRelationUpdate - exception: " + ex);

                        if (errorCallback != null)
                        {
                            errorCallback(ex);
                        }
                    });
        }
        else
        {
            Debug.LogError("TrainingManager::SendRelationUpdate - relationElementReference is null!");
            BelviniaManager.Instance.HandleErrors(new Exception("Training relation is null!"), null);
        }
    }

    /// <summary>
    /// Claims a running training. The entry is rewritten with the current item set to the upgraded
    /// item, so the next refresh reads the higher level. The server finish call runs after that,
    /// followed by stats, morale and the refresh. Nothing happens, and no callback runs, when the
    /// cyclist has no training or the training has no upgraded item.
    /// </summary>
    public void FinishTraining(int cyclistId, Action callback, Action<Exception> errorCallback = null, bool updateUI = true, int slot = -1)
    {

        CyclistItem cyclistItem = ItemDatabase.Instance.GetCyclistItemByID(cyclistId);
        TrainingState training = trainings != null ?
            trainings.Find((t) => t.CyclistId == cyclistItem.CyclistId) : null;

        if (training != null && training.UpgradedItem != null)
        {
            Dictionary<string, object> trainState = new Dictionary<string, object>();
            // This current-item label is what raises CardLevel in OnGetTrainingBenefits after the
            // refresh.
            trainState.Add(TRAIN_RELATION_CURRENT_ITEM_NAME, training.UpgradedItem.ItemLabel);
            trainState.Add(TRAIN_RELATION_TARGET_ITEM_NAME, training.UpgradedItem.ItemLabel);
            trainState.Add(TRAIN_RELATION_START_DATE_NAME, training.UpgradedItem.StartDate.Ticks.ToString());
            trainState.Add(TRAIN_RELATION_CYCLIST_ID_NAME, cyclistItem.CyclistId);
            trainState.Add(TRAIN_RELATION_TARGET_LEVEL_NAME, training.TargetLevel);
            trainState.Add(TRAIN_RELATION_SLOT_NAME, training.Slot);

            Dictionary<string, object> instanceToSend = new Dictionary<string, object>();
            instanceToSend.Add(CYCLIST_TRAINING_PREFIX + cyclistItem.CyclistId, trainState);

            // The default slot of -1 is also recorded in the busy list.
            SaveBusySlotAndCyclist(slot, cyclistId, true);

            SendRelationUpdate(instanceToSend, () =>
            {

                BelviniaManager.Instance.FinishTraining(training.UpgradedItem, (data) =>
                {
                    if (updateUI)
                    {
                        if (ScreenManager.Instance != null)
                        {
                            PlayerInventory.Instance.LoadPlayerInventory(() => (ScreenManager.Instance as FENVALINScreenManager).topUI.refresh(), errorCallback);
                        }
                        else
                        {
                            PlayerInventory.Instance.LoadPlayerInventory(null, errorCallback);
                        }
                    }
                    GameDataManager.Instance.PlayerStateData.TotalTrainingsDone++;

                    // Morale is applied for the cyclistId passed in, not the id read from the
                    // item.
                    BelviniaManager.Instance.GetCyclistMoraleData(cyclistId).ApplyInfluence(MoraleInfluenceType.FINISHED_PHYSICAL_TRAINING, true);

                    ShouldRefreshUI = updateUI;

                    // Benefits are refreshed before the busy marks are cleared, but the next lines
                    // do not wait for the refresh to finish.
                    RefreshTrainingBenefits(callback, errorCallback);

                    NotificationScheduler.RescheduleLocalNotification();

                    SaveBusySlotAndCyclist(slot, cyclistId, false);

                }, (ex) =>
                {
                    // On failure the caller is told first, and then a refresh resynchronises local
                    // state with the server.
                    Debug.LogError("Training finish error");
                    if (ex != null)
                    {
                        Debug.LogError(ex.ToString());
                    }
                    if (errorCallback != null)
                        errorCallback(ex);


                    ShouldRefreshUI = updateUI;

                    SaveBusySlotAndCyclist(slot, cyclistId, false);
                    RefreshTrainingBenefits(() =>
                    {
                        ShouldRefreshUI = updateUI;
                    }, errorCallback);
                });
            }, errorCallback);

            PlayerProfile.Instance.SetStepDone("CyclistTrainFinish");
        }
    }

    /// <summary>
    /// Pays to finish a running training at once, at the price computed when the request is made.
    /// If the server answers with InvalidOperationException, the call falls back to FinishTraining
    /// with the same slot, which takes over the busy marks. callback and errorCallback are called
    /// without null checks on these paths, so both are required.
    /// </summary>
    public void SpeedUpTraining(int cyclistId, Action callback, Action<Exception> errorCallback, int slot = -1)
    {
        CyclistItem cyclistItem = ItemDatabase.Instance.GetCyclistItemByID(cyclistId);
        TrainingState training = trainings != null ?
            trainings.Find((t) => t.CyclistId == cyclistItem.CyclistId) : null;

        if (training != null)
        {
            Dictionary<string, object> trainState = new Dictionary<string, object>();
            trainState.Add(TRAIN_RELATION_CURRENT_ITEM_NAME, training.UpgradedItem.ItemLabel);
            trainState.Add(TRAIN_RELATION_TARGET_ITEM_NAME, training.UpgradedItem.ItemLabel);
            trainState.Add(TRAIN_RELATION_START_DATE_NAME, training.UpgradedItem.StartDate.Ticks.ToString());
            trainState.Add(TRAIN_RELATION_CYCLIST_ID_NAME, cyclistItem.CyclistId);
            trainState.Add(TRAIN_RELATION_TARGET_LEVEL_NAME, training.TargetLevel);
            trainState.Add(TRAIN_RELATION_SLOT_NAME, training.Slot);

            Dictionary<string, object> instanceToSend = new Dictionary<string, object>();
            instanceToSend.Add(CYCLIST_TRAINING_PREFIX + cyclistItem.CyclistId, trainState);

            SaveBusySlotAndCyclist(slot, cyclistId, true);

            SendRelationUpdate(instanceToSend, () =>
            {
                // The price is recomputed here, after the relation write, from the training's
                // remaining time.
                BelviniaManager.Instance.SpeedUpTraining(training.UpgradedItem, training.GetCurrentSpeedUpPrice(), (transaction) =>
                {
                    if (ScreenManager.Instance != null)
                    {
                        PlayerInventory.Instance.LoadPlayerInventory(() => (ScreenManager.Instance as FENVALINScreenManager).topUI.refresh(), errorCallback);
                    }
                    else
                    {
                        PlayerInventory.Instance.LoadPlayerInventory(null, errorCallback);
                    }

                    // The fee the server actually charged, which can differ from the price sent.
                    LastSpeedupCost = transaction.Properties.SpeedupFee["C_HARD"];
                    GameAnalytics.NewResourceEvent(GAResourceFlowType.Sink, "C_HARD".Replace("_", string.Empty), transaction.Properties.SpeedupFee["C_HARD"], "Training", "SpeedUpTraining");
                    if (IAPManager.Instance.LastIAPMade30MinsAgoIngame())
                    {
                        GameAnalytics.NewResourceEvent(GAResourceFlowType.Sink, "C_HARD".Replace("_", string.Empty), transaction.Properties.SpeedupFee["C_HARD"], "AfterIAP", "Training");
                    }

                    // Set before the refresh so the UI can react even if the refresh fails.
                    ShouldRefreshUI = true;

                    RefreshTrainingBenefits(() =>
                    {
                        callback();
                        ShouldRefreshUI = true;
                    }, errorCallback);

                    SaveBusySlotAndCyclist(slot, cyclistId, false);

                    NotificationScheduler.RescheduleLocalNotification();
                }, (ex) =>
                {
                    if (ex is Selrolor.Belvinia.InvalidOperationException)
                    {
                        // Server says training is finished - force finish
                        Debug.LogError("Force finish training");
                        // FinishTraining rewrites the entry and claims the upgrade as if it had
                        // completed normally.
                        FinishTraining(cyclistId, callback, errorCallback, true, slot);
                    }
                    else
                    {
                        Debug.LogError("Training speed up error");
                        errorCallback(ex);

                        ShouldRefreshUI = true;

                        SaveBusySlotAndCyclist(slot, cyclistId, false);

                        RefreshTrainingBenefits(() =>
                        {
                            ShouldRefreshUI = true;
                        }, errorCallback);
                    }
                });
            }, errorCallback);

            PlayerProfile.Instance.SetStepDone("CyclistTrainFinish");
        }
    }

    /// <summary>
    /// Speeds up each running training without busy marks or caller callbacks. Each training gets
    /// its own relation write and speed-up request, and failures are only logged. A training the
    /// server reports as already finished is claimed through FinishTraining without a UI update.
    /// </summary>
    public void SpeedUpAllExistingTrainings()
    {
        foreach (TrainingState training in trainings)
        {
            Dictionary<string, object> trainState = new Dictionary<string, object>();
            trainState.Add(TRAIN_RELATION_CURRENT_ITEM_NAME, training.UpgradedItem.ItemLabel);
            trainState.Add(TRAIN_RELATION_TARGET_ITEM_NAME, training.UpgradedItem.ItemLabel);
            trainState.Add(TRAIN_RELATION_START_DATE_NAME, training.UpgradedItem.StartDate.Ticks.ToString());
            trainState.Add(TRAIN_RELATION_CYCLIST_ID_NAME, training.CyclistId);
            trainState.Add(TRAIN_RELATION_TARGET_LEVEL_NAME, training.TargetLevel);
            trainState.Add(TRAIN_RELATION_SLOT_NAME, training.Slot);

            Dictionary<string, object> instanceToSend = new Dictionary<string, object>();
            instanceToSend.Add(CYCLIST_TRAINING_PREFIX + training.CyclistId, trainState);

            SendRelationUpdate(instanceToSend,
                () =>
                {

                    // The closure captures the loop variable. In C# 5 and later foreach gives each
                    // iteration its own copy, so each callback refers to its own training.
                    BelviniaManager.Instance.SpeedUpTraining(training.UpgradedItem, training.GetCurrentSpeedUpPrice(), (transaction) =>
                    {
                        LastSpeedupCost = transaction.Properties.SpeedupFee["C_HARD"];
                        GameAnalytics.NewResourceEvent(GAResourceFlowType.Sink, "C_HARD".Replace("_", string.Empty), transaction.Properties.SpeedupFee["C_HARD"], "Training", "SpeedUpTraining");
                        if (IAPManager.Instance.LastIAPMade30MinsAgoIngame())
                        {
                            GameAnalytics.NewResourceEvent(GAResourceFlowType.Sink, "C_HARD".Replace("_", string.Empty), transaction.Properties.SpeedupFee["C_HARD"], "AfterIAP", "Training");
                        }

                        RefreshTrainingBenefits(() =>
                        {
                            ShouldRefreshUI = false;
                        }, null);

                        NotificationScheduler.RescheduleLocalNotification();
                    }, (ex) =>
                    {
                        if (ex is Selrolor.Belvinia.InvalidOperationException)
                        {
                            // Server says training is finished - force finish
                            Debug.LogError("Force finish training");
                            // Called with updateUI false and slot -1, so the inventory is not
                            // reloaded and -1 is used for the busy marks.
                            FinishTraining(training.CyclistId, () => { }, null, false);
                        }
                        else
                        {
                            Debug.LogError("Training speed up error");
                            ShouldRefreshUI = true;
                            RefreshTrainingBenefits(() =>
                            {
                                ShouldRefreshUI = false;
                            }, null);
                        }
                    });
                });
        }
    }

    /// <summary>
    /// Returns the live dictionary, not a copy.
    /// </summary>
    public Dictionary<int, TrainingBenefits> GetCyclistsBenefits()
    {
        return cyclistsBenefits;
    }

    public void ClearCyclistBenefits()
    {
        cyclistsBenefits.Clear();
    }

    /// <summary>
    /// Only works for owned cyclists; others give null. A cyclist without an entry gets a level-1
    /// entry built from the first level of its league, and that entry is cached.
    /// </summary>
    public TrainingBenefits GetCurrentBenefitsForCyclist(int id)
    {
        CyclistItem cyclistItem = PlayerInventory.Instance.GetOwnedCyclist(id);
        if (cyclistItem == null)
        {
            return null;
        }
        if (!cyclistsBenefits.ContainsKey(cyclistItem.CyclistId))
        {

            // The item's "league" property is one-based, hence the minus one.
            int leagueLevel = Convert.ToInt32(cyclistItem.belviniaItem.Properties["league"]) - 1;
            TrainingStaticData trainingStaticData = TrainingStaticDataList[leagueLevel][0];

            TrainingBenefits tB = new TrainingBenefits(cyclistItem.label, 1, trainingStaticData.Benefits.Stats);
            cyclistsBenefits.Add(cyclistItem.CyclistId, tB);
        }
        return cyclistsBenefits[cyclistItem.CyclistId];
    }

    /// <summary>
    /// Asks for CardLevel plus one, or level 1 when there is no entry. CardLevel 4 therefore reads
    /// index 4 of the league list, and a cyclist already at the top level gets null from
    /// GetBenefitsForCyclistCard.
    /// </summary>
    public TrainingBenefits GetNextLevelBenefitsForCyclist(int id)
    {
        CyclistItem cyclistItem = PlayerInventory.Instance.GetOwnedCyclist(id);
        if (cyclistItem == null)
        {
            return null;
        }
        if (cyclistsBenefits.ContainsKey(cyclistItem.CyclistId))
        {
            return GetBenefitsForCyclistCard(Singleton<GameDataManager>.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == id).LeagueLevel, cyclistsBenefits[cyclistItem.CyclistId].CardLevel + 1);
        }
        else
        {
            return GetBenefitsForCyclistCard(Singleton<GameDataManager>.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == id).LeagueLevel, 1);
        }
    }

    /// <summary>
    /// Returns the next level minus one, minus the player level plus 8. For a next level of 12 and
    /// player level 2 this is 11 - 10 = 1, which is positive, so the player is too low; at player
    /// level 3 it is 0. A null next level returns 0.
    /// </summary>
    public int HowBigDifferenceBetweenPlayerLevelAndCyclistTraining(int id)
    {
        //strict condition
        TrainingBenefits nextLevelBenefits = Singleton<TrainingManager>.Instance.GetNextLevelBenefitsForCyclist(id);

        return nextLevelBenefits != null ? nextLevelBenefits.CardLevel - 1 - (Singleton<GameDataManager>.Instance.PlayerStateData.Level + 8) : 0 ;
    }

    /// <summary>
    /// True only when the difference above is positive.
    /// </summary>
    public bool IsPlayerLevelTooLowToTrainCyclist(int id)
    {
        return HowBigDifferenceBetweenPlayerLevelAndCyclistTraining(id) > 0;
    }

    /// <summary>
    /// Asks for CardLevel minus one, or 0 when there is no entry. Both CardLevel 1 and a missing
    /// entry therefore return the empty level-0 benefits.
    /// </summary>
    public TrainingBenefits GetPrevLevelBenefitsForCyclist(int id)
    {
        CyclistItem cyclistItem = PlayerInventory.Instance.GetOwnedCyclist(id);
        if (cyclistItem == null)
        {
            return null;
        }
        if (cyclistsBenefits.ContainsKey(cyclistItem.CyclistId))
        {
            return GetBenefitsForCyclistCard(Singleton<GameDataManager>.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == id).LeagueLevel, cyclistsBenefits[cyclistItem.CyclistId].CardLevel - 1);
        }
        else
        {
            return GetBenefitsForCyclistCard(Singleton<GameDataManager>.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == id).LeagueLevel, 0);
        }
    }

    /// <summary>
    /// Rebuilds trainings from the server's upgrades. For each upgrade it finds the relation entry
    /// with the same target label whose start date is the latest one not after the upgrade's start.
    /// If that date differs, the entry is updated to the upgrade's exact start time, so later
    /// passes match it exactly. Upgrades with no matching entry are logged and left out.
    /// </summary>
    private void OnGetRunningTrainings(IList<ItemUpgrade> elements, Action callback)
    {
        trainings.Clear();

        foreach (ItemUpgrade element in elements)
        {
            // After "C_TrainConfig" is removed, part 1 is the level and part 2 is the league, both
            // one-based. For example, "C_TrainConfig_3_2" splits into "", "3" and "2", giving
            // level 3 of league 2, which is index [1][2].
            string[] split = element.ItemLabel.Replace("C_TrainConfig", string.Empty).Split('_');
            int leagueId = Convert.ToInt32(split[2]) - 1;
            int levelInLeague = Convert.ToInt32(split[1]) - 1;
            Item item = TrainingStaticDataList[leagueId][levelInLeague].Item;
            Dictionary<string, object> relationCyclistTraining = null;
            // This initial value is never compared, because the first match is always taken
            // through the null check.
            DateTime latestMatchingStartDate = ServerTime.Now;
            foreach (var value in relationElementReference.Properties.Values)
            {
                Dictionary<string, object> relationInstanceCurrentEntry = value as Dictionary<string, object>;
                if (relationInstanceCurrentEntry != null)
                {
                    DateTime relationInstanceStartDate = new DateTime(Convert.ToInt64(relationInstanceCurrentEntry[TRAIN_RELATION_START_DATE_NAME].ToString()));
                    if (relationInstanceCurrentEntry[TRAIN_RELATION_TARGET_ITEM_NAME].ToString().Equals(item.Label) &&
                        relationInstanceStartDate <= element.StartDate)
                    {
                        // Keeps the closest earlier entry. For an upgrade started at t, entries at
                        // t-5s and t-3600s both qualify, and the one at t-5s wins.
                        if (relationCyclistTraining == null || element.StartDate - relationInstanceStartDate < element.StartDate - latestMatchingStartDate)
                        {
                            relationCyclistTraining = relationInstanceCurrentEntry;
                            latestMatchingStartDate = relationInstanceStartDate;
                        }
                    }
                }
            }

            if (relationCyclistTraining != null)
            {
                int cyclistId = Convert.ToInt32(relationCyclistTraining[TRAIN_RELATION_CYCLIST_ID_NAME]);
                int targetLevel = Convert.ToInt32(relationCyclistTraining[TRAIN_RELATION_TARGET_LEVEL_NAME]);
                int slot = Convert.ToInt32(relationCyclistTraining[TRAIN_RELATION_SLOT_NAME]);

                if (!latestMatchingStartDate.Equals(element.StartDate))
                {
                    // This changes the dictionary held in relationElementReference directly, and
                    // then sends the update with no callbacks.
                    relationCyclistTraining[TRAIN_RELATION_START_DATE_NAME] = element.StartDate.Ticks.ToString();

                    Dictionary<string, object> instanceToSend = new Dictionary<string, object>();
                    instanceToSend.Add(CYCLIST_TRAINING_PREFIX + cyclistId, relationCyclistTraining);

                    SendRelationUpdate(instanceToSend);
                }

                TrainingState newTrainingState = new TrainingState(element, cyclistId, targetLevel, slot);
                trainings.Add(newTrainingState);
            }
            else
            {
                Debug.LogError("[Training Manager] There is existing ItemUpgrade without attached relation - " + element.ItemLabel);
            }
        }


        // Only exactly five running trainings sets the flag; the flag is never cleared here.
        if (trainings.Count == 5)
        {
            Singleton<GameDataManager>.Instance.PlayerStateData.EverTrained5CyclistsAtOnce = true;
        }

        if (callback != null)
            callback();

        NotificationScheduler.RescheduleLocalNotification();
    }

    /// <summary>
    /// Fetches the relation element, stores it and rebuilds cyclistsBenefits from it. It then adds
    /// entries for owned cyclists that lack one and reloads the running trainings. callback is
    /// invoked without a null check and is required. ShouldRefreshUI is set after the callback has
    /// run.
    /// </summary>
    public void RefreshTrainingBenefits(Action callback, Action<Exception> errorCallback)
    {
        BelviniaManager.Instance.GetSingleElementRelation("CyclistsTraining", (element) =>
        {
            relationElementReference = element;
            OnGetTrainingBenefits();

            CheckCompletenessOfBenefits(() =>
                GetRunningTrainings(() =>
                    {
                        callback();
                        ShouldRefreshUI = true;
                    }, errorCallback),
                errorCallback);
        }, errorCallback, false);
    }

    /// <summary>
    /// Only a mismatch between the entry count and the owned cyclist count starts the scan. Each
    /// owned cyclist without an entry gets a local level-1 entry plus a relation write. The
    /// callback runs once the last write succeeds. If any write fails, errorCallback runs and the
    /// callback does not run for that batch.
    /// </summary>
    private void CheckCompletenessOfBenefits(Action callback, Action<Exception> errorCallback)
    {
        List<CyclistItem> ownedCyclists = PlayerInventory.Instance.GetOwnedCyclists();
        if (cyclistsBenefits.Count != ownedCyclists.Count)
        {
            // With 3 missing cyclists the counter becomes 3. The first two successful writes lower
            // it to 1, and the third sees 1 or less, resets it to 0 and runs the callback.
            correctingTrainingsRequestCounter = 0;
            for (int i = 0; i < ownedCyclists.Count; i++)
            {
                if (!cyclistsBenefits.ContainsKey(ownedCyclists[i].CyclistId))
                {
                    correctingTrainingsRequestCounter++;
                }
            }
            for (int i = 0; i < ownedCyclists.Count; i++)
            {
                if (!cyclistsBenefits.ContainsKey(ownedCyclists[i].CyclistId))
                {
                    int leagueLevel = Convert.ToInt32(ownedCyclists[i].belviniaItem.Properties["league"]) - 1;
                    Item item = TrainingStaticDataList[leagueLevel][0].Item;

                    Dictionary<string, object> trainState = new Dictionary<string, object>();
                    trainState.Add(TRAIN_RELATION_CURRENT_ITEM_NAME, item.Label);
                    trainState.Add(TRAIN_RELATION_TARGET_ITEM_NAME, item.Label);
                    trainState.Add(TRAIN_RELATION_START_DATE_NAME, ServerTime.Now.Ticks.ToString());
                    // Values are stored here as strings. Readers use Convert.ToInt32, which
                    // accepts both strings and numbers.
                    trainState.Add(TRAIN_RELATION_CYCLIST_ID_NAME, ownedCyclists[i].CyclistId.ToString());
                    trainState.Add(TRAIN_RELATION_TARGET_LEVEL_NAME, "1");
                    trainState.Add(TRAIN_RELATION_SLOT_NAME, "0");
                    Dictionary<string, object> instanceToSend = new Dictionary<string, object>();
                    instanceToSend.Add(CYCLIST_TRAINING_PREFIX + ownedCyclists[i].CyclistId, trainState);

                    TrainingBenefits bi = new TrainingBenefits(ownedCyclists[i].CyclistId.ToString(), 1, item.Properties as Dictionary<string, object>);
                    // The local entry is added before the write is confirmed, so a repeated scan
                    // does not count this cyclist again.
                    cyclistsBenefits.Add(ownedCyclists[i].CyclistId, bi);

                    SendRelationUpdate(instanceToSend, () =>
                    {
                        if (correctingTrainingsRequestCounter <= 1)
                        {
                            correctingTrainingsRequestCounter = 0;
                            if (callback != null)
                            {
                                callback();
                            }
                        }
                        else
                        {
                            correctingTrainingsRequestCounter--;
                        }
                    }, errorCallback);
                }
            }
            // Covers the case where the counts differ but no owned cyclist is missing, such as
            // extra entries; no write was sent, so the callback runs now.
            if (correctingTrainingsRequestCounter == 0 && callback != null)
            {
                callback();
            }
        }
        else if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// Sets each cyclist's CardLevel to the level of the current item in its entry. Entries with
    /// the "null" current item are skipped. Existing keys are replaced and none are removed, so the
    /// dictionary is only emptied by Initialize or ClearCyclistBenefits.
    /// </summary>
    private void OnGetTrainingBenefits()
    {
        foreach (var value in relationElementReference.Properties.Values)
        {
            Dictionary<string, object> relationInstanceCurrentEntry = value as Dictionary<string, object>;
            if (relationInstanceCurrentEntry != null)
            {
                int cyclistId = Convert.ToInt32(relationInstanceCurrentEntry[TRAIN_RELATION_CYCLIST_ID_NAME]);
                int targetLevel = Convert.ToInt32(relationInstanceCurrentEntry[TRAIN_RELATION_TARGET_LEVEL_NAME]);
                string currentItem = relationInstanceCurrentEntry[TRAIN_RELATION_CURRENT_ITEM_NAME].ToString();
                if (currentItem != "null")
                {
                    string[] split = currentItem.Replace("C_TrainConfig", string.Empty).Split('_');
                    int leagueId = Convert.ToInt32(split[2]) - 1;
                    // Kept one-based because it is also the stored CardLevel; the index below
                    // subtracts one.
                    int levelInLeague = Convert.ToInt32(split[1]);
                    Item item = TrainingStaticDataList[leagueId][levelInLeague - 1].Item;

                    TrainingBenefits train = new TrainingBenefits(cyclistId.ToString(), levelInLeague, item.Properties as Dictionary<string, object>);
                    if (cyclistsBenefits.ContainsKey(cyclistId))
                    {
                        cyclistsBenefits[cyclistId] = train;
                    }
                    else
                    {
                        cyclistsBenefits.Add(cyclistId, train);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds the static table from the configuration items, using only the first upgrade price
    /// entry of each. The outer list grows until it covers the league index. Each league is then
    /// sorted by level, so index equals level minus one when levels run from 1 without gaps. The
    /// per-league maximum effects are read from the last sorted entry, so every league index must
    /// hold at least one item.
    /// </summary>
    private void OnLoadTrainingStaticData(IList<Item> elements, Action callback)
    {
        TrainingStaticDataList.Clear();
        foreach (Item element in elements)
        {
            string[] split = element.Label.Replace("C_TrainConfig", string.Empty).Split('_');
            Dictionary<string, object> properties = element.Properties as Dictionary<string, object>;
            int leagueId = Convert.ToInt32(split[2]) - 1;
            int levelInLeague = Convert.ToInt32(split[1]);
            TrainingBenefits tb = new TrainingBenefits(null, levelInLeague, properties);
            TrainingStaticData td = new TrainingStaticData(tb, element);
            td.TrainingLevel = levelInLeague;
            td.DurationInSeconds = element.Content.UpgradePrices[0].DurationSeconds;
            td.SoftCurrencyPrice = element.Content.UpgradePrices[0].Price["C_SOFT"];
            td.TrainingPrice = element.Content.UpgradePrices[0].Price;
            td.SpeedUpFullHardCurrencyPrice = element.Content.UpgradePrices[0].BaseSpeedupPrice["C_HARD"];
            td.SpeedupPrice = element.Content.UpgradePrices[0].BaseSpeedupPrice;
            // Filler lists are added so that leagues can arrive in any order.
            while (leagueId >= TrainingStaticDataList.Count)
            {
                TrainingStaticDataList.Add(new List<TrainingStaticData>());
            }
            TrainingStaticDataList[leagueId].Add(td);
        }
        foreach (List<TrainingStaticData> list in TrainingStaticDataList)
        {
            list.Sort((x, y) => x.TrainingLevel.CompareTo(y.TrainingLevel));
        }
        MaxFlatTrainingEffect = new List<float>();
        MaxMountainTrainingEffect = new List<float>();
        MaxCooperationTrainingEffect = new List<float>();
        MaxDeterminationTrainingEffect = new List<float>();
        MaxFinishingTrainingEffect = new List<float>();
        for (int i = 0; i < TrainingStaticDataList.Count; i++)
        {
            int max = TrainingStaticDataList[i].Count - 1;
            MaxFlatTrainingEffect.Add(TrainingStaticDataList[i][max].Benefits.FlatBenefit);
            MaxMountainTrainingEffect.Add(TrainingStaticDataList[i][max].Benefits.MountainBenefit);
            MaxCooperationTrainingEffect.Add(TrainingStaticDataList[i][max].Benefits.CooperationBenefit);
            MaxDeterminationTrainingEffect.Add(TrainingStaticDataList[i][max].Benefits.DeterminationBenefit);
            MaxFinishingTrainingEffect.Add(TrainingStaticDataList[i][max].Benefits.FinishingBenefit);
        }

        if (callback != null)
            callback();
    }

    /// <summary>
    /// Only logs; Initialize reports the failure through its own error path.
    /// </summary>
    private void OnLoadTrainingStaticDataFail(Exception obj)
    {
        Debug.LogError("[OnLoadTrainingStaticDataFail]: " + obj.Message);
    }

    /// <summary>
    /// Starts from default factors and replaces any of factor_a, factor_b or factor_c found in the
    /// "SpeedupFactors" setting. A null list or a missing key keeps the default. The resulting
    /// values go to both TrainingState and BikeUpgradeData, so training and bike speed-ups use the
    /// same factors.
    /// </summary>
    private void SetTrainingSettings(IList<Setting> settings)
    {
        float factorA = 0.0443f;
        float factorB = 0.7558f;
        float factorC = 1f;

        if (settings != null)
        {
            foreach (Setting setting in settings)
            {
                if (setting.Label == "SpeedupFactors")
                {
                    Dictionary<string, object> content = setting.Content.Data as Dictionary<string, object>;
                    foreach (var dictionaryEntry in content)
                    {
                        if (dictionaryEntry.Key == "factor_a")
                            factorA = Convert.ToSingle(dictionaryEntry.Value);

                        if (dictionaryEntry.Key == "factor_b")
                            factorB = Convert.ToSingle(dictionaryEntry.Value);

                        if (dictionaryEntry.Key == "factor_c")
                            factorC = Convert.ToSingle(dictionaryEntry.Value);
                    }
                }
            }
        }

        TrainingState.SetSpeedUpFactors(factorA, factorB, factorC);
        BikeUpgradeData.SpeedUpFactorA = factorA;
        BikeUpgradeData.SpeedUpFactorB = factorB;
        BikeUpgradeData.SpeedUpFactorC = factorC;
    }

    //Info modal activate
    public void CheckIfShouldShowInfoAboutTrainingFinished()
    {
        // Does nothing during the mandatory tutorial. Otherwise, if any training has no time left,
        // it sets up the finished-training modal; its action opens the team screen with argument
        // 1.
        if (TutorialController.IsMandatoryTutorialInProgress())
        {
            return;
        }
        TrainingState t = trainings.Find(tr => tr.RemainingTimeInSeconds <= 0);
        if (t != null)
        {
            ScreenManager.Instance.TrainingFinishedInfoModal.Setup(() =>
            {
                (ScreenManager.Instance as FENVALINScreenManager).ToTeam(1);
            });
        }
    }

    public int HowManyRidersFinishedTrainingAndAwaitingClaim()
    {
        // Counts trainings whose remaining time has reached zero or below.
        return trainings.Count(tr => tr.RemainingTimeInSeconds <= 0);
    }

    public bool DoesCyclistHaveMaxLevel(int cyclistId, LeagueCategory league)
    {
        // Only BRONZE, SILVER and GOLD are checked; any other league returns false. A cyclist is
        // at the maximum when its CardLevel equals the number of levels in the league, and a
        // cyclist with no entry returns false.
        if (league == LeagueCategory.BRONZE ||
            league == LeagueCategory.SILVER ||
            league == LeagueCategory.GOLD)
        {
            return cyclistsBenefits.ContainsKey(cyclistId)
                && cyclistsBenefits[cyclistId].CardLevel == TrainingStaticDataList[(int)league - 1].Count;
        }
        else
        {
            return false;
        }

    }

    /// <summary>
    /// Marks or clears a slot and a cyclist in the busy lists, without duplicates. Membership is
    /// not a count, so clearing removes the mark even if another request for the same slot or
    /// cyclist is still pending.
    /// </summary>
    public void SaveBusySlotAndCyclist(int slot, int cyclistId, bool busy = true)
    {
        if (busy)
        {
            if (!Singleton<TrainingManager>.Instance.SlotsWithOngoingRequests.Contains(slot))
            {
                Singleton<TrainingManager>.Instance.SlotsWithOngoingRequests.Add(slot);
            }
            if (!Singleton<TrainingManager>.Instance.CyclistIdWithOngoingRequests.Contains(cyclistId))
            {
                Singleton<TrainingManager>.Instance.CyclistIdWithOngoingRequests.Add(cyclistId);
            }
        }
        else
        {
            if (Singleton<TrainingManager>.Instance.SlotsWithOngoingRequests.Contains(slot))
            {
                Singleton<TrainingManager>.Instance.SlotsWithOngoingRequests.Remove(slot);
            }
            if (Singleton<TrainingManager>.Instance.CyclistIdWithOngoingRequests.Contains(cyclistId))
            {
                Singleton<TrainingManager>.Instance.CyclistIdWithOngoingRequests.Remove(cyclistId);
            }
        }
    }

}
