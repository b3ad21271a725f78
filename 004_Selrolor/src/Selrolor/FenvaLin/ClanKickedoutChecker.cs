/*
 * Works out on enable whether the local player has been removed from their clan by another member
 * and, if so, leaves the clan, records that clan as one that banned the player and shows a modal.
 * Each member's profile can hold a "ClansKickedOutList" property, a comma-separated string of
 * profile IDs that member removed; the checker fetches every member's copy, joins them, and looks
 * for its own ID. The owner is exempt from the check. While enabled it also answers static events
 * from other clan views: it reads and extends the local kicked and banned lists and clears them or
 * the bike-part market data when ownership or membership ends. The two small classes below hold
 * market timing and request-cost settings.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Selrolor.Social.Clans;
using Selrolor.Belvinia;
using Selrolor.Belvinia.Entities;
using System.Linq;
using Selrolor.Resources;
using FenvaLin.Player;

namespace Selrolor.FenvaLin
{
	public class ClanKickedoutChecker : MonoBehaviour
	{
		/// <summary>
		/// Clan data cached from the last successful fetch; it is nulled after a kick is shown or
		/// the clan is left, so the next check fetches again.
		/// </summary>
		private ClanInfo _clanInfo;
		private string myProfileID;
		[SerializeField]
		private KickedOutOfClanModal kickedOutOfClanModal;
		/// <summary>
		/// Filled by the clan-info coroutine with each member's profile and the requested property;
		/// it is cleared before every fetch.
		/// </summary>
		private List<Profile> clanMembersProfiles = new List<Profile>();

		void OnEnable()
		{
			// The ID must be read before the check at the end of this method, which compares it
			// against the kicked lists.
			GetMyProfileID();

			// Every handler added here is removed in OnDisable, so no disabled instance stays
			// subscribed.
			ClanMemberListElementView.GetListOfKickedOut += GetListOfMembersThatPlayerKickedOut;
			ClanDetailController.AddPlayersIdToKickedList += AddIDToKickedOutList;
            ClanProgress.AddPlayersIdToKickedList += AddIDToKickedOutList;
            ClanSystem.OnLostClanOwnership += ClearListOfPlayersToKickOutOfClan;
			ClanSystem.OnClearMarketData += ClearMarketData;
			ClanDetailController.GetListOfBannedClansFromPlayerProfile += GetListOfClansThatBannedPlayer;

            CheckIfPlayerHasToBeKickedOut();
		}

		private void GetMyProfileID()
		{
			if (PlayerProfile.Instance != null)
				myProfileID = PlayerProfile.Instance.GetProfile().Id;
		}

        void OnDisable()
		{
			ClanMemberListElementView.GetListOfKickedOut -= GetListOfMembersThatPlayerKickedOut;
			ClanDetailController.AddPlayersIdToKickedList -= AddIDToKickedOutList;
            ClanProgress.AddPlayersIdToKickedList -= AddIDToKickedOutList;
            ClanSystem.OnLostClanOwnership -= ClearListOfPlayersToKickOutOfClan;
			ClanSystem.OnClearMarketData -= ClearMarketData;
			ClanDetailController.GetListOfBannedClansFromPlayerProfile -= GetListOfClansThatBannedPlayer;
		}

		private void ClearListOfPlayersToKickOutOfClan()
		{
			// Writing null empties the locally stored list of IDs this player kicked.
			PlayerProfile.Instance.SetClanKickedList(null);
		}


		public void CheckIfPlayerHasToBeKickedOut()
		{
			// The owner is never checked against kick lists, so nothing further runs for them.
			if (IsPlayerTheOwner())
				return;

			CheckIfClanInfoIsCached();

		}

		private bool IsPlayerTheOwner() 
		{
			// Refreshes ClanSystem.clanOwner before it is read on the next line.
			ClanSystem.ReadClubOwnershipStatus();
			if (ClanSystem.clanOwner)
				return true;

			return false;
		}
		/// <summary>
		/// Hands the callback null, not an empty list, when nothing is stored; "a,b" becomes
		/// ["a","b"]. The callback runs at once, before this method returns.
		/// </summary>
		public void GetListOfMembersThatPlayerKickedOut(System.Action<List<string>> callback)
		{

			List<string> kickedIds = null;

			string kickedOutListString = PlayerProfile.Instance.GetClanKickedList();

			if (kickedOutListString != null && kickedOutListString != string.Empty)
			{
				kickedIds = kickedOutListString.Split(',').ToList();
            }


			callback(kickedIds);
		}

        private void ClearListOfBanned()
        {
            PlayerProfile.Instance.SetListOfClansThatBannedPlayer(null);
        }
		/// <summary>
		/// Same shape as the kicked list: a null or empty string gives the callback null; otherwise
		/// the comma-separated clan IDs are split.
		/// </summary>
		public void GetListOfClansThatBannedPlayer(System.Action<List<string>> callback)
		{
			List<string> bannedClans = null;

			string bannedClansString = PlayerProfile.Instance.GetListOfClansThatBannedPlayer();

			if (bannedClansString != null && bannedClansString != string.Empty)
			{
                bannedClans = bannedClansString.Split(',').ToList();
			}


			callback(bannedClans);
		}

		/// <summary>
		/// Because the lookup calls back at once, the append and save finish before the analytics
		/// event. Duplicate IDs are not filtered out.
		/// </summary>
		private void AddIDToKickedOutList(string id)
		{
			GetListOfMembersThatPlayerKickedOut(delegate (List<string> list) {
				if (list == null)
				{
					list = new List<string>();
				}

				list.Add(id);

				PlayerProfile.Instance.SetClanKickedList(list);
			});
			GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Club:KickedSomeone");
		}

        
        /// <summary>
        /// Skips the network lookup of the clan ID when clan data is already cached.
        /// </summary>
        private void CheckIfClanInfoIsCached()
		{
			if (_clanInfo != null)
			{
				ClanIdFetched(_clanInfo.ClanID);
			}
			else
			{
				StartCoroutine(GetClanId(ClanIdFetched));
			}
		}

		/// <summary>
		/// Uses only the first clan in the result; a failed request, an empty list or a null first
		/// entry all lead to the callback receiving null.
		/// </summary>
		IEnumerator GetClanId(System.Action<string> callback)
		{


			IRequest<IList<Clan>> getClanID = Belvinia.Services.Registry.ClanRequestFactory.PrepareGetProfileClansRequest(PlayerProfile.Instance.GetProfile().Id);
			yield return getClanID.Send();

			bool found = false;

			if (getClanID.IsSuccessful)
			{
				if (getClanID.Result.Count > 0)
					if (getClanID.Result[0] != null)
					{
						found = true;
						callback(getClanID.Result[0].Id);
					}
			}


			if (!found)
			{
				callback(null);
			}

		}

		private void ClanIdFetched(string clanId)
		{
			clanMembersProfiles.Clear();
			// A null ID means the player has no clan, so nothing is checked.
			if (clanId != null)
			{

				// Asks only for the "ClansKickedOutList" property, which ClanInfoGetCallback then
				// reads from each profile.
				Coroutiner.StartCoroutine(MonobehaviourSingleton<BelviniaCoroutineHandler>.Instance.GetClanInfo(clanId, ClanInfoGetCallback, clanMembersProfiles, new List<string>() { "ClansKickedOutList" }, BelviniaManager.ResourcesInitializer));

			}
		}

		private void ClanInfoGetCallback(ClanInfo clanInfo, bool isSuccessful)
		{

			if (isSuccessful)
			{
				_clanInfo = clanInfo;

				List<string> listOfKicked = null;

				Helpers.AssertError(clanMembersProfiles != null && clanMembersProfiles.Count > 0, "ClansKickoutChecker::ClanInfoGetCallback - clanMembersProfiles is " + (clanMembersProfiles != null ? clanMembersProfiles.Count.ToString() : "NULL!"));
				if (clanMembersProfiles != null && clanMembersProfiles.Count > 0)
				{
					// Lists are joined with a comma after each one that is not from the last
					// member. Example: members A "x,y", B without the key, C "z" give "x,y,z",
					// which splits into three IDs.
					string bigListOfKicked = string.Empty;
					for (int i = 0; i < clanMembersProfiles.Count; i++)
					{
						Profile profile = clanMembersProfiles[i];

						if (profile.Properties != null)
						{
							if (profile.Properties.ContainsKey("ClansKickedOutList"))
							{
								string kickedOutPlayers = profile.Properties["ClansKickedOutList"].ToString();
								bigListOfKicked += kickedOutPlayers;
								if (i + 1 < clanMembersProfiles.Count)
								{
									bigListOfKicked += ",";
								}
							}
						}
					}

					listOfKicked = bigListOfKicked.Split(',').ToList();
				}

				if (listOfKicked != null && listOfKicked.Count > 0)
				{
					CheckIfListOfKickedOutPlayerContainsMeAndKickIfSo(listOfKicked);
				}
			}
		}


		private void CheckIfListOfKickedOutPlayerContainsMeAndKickIfSo(List<string> listOfKicked)
		{
			// Match is on the whole ID string; an empty element from the join never equals a real
			// ID.
			if (listOfKicked.Contains(myProfileID))
			{
				StartCoroutine(KickPlayerOutOfClanAndAddToBannedClansList());
			}
		}

        IEnumerator KickPlayerOutOfClanAndAddToBannedClansList()
		{
			IRequest<bool?> leaveRequest = null;
			try
			{
				leaveRequest = Belvinia.Services.Registry.ClanRequestFactory.PrepareLeaveClanRequest(_clanInfo.ClanID, myProfileID);

			}
			catch (System.Exception e)
			{
				// If the request cannot be prepared, the error is logged and passed on,
				// leaveRequest stays null, and the player stays in the clan with no popup.
				Debug.LogError("ClanKickeroutChecker::KickPlayerOutOfClanAndAddToBannedClansList - error: " + e.ToString());
                Singleton<BelviniaManager>.Instance.HandleErrors(e);
			}

			if (leaveRequest != null)
			{
				yield return leaveRequest.Send();

				if (leaveRequest.IsSuccessful)
				{

                    string listOfBannedClans = PlayerProfile.Instance.GetListOfClansThatBannedPlayer();

					// Appends this clan's ID comma-separated, the format
					// GetListOfClansThatBannedPlayer splits.
					listOfBannedClans = listOfBannedClans + "," + _clanInfo.ClanID;

					PlayerProfile.Instance.SetListOfClansThatBannedPlayer(listOfBannedClans);

					ShowKickedOutPopup();
                    
				}
			}


		}

		private void ShowKickedOutPopup()
		{
			int memberCountButDontThinkThisIsCorrect = 0;
			if (_clanInfo.Members != null)
			{
				memberCountButDontThinkThisIsCorrect = _clanInfo.Members.Count;
			}

			// Flags ClanSystem's cached clan data for refresh.
			ClanSystem.refreshClanCachedData = true;

			// The modal is set up from _clanInfo, so this must run before it is nulled below.
			kickedOutOfClanModal.Setup(_clanInfo.Info.ClanName, memberCountButDontThinkThisIsCorrect);
            ScreenManager.Instance.OpenInteractiveElement(kickedOutOfClanModal);

            PlayerProfile.Instance.SetStepDone("ClubKicked");
            _clanInfo = null;

        }


		private void ClearMarketData()
		{
			PlayerProfile.Instance.SetStepDone("ClubLeft");
			_clanInfo = null;

			// Clears the request and all six donation slots, 0 to 5, that ClanMarketController
			// reads.
			PlayerProfile.Instance.SetBikePartRequest(null);
			PlayerProfile.Instance.SetBikePartDonations(null, 0);
			PlayerProfile.Instance.SetBikePartDonations(null, 1);
			PlayerProfile.Instance.SetBikePartDonations(null, 2);
			PlayerProfile.Instance.SetBikePartDonations(null, 3);
			PlayerProfile.Instance.SetBikePartDonations(null, 4);
			PlayerProfile.Instance.SetBikePartDonations(null, 5);

			GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Club:Left");
		}

    }

    public class MarketTimeLimitations
    {
        /// <summary>
        /// Values are minutes; ClanMarketController turns them into ticks at 600,000,000 per
        /// minute, so 4320 is 72 hours and 2880 is 48 hours.
        /// </summary>
        public int minutesAfterRequestsVanishes = 4320;             // after X minutes from request, players will stop seeing it - 4320
        public int minutesAfterRequestIsNotActive = 2880;           //  after X minutes - donations can not be made - 2880
        public int minutesAfterNextRequestCanBeMadeAfterPrev = 2880;//  after X minutes - player can make another request - 2880
        public int minutesAfterDonationsVanishes = 60*60*24;       // after X minutes donations are deleted - 86400
    }

    /// <summary>
    /// Plain holder of a bike part's label, how many units one request asks for and what it costs.
    /// </summary>
    public class BikePartMarketData
    {
        public int ammountOfElementsInRequest;
        public int costOfRequest;
        public string bikePart_belviniaLabel;


        public BikePartMarketData(string _bikePart_belviniaLabel, int _ammountOfElementsInRequest, int _costOfRequest)
        {
            bikePart_belviniaLabel = _bikePart_belviniaLabel;
            ammountOfElementsInRequest = _ammountOfElementsInRequest;
            costOfRequest = _costOfRequest;
        }
    }
}
