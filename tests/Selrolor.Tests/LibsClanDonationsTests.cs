using System.Collections.Generic;
using System.Linq;
using Selrolor.FenvaLin;
using Xunit;

namespace Selrolor.Tests
{
    // The clan market keeps bike-part donations as JSON profile properties (pages of 40), written and read through MiniJSON.
    public class LibsClanDonationsTests
    {
        [Fact]
        public void DonationsSavedInPagesLoadBackAppendedWithoutDuplicates()
        {
            var saved = new ClanMembersBikePartDonations { donations = new List<BikePartDonation>() };
            for (int i = 0; i < 45; i++)
            {
                saved.donations.Add(new BikePartDonation("player" + i, "BP_" + i, 636500000000000001L + i));
            }
            saved.donations.Add(new BikePartDonation("player0", "BP_0", 636500000000000001L));

            var loaded = new ClanMembersBikePartDonations();
            loaded.LoadFromJSON(saved.SaveToJSON(1));
            loaded.LoadFromJSON(saved.SaveToJSON(2), true);
            loaded.LoadFromJSON(saved.SaveToJSON(1), true);

            Assert.Null(saved.SaveToJSON(3));
            Assert.Equal(saved.donations.Select(d => (d.receiverID, d.bikePart_belviniaLabel, d.timeDonated_ticks)),
                loaded.donations.Select(d => (d.receiverID, d.bikePart_belviniaLabel, d.timeDonated_ticks)));
        }

        [Fact]
        public void OlderDonationsArrayIsReadWithNumericTicks()
        {
            var loaded = new ClanMembersBikePartDonations();
            loaded.LoadFromJSON("{\"donations\":[{\"timeDonated_ticks\":636500000000000000,\"receiverID\":\"player7\",\"bikePart_belviniaLabel\":\"BP_7\"},{\"receiverID\":\"incomplete\"}]}");

            var donation = Assert.Single(loaded.donations);
            Assert.Equal(("player7", "BP_7", 636500000000000000L), (donation.receiverID, donation.bikePart_belviniaLabel, donation.timeDonated_ticks));
        }
    }
}
