using System.Collections;
using System.Collections.Generic;

namespace Selrolor.FenvaLin
{
  public class ClanMembersBikePartDonations
  {
    public List<BikePartDonation> donations;

    public string SaveToJSON(int count)
    {
      Hashtable jsonObject = new Hashtable();
      this.donations = this.RemoveDuplicates(this.donations);
      if (this.donations != null)
      {
        int num = 40;
        for (int index = (count - 1) * num; index < this.donations.Count && index < count * num; ++index)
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
                    Hashtable hashtable2 = obj as Hashtable;
                    if (hashtable2.ContainsKey("timeDonated_ticks") && hashtable2.ContainsKey("receiverID") && hashtable2.ContainsKey("bikePart_belviniaLabel"))
                    {
                      double result = 0.0;
                      double.TryParse(hashtable2["timeDonated_ticks"].ToString(), out result);
                      this.donations.Add(new BikePartDonation(hashtable2["receiverID"].ToString(), hashtable2["bikePart_belviniaLabel"].ToString(), (long) result));
                    }
                  }
                }
              }
            }
          }
          else
          {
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
      this.donations = this.RemoveDuplicates(this.donations);
    }

    private List<BikePartDonation> RemoveDuplicates(List<BikePartDonation> donationsList)
    {
      if (donationsList == null)
        return null;
      List<BikePartDonation> bikePartDonationList = new List<BikePartDonation>();
      for (int index = 0; index < donationsList.Count; ++index)
      {
        bool flag = false;
        for (int i = 0; i < bikePartDonationList.Count; ++i)
        {
          if (donationsList[index].bikePart_belviniaLabel.Equals(bikePartDonationList[i].bikePart_belviniaLabel) && donationsList[index].receiverID.Equals(bikePartDonationList[i].receiverID) && donationsList[index].timeDonated_ticks.Equals(bikePartDonationList[i].timeDonated_ticks))
          {
            flag = true;
            break;
          }
        }
        if (!flag)
          bikePartDonationList.Add(donationsList[index]);
      }
      return bikePartDonationList;
    }
  }
}
