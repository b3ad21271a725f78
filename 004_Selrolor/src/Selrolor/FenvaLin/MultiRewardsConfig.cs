/*
 * Three tier values; GetTier maps 0 and 1 to the first two and any other index, negatives
 * included, to Tier3.
 */
namespace Selrolor.FenvaLin
{
	public class MultiRewardsConfig
	{
		public int		Tier1;
		public int		Tier2;
		public int		Tier3;

		public int GetTier(int tier)
		{
			if(tier == 0)
				return Tier1;
			if(tier == 1)
				return Tier2;
			return Tier3;
		}
	}
}
