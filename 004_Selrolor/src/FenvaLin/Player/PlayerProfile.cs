/*
 * Keeps the player's server profile as a key/value property map and stores each persistent player
 * setting, counter and saved state blob under its own key. Reads go to a full local copy of the
 * profile. Each write lands both there and in a pending-changes copy, which UpdateProfile sends
 * through BelviniaManager and then replaces with an empty one. Callers send at once by passing a
 * callback, or pass null to raise a flag that Update turns into a send after a countdown. Player,
 * multiplayer and tutorial state are also mirrored locally through SaveHelper with timestamps, so
 * the newer copy wins on load, and a coroutine saves dirty state every five seconds.
 * LoadPlayerProfile must complete before any setter runs, because SetProperty writes into both
 * loaded copies.
 */
using GameAnalyticsSDK;
using Selrolor.Authentication;
using Selrolor.Belvinia.Common;
using Selrolor.Belvinia.Entities;
using Selrolor.Resources.Localization;
using Selrolor.FenvaLin;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FenvaLin.Challenge;
using FenvaLin.Competitions;
using FenvaLin.GFX;
using FenvaLin.Login;
using FenvaLin.Promotions;
using Tutorial;
using UnityEngine;

namespace FenvaLin.Player
{
    /// <summary>
    /// Scene singleton whose Update drives the deferred send and which hosts the auto-save
    /// coroutine, so the Singleton base must be a Unity component for StartCoroutine and Update to
    /// work.
    /// </summary>
    public class PlayerProfile : Singleton<PlayerProfile>
    {
        /// <summary>
        /// Full copy of the loaded profile, which every getter reads through GetProperty; it stays
        /// null until OnGetProfile receives a profile.
        /// </summary>
        private Profile playerProfile;
        /// <summary>
        /// Delta holding only the properties set since the last send, plus the Id and, while no
        /// unique team name exists, the Name; UpdateProfile sends this object rather than the full
        /// profile.
        /// </summary>
        private Profile playerProfileForUpdate;

        /// <summary>
        /// Property keys for whole state objects; the same keys name the local copies and
        /// timestamps written through SaveHelper.
        /// </summary>
        private const string PLAYER_STATE_SAVE_TAG = "PlayerStateData";
        private const string MULTIPLAYER_STATE_SAVE_TAG = "MultiplayerStateData";
        private const string TUTORIAL_STATE_SAVE_TAG = "TutorialData";
        public const string CLAN_STATE_SAVE_TAG = "ClanData";

        public PlayerStateData PlayerStateData;
        public MultiplayerStateData MultiplayerStateData;
        public TutorialStateData TutorialState;

        public Action<int, ItemsCollection, Action> LevelUpCallback;

        public Action SpecialRewardCallback;

        /// <summary>
        /// These start as empty lambdas, so AddLeagueScore and SetLeagueScore invoke them without a
        /// null check.
        /// </summary>
        public System.Action<int> OnLeagueScoreSet = (a) => { };
        public System.Action<int> OnLeagueScoreAdded = (a) => { };


        public bool ShowSeasonEndPopup;

        /// <summary>
        /// Raised by UpdateProfile(null) and by SaveMultiplayerStateData without save;
        /// CheckIfPlayerProfileShouldBeUpdated turns it into a real send once the timer runs out.
        /// </summary>
        private bool playerProfileUpdateNeeded;

        /// <summary>
        /// Seconds left before a deferred send. It starts at 5, is set to 10 after each confirmed
        /// or skipped send, and only counts down while it is above zero.
        /// </summary>
        private float profileUpdateTimer = 5;

        /// <summary>
        /// Stored in the property map, so setting it also puts the name into the pending delta for
        /// the next send.
        /// </summary>
        public string UniqueTeamName { get { return GetPropertyAsString("UniqueTeamName"); } private set { SetProperty("UniqueTeamName", value); } }

        public ClanGoalHistory ClanGoalHistory;

        private PlayerProgress playerProgress;
        /// <summary>
        /// Created lazily on first access; before the profile is loaded it logs an error but still
        /// returns an instance.
        /// </summary>
        public PlayerProgress PlayerProgress
        {
            get
            {
                if (playerProfile == null)
                {
                    Debug.LogError("[PlayerProfile] PlayerProgress. Profile not loaded, getting invalid progress.");
                }
                if (playerProgress == null)
                {
                    playerProgress = new PlayerProgress();
                }
                return playerProgress;
            }
        }

        /// <summary>
        /// Rolling log of at most ten recent step labels, each with the elapsed time since the step
        /// before; persisted as "LAST_STEPS" joined with semicolons.
        /// </summary>
        private Queue<String> lastPlayerSteps = new Queue<String>();

        private void Update()
        {
            // Runs every frame to advance the countdown for deferred sends.
            CheckIfPlayerProfileShouldBeUpdated();
        }

        public void LoadPlayerProfile(Action onSuccess, Action<Exception> onFail)
        {
            // The result arrives asynchronously; OnGetProfile does the setup and calls onSuccess,
            // and both the null-profile case and a request error end in onFail.
            Singleton<BelviniaManager>.Instance.GetProfile((profile) => OnGetProfile(profile, onSuccess, onFail), (ex) => OnGetProfileFail(ex, onFail));
        }

        public Profile GetProfile()
        {
            if (playerProfile == null)
            {
                Debug.LogError("[PlayerProfile] GetProfile(). Profile not loaded, returning null");
            }
            // Before loading this logs and returns null, so callers must check.
            return playerProfile;
        }

        /// <summary>
        /// A null callback only raises playerProfileUpdateNeeded, leaving the change pending in the
        /// delta until the countdown or another send carries it. A non-null callback sends now and
        /// clears the flag, because the whole delta goes out together. The errorCallback runs only
        /// on a failed request.
        /// </summary>
        public void UpdateProfile(Action callback, Action errorCallback = null)
        {
            if (callback != null)
            {
                playerProfileUpdateNeeded = false;

                // Sends when properties are pending, or whenever no team name is set yet, because
                // then the delta also carries the profile Name. Otherwise nothing goes out and the
                // callback runs at once.
                if (string.IsNullOrEmpty(Singleton<PlayerProfile>.Instance.UniqueTeamName) || playerProfileForUpdate.Properties.Count > 0)
                {
                    // Holds the delta being sent, because ClearPlayerProfileForUpdate below
                    // replaces the field before the server answers; on failure this object is
                    // merged back.
                    Profile sentProfile = playerProfileForUpdate;
                    Singleton<BelviniaManager>.Instance.UpdateProfile(playerProfileForUpdate,
                        () =>
                        {
                            // After a confirmed send, the next deferred send waits at least ten
                            // seconds.
                            profileUpdateTimer = 10;
                            if (callback != null)
                            {
                                callback();
                            }
                        },
                        (ex) =>
                        {
                            // Restoring comes before the error callback, so a retry started from
                            // that callback already includes the lost changes.
                            RestorePendingChanges(sentProfile);
                            OnUpdateProfileFail(ex, errorCallback);
                        });

                    // Runs right after the request starts, not in the success handler, so
                    // properties set while the request is in flight go into a fresh delta instead
                    // of the one being sent.
                    ClearPlayerProfileForUpdate();
                }
                else
                {
                    // Nothing pending: the timer is reset anyway and success is reported without
                    // contacting the server.
                    profileUpdateTimer = 10;
                    if (callback != null)
                    {
                        callback();
                    }
                }
            }
            else
            {
                playerProfileUpdateNeeded = true;
            }
        }

        /// <summary>
        /// Merges a failed delta back into the current one without overwriting newer values. If
        /// "EXPoints" was 50 in the failed send and has since been set to 60, the 60 stays; a key
        /// found only in the failed send is added back. The name is restored only when the current
        /// delta has none.
        /// </summary>
        private void RestorePendingChanges(Profile sent)
        {
            foreach (KeyValuePair<string, object> pair in sent.Properties)
            {
                if (!playerProfileForUpdate.Properties.ContainsKey(pair.Key))
                    playerProfileForUpdate.Properties.Add(pair.Key, pair.Value);
            }
            if (string.IsNullOrEmpty(playerProfileForUpdate.Name))
            {
                playerProfileForUpdate.Name = sent.Name;
            }
        }

        /// <summary>
        /// Needs playerProfile loaded for its Id. The Name is copied only while no unique team name
        /// is set, so until then every send carries it.
        /// </summary>
        private void ClearPlayerProfileForUpdate()
        {
            playerProfileForUpdate = new Profile();
            playerProfileForUpdate.Id = playerProfile.Id;
            if (string.IsNullOrEmpty(Singleton<PlayerProfile>.Instance.UniqueTeamName))
            {
                playerProfileForUpdate.Name = playerProfile.Name;
            }
            playerProfileForUpdate.Properties = new Dictionary<string, object>();
        }

        private void CheckIfPlayerProfileShouldBeUpdated()
        {
            // The countdown advances only while a send is wanted and the timer is positive, using
            // unscaled time so changes to Time.timeScale do not stretch it.
            if (playerProfileUpdateNeeded && profileUpdateTimer > 0)
            {
                profileUpdateTimer -= Time.unscaledDeltaTime;
                if (profileUpdateTimer <= 0)
                {
                    // Cleared first; the non-null callback then makes UpdateProfile send the delta
                    // now instead of raising the flag again.
                    playerProfileUpdateNeeded = false;
                    UpdateProfile(() =>
                    {
                        profileUpdateTimer = 10;
                    });
                }
            }
        }

        /// <summary>
        /// With withUniqueCheck the name is validated and checked with the server first; without it
        /// the name is applied directly. The callback gets true only once the profile send
        /// succeeds, or at once when the name equals the current one. It gets false for an empty
        /// name, a name already taken, a failed check or a failed send.
        /// </summary>
        public void SetUniqueTeamName(bool withUniqueCheck, string name, Action<bool> callback)
        {
            if (withUniqueCheck)
            {
                if (string.IsNullOrEmpty(name))
                {
                    if (callback != null)
                    {
                        callback(false);
                    }
                    return;
                }
                else if (name == UniqueTeamName)
                {
                    if (callback != null)
                    {
                        callback(true);
                    }
                    return;
                }

                // The server answers asynchronously; nothing in the profile changes until it
                // confirms that the name is unique.
                Singleton<BelviniaManager>.Instance.IsProfileTeamNameUnique(name, (isUnique) =>
                {
                    if (isUnique == true)
                    {
                        // Only a rename, not the first naming, counts as a name change.
                        // SetNameChanged only defers its own update, and the immediate send below
                        // carries "NameChangeUsed" in the same delta.
                        if (!string.IsNullOrEmpty(UniqueTeamName))
                        {
                            SetNameChanged();
                        }

                        UniqueTeamName = name;
                        // The name goes into both copies, so this send carries it even though
                        // ClearPlayerProfileForUpdate stops copying Name once a team name exists.
                        playerProfile.Name = name;
                        playerProfileForUpdate.Name = name;
                        UpdateProfile(() =>
                        {
                            if (callback != null)
                            {
                                callback(isUnique);
                            }
                        }, () =>
                        {
                            if (callback != null)
                            {
                                callback(false);
                            }
                        });
                    }
                    else if (callback != null)
                    {
                        // Here isUnique is false, so the callback reports the name as unavailable
                        // and nothing is changed.
                        callback(isUnique);
                    }
                }
                , (ex) =>
                {
                    // A failed uniqueness request is reported like a taken name, and the profile
                    // is left as it was.
                    if (callback != null)
                    {
                        callback(false);
                    }
                });
            }
            else
            {
                // Same steps as the checked path but without any validation, so an empty or
                // already used name is applied and sent as given.
                if (!string.IsNullOrEmpty(UniqueTeamName))
                {
                    SetNameChanged();
                }

                UniqueTeamName = name;
                playerProfile.Name = name;
                playerProfileForUpdate.Name = name;
                UpdateProfile(() =>
                {
                    if (callback != null)
                    {
                        callback(true);
                    }
                }, () =>
                {
                    if (callback != null)
                    {
                        callback(false);
                    }
                });
            }
        }

        /// <summary>
        /// The loop ends by itself once either profile copy becomes null. Each pass saves only
        /// state marked dirty, and those saves pass save as true, so they go to the server at once
        /// rather than waiting for the countdown.
        /// </summary>
        private IEnumerator AutoSaveCoroutine()
        {
            while (playerProfile != null && playerProfileForUpdate != null)
            {
                //checking and saving race state if needed
                if (Singleton<GameDataManager>.Instance.CareerStateData != null)
                {
                    Singleton<GameDataManager>.Instance.CareerStateData.SaveProgressIfNeeded();
                }

                //checking user state data (xp, money etc)
                if (PlayerStateData != null && PlayerStateData.ShouldBeSaved == true)
                {
                    SavePlayerStateData(null, true);
                }

                //checking tutorial state
                if (TutorialState != null && TutorialState.ShouldBeSaved == true)
                {
                    SaveTutorialStateData(null, true);
                }

                // Checks every five seconds of scaled game time.
                yield return new WaitForSeconds(5);
            }
        }

        /// <summary>
        /// Setup order matters: the profile must be stored and the delta created before anything
        /// here calls SetProperty, since SetProperty writes into both copies.
        /// </summary>
        private void OnGetProfile(Profile profile, Action onSuccess, Action<Exception> onFail)
        {
            if (profile != null)
            {
                this.playerProfile = profile;
                // Needs playerProfile set, because the new delta takes its Id and, while no team
                // name exists, its Name from it.
                ClearPlayerProfileForUpdate();

                // Save if needed
                StopCoroutine("AutoSaveCoroutine");
                // Starts the periodic save loop now that both profile copies exist.
                StartCoroutine(AutoSaveCoroutine());


                PlayerProgress.RefreshProfile();

                // On first login this also writes the creation version and first-login ticks into
                // the profile.
                SetPlayerFlag();

                if (onSuccess != null)
                {
                    onSuccess();
                }
                // Runs after onSuccess; it records a "GameLaunch" step, which writes properties
                // and requests a deferred send.
                LoadLastSteps();
            }
            else
            {
                // A null profile from the server is treated as a failure and reported with a new
                // exception.
                if (onFail != null)
                {
                    onFail(new Exception("This player has to many profiles!"));
                }
            }
        }

        private void OnGetProfileFail(Exception ex, Action<Exception> onFail)
        {
            Debug.LogError("[PlayerProfile] OnGetProfileFail. ex:" + ex.Message);
            if (onFail != null)
            {
                onFail(ex);
            }
        }

        private void OnProfileUpdated()
        {
        }

        private void OnUpdateProfileFail(Exception ex, Action errorCallback)
        {
            Debug.LogError("[PlayerProfile] OnUpdateProfileFail. ex:" + ex.Message);

            if (errorCallback != null)
            {
                errorCallback();
            }
        }

        public int GetTutorialStep()
        {
            // Returns 1 when no step has been stored.
            return GetPropertyAsInt("TUTORIAL_STEP", 1);
        }

        public void SetTutorialStep(int step, bool update = false)
        {
            // An unchanged step writes nothing. With update false, a new step waits in the delta
            // until some later send carries it; no deferred send is requested.
            if (GetTutorialStep() != step)
            {
                SetProperty("TUTORIAL_STEP", step);
                if (update == true)
                {
                    UpdateProfile(() => { });
                }
            }
        }

        public int GetSeasonCurrentCompetitionId()
        {
            return GetPropertyAsInt("SeasonCurrentCompetitionId", 1001);
        }

        public void SetSeasonCurrentCompetitionId(int competitionId)
        {
            SetProperty("SeasonCurrentCompetitionId", competitionId);
            UpdateProfile(null);
        }

        public int GetSeasonNumber()
        {
            return GetPropertyAsInt("SeasonNumber", 1);
        }

        public void SetSeasonNumber(int number)
        {
            SetProperty("SeasonNumber", number);
            UpdateProfile(null);
        }

        public string GetBikePartRequest()
        {
            return GetPropertyAsString("BikePartRequest");
        }

        public void SetBikePartRequest(string json)
        {
            SetProperty("BikePartRequest", json);
            UpdateProfile(() => { });
        }

        /// <summary>
        /// Slots 0 to 5 map to "BikePartDonation" and "BikePartDonation1" through
        /// "BikePartDonation5". A null json is skipped unless sendAlsoNull is set, which lets a
        /// slot be cleared. Any other count only logs, but the send below still runs and carries
        /// whatever else is pending.
        /// </summary>
        public void SetBikePartDonations(string json, int count, bool sendAlsoNull = false)
        {
            if (json != null || sendAlsoNull == true)
            {
                if (count == 0)
                {
                    SetProperty("BikePartDonation", json);
                }
                else if (count == 1)
                {
                    SetProperty("BikePartDonation1", json);
                }
                else if (count == 2)
                {
                    SetProperty("BikePartDonation2", json);
                }
                else if (count == 3)
                {
                    SetProperty("BikePartDonation3", json);
                }
                else if (count == 4)
                {
                    SetProperty("BikePartDonation4", json);
                }
                else if (count == 5)
                {
                    SetProperty("BikePartDonation5", json);
                }
                else
                {
                    Debug.LogError("PlayerProfile::SetBikePartDonations - count wrong: " + count);
                }
                UpdateProfile(() => { });
            }
        }

        /// <summary>
        /// Reads the same slot keys as SetBikePartDonations; an out-of-range count logs and returns
        /// null, the same value as an empty slot.
        /// </summary>
        public string GetBikePartDonations(int count)
        {
            if (count == 0)
            {
                return GetPropertyAsString("BikePartDonation");
            }
            else if (count == 1)
            {
                return GetPropertyAsString("BikePartDonation1");
            }
            else if (count == 2)
            {
                return GetPropertyAsString("BikePartDonation2");
            }
            else if (count == 3)
            {
                return GetPropertyAsString("BikePartDonation3");
            }
            else if (count == 4)
            {
                return GetPropertyAsString("BikePartDonation4");
            }
            else if (count == 5)
            {
                return GetPropertyAsString("BikePartDonation5");
            }
            Debug.LogError("PlayerProfile::GetBikePartDonations - count wrong: " + count);
            return null;
        }

        public string GetClanKickedList()
        {
            return GetPropertyAsString("ClansKickedOutList");
        }

        /// <summary>
        /// Keeps at most the first 70 entries, joined by commas without a trailing comma: 72 names
        /// store the first 70 with 69 commas. A null list stores an empty string. The result is
        /// sent at once.
        /// </summary>
        public void SetClanKickedList(List<string> list)
        {
            string toSave = string.Empty;
            if (list != null)
            {
                for (int i = 0; i < list.Count && i < 70; ++i)
                {
                    toSave += list[i];
                    if (i + 1 < list.Count && i + 1 < 70)
                    {
                        toSave += ",";
                    }
                }
            }
            SetProperty("ClansKickedOutList", toSave);
            UpdateProfile(() => { });
        }

        public string GetListOfClansThatBannedPlayer()
        {
            return GetPropertyAsString("ClansThatBannedPlayer");
        }

        public void SetListOfClansThatBannedPlayer(string rawList)
        {
            SetProperty("ClansThatBannedPlayer", rawList);
            UpdateProfile(null);
        }

        public int GetMoraleItemsReceived()
        {
            return GetPropertyAsInt("MoraleItemsReceived", 0);
        }

        public void SetMoraleItemsReceived(int number, bool save = true)
        {
            SetProperty("MoraleItemsReceived", number);
            if (save == true)
            {
                UpdateProfile(null);
            }
        }

        /// <summary>
        /// The counter is keyed by promotion type alone and promotionId plays no part, so all
        /// promotions of one type share it.
        /// </summary>
        public int AmountOfTimePromotionNotBought(int promotionId, int promotionType)
        {
            return GetPropertyAsInt("PromoT_NBR_" + promotionType, 0);
        }
        public void SetAmountOfTimePromotionNotBought(int promotionId, int promotionType, bool bought = false)
        {
            int current = AmountOfTimePromotionNotBought(promotionId, promotionType);
            // Stored as a string, which GetPropertyAsInt converts back to a number. A purchase
            // resets it to "0"; otherwise a current value of 2 becomes "3".
            SetProperty("PromoT_NBR_" + promotionType, bought == true ? "0" : (current + 1).ToString());
            UpdateProfile(null);
        }


        public int GetAmountOfBoughtPromotion(int promotionId)
        {
            return GetPropertyAsInt("Promo_" + promotionId + "_Bought", 0);
        }
        public void SetAmountOfBoughtPromotion(int promotionId, int amount)
        {
            SetProperty("Promo_" + promotionId + "_Bought", amount);
            UpdateProfile(null);
        }

        public void SetLastPromotionDate(int promotionId, int promotionType, DateTime promotionEnd)
        {
            // The same end time goes under two keys: "PromoT_" is read by GetLastPromotionDate and
            // "Promo_TT_" by GetLastPromotionDateForTimeRequirement.
            SetProperty("PromoT_" + promotionType, promotionEnd.ToString());

            SetProperty("Promo_TT_" + promotionType, promotionEnd.ToString());  //setting this property to generate table TimeLimitTriggers imstead of Promotion, becouase Promotion is impossible to keep unique for appInstance object
            UpdateProfile(null);
        }

        /// <summary>
        /// Returns the later of the per-id date "Promo_{id}" and the per-type date "PromoT_{type}".
        /// A missing key falls back to 1 January 2000, while a stored string that fails to parse
        /// gives DateTime.MinValue, which loses to any valid date.
        /// </summary>
        public DateTime GetLastPromotionDate(int promotionId, int promotionType)
        {
            DateTime promotionIdDate = new DateTime(2000, 1, 1);
            string idStringDate = GetPropertyAsString("Promo_" + promotionId);
            if (idStringDate != null)
            {
                DateTime.TryParse(idStringDate, out promotionIdDate);
            }

            DateTime promotionTypeDate = new DateTime(2000, 1, 1);
            string typeStringDate = GetPropertyAsString("PromoT_" + promotionType);
            if (typeStringDate != null)
            {
                DateTime.TryParse(typeStringDate, out promotionTypeDate);
            }

            if (promotionTypeDate > promotionIdDate)
            {
                return promotionTypeDate;
            }
            return promotionIdDate;
        }

        public DateTime GetLastPromotionDateForTimeRequirement(int promotionType)
        {
            //this method uses TimeLimitTriggers TYPE, becouase AppInstanceObject cant have unique id, only type. (in server code when saving object ID is incremented)
            DateTime type = new DateTime(2000, 1, 1);
            // Reads only the per-type "Promo_TT_" key written by SetLastPromotionDate.
            string typeStringDate = GetPropertyAsString("Promo_TT_" + promotionType);
            if (typeStringDate != null)
            {
                // A string that fails to parse returns DateTime.MinValue, not the 2000 fallback.
                DateTime.TryParse(typeStringDate, out type);
                return type;
            }
            else
            {
                // With no date stored yet, the current server time is saved and returned, so the
                // first call starts the clock for later checks.
                SetProperty("Promo_TT_" + promotionType, ServerTime.Now.ToString());
                UpdateProfile(null);
                return ServerTime.Now;
            }
        }



        /// <summary>
        /// A new promotion end resets the seen flag. Both updates here only request a deferred
        /// send.
        /// </summary>
        public void SetLastWoFPromotionDate(DateTime promotionEnd)
        {
            SetProperty("WoFPromotionEndTime", promotionEnd.ToString());
            SetWoFPromotionSeen(false);

            UpdateProfile(null);
        }

        public DateTime GetLastWoFPromotionDate()
        {
            DateTime promotionTypeDateUntc = new DateTime(2000, 1, 1);
            string typeStringDateUntc = GetPropertyAsString("WoFPromotionEndTime");
            if (typeStringDateUntc != null)
            {
                DateTime.TryParse(typeStringDateUntc, out promotionTypeDateUntc);
            }
            return promotionTypeDateUntc;
        }
        /// <summary>
        /// Stored as 1 or 0. forceSave passes a callback, so the flag is sent at once; otherwise
        /// the send waits for the countdown.
        /// </summary>
        public void SetWoFPromotionSeen(bool seen = true, bool forceSave = false)
        {
            SetProperty("WoFPromotionSeen", seen == true ? 1 : 0);

            if (forceSave == true)
            {
                UpdateProfile(() => { }, null);
            }
            else
            {
                UpdateProfile(null);
            }
        }

        public DateTime GetDateOfLastWoFTokenUsed()
        {
            DateTime date = new DateTime(2000, 1, 1);
            string stringDate = GetPropertyAsString("WoFLastToken");
            if (stringDate != null)
            {
                DateTime.TryParse(stringDate, out date);
            }
            return date;
        }

        public void SetDateOfLastWoFTokenUsed()
        {
            SetProperty("WoFLastToken", ServerTime.Now.ToString());
            UpdateProfile(null);
        }

        /// <summary>
        /// True only when the stored value is exactly 1; a missing key counts as not seen.
        /// </summary>
        public bool WasWoFPromotionSeen()
        {
            return GetPropertyAsInt("WoFPromotionSeen", 0) == 1 && true;
        }

        public void SetGenericPromotionSeen(int promotionId, bool seen)
        {
            SetProperty("PromoSeen_" + promotionId, seen == true ? 1 : 0);
            UpdateProfile(null);
        }

        public bool WasGenericPromotionSeen(int promotionId)
        {
            return GetPropertyAsInt("PromoSeen_" + promotionId, 0) == 1 && true;
        }

        public string GetNationality()
        {
            return GetPropertyAsString("Nationality");
        }

        public void SetNationality(string nationality)
        {
            SetProperty("Nationality", nationality);
            // During the mandatory tutorial no send is requested, and the value waits in the delta
            // until a later send.
            if (TutorialController.IsMandatoryTutorialInProgress() == false)
            {
                UpdateProfile(null);
            }
        }

        public JerseyStaticData GetJersey()
        {
            // Uses id 23 when none is stored; List.Find returns null when no static entry has that
            // id.
            int currentJerseyId = GetPropertyAsInt("Jersey", 23);
            return Singleton<GameDataManager>.Instance.JerseysStaticDataList.Find(j => j.JerseyDataId == currentJerseyId);
        }

        public void SetJersey(JerseyStaticData jersey)
        {
            SetProperty("Jersey", jersey.JerseyDataId);
            UpdateProfile(null);
        }

        /// <summary>
        /// Parses "3,7,12" into [3, 7, 12]; a missing or empty value gives an empty list. int.Parse
        /// throws on any non-numeric piece, including the empty piece left by a trailing comma.
        /// </summary>
        public List<int> GetBoughtJerseysIds()
        {
            string value = GetPropertyAsString("BoughtJerseysIds");
            List<int> returnValue = new List<int>();
            if (value != null && value.Length > 0)
            {
                string[] splitted = value.Split(',');
                for (int i = 0; i < splitted.Length; ++i)
                {
                    returnValue.Add(int.Parse(splitted[i]));
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Inverse of GetBoughtJerseysIds: [3, 7, 12] becomes "3,7,12" and an empty list becomes
        /// "", which reads back as an empty list. The list must not be null.
        /// </summary>
        public void SetBoughtJerseysIds(List<int> boughtJerseysIds, bool save = true)
        {
            string toSave = string.Empty;
            for (int i = 0; i < boughtJerseysIds.Count; ++i)
            {
                toSave += boughtJerseysIds[i];
                if (i < boughtJerseysIds.Count - 1)
                {
                    toSave += ",";
                }
            }
            SetProperty("BoughtJerseysIds", toSave);
            if (save == true)
            {
                UpdateProfile(() => { });
            }
        }

        public bool WasSurveyFilled(int id)
        {
            return GetPropertyAsInt("SurveyFilled_" + id, 0) == 1;
        }

        public void SetSurveyFilled(int id)
        {
            SetProperty("SurveyFilled_" + id, 1);
            UpdateProfile(null);
        }

        public void SetSurveyRewardsGiven(int id)
        {
            SetProperty("SurveyRewardsGiven_" + id, 1);
            UpdateProfile(null);
        }

        /// <summary>
        /// Started events and upcoming events are tracked under separate keys.
        /// </summary>
        public int GetLastShownInfoIdAboutNewPackEvent(bool onlyStartedEvents)
        {
            if (onlyStartedEvents == true)
            {
                return GetPropertyAsInt("PackEventInfoStarted", 0);
            }
            return GetPropertyAsInt("PackEventInfoSoon", 0);
        }

        public int GetLastShownInfoIdAboutNewPackEventCounter()
        {
            return GetPropertyAsInt("PackEventInfoSoonCounter", 0);
        }

        public void SetLastShownInfoIdAboutNewPackEvent(bool onlyStartedEvents, int eventId)
        {
            if (onlyStartedEvents == true)
            {
                SetProperty("PackEventInfoStarted", eventId);
            }
            else
            {
                // The counter counts repeats of the same upcoming event: with "PackEventInfoSoon"
                // at 7 and counter 2, passing 7 again stores 3, while passing 8 stores 1 and
                // switches the id to 8.
                int current = GetPropertyAsInt("PackEventInfoSoon", 0);
                int counter = current == eventId ? GetPropertyAsInt("PackEventInfoSoonCounter", 0) : 0;
                SetProperty("PackEventInfoSoonCounter", counter + 1);
                SetProperty("PackEventInfoSoon", eventId);
            }
            UpdateProfile(null);
        }

        public string GetFirstLoginTime()
        {
            return GetPropertyAsString("FirstLoginTime");
        }

        /// <summary>
        /// Expects a tick count as text; SetPlayerFlag parses it back with Convert.ToInt64.
        /// </summary>
        public void SetFirstLoginTime(string ticks)
        {
            SetProperty("FirstLoginTime", ticks);
            UpdateProfile(null);
        }

        public int GetActiveDaysOfPlaying()
        {
            return GetPropertyAsInt("ActiveDays", 0);
        }

        /// <summary>
        /// The counter setters from here on share one shape: with update true they request a
        /// deferred send, and with update false they only record the value in both copies for a
        /// later send.
        /// </summary>
        public void SetActiveDaysOfPlaying(int number, bool update = true)
        {
            SetProperty("ActiveDays", number);
            if (update == true)
            {
                UpdateProfile(null);
            }
        }

        public int GetDefaultStagesSinceAd()
        {
            return GetPropertyAsInt("DefaultStagesSinceAd", 0);
        }

        public void SetDefaultStagesSinceAd(int number, bool update = true)
        {
            SetProperty("DefaultStagesSinceAd", number);
            if (update == true)
            {
                UpdateProfile(null);
            }
        }

        public int GetShortStagesSinceAd()
        {
            return GetPropertyAsInt("ShortStagesSinceAd", 0);
        }

        public void SetShortStagesSinceAd(int number, bool update = true)
        {
            SetProperty("ShortStagesSinceAd", number);
            if (update == true)
            {
                UpdateProfile(null);
            }
        }

        public int GetGameplaysSinceLastReward()
        {
            return GetPropertyAsInt("GameplaysSinceLastReward", 0);
        }

        public void SetGameplaysSinceLastReward(int number, bool update = true)
        {
            SetProperty("GameplaysSinceLastReward", number);
            if (update == true)
            {
                UpdateProfile(null);
            }
        }

        public int GetGameplaysSinceLastRefill()
        {
            return GetPropertyAsInt("GameplaysSinceLastRefill", 0);
        }

        public void SetGameplaysSinceLastRefill(int number, bool update = true)
        {
            SetProperty("GameplaysSinceLastRefill", number);
            if (update == true)
            {
                UpdateProfile(null);
            }
        }

        public int GetGameplaysSinceLastSpeedup()
        {
            return GetPropertyAsInt("GameplaysSinceLastSpeedup", 0);
        }

        public void SetGameplaysSinceLastSpeedup(int number, bool update = true)
        {
            SetProperty("GameplaysSinceLastSpeedup", number);
            if (update == true)
            {
                UpdateProfile(null);
            }
        }

        public int GetRequiredGameplaysToReward()
        {
            return GetPropertyAsInt("RequiredGameplaysToReward", 0);
        }

        public void SetRequiredGameplaysToReward(int number, bool update = true)
        {
            SetProperty("RequiredGameplaysToReward", number);
            if (update == true)
            {
                UpdateProfile(null);
            }
        }

        public int GetRequiredGameplaysToRefill()
        {
            return GetPropertyAsInt("RequiredGameplaysToRefill", 0);
        }

        public void SetRequiredGameplaysToRefill(int number, bool update = true)
        {
            SetProperty("RequiredGameplaysToRefill", number);
            if (update == true)
            {
                UpdateProfile(null);
            }
        }

        public int GetRequiredGameplaysToSpeedup()
        {
            return GetPropertyAsInt("RequiredGameplaysToSpeedup", 0);
        }

        public void SetRequiredGameplaysToSpeedup(int number, bool update = true)
        {
            SetProperty("RequiredGameplaysToSpeedup", number);
            if (update == true)
            {
                UpdateProfile(null);
            }
        }

        public string GetLastTimeOfDailyAdsAnalytics()
        {
            return GetPropertyAsString("LastAnalyticsAdsSentTime");
        }

        public void SetLastTimeOfDailyAdsAnalytics(string ticks, bool update = true)
        {
            SetProperty("LastAnalyticsAdsSentTime", ticks);
            if (update == true)
            {
                UpdateProfile(null);
            }
        }

        public int GetIncreaseRewardAdsDisplayed()
        {
            return GetPropertyAsInt("IncRewardAdsDisplayed", 0);
        }

        public void SetIncreaseRewardAdsDisplayed(int number, bool update = true)
        {
            SetProperty("IncRewardAdsDisplayed", number);
            if (update == true)
            {
                UpdateProfile(null);
            }
        }

        /// <summary>
        /// The type text is appended directly to the key, so each type keeps its own counter, for
        /// example "IncRewardAdsWatched" followed by the type.
        /// </summary>
        public int GetIncreaseRewardAdsWatched(string type)
        {
            return GetPropertyAsInt("IncRewardAdsWatched" + type, 0);
        }

        public void SetIncreaseRewardAdsWatched(int number, string type, bool update = true)
        {
            SetProperty("IncRewardAdsWatched" + type, number);
            if (update == true)
            {
                UpdateProfile(null);
            }
        }

        public int GetStaminaRefillAdsDisplayed()
        {
            return GetPropertyAsInt("StaminaRefillAdsDisplayed", 0);
        }

        public void SetStaminaRefillAdsDisplayed(int number, bool update = true)
        {
            SetProperty("StaminaRefillAdsDisplayed", number);
            // Also stamps the current server time under a separate key, which
            // GetStaminaRefillAdsDisplayedDate reads back.
            SetProperty("StaminaRefillAdsDisplayedDate", ServerTime.Now.ToString());
            if (update == true)
            {
                UpdateProfile(null);
            }
        }

        /// <summary>
        /// Falls back to 1 January 2000 when never stamped; an unparsable stamp gives
        /// DateTime.MinValue.
        /// </summary>
        public DateTime GetStaminaRefillAdsDisplayedDate()
        {
            DateTime value = new DateTime(2000, 1, 1);
            string stringValue = GetPropertyAsString("StaminaRefillAdsDisplayedDate");
            if (stringValue != null)
            {
                DateTime.TryParse(stringValue, out value);
            }

            return value;
        }

        public int GetReducingTimeAdsDisplayed(int tierModifier, string type)
        {
            // Key is the prefix, then the type, then the tier, so type "A" with tier 2 reads
            // "ReducingTimeAdsDisplayedA2".
            return GetPropertyAsInt("ReducingTimeAdsDisplayed" + type + tierModifier, 0);
        }

        public void SetReducingTimeAdsDisplayed(int tierModifier, int number, string type, bool update = true)
        {
            SetProperty("ReducingTimeAdsDisplayed" + type + tierModifier, number);
            if (update == true)
            {
                UpdateProfile(null);
            }
        }

        public string GetLastTimeOfDailyBikeAnalytics()
        {
            return GetPropertyAsString("LastAnalyticsBikeSentTime");
        }

        public void SetLastTimeOfDailyBikeAnalytics(string ticks, bool update = true)
        {
            SetProperty("LastAnalyticsBikeSentTime", ticks);
            if (update == true)
            {
                UpdateProfile(null);
            }
        }

        public int GetBikeSpeedupsFromLastDay()
        {
            return GetPropertyAsInt("BikeSpeedupsFromLastDay", 0);
        }

        public void SetBikeSpeedupsFromLastDay(int number, bool update = true)
        {
            SetProperty("BikeSpeedupsFromLastDay", number);
            if (update == true)
            {
                UpdateProfile(null);
            }
        }

        public int GetBikeSpeedupsTotal()
        {
            return GetPropertyAsInt("BikeSpeedupsTotal", 0);
        }

        public void SetBikeSpeedupsTotal(int number, bool update = true)
        {
            SetProperty("BikeSpeedupsTotal", number);
            if (update == true)
            {
                UpdateProfile(null);
            }
        }

        public int GetBikeUpgradesFromLastDay()
        {
            return GetPropertyAsInt("BikeUpgradesFromLastDay", 0);
        }

        public void SetBikeUpgradesFromLastDay(int number, bool update = true)
        {
            SetProperty("BikeUpgradesFromLastDay", number);
            if (update == true)
            {
                UpdateProfile(null);
            }
        }

        public int GetBikeUpgradesFromLastWeek()
        {
            return GetPropertyAsInt("BikeUpgradesFromLastWeek", 0);
        }

        public void SetBikeUpgradesFromLastWeek(int number, bool update = true)
        {
            SetProperty("BikeUpgradesFromLastWeek", number);
            if (update == true)
            {
                UpdateProfile(null);
            }
        }

        public int GetBikeUpgradesFromLastMonth()
        {
            return GetPropertyAsInt("BikeUpgradesFromLastMonth", 0);
        }

        public void SetBikeUpgradesFromLastMonth(int number, bool update = true)
        {
            SetProperty("BikeUpgradesFromLastMonth", number);
            if (update == true)
            {
                UpdateProfile(null);
            }
        }

        public int GetBikeUpgradesTotal()
        {
            return GetPropertyAsInt("BikeUpgradesTotal", 0);
        }

        public void SetBikeUpgradesTotal(int number, bool update = true)
        {
            SetProperty("BikeUpgradesTotal", number);
            if (update == true)
            {
                UpdateProfile(null);
            }
        }

        /// <summary>
        /// Tags this session for analytics as active or inactive and, on the first login of a
        /// profile, records the first-login data.
        /// </summary>
        void SetPlayerFlag()
        {
            bool isActive = false;

            string firstLoginTime = GetFirstLoginTime();
            if (string.IsNullOrEmpty(firstLoginTime) == false)
            {
                // The stored value is a tick count, as written by SetFirstLoginTime below;
                // Convert.ToInt64 throws if it is not numeric.
                DateTime firstLogin = new DateTime(Convert.ToInt64(firstLoginTime));
                // Active means more than 24 hours since the first login: 30 hours gives active, 20
                // hours gives inactive.
                isActive = ((ServerTime.Now - firstLogin).TotalHours > 24);
            }
            else
            {
                // First login for this profile: store the creation version label and the current
                // server ticks. The player counts as inactive for this session.
                SetProperty("PrflCretedOnAppVer", "2.3.3");
                SetFirstLoginTime(ServerTime.Now.Ticks.ToString());
            }
            // Reported as GameAnalytics custom dimension 01.
            GameAnalytics.SetCustomDimension01(isActive ? "ACTIVE_PLAYER" : "INACTIVE_PLAYER");
        }

        public string GetGameVersionOnWhichProfileWasCreated()
        {
            return GetPropertyAsString("PrflCretedOnAppVer");
        }

        public int GetLeagueScore()
        {
            return GetPropertyAsInt("LeagueLevel", 0);
        }

        /// <summary>
        /// Only a positive score is credited to the current clan goal, and only when a clan goal
        /// history is loaded.
        /// </summary>
        public void AddLeagueScore(int score, bool save = true)
        {
            if (score > 0 && ClanGoalHistory != null)
            {
                ClanGoalHistory.AddFansToCurrentClanGoal(score);
            }
            OnLeagueScoreAdded(score);
            // Adds to the stored total: a stored 120 plus 30 gives 150. A negative score lowers
            // the total without touching the clan goal.
            SetLeagueScore(GetLeagueScore() + score, save);
        }

        public void SetLeagueScore(int score, bool save = true)
        {
            SetProperty("LeagueLevel", score);
            OnLeagueScoreSet(score);
            // The send is skipped during the mandatory tutorial, and the value stays pending in
            // the delta.
            if (TutorialController.IsMandatoryTutorialInProgress() == false &&
                save == true)
            {
                UpdateProfile(null);
            }
        }

        public void SetXP(int xp, bool save = true)
        {
            SetProperty("EXPoints", xp);
            if (save == true)
            {
                UpdateProfile(null);
            }
        }

        public int GetXP()
        {
            return GetPropertyAsInt("EXPoints", 0);
        }


        public string GetRelationId(string key)
        {
            return GetPropertyAsString("Relation_" + key);
        }

        public void SetRelationId(string key, string value)
        {
            SetProperty("Relation_" + key, value);
            UpdateProfile(null);
        }

        /// <summary>
        /// A null or empty id is ignored, so an id already stored is never cleared here.
        /// </summary>
        public void SetFacebookId(string facebookId)
        {
            if (facebookId != null && facebookId.Length > 0)
            {
                SetProperty("FacebookId", facebookId);
                UpdateProfile(null);
            }
        }

        public string GetFacebookId()
        {
            return GetPropertyAsString("FacebookId");
        }

        public void SetCurrentHeadToHeadMatches(int count)
        {
            SetProperty("Matches", count);
            if (TutorialController.IsMandatoryTutorialInProgress() == false)
            {
                UpdateProfile(null);
            }
        }

        public int GetCurrentHeadToHeadMatches()
        {
            return GetPropertyAsInt("Matches", 0);
        }

        public void SetLeagueInternalName(string leagueName)
        {
            SetProperty("LeagueInternalName", leagueName);
            UpdateProfile(() => { });
        }

        public void SetStepDone(string stepName)
        {
            // Read before SetLastStepTime overwrites it, so the elapsed time spans from the
            // previous step to this one.
            DateTime LastStepTime = GetLastStepTime();

            SetLastStepTime();

            TimeSpan t = ServerTime.Now - LastStepTime;

            // Whole hours, floored, then the minutes: 26 h 5 min gives "26:05" and 45 min gives
            // "00:45". The very first step shows "00:00", because GetLastStepTime returns now when
            // nothing is stored.
            string time = Mathf.FloorToInt((float)t.TotalHours).ToString("00") + ":" + t.Minutes.ToString("00");

            lastPlayerSteps.Enqueue(stepName + "(" + time + ")");
            // Keeps the queue at ten entries by dropping the oldest.
            if (lastPlayerSteps.Count > 10)
            {
                lastPlayerSteps.Dequeue();
            }

            string stepsText = string.Join(";", lastPlayerSteps.ToArray());
            SetProperty("LAST_STEPS", stepsText);
            UpdateProfile(null);
        }

        /// <summary>
        /// Rebuilds the queue from the stored text, then logs "GameLaunch". A stored empty string
        /// splits into one empty entry.
        /// </summary>
        public void LoadLastSteps()
        {
            lastPlayerSteps.Clear();
            string stepsText = GetPropertyAsString("LAST_STEPS");
            if (stepsText != null)
            {
                string[] steps = stepsText.Split(';');
                for (int i = 0; i < steps.Length; ++i)
                {
                    lastPlayerSteps.Enqueue(steps[i]);
                }
            }

            SetStepDone("GameLaunch");// it is easier for managing logs
        }

        public DateTime GetLastStepTime()
        {
            string serverTime = GetPropertyAsString("LAST_STEP_TIME");
            if (serverTime != null)
            {
                // DateTime.Parse throws if the stored text is not a valid date.
                return DateTime.Parse(serverTime);
            }
            else
            {
                return ServerTime.Now;
            }
        }

        public void SetLastStepTime()
        {
            SetProperty("LAST_STEP_TIME", ServerTime.Now.ToString());
            UpdateProfile(null);
        }

        public string GetLeagueInternalName()
        {
            return GetPropertyAsString("LeagueInternalName");
        }

        public void SetHighestEverLeagueInternalName(string leagueName)
        {
            SetProperty("LeagueInternalNameBest", leagueName);
            UpdateProfile(() => { });
        }

        public string GetHighestEverLeagueInternalName()
        {
	        // Before any best league is stored, the current league name is returned instead.
	        string ret = GetPropertyAsString("LeagueInternalNameBest");
            if(ret == null)
                    return GetLeagueInternalName();
            return ret;
        }

        public void SetBikeLevel(int level)
        {
            SetProperty("BikeLevel", level);
            UpdateProfile(null);
        }

        public int GetBikeLevel()
        {
            return GetPropertyAsInt("BikeLevel", 0);
        }

        public int GetDayOfLastDailyReward()
        {
            return GetPropertyAsInt("DayOfLastDailyReward", 0);
        }

        public void SetDayOfLastDailyReward(int lastDay, bool update = false)
        {
            SetProperty("DayOfLastDailyReward", lastDay);
            if (update == true)
            {
                UpdateProfile(() => { });
            }
        }

        public int GetDaysInRow_DailyReward()
        {
            return GetPropertyAsInt("DaysInRow_DailyReward", 1);
        }

        public void SetDaysInRow_DailyReward(int daysInRow, bool update = false)
        {
            SetProperty("DaysInRow_DailyReward", daysInRow);
            if (update == true)
            {
                UpdateProfile(() => { });
            }
        }

        public int GetTimeZoneModifier()
        {
            // int.MinValue means the value was never set, so callers can tell it apart from a real
            // zero offset.
            return GetPropertyAsInt("TimeZoneModifier", int.MinValue);
        }

        public void SetTimeZoneModifier(int value)
        {
            SetProperty("TimeZoneModifier", value);
            UpdateProfile(null);
        }

        public void SetTeamRating(int rating)
        {
            SetProperty("TeamRating", rating);
            UpdateProfile(null);
        }

        public int GetTeamRating()
        {
            return GetPropertyAsInt("TeamRating", 0);
        }

        public void SetPlayerTournamentsTeam(string data)
        {
            SetProperty("TeamForTournaments", data);
            UpdateProfile(null);
        }

        public string GetPlayerTournamentsTeam()
        {
            return GetPropertyAsString("TeamForTournaments");
        }

        public int GetCyclistRewardSeen(int cyclistId)
        {
            return GetPropertyAsInt("GetCyclistRewardSeen_" + cyclistId, 0);
        }

        public void SetCyclistRewardSeen(int cyclistId)
        {
            SetProperty("GetCyclistRewardSeen_" + cyclistId, 1);
            UpdateProfile(null);
        }

        public bool WasNameChanged()
        {
            return (GetPropertyAsInt("NameChangeUsed", 0) > 0);
        }

        public void SetNameChanged()
        {
            SetProperty("NameChangeUsed", 1);
            UpdateProfile(null);
        }



        public int GetNumberOfDaysFromProfileCreation()
        {
            int numberOfDays = 0;
            DateTime now = DateTime.Now;
            // Uses server time once it has been synced, otherwise device local time.
            if (ServerTime.IsUpdated)
            {
                now = ServerTime.Now;
            }
            // Needs a loaded profile. Whole days are truncated: 2.9 days gives 2, and a missing
            // creation date gives 0.
            if (playerProfile.Created != null) {
            	if(playerProfile.Created.HasValue)
            	{
            		numberOfDays = (int)now.Subtract(playerProfile.Created.Value).TotalDays;
            	}
            }
            return numberOfDays;
        }

        public void SetTutorialFinishTicks()
        {
            long ticks;
            ticks = ServerTime.Now.Ticks;
            string toSave = ticks.ToString();
            SetProperty("TutorialFinishTicks", toSave);
            UpdateProfile(null);
        }

        public long GetTutorialFinishTicks()
        {
            string val = GetPropertyAsString("TutorialFinishTicks");
            if (val != null)
            {
                // Int64.Parse throws if the stored text is not a number.
                long ticks = Int64.Parse(val);
                return ticks;
            }
            else
            {
                // -1 means the tutorial finish was never recorded.
                return -1;
            }
        }

        public void SetStarterPackAsFinishedAndCollected()
        {
            // Stored as a bool, which GetPropertyAsBool reads back directly.
            SetProperty("StartedPackFinished", true);
            UpdateProfile(null);
        }

        public bool GetStartedPackFinishedAndCollected()
        {
            return GetPropertyAsBool("StartedPackFinished");
        }

        /// <summary>
        /// Same comma-joined format as SetBoughtJerseysIds and read back the same way; the list
        /// must not be null.
        /// </summary>
        public void SetCustomMessagesSeen(List<int> _IDs)
        {
            string toSave = string.Empty;
            for (var i = 0; i < _IDs.Count; ++i)
            {
                toSave += _IDs[i];
                if (i < _IDs.Count - 1)
                {
                    toSave += ",";
                }
            }
            SetProperty("SeenCustomMessages", toSave);
            UpdateProfile(() => { });
        }

        public List<int> GetSeenCustomMessages()
        {
            string value = GetPropertyAsString("SeenCustomMessages");
            List<int> returnValue = new List<int>();
            if (value != null && value.Length > 0)
            {
                string[] splitted = value.Split(',');
                for (int i = 0; i < splitted.Length; ++i)
                {
                    returnValue.Add(int.Parse(splitted[i]));
                }
            }
            return returnValue;
        }

        public void SetClanJoinDate(DateTime date)
        {
            SetProperty("ClanJoinDate", date.ToString());
            UpdateProfile(null);
        }

        public DateTime GetClanJoinDate()
        {
            return Helpers.DateTimeParseFromStringSavedAsUniversalTime(GetPropertyAsString("ClanJoinDate"));
        }

        /// <summary>
        /// Writes the state under the profile key and mirrors it locally with a timestamp, so
        /// LoadPlayerStateData can later pick the newer copy.
        /// </summary>
        public void SavePlayerStateData(Action callback = null, bool save = true, Action errorCallback = null, bool saveLater = false)
        {
            PlayerStateData.Timestamp = ServerTime.Now.ToString();
            // The profile gets the JSON object form and the local store gets the JSON string;
            // LoadPlayerStateData accepts either shape.
            SetProperty(PLAYER_STATE_SAVE_TAG, PlayerStateData.SaveToJSONObject());
            SaveHelper.SaveData(PLAYER_STATE_SAVE_TAG, PlayerStateData.SaveToJSON());
            SaveHelper.SaveTimestamp(PLAYER_STATE_SAVE_TAG, PlayerStateData.Timestamp);
            // Cleared here so the auto-save loop does not save the same state again.
            PlayerStateData.ShouldBeSaved = false;
            if (save == true)
            {
                UpdateProfile(() =>
                {
                    if (callback != null)
                        callback();
                }, errorCallback);
            }
            else
            {
                // Without save, saveLater requests a deferred send; either way the callback runs
                // at once without waiting for the server.
                if (saveLater == true)
                {
                    UpdateProfile(null);
                }

                if (callback != null)
                    callback();
            }
        }

        public void SaveMultiplayerStateData(Action callback = null, bool save = true)
        {
            MultiplayerStateData.Timestamp = ServerTime.Now.ToString();
            SetProperty(MULTIPLAYER_STATE_SAVE_TAG, MultiplayerStateData.SaveToJSON());
            SaveHelper.SaveData(MULTIPLAYER_STATE_SAVE_TAG, MultiplayerStateData.SaveToJSON());
            SaveHelper.SaveTimestamp(MULTIPLAYER_STATE_SAVE_TAG, MultiplayerStateData.Timestamp);
            if (save == true)
            {
                UpdateProfile(() =>
                {
                    if (callback != null)
                        callback();
                });
            }
            else
            {
                // Without save the deferred flag is raised directly, so this state still reaches
                // the server after the countdown.
                playerProfileUpdateNeeded = true;
            }
        }

        public void SaveTutorialStateData(Action callback = null, bool save = true)
        {
            TutorialState.Timestamp = ServerTime.Now.ToString();
            SetProperty(TUTORIAL_STATE_SAVE_TAG, TutorialState.SaveToJSON());
            // The local copy is taken from the property just set, so both hold the same JSON.
            SaveHelper.SaveData(TUTORIAL_STATE_SAVE_TAG, GetPropertyAsString(TUTORIAL_STATE_SAVE_TAG));
            SaveHelper.SaveTimestamp(TUTORIAL_STATE_SAVE_TAG, TutorialState.Timestamp);
            TutorialState.ShouldBeSaved = false;
            // Without save nothing is requested; the state waits in the delta until some other
            // send carries it.
            if (save == true)
            {
                UpdateProfile(() =>
                {
                    if (callback != null)
                        callback();
                });
            }
        }

        public void SaveClanGoalHistory(Action callback = null, bool save = true)
        {
            if (ClanGoalHistory != null)
            {
                // Stored only in the profile, with no local mirror or timestamp to compare on
                // load.
                SetProperty(CLAN_STATE_SAVE_TAG, ClanGoalHistory.SaveToJSON());
                //no timestamp, lets load data every time from profile
                if (save == true)
                {
                    UpdateProfile(() =>
                    {
                        if (callback != null)
                            callback();
                    });
                }
            }
        }

        public void LoadPlayerStateData(bool saveIfNeeded = true)
        {
            PlayerStateData = new PlayerStateData();
            object ob = GetProperty(PLAYER_STATE_SAVE_TAG);

            // The stored value may arrive as raw JSON text or as an already parsed object, and
            // each shape has its own loader.
            if (ob is string)
            {
                PlayerStateData.LoadFromJSON(GetPropertyAsString(PLAYER_STATE_SAVE_TAG));
            }
            else
            {
                PlayerStateData.LoadFromJSONObject(ob);
            }
            string loadedTimestamp = SaveHelper.LoadTimestamp(PLAYER_STATE_SAVE_TAG);
            // The local copy wins when the server copy has no timestamp or the local timestamp is
            // later: a server time of 10:00 against a local time of 10:05 loads the local data.
            if (PlayerStateData.Timestamp == null ||
                (loadedTimestamp != null && PlayerStateData.Timestamp != null && DateTime.Parse(loadedTimestamp) > DateTime.Parse(PlayerStateData.Timestamp)))
            {
                PlayerStateData.LoadFromJSON(SaveHelper.LoadData(PLAYER_STATE_SAVE_TAG));
                // Re-saves the local data; with saveIfNeeded it is pushed to the server at once,
                // and otherwise it only goes into the delta and the local store.
                SavePlayerStateData(null, saveIfNeeded);
            }
            // A logged-in Facebook session has its user id stored in the profile.
            if (Singleton<FacebookManager>.Instance.IsLoggedIn)
            {
                Singleton<PlayerProfile>.Instance.SetFacebookId(Singleton<FacebookManager>.Instance.GetUserId());
            }
        }

        public void LoadMultiplayerStateData(bool saveIfNeeded = true)
        {
            MultiplayerStateData = new MultiplayerStateData();

            MultiplayerStateData.LoadFromJSON(GetPropertyAsString(MULTIPLAYER_STATE_SAVE_TAG));
            string loadedTimestamp = SaveHelper.LoadTimestamp(MULTIPLAYER_STATE_SAVE_TAG);
            // Same newer-copy rule as LoadPlayerStateData, applied to multiplayer state.
            if (MultiplayerStateData.Timestamp == null ||
                (loadedTimestamp != null && MultiplayerStateData.Timestamp != null && DateTime.Parse(loadedTimestamp) > DateTime.Parse(MultiplayerStateData.Timestamp)))
            {
                MultiplayerStateData.LoadFromJSON(SaveHelper.LoadData(MULTIPLAYER_STATE_SAVE_TAG));
                SaveMultiplayerStateData(null, saveIfNeeded);
            }

        }

        public void LoadTutorialStateData(bool saveIfNeeded = true)
        {
            TutorialState = new TutorialStateData();
            TutorialState.LoadFromJSON(GetPropertyAsString(TUTORIAL_STATE_SAVE_TAG));
            string loadedTimestamp = SaveHelper.LoadTimestamp(TUTORIAL_STATE_SAVE_TAG);

            // Same newer-copy rule, applied to tutorial state.
            if (TutorialState.Timestamp == null ||
                (loadedTimestamp != null && TutorialState.Timestamp != null && DateTime.Parse(loadedTimestamp) > DateTime.Parse(TutorialState.Timestamp)))
            {
                TutorialState.LoadFromJSON(SaveHelper.LoadData(TUTORIAL_STATE_SAVE_TAG));
                SaveTutorialStateData(null, saveIfNeeded);
            }
        }

        public void LoadClanGoalHistory(bool saveIfNeeded = true)
        {
            ClanGoalHistory = new ClanGoalHistory();
            // No timestamp check: clan goal history is always rebuilt from the profile copy.
            ClanGoalHistory.LoadFromJSON(GetPropertyAsString(CLAN_STATE_SAVE_TAG), null, false, saveIfNeeded);
        }

        /// <summary>
        /// Returns null both before the profile loads and for a missing key, so each typed getter
        /// falls back to its default in either case.
        /// </summary>
        public object GetProperty(string name)
        {
            object property = null;
            if (playerProfile != null)
            {
                if (playerProfile.Properties.ContainsKey(name))
                {
                    property = playerProfile.Properties[name];
                }
            }
            return property;
        }

        public int GetPropertyAsInt(string name, int defaultValue = 0)
        {
            object property = GetProperty(name);
            if (property != null)
            {
                // Convert.ToInt32 parses numeric strings, so "3" gives 3; a double rounds to the
                // nearest integer, and non-numeric text throws.
                return Convert.ToInt32(property);
            }
            return defaultValue;
        }

        //add method when needed, but be careful - it may be a string but filled with 0 and 1
        public bool GetPropertyAsBool(string name)
        {

            object property = GetProperty(name);
            if (property != null)
            {
                return Convert.ToBoolean(property);
            }
            return false;
        }

        public string GetPropertyAsString(string name)
        {
            object property = GetProperty(name);
            if (property != null)
            {
                // Non-string values are converted to text, so a stored 5 reads as "5".
                return Convert.ToString(property);
            }
            return null;
        }


        /// <summary>
        /// Only records the value and never sends. Both profile copies must be loaded, and the full
        /// copy is updated so getters see the new value at once.
        /// </summary>
        public void SetProperty(string name, object value)
        {
            if (playerProfile.Properties.ContainsKey(name))
                playerProfile.Properties[name] = value;
            else
                playerProfile.Properties.Add(name, value);

            if (playerProfileForUpdate.Properties.ContainsKey(name))
                playerProfileForUpdate.Properties[name] = value;
            else
                playerProfileForUpdate.Properties.Add(name, value);
        }

    }
}
