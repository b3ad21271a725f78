/*
 * Tracks a player's progress in one pack event: the event's static configuration, the score built
 * up from race results, and which reward pack that score earns. AchievedScore adds points after
 * races and saves multiplayer state each time. The object round-trips through a MiniJSON string or
 * a plain dictionary that holds only the event id and the score. ClaimPackEventsRewardsAndFinish
 * picks the highest reward tier reached, sends analytics, grants the pack and clears the current
 * event. Init or a load has to set StaticData first, because scoring, rewards and analytics all
 * read it.
 */
#pragma warning disable 618

using System;
using System.Collections;
using System.Collections.Generic;
using GameAnalyticsSDK;
using Selrolor.Belvinia.Logging;
using UnityEngine;
using FenvaLin;
using FenvaLin.ResourcesManagement;


namespace Selrolor.FenvaLin
{
    public class PackEventData
    {
        /// <summary>
        /// Set by Init, or replaced on load by looking up the saved id. It can stay null after
        /// either one, and the scoring, reward and analytics methods guard against that and log an
        /// error.
        /// </summary>
        public PackEventStaticData StaticData;
        


        public int CurrentScore { get; private set; }

        /// <summary>
        /// Neither this list nor the positions list below is written by SaveToJsonInternal or
        /// restored on load, so their contents exist only in memory.
        /// </summary>
        public List<string> LastRaceTeams = new List<string>();
        public List<int> LastRaceTeamsPositions = new List<int>();

        public void Init(PackEventStaticData staticData)
        {
            // A null value is logged but still assigned, so later calls fall into their
            // null-StaticData branches.
            if (staticData == null)
            {
                Debug.LogError("Pack event static data is null! This should never be the case!");
            }

            StaticData = staticData;

            CurrentScore = 0;
        }

        /// <summary>
        /// Needs StaticData to be set, because EventID is read directly. The score is written as a
        /// string, and LoadFromJsonInternal casts it back with (string) before Int32.Parse, so both
        /// sides must keep that format.
        /// </summary>
        Dictionary<string, object> SaveToJsonInternal(bool asObject)
        {
            return new Dictionary<string, object>
            {
                { "id", StaticData.EventID },
                { "score", CurrentScore.ToString() }
            };
        }

        public Dictionary<string, object> SaveToJsonObject()
        {
            return SaveToJsonInternal(true);
        }


        public string SaveToJson()
        {
            // MiniJSON is given a Hashtable copy of the dictionary, which yields an object with
            // the keys id and score, the score in quotes.
            return MiniJSON.JsonEncode(new Hashtable(SaveToJsonInternal(false)));
        }


        public void LoadFromJson(string json)
        {
            if (json != null)
            {
                // The cast assumes the decoded root is a JSON object; any other root type throws
                // InvalidCastException here.
                Hashtable data = ((Hashtable)MiniJSON.JsonDecode(json));

                if (data != null)
                {
                    LoadFromJsonInternal(data);
                }
            }
        }

        public void LoadFromJsonObject(object json)
        {
            // Any argument other than Dictionary<string, object> is ignored silently, and the
            // current state is kept.
            if (json != null && json is Dictionary<string, object>)
            {
                Dictionary<string, object> dict = json as Dictionary<string, object>;

                LoadFromJsonInternal(new Hashtable(dict));
            }
        }

        void LoadFromJsonInternal(Hashtable data)
        {
            if (data != null)
            {
                if (data.ContainsKey("id"))
                {
                    string eventId = data["id"].ToString();
                    // When no entry matches, StaticData becomes null rather than keeping its
                    // previous value.
                    StaticData = Singleton<GameDataManager>.Instance.PackEventsStaticDataList.Find(ev => ev.EventID.Equals(eventId));
                    if (StaticData == null)
                    {
                        Debug.LogError("Pack event static data not found - id: " + eventId);
                    }
                }
                else
                {
                    Debug.LogError("Pack event id not found!");
                }

                // If the score key is missing, the score is not reset and keeps its in-memory
                // value.
                if (data.ContainsKey("score"))
                {
                    CurrentScore = Int32.Parse((string)data["score"]);
                }
            }
        }

        public void AchievedScore(int bestStageRank, int sprintPoints, int mountainPoints)
        {
            if (StaticData != null)
            {
                CurrentScore += StaticData.GetPointsForRank(bestStageRank);
                // Example: with SprintPointsModificator 10 and sprintPoints 25, ceil(2.5) adds 3
                // points. A modificator of 0 or less skips the term, which avoids a division by
                // zero.
                if (StaticData.SprintPointsModificator > 0)
                    CurrentScore += Mathf.CeilToInt((float)sprintPoints / StaticData.SprintPointsModificator);
                if (StaticData.MountainPointsModificator > 0)
                    CurrentScore += Mathf.CeilToInt((float)mountainPoints / StaticData.MountainPointsModificator);

                // Saves after every score change.
                Singleton<GameDataManager>.Instance.MultiplayerStateData.Save(false);
            } else
            {
                Debug.LogError("PackEventData::AchievedScore - StaticData is null!");
            }
        }

        public ShopPackItem GetWonPack()
        {

            string wonPackName = null;

            if (StaticData != null)
            {
                // Tiers are checked from 4 down, so the highest threshold met wins. With
                // thresholds 10/20/30/40 and a score of 25, level 2 is chosen. A score below level
                // 1 leaves the name null, and no pack is returned.
                if (CurrentScore >= StaticData.RewardLevel4.PointsNeededToGetReward)
                {
                    wonPackName = StaticData.RewardLevel4.RewardPackName;
                }
                else if (CurrentScore >= StaticData.RewardLevel3.PointsNeededToGetReward)
                {
                    wonPackName = StaticData.RewardLevel3.RewardPackName;
                }
                else if (CurrentScore >= StaticData.RewardLevel2.PointsNeededToGetReward)
                {
                    wonPackName = StaticData.RewardLevel2.RewardPackName;
                }
                else if (CurrentScore >= StaticData.RewardLevel1.PointsNeededToGetReward)
                {
                    wonPackName = StaticData.RewardLevel1.RewardPackName;
                }
            }
            else
            {
                Debug.LogError("PackEventData::GetWonPack - StaticData is null!");
            }

            if (wonPackName != null)
            {
                List<ShopPackItem> shopPacksList = Singleton<ItemDatabase>.Instance.GetShopPacksList();

                // Matches on NameLocId and returns null if no shop pack carries that name.
                return shopPacksList.Find(p => p.NameLocId.Equals(wonPackName));
            } else
            {
                return null;
            }
        }

        public void ClaimPackEventsRewardsAndFinish(Action<bool> callback, PackOpenModalController packOpenPopup)
        {
            Singleton<GameDataManager>.Instance.CareerStateData.InitInside();
            ShopPackItem wonPack = GetWonPack();

            SendEventAnalytics(wonPack);

            // Both failure paths below hide this popup before reporting false to the callback.
            Helpers.ShowWaitingPopup(true);

            if (wonPack != null)
            {
                // On success, this updates the player's pack event data, clears
                // CurrentPackEventData and saves. It then refreshes the top UI if a screen manager
                // exists and loads the main menu only when no pack event is still ongoing.
                PacksController.GiveCyclistPack(wonPack.NameLocId, false, "PackEvent", success =>
                {
                    if (success)
                    {
                        Singleton<GameDataManager>.Instance.MultiplayerStateData.UpdatePlayerPackEventData();
                        Singleton<GameDataManager>.Instance.MultiplayerStateData.CurrentPackEventData = null;
                        Singleton<GameDataManager>.Instance.MultiplayerStateData.Save(true);

                        if (ScreenManager.Instance != null)
                            (ScreenManager.Instance as FENVALINScreenManager).topUI.refresh();
                        if (!Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPackEventOngoing())
                            SceneRedirector.LoadScene("MainMenu", "menu-scene");
                        if (callback != null)
                            callback(true);
                    }
                    else
                    {
                        string errorMsg = "PackEventData::ClaimPackEventsRewardsAndFinish - unidentified error";
                        Debug.LogError(errorMsg);
                        Singleton<BelviniaManager>.Instance.HandleErrors(new Exception(errorMsg), null);
                        Helpers.ShowWaitingPopup(false);
                        if (callback != null)
                            callback(false);
                    }
                }, true);
            } else
            {
                Debug.LogError("PackEventData::ClaimPackEventsRewardsAndFinish - won pack is null!");
                Helpers.ShowWaitingPopup(false);
                if (callback != null)
                    callback(false);
            }


            // Runs on every path once GiveCyclistPack returns or the null-pack branch ends.
            // Whether the success callback has already run by then depends on GiveCyclistPack.
            Singleton<GameDataManager>.Instance.MultiplayerStateData.UpdatePlayerPackEventData();
        }

        public void SendEventAnalytics(ShopPackItem wonPack)
        {
            if (StaticData != null)
            {
                // Example: tier 3 sends both "PackEvent:ScoreTier3" and "PackEvent:ScoreTier" with
                // the value 3.
                int scoreTierReached = StaticData.GetScoreTierReachedFromScore(CurrentScore);

                GameAnalytics.NewDesignEvent("PackEvent:ScoreAmount", CurrentScore);
                GameAnalytics.NewDesignEvent("PackEvent:ScoreTier" + scoreTierReached, scoreTierReached);
                GameAnalytics.NewDesignEvent("PackEvent:ScoreTier", scoreTierReached);

                // Sends 1 when no pack was won and 0 otherwise, so the no-pack count is recorded
                // on both outcomes.
                GameAnalytics.NewDesignEvent("PackEvent:PacksRewards:NoPackReceived", (wonPack == null ? 1 : 0));

                if (wonPack != null)
                {
                    // Each reward level sends one event named after its pack, with 1 for the pack
                    // that was won and 0 for the others. If two levels share a pack name, both
                    // report 1.
                    GameAnalytics.NewDesignEvent("PackEvent:PacksRewards:" + StaticData.RewardLevel4.RewardPackName, (StaticData.RewardLevel4.RewardPackName.Equals(wonPack.NameLocId) ? 1 : 0));
                    GameAnalytics.NewDesignEvent("PackEvent:PacksRewards:" + StaticData.RewardLevel3.RewardPackName, (StaticData.RewardLevel3.RewardPackName.Equals(wonPack.NameLocId) ? 1 : 0));
                    GameAnalytics.NewDesignEvent("PackEvent:PacksRewards:" + StaticData.RewardLevel2.RewardPackName, (StaticData.RewardLevel2.RewardPackName.Equals(wonPack.NameLocId) ? 1 : 0));
                    GameAnalytics.NewDesignEvent("PackEvent:PacksRewards:" + StaticData.RewardLevel1.RewardPackName, (StaticData.RewardLevel1.RewardPackName.Equals(wonPack.NameLocId) ? 1 : 0));
                }
            }
        }
    }
}
