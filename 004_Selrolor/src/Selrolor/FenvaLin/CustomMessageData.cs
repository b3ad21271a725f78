/*
 * Holds one custom message's text keys, display limit, rewards and date window. bikePartConfig
 * searches the game data on every read for the config whose Id equals bikeConf.
 */
using System;

namespace Selrolor.FenvaLin
{
	public class CustomMessageData
	{
		public int ID;
		public string title;
		public string bodyText;
		public int countOfDisplays;
		public string packNameLockID;
		public int softCurrency;
		public int hardCurrency;
		public bool staminaRefill;
		public int bikeConf;
		public int bikeCount;
		public DateTime dateStart;
		public DateTime dateEnd;

		public BikeRewardsConfigsStaticData bikePartConfig
		{
			get
			{
				return Singleton<GameDataManager>.Instance.BikeRewardsConfigsStaticData.Find(config => config.Id == bikeConf);
			}
		}
	}
}
