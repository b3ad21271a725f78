/*
 * Fills a scroll view with one clan market row per bike-part request. SetData clears existing rows
 * and flattens the per-member request and donation lists. For each request it counts the donations
 * matching its part name and requester id that fall inside its active window, then instantiates a
 * row with that count. AddNewElement adds one request with zero donations at the top without
 * clearing.
 */
using System;
using System.Collections.Generic;
using FenvaLin.Player;
using FenvaLin.ResourcesManagement;
using UnityEngine;
using UnityEngine.UI;
using Selrolor.Belvinia;

namespace Selrolor.FenvaLin
{
  [RequireComponent(typeof(ScrollRect))]
  public class ClanMarketListController : MonoBehaviour
  {

    [SerializeField] ClanMarketController marketController;
    [SerializeField] ClanMarketElementView elementListPrefab;

    ScrollRect _scroll;
    /// <summary>
    /// Lazily cached ScrollRect; RequireComponent guarantees one is present on this object.
    /// </summary>
    ScrollRect Scroll
    {
      get
      {
        if (_scroll == null)
        {
          _scroll = GetComponent<ScrollRect>();
        }

        return _scroll;
      }
    }

    /// <summary>
    /// Destroys content children from last to first. Unity's Destroy is deferred to the end of the
    /// frame, so old rows still exist while SetData adds new ones.
    /// </summary>
    public void Clear()
    {
      int maxChildIndex = Scroll.content.transform.childCount - 1;
      for (int i = maxChildIndex; i >= 0; i--)
      {
        Destroy(Scroll.content.transform.GetChild(i).gameObject);
      }
    }

    public void SetData(List<ClanMembersBikePartDonations> listOfAllDonations, List<ClanMembersBikePartRequests> listOfAllRequests)
    {
      Clear();

      List<BikePartRequest> requests = CreateListOfRequests(listOfAllRequests);
      List<BikePartDonation> donations = CreateListOfDonations(listOfAllDonations);

      CreateViewElements(requests, donations);
    }

    List<BikePartRequest> CreateListOfRequests(List<ClanMembersBikePartRequests> listOfAllRequests)
    {
      List<BikePartRequest>listOfAllBikePartRequests = new List<BikePartRequest>();

      // Null or empty input yields an empty list, and members whose request list is null are
      // skipped.
      if (listOfAllRequests != null && listOfAllRequests.Count > 0)
      {
        for (int i = 0; i < listOfAllRequests.Count; i++)
        {
          if (listOfAllRequests[i].requests != null)
            listOfAllBikePartRequests.AddRange(listOfAllRequests[i].requests);
        }
      }

      return listOfAllBikePartRequests;
    }

    List<BikePartDonation> CreateListOfDonations(List<ClanMembersBikePartDonations> listOfAllDonations)
    {
      List<BikePartDonation> listOfAllBikePartDonations = new List<BikePartDonation>();

      if (listOfAllDonations != null && listOfAllDonations.Count > 0)
      {
        for (int i = 0; i < listOfAllDonations.Count; i++)
        {
          if (listOfAllDonations[i].donations != null)
            listOfAllBikePartDonations.AddRange(listOfAllDonations[i].donations);
        }
      }

      return listOfAllBikePartDonations;
    }

    void CreateViewElements(List<BikePartRequest> requests, List<BikePartDonation> donations)
    {
      if (requests != null && requests.Count > 0)
      {
        for (int i = 0; i < requests.Count; i++)
        {
          BikePartRequest bikePartRequest = requests[i];
          int ammountOfDonations = CountDonationsForBikePart(donations, bikePartRequest);
          ClanMarketElementData elementData = new ClanMarketElementData(bikePartRequest, ammountOfDonations);

          // Parenting with worldPositionStays false keeps the prefab's local layout values.
          ClanMarketElementView itemView = Instantiate(elementListPrefab);
          itemView.transform.SetParent(Scroll.content, false);
          itemView.SetData(elementData);
        }
      }
    }

    /// <summary>
    /// Both bounds are strict. With a 60-minute window and a request at tick T, donations from T+1
    /// through T+35,999,999,999 count, while one at exactly T or at T+36,000,000,000 doesn't.
    /// </summary>
    int CountDonationsForBikePart(List<BikePartDonation> donations, BikePartRequest bikePartRequest)
    {
      int ammount = 0;

      for (int i = 0; i < donations.Count; i++)
      {
        if (bikePartRequest.bikePartName.Equals(donations[i].bikePart_belviniaLabel) 
          && bikePartRequest.askerID.Equals(donations[i].receiverID)
          && DonationHappenedAfterRequestAndBeforeRequestEnds(donations[i], bikePartRequest))
        {
          ammount++;
        }
      }

      return ammount;
    }

    bool DonationHappenedAfterRequestAndBeforeRequestEnds(BikePartDonation donations, BikePartRequest bikePartRequest)
    {
      // The window here comes from marketController.TimeLimitations, while the row's Ended and
      // timer read GameDataManager's ClanMarketTimeLimitations.
      if (donations.timeDonated_ticks > bikePartRequest.timeRequested_ticks 
        && donations.timeDonated_ticks < bikePartRequest.timeRequested_ticks + marketController.TimeLimitations.minutesAfterRequestIsNotActive * 600000000L)
      {
        return true;
      }
      else
        return false;
    }

    public void AddNewElement(BikePartRequest request)
    {
      ClanMarketElementData elementData = new ClanMarketElementData(request, 0);
      ClanMarketElementView itemView = Instantiate(elementListPrefab);
      // Here SetData runs before the row is parented. SetSiblingIndex(0) then places the new row
      // first.
      itemView.SetData(elementData);

      itemView.transform.SetParent(Scroll.content, false);
      itemView.transform.SetSiblingIndex(0);
    }
  }
}
