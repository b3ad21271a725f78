/*
 * Configures a points-based pack event: four reward thresholds with pack names, two top-X rank
 * bonuses, and display names. Names beginning with ID_ are treated as localization keys, resolved
 * once and then cached. A score maps to a tier from 0 to 4 by comparing it against the thresholds
 * from highest to lowest.
 */
using System;

namespace Selrolor.FenvaLin
{
	public class PackRewardStaticData
	{
		public int 			PointsNeededToGetReward;
		public string		RewardPackName;
		public PackRewardStaticData(int points, string packName)
		{
			PointsNeededToGetReward = points;
			RewardPackName = packName;
		}
	}
	
	public class PackEventStaticData
	{
		public string					EventID;
		public DateTime 				StartTime;
		public DateTime 				EndTime;
		public CompetitionType 			Type;
		public string					EventName;
		private string					_eventNameLocalized;
		public string					EventNameShort;
		private string					_eventNameShortLocalized;
		public string					ThemeName;
		public string					BGBundleName;
		public string					BGImageName;
		public string					LogoName;
		public int						AmountOfComingSoonNotifications;
		public long						StageEtapeId;
		public PackRewardStaticData		RewardLevel1;
		public PackRewardStaticData		RewardLevel2;
		public PackRewardStaticData		RewardLevel3;
		public PackRewardStaticData		RewardLevel4;
		public int						TopXLevel1;
		public int						TopXLevel1Points;
		public int						TopXLevel2;
		public int						TopXLevel2Points;
		
		public int						SprintPointsModificator;
		
		public int						MountainPointsModificator;
		
		public string					EventNameLocalized
		{
			get
			{
				if(_eventNameLocalized != null)
					return _eventNameLocalized;
				// Only names prefixed with ID_ are localized; others are shown as they are. The
				// cache is never cleared, so later edits to EventName are not reflected.
				if(EventName.StartsWith("ID_"))
				{
					_eventNameLocalized = global::FenvaLin.Localization.LocalizationManager.Instance.GetLocalizedString(EventName);
				}
				else
				{
					_eventNameLocalized = EventName;
				}
				return _eventNameLocalized;
			}
		}
		
		public string					EventNameShortLocalized
		{
			get
			{
				if(_eventNameShortLocalized != null)
					return _eventNameShortLocalized;
				// Same ID_ rule and one-time caching as EventNameLocalized.
				if(EventNameShort.StartsWith("ID_"))
				{
					_eventNameShortLocalized = global::FenvaLin.Localization.LocalizationManager.Instance.GetLocalizedString(EventNameShort);
				}
				else
				{
					_eventNameShortLocalized = EventNameShort;
				}
				return _eventNameShortLocalized;
			}
		}
		
		public PackRewardStaticData GetPackReward(int index)
		{
			// The index is 0-based: 0 returns RewardLevel1 and 3 returns RewardLevel4; any other
			// value gives null.
			if(index == 3)
				return RewardLevel4;
			else if(index == 2)
				return RewardLevel3;
			else if(index == 1)
				return RewardLevel2;
			else if(index == 0)
				return RewardLevel1;

			return null;
		}

		public int	GetPointsForRank(int rank)
		{
			int points = 0;
			// The bonuses do not stack because the first band is checked first, and a band size of
			// 0 disables that band. Example: with TopXLevel1 3 and TopXLevel2 10, rank 2 gets the
			// first band's points, rank 7 gets the second's, and rank 11 gets 0.
			if(TopXLevel1 > 0 && rank <= TopXLevel1)
				points += TopXLevel1Points;
			else if(TopXLevel2 > 0 && rank <= TopXLevel2)
				points += TopXLevel2Points;

			return points;
		}
		
		public int GetScoreTierReachedFromScore(int score)
		{
			// Checking from the highest tier down makes the highest reached tier win. Example:
			// with thresholds 100, 250, 500 and 1000, a score of 600 returns 3 and a score of 50
			// returns 0. All four rewards must be set.
			if(RewardLevel4.PointsNeededToGetReward <= score)
				return 4;
			if(RewardLevel3.PointsNeededToGetReward <= score)
				return 3;
			if(RewardLevel2.PointsNeededToGetReward <= score)
				return 2;
			if(RewardLevel1.PointsNeededToGetReward <= score)
				return 1;
			return 0;
		}
		
	}
}
