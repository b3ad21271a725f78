/*
 * Runs the clan bike-part market: each member's profile stores a JSON "BikePartRequest" list and
 * up to six donation slots, and this controller loads them, hides expired entries, hands the
 * result to the list and request views, and pays the local player for their own requests whose
 * donation window has closed. On enable, and again every secondsToWaitToRefresh seconds through
 * RefreshingCoroutine, it prunes the player's old donations, fetches all members' profiles with
 * those properties, and on success builds requests and donations for everyone. Other members' data
 * come from the fetched profiles, while the player's own come from the local profile. Ended,
 * uncollected requests grant the donated items and refund the coins for units not donated. Each
 * collected request is marked and saved, and once all are done the request list is filtered and
 * saved again. Times are compared in ticks, with each minute of MarketTimeLimitations being
 * 600,000,000 ticks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

using Selrolor.Social.Clans;
using Selrolor.Belvinia;
using Selrolor.Belvinia.Entities;
using Selrolor.UI;
using Selrolor.Resources;
using Zenject;
using FenvaLin.Player;
using FenvaLin.Localization;


namespace Selrolor.FenvaLin
{
    public class ClanMarketController : MonoBehaviour
    {



        #region INJECTED ENTITIES
        /// <summary>
        /// Zenject fills these injected members; ClanInfoGetter and ErrorPopup are used below, so
        /// they must be bound before OnEnable runs.
        /// </summary>
        [Inject]
        private ICurrentPlayerInfoGetter PlayerInfoGetter { get; set; }

        [Inject]
        private IClanInfoGetter ClanInfoGetter { get; set; }

        [Inject]
        public IPopup ErrorPopup { get; private set; }
        #endregion


        /// <summary>
        /// Set by CollectDonationsFromFinishedRequests and called by CollectionsCounter once
        /// requestsToCollect drops to zero.
        /// </summary>
        private System.Action OnAllRequestsCollectedAction;
        private int requestsToCollect;


        public MarketTimeLimitations TimeLimitations
        {
            get
            {
                return Singleton<GameDataManager>.Instance.ClanMarketTimeLimitations;
             }
        }

        /// <summary>
        /// True when there is no current request, or when the current one plus
        /// minutesAfterNextRequestCanBeMadeAfterPrev minutes is already in the past; with 2880 that
        /// is 48 hours, or 1,728,000,000,000 ticks, after the request.
        /// </summary>
        public bool CanMakeNewRequest
        {
            get
            {
                if (playersCurrentRequest != null)
                {
                    if (playersCurrentRequest.timeRequested_ticks + TimeLimitations.minutesAfterNextRequestCanBeMadeAfterPrev * 600000000L < ServerTime.Now.Ticks)
                        return true;
                    else
                        return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// The player's own requests as loaded from the local profile; collection marks entries
        /// here and they are saved back to the server.
        /// </summary>
        private ClanMembersBikePartRequests listOfPlayersBikeRequests;

        void OnEnable()
        {
            ClearPlayersOldDonations();
            GetPlayerNameAndID();
            GetClansInformationsAndSetupRequestDonationsData();

            // The refresh coroutine calls OnEnable itself, and this flag keeps those calls from
            // starting another loop.
            if (!startedRefreshingCoroutine)
            {
                refreshingCoroutine = StartCoroutine(RefreshingCoroutine());
            }
        }

        void OnDisable()
        {
            // Resetting the flag lets the next OnEnable start a fresh refresh loop.
            StopCoroutine(refreshingCoroutine);
            startedRefreshingCoroutine = false;
        }


        [SerializeField]
        ClanMarketListController listController;
        [SerializeField]
        ClanMarketMakingRequestsController requestController;

        /// <summary>
        /// Entry 0 of the player's stored requests, the newest, since new requests are inserted at
        /// the front.
        /// </summary>
        BikePartRequest playersCurrentRequest;

        List<ClanMembersBikePartDonations> listOfAllMembersDonations;
        List<ClanMembersBikePartRequests> listOfAllMembersRequests;


        string clanID = string.Empty;
        string playerID = string.Empty;
        string playerName = string.Empty;

        List<Profile> clanMembersProfiles = new List<Profile>();

        Coroutine refreshingCoroutine;
        [SerializeField]
        int secondsToWaitToRefresh = 15;
        bool startedRefreshingCoroutine = false;

        /// <summary>
        /// Repeats the whole load that OnEnable performs every secondsToWaitToRefresh seconds, 15
        /// by default, until the coroutine is stopped in OnDisable.
        /// </summary>
        IEnumerator RefreshingCoroutine()
        {
            startedRefreshingCoroutine = true;
            while (true)
            {
                yield return new WaitForSeconds(secondsToWaitToRefresh);
                OnEnable();
            }
        }

        private void GetPlayerNameAndID()
        {
            playerName = PlayerProfile.Instance.GetProfile().Name;
            playerID = PlayerProfile.Instance.GetProfile().Id;
        }


        private void GetClansInformationsAndSetupRequestDonationsData()
        {
            clanID = ClanSystem.myClansID; 

            // OnClanMembersReceived does nothing, so the market is built only from the profile
            // fetch below.
            ClanInfoGetter.GetClanMembers(clanID, OnClanMembersReceived);
 
            // Cleared before the coroutine refills it with each member's profile and the seven
            // listed market properties.
            clanMembersProfiles.Clear();

            Coroutiner.StartCoroutine(MonobehaviourSingleton<BelviniaCoroutineHandler>.Instance.GetClanInfo(clanID, OnGetClanInfo, clanMembersProfiles, new List<string>() { "BikePartRequest", "BikePartDonation", "BikePartDonation1", "BikePartDonation2", "BikePartDonation3", "BikePartDonation4", "BikePartDonation5" }, BelviniaManager.ResourcesInitializer));  
        }

        private void OnGetClanInfo(ClanInfo clanInfo, bool successful)
        {
            // Nothing is rebuilt on a failed fetch or an empty member list, so the views keep
            // their previous data.
            if (!successful || clanMembersProfiles == null || clanMembersProfiles.Count == 0)
                return;

            GetListOfAllDonationsAndRequestsToShow();
            SetupMakingRequestsAndDonations();
        }

        private void GetListOfAllDonationsAndRequestsToShow()
        {
            listOfAllMembersRequests = new List<ClanMembersBikePartRequests>();
            listOfAllMembersDonations = new List<ClanMembersBikePartDonations>();



            if (clanMembersProfiles != null && clanMembersProfiles.Count > 0)
            {
                for (int i = 0; i < clanMembersProfiles.Count; i++)
                {
                    // The local player is matched by name, not ID, and their data are taken from
                    // the local profile, not from the fetched copy.
                    if (!clanMembersProfiles[i].Name.Equals(PlayerProfile.Instance.GetProfile().Name))
                    {
                        ClanMembersBikePartRequests requests = GetListOfBikeRequestsFromProfile(clanMembersProfiles[i]);
                        if (requests != null)
                        {
                            listOfAllMembersRequests.Add(requests);
                        }
                        ClanMembersBikePartDonations donations = GetListOfBikeDonationsFromProfile(clanMembersProfiles[i]);
                        if (donations != null)
                        {
                            listOfAllMembersDonations.Add(donations);
                        }

                    }
                    else
                    {
                        ClanMembersBikePartRequests requests = GetPlayersExistingRequests();

                        if (requests != null)
                        {
                            listOfAllMembersRequests.Add(requests);
                        }

                        ClanMembersBikePartDonations donations = GetPlayersExistingDonations();
                        if (donations != null)
                        {
                            listOfAllMembersDonations.Add(donations);
                        }
                    }
                }
            }

            // The player's own requests must be loaded into listOfPlayersBikeRequests before
            // collection, which iterates and marks them.
            GetPlayersCRequestsAndSetLatestRequest();
            CollectDonationsFromFinishedRequests(listOfPlayersBikeRequests.requests, OnDonationsCollected);

            for (int i = 0; i < listOfAllMembersRequests.Count; i++)
            {
                FilterOutOldRequests(listOfAllMembersRequests[i].requests);
            }

            for (int i = 0; i < listOfAllMembersDonations.Count; i++)
            {
                FilterOutOldDonations(listOfAllMembersDonations[i].donations);
            }
        }

        /// <summary>
        /// The base "BikePartDonation" key is loaded with false and the numbered keys 1 to 5 with
        /// true, all merged into one object, which is then pruned of expired donations.
        /// </summary>
        private ClanMembersBikePartDonations GetListOfBikeDonationsFromProfile(Profile profile)
        {
            ClanMembersBikePartDonations requests = new ClanMembersBikePartDonations();
            if (profile.Properties != null)
            {
                if (profile.Properties.ContainsKey("BikePartDonation"))
                {
                    requests.LoadFromJSON(profile.Properties["BikePartDonation"].ToString(), false);
                }
                if (profile.Properties.ContainsKey("BikePartDonation1"))
                {
                    requests.LoadFromJSON(profile.Properties["BikePartDonation1"].ToString(), true);
                }
                if (profile.Properties.ContainsKey("BikePartDonation2"))
                {
                    requests.LoadFromJSON(profile.Properties["BikePartDonation2"].ToString(), true);
                }
                if (profile.Properties.ContainsKey("BikePartDonation3"))
                {
                    requests.LoadFromJSON(profile.Properties["BikePartDonation3"].ToString(), true);
                }
                if (profile.Properties.ContainsKey("BikePartDonation4"))
                {
                    requests.LoadFromJSON(profile.Properties["BikePartDonation4"].ToString(), true);
                }
                if (profile.Properties.ContainsKey("BikePartDonation5"))
                {
                    requests.LoadFromJSON(profile.Properties["BikePartDonation5"].ToString(), true);
                }
            }

            if (requests != null)
                FilterOutOldDonations(requests.donations);
 
            return requests;
            
        }



        /// <summary>
        /// Returns null when the profile has no request property, and the caller then leaves that
        /// member out of the request list.
        /// </summary>
        private ClanMembersBikePartRequests GetListOfBikeRequestsFromProfile(Profile profile)
        {
            ClanMembersBikePartRequests requests = null;
            if (profile.Properties != null)
            {
                if (profile.Properties.ContainsKey("BikePartRequest"))
                {
                    string JSONstring = profile.Properties["BikePartRequest"].ToString();
                    requests = JsonUtility.FromJson<ClanMembersBikePartRequests>(JSONstring);

                }
            }

            if (requests != null)
                FilterOutOldRequests(requests.requests);

            return requests;
        }


        private void SetupMakingRequestsAndDonations()
        {
            listController.SetData(listOfAllMembersDonations, listOfAllMembersRequests);
            requestController.Setup(playerID, playerName);
        }

        /// <summary>
        /// Leaves playersCurrentRequest unchanged when the stored list is missing or empty.
        /// </summary>
        private void GetPlayersCRequestsAndSetLatestRequest()
        {
            listOfPlayersBikeRequests = GetPlayersExistingRequests();
            if (listOfPlayersBikeRequests != null)
                if (listOfPlayersBikeRequests.requests != null)
                    if (listOfPlayersBikeRequests.requests.Count > 0)
                        playersCurrentRequest = listOfPlayersBikeRequests.requests[0];
        }


        private void OnDonationsCollected()
        {
            FilterOutOldRequests(listOfPlayersBikeRequests.requests); 
            UpdateRequestsOnServer(listOfPlayersBikeRequests);
        }

        /// <summary>
        /// Donations from every member are pooled and each ended, uncollected request of the
        /// player's is paid from that pool. The counter is fully set before any payout starts, so a
        /// callback that runs at once cannot bring it to zero early. When no request needs
        /// collecting, continueCallback is not called.
        /// </summary>
        private void CollectDonationsFromFinishedRequests(List<BikePartRequest> listOfBikeRequests, System.Action continueCallback)
        {
            OnAllRequestsCollectedAction = continueCallback;
            requestsToCollect = 0;

            List<BikePartDonation> donations = new List<BikePartDonation>();
            if (listOfAllMembersDonations != null && listOfAllMembersDonations.Count > 0)
                for (int i = 0; i < listOfAllMembersDonations.Count; i++)
                {
                    if (listOfAllMembersDonations[i].donations != null)
                        donations.AddRange(listOfAllMembersDonations[i].donations);
                }

            if (listOfBikeRequests != null && listOfBikeRequests.Count > 0)
            {
                List<BikePartRequest> endedBikePartRequests = new List<BikePartRequest>();

                for (int i = 0; i < listOfBikeRequests.Count; i++)
                {
                    if (CheckIfBikePartRequestTimeEnded(listOfBikeRequests[i].timeRequested_ticks))
                    {
                        endedBikePartRequests.Add(listOfBikeRequests[i]);
                    }
                }
                
                for (int i = 0; i < endedBikePartRequests.Count; i++)
                {
                    if (!endedBikePartRequests[i].collected)
                    {
                        requestsToCollect++;
                    }
                }

                for (int i = 0; i < endedBikePartRequests.Count; i++)
                {
                    if (!endedBikePartRequests[i].collected)
                    {
                        int donationsForCollection = CountDonationsForBikePart(donations, endedBikePartRequests[i]);
                        AddItemsToPlayerInventoryAndGiveBackMoney(endedBikePartRequests[i], donationsForCollection, CollectionsCounter);
                    }
                }
            }
        }

        /// <summary>
        /// A donation counts only when its label matches the part, its receiver is the asker, and
        /// it falls strictly after the request and before the request becomes inactive; with 2880
        /// minutes that window is 48 hours.
        /// </summary>
        private int CountDonationsForBikePart(List<BikePartDonation> donations, BikePartRequest bikePartRequest)
        {
            int answer = 0;
            for (int i = 0; i < donations.Count; i++)
            {
                if (bikePartRequest.bikePartName.Equals(donations[i].bikePart_belviniaLabel) && bikePartRequest.askerID.Equals(donations[i].receiverID))
                {
                    if(donations[i].timeDonated_ticks > bikePartRequest.timeRequested_ticks && donations[i].timeDonated_ticks < bikePartRequest.timeRequested_ticks + TimeLimitations.minutesAfterRequestIsNotActive*600000000L) // minutesAfterRequestIsNotActive to ticks
                        answer++;
                }
            }

            return answer;
        }

        private void AddItemsToPlayerInventoryAndGiveBackMoney(BikePartRequest bikePartRequest, int amountOfDonations, System.Action<BikePartRequest> onSuccessCallback)
        {

            // Grants the smaller of units asked for and donations received; 5 asked and 3 donated
            // grants 3.
            var items = new ItemsCollection
            {
                    { bikePartRequest.bikePartName, (uint)Mathf.Min(bikePartRequest.ammountOfElementsRequested,amountOfDonations) }
            };

            // Refund is the undonated units times the per-unit price, found by integer division.
            // Example: 5 asked, 3 donated, cost 100 gives 2 × (100 / 5) = 40 coins; a cost of 7
            // gives 7 / 5 = 1 per unit, so 2 coins. The divisor is at least 1 when 0 units are
            // asked.
            int coinsToGiveBack = Mathf.Max(0, bikePartRequest.ammountOfElementsRequested-amountOfDonations)* (bikePartRequest.costInSoftCurrency/Mathf.Max(bikePartRequest.ammountOfElementsRequested,1));

            // The request is reported as collected only after the items, and any coins, are
            // granted; a failure shows an error and leaves it uncollected and the counter not
            // decremented.
            PlayerInventory.Instance.AddItems(items, delegate (bool success)
            {
                if (success)
                {
                    if (coinsToGiveBack > 0)
                    {
                        PlayerInventory.Instance.AddCurrencies(coinsToGiveBack, 0, delegate (bool finishedSuccesfully)
                        {
                            if (finishedSuccesfully)
                            {
                                (ScreenManager.Instance as FENVALINScreenManager).topUI.refresh();
                                onSuccessCallback(bikePartRequest);
                            }
                            else
                            {
                                ErrorPopup.Show(LocalizationManager.Instance.GetLocalizedString("ID_MARKET_SERVER_ERROR_ON_GETTING_DONATIONS"));
                            }

                        });
                    }
                    else
                    {
                        onSuccessCallback(bikePartRequest);
                    }
                }
                else
                {
                    ErrorPopup.Show(LocalizationManager.Instance.GetLocalizedString("ID_MARKET_SERVER_ERROR_ON_GETTING_DONATIONS"));
                }
            });
        }

        private void CollectionsCounter(BikePartRequest request)
        {
            request.MarkAsCollected();
            requestsToCollect--;

            if (listOfPlayersBikeRequests != null && listOfPlayersBikeRequests.requests != null)
            {
                for (int i = 0; i < listOfPlayersBikeRequests.requests.Count; i++)
                {
                    BikePartRequest stored = listOfPlayersBikeRequests.requests[i];
                    // Stored entries are found by request time, part name and asker, so the copy
                    // that gets saved is marked even if it is a different object.
                    if (stored.timeRequested_ticks == request.timeRequested_ticks && stored.bikePartName == request.bikePartName && stored.askerID == request.askerID)
                        stored.MarkAsCollected();
                }
                UpdateRequestsOnServer(listOfPlayersBikeRequests);
            }

            if (requestsToCollect <= 0)
            {
                OnAllRequestsCollectedAction();
            }
        }

        private bool CheckIfBikePartRequestTimeEnded(long timeRequested_ticks)
        {
            // A request has ended once minutesAfterRequestIsNotActive minutes have passed since it
            // was made; exactly at the boundary it counts as ended.
            if (timeRequested_ticks + TimeLimitations.minutesAfterRequestIsNotActive * 600000000L > ServerTime.Now.Ticks)
            {
                return false;
            }

            return true;
        }

        private void ClearPlayersOldDonations()
        {
            ClanMembersBikePartDonations donations = GetPlayersExistingDonations();
            // Expired donations are dropped from the local slots before the server copy is
            // rewritten.
            FilterOutOldDonations(donations.donations);
            UpdateDonationsOnServer(donations);
        }

        private void OnClanMembersReceived(List<ClanMemberInfo> _clanMembersInfo, bool success)
        {
        }


        public void OnBikepartRequestSuccesfull(BikePartRequest bikePartData)
        {
            (ScreenManager.Instance as FENVALINScreenManager).topUI.refresh();
            // Rebuilds the list from the local profile and prunes it before adding, so expired
            // requests are not saved back.
            ClanMembersBikePartRequests request = GetPlayersExistingRequests();

            if (request != null)
            {
                FilterOutOldRequests(request.requests);
            }
            if (request == null)
            {
                request = new ClanMembersBikePartRequests();
            }
            if (request.requests == null)
            {
                request.requests = new List<BikePartRequest>();
            }

            // Inserted at index 0 so the newest request is first, which the current-request lookup
            // and the back-to-front pruning rely on.
            request.requests.Insert(0,bikePartData);

            playersCurrentRequest = bikePartData;
            UpdateRequestsOnServer(request);

            listController.AddNewElement(bikePartData);

            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Club:MarketRequests:" + bikePartData.bikePartName.Replace("_", string.Empty), bikePartData.ammountOfElementsRequested);
        }
     
        private ClanMembersBikePartRequests GetPlayersExistingRequests()
        {
            // A missing string gives an empty request object, not null.
            string JSONstring = PlayerProfile.Instance.GetBikePartRequest();
            ClanMembersBikePartRequests reqs = new ClanMembersBikePartRequests();
            if (JSONstring != null)
            {
                reqs = JsonUtility.FromJson<ClanMembersBikePartRequests>(PlayerProfile.Instance.GetBikePartRequest());
            }
            return reqs;
        }

        private ClanMembersBikePartDonations GetPlayersExistingDonations()
        {
            // Reads six local donation slots, 0 to 5, and merges every non-null one into one list.
            string donationsOne = PlayerProfile.Instance.GetBikePartDonations(0);
            string donationsTwo = PlayerProfile.Instance.GetBikePartDonations(1);
            string donationsThree= PlayerProfile.Instance.GetBikePartDonations(2);
            string donationsFour= PlayerProfile.Instance.GetBikePartDonations(3);
            string donationsFive= PlayerProfile.Instance.GetBikePartDonations(4);
            string donationsSix = PlayerProfile.Instance.GetBikePartDonations(5);

            ClanMembersBikePartDonations answer = new ClanMembersBikePartDonations();
            answer.donations = new List<BikePartDonation>();

            if (donationsOne != null)
                answer.LoadFromJSON(donationsOne, true);

            if (donationsTwo != null)
                answer.LoadFromJSON(donationsTwo, true);

            if (donationsThree != null)
                answer.LoadFromJSON(donationsThree, true);

            if (donationsFour != null)
                answer.LoadFromJSON(donationsFour, true);

            if (donationsFive != null)
                answer.LoadFromJSON(donationsFive, true);

            if (donationsSix != null)
                answer.LoadFromJSON(donationsSix, true);

            return answer;
        }

        private void FilterOutOldRequests(List<BikePartRequest> reqests)
        {
            if (reqests == null || reqests.Count < 1)
                return;


            int ammount = reqests.Count;

            // Scans from the end, where the oldest requests sit, removing those older than
            // minutesAfterRequestsVanishes (72 hours at 4320) and marking as ended those older
            // than minutesAfterRequestIsNotActive; it stops at the first entry still active,
            // leaving newer ones untouched.
            for (int i = ammount - 1; i >= 0; i--)
            {
                long switchOffTime = reqests[i].timeRequested_ticks + TimeLimitations.minutesAfterRequestsVanishes * 600000000L; // minutes to ticks
                long notActiveTime = reqests[i].timeRequested_ticks + TimeLimitations.minutesAfterRequestIsNotActive * 600000000L; // minutes to ticks
                if (switchOffTime < ServerTime.Now.Ticks)
                {
                    reqests.RemoveAt(i);
                }
                else if(notActiveTime < ServerTime.Now.Ticks)
                {
                    reqests[i].ended = true;
                }
                else
                {
                    break;
                }
            }

        }

        private void FilterOutOldDonations(List<BikePartDonation> donations)
        {
            if (donations == null || donations.Count < 1)
                return;


            int ammount = donations.Count;

            // Also scans from the end and stops at the first donation still within
            // minutesAfterDonationsVanishes, so only a trailing run of expired entries is removed.
            for (int i = ammount - 1; i >= 0; i--)
            {
                long switchOffTime = donations[i].timeDonated_ticks + TimeLimitations.minutesAfterDonationsVanishes * 600000000L; // minutes to ticks
                if (switchOffTime < ServerTime.Now.Ticks)
                {
                    donations.RemoveAt(i);
                }
                else
                {
                    break;
                }
            }
        }

        private void UpdateDonationsOnServer(ClanMembersBikePartDonations playersDonations)
        {
            // Writes donation slots 1 to 5 from the merged list, each with false as the third
            // argument.
            PlayerProfile.Instance.SetBikePartDonations(playersDonations.SaveToJSON(1), 1, false);
            PlayerProfile.Instance.SetBikePartDonations(playersDonations.SaveToJSON(2), 2, false);
            PlayerProfile.Instance.SetBikePartDonations(playersDonations.SaveToJSON(3), 3, false);
            PlayerProfile.Instance.SetBikePartDonations(playersDonations.SaveToJSON(4), 4, false);
            PlayerProfile.Instance.SetBikePartDonations(playersDonations.SaveToJSON(5), 5, false);
        }

        private void UpdateRequestsOnServer(ClanMembersBikePartRequests playersRequests)
        {
            // Serialised with LitJson, while reading above uses Unity's JsonUtility on the same
            // string.
            PlayerProfile.Instance.SetBikePartRequest(LitJson.JsonMapper.ToJson(playersRequests));
        }
    }
}
