/*
 * Holds a clan member's bike-part donations and converts them to and from JSON, saving in pages of
 * forty flat keyed entries and also accepting an array-based format on load. Exact duplicates are
 * collapsed before saving and after loading, and saving writes the deduplicated list back to the
 * field.
 */
using System.Collections;
using System.Collections.Generic;

namespace Selrolor.FenvaLin
{
  public class ClanMembersBikePartDonations
  {
    public List<BikePartDonation> donations;

    /// <summary>
    /// count is a 1-based page number: page 1 writes entries 0 to 39, page 2 entries 40 to 79. Keys
    /// use the entry's overall index, so page 2 starts at t40, r40, l40. Returns null when no entry
    /// falls in the page or the list is null.
    /// </summary>
    public string SaveToJSON(int count)
    {
      Hashtable jsonObject = new Hashtable();
      this.donations = this.RemoveDuplicates(this.donations);
      if (this.donations != null)
      {
        int donationsPerSave = 40;
        for (int index = (count - 1) * donationsPerSave; index < this.donations.Count && index < count * donationsPerSave; ++index)
        {
          jsonObject["t" + index.ToString()] = this.donations[index].timeDonated_ticks.ToString();
          jsonObject["r" + index.ToString()] = this.donations[index].receiverID.ToString();
          jsonObject["l" + index.ToString()] = this.donations[index].bikePart_belviniaLabel.ToString();
        }
      }
      return jsonObject.Count > 0 ? MiniJSON.JsonEncode(jsonObject) : null;
    }

    public void LoadFromJSON(string json, bool append = false)
    {
      // With append, earlier entries such as previous pages are kept; otherwise the list starts
      // empty.
      if (append)
      {
        if (this.donations == null)
          this.donations = new List<BikePartDonation>();
      }
      else
        this.donations = new List<BikePartDonation>();
      if (json != null)
      {
        Hashtable hashtable = (Hashtable) MiniJSON.JsonDecode(json);
        if (hashtable != null)
        {
          // Array format: each element needs all three named fields; ticks are parsed as a double,
          // left at 0 if parsing fails, and truncated to long.
          if (hashtable.ContainsKey("donations"))
          {
            if (hashtable["donations"] != null)
            {
              ArrayList arrayList = hashtable["donations"] as ArrayList;
              if (arrayList != null)
              {
                foreach (object obj in arrayList)
                {
                  if (obj != null && obj is Hashtable)
                  {
                    Hashtable donationTable = obj as Hashtable;
                    if (donationTable.ContainsKey("timeDonated_ticks") && donationTable.ContainsKey("receiverID") && donationTable.ContainsKey("bikePart_belviniaLabel"))
                    {
                      double ticks = 0.0;
                      double.TryParse(donationTable["timeDonated_ticks"].ToString(), out ticks);
                      this.donations.Add(new BikePartDonation(donationTable["receiverID"].ToString(), donationTable["bikePart_belviniaLabel"].ToString(), (long) ticks));
                    }
                  }
                }
              }
            }
          }
          else
          {
            // Flat format written by SaveToJSON: indices 0 through 349 are read, and an index
            // lacking any of its three keys is skipped.
            for (int index = 0; index < 350; ++index)
            {
              if (hashtable.ContainsKey("t" + index.ToString()) && hashtable.ContainsKey("r" + index.ToString()) && hashtable.ContainsKey("l" + index.ToString()))
              {
                BikePartDonation bikePartDonation = new BikePartDonation(hashtable["r" + index.ToString()].ToString(), hashtable["l" + index.ToString()].ToString(), long.Parse(hashtable["t" + index.ToString()].ToString()));
                this.donations.Add(bikePartDonation);
              }
            }
          }
        }
      }
      // Collapses repeats across appended pages.
      this.donations = this.RemoveDuplicates(this.donations);
    }

    /// <summary>
    /// Keeps the first occurrence of each label, receiver and tick triple, preserving order, in
    /// quadratic time; null returns null.
    /// </summary>
    private List<BikePartDonation> RemoveDuplicates(List<BikePartDonation> donationsList)
    {
      if (donationsList == null)
        return null;
      List<BikePartDonation> bikePartDonationList = new List<BikePartDonation>();
      for (int index = 0; index < donationsList.Count; ++index)
      {
        bool isDuplicate = false;
        for (int i = 0; i < bikePartDonationList.Count; ++i)
        {
          if (donationsList[index].bikePart_belviniaLabel.Equals(bikePartDonationList[i].bikePart_belviniaLabel) && donationsList[index].receiverID.Equals(bikePartDonationList[i].receiverID) && donationsList[index].timeDonated_ticks.Equals(bikePartDonationList[i].timeDonated_ticks))
          {
            isDuplicate = true;
            break;
          }
        }
        if (!isDuplicate)
          bikePartDonationList.Add(donationsList[index]);
      }
      return bikePartDonationList;
    }
  }
}
