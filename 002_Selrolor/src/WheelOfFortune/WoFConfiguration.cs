using System.Collections.Generic;
using System.Linq;

namespace Selrolor.WheelOfFortune
{
    /// <summary>
    /// A wheel: its rewards in wheel order and the spin tokens one spin costs.
    /// </summary>
    public class WoFConfiguration
    {
        public int Id { get; private set; }
        public List<WoFReward> RewardsList { get; private set; }
        public int PriceInTokens { get; private set; }

        public WoFConfiguration(int id, List<WoFReward> rewards, int priceInTokens)
        {
            Id = id;
            RewardsList = rewards.OrderBy(r => r.Order).ToList();
            PriceInTokens = priceInTokens;
        }
    }
}
