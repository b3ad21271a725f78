/*
 * Holds head-to-head settings as plain public fields with no logic of its own.
 */
using UnityEngine;

public class HeadToHeadStaticData
{		
	public int GameplayPlaypassCost;
	public int RemachesCount;
	public int ExpirationTime;		
	public Selrolor.FenvaLin.BikeRewardsConfigsStaticData RewardBikeConf;
	public int RewardBikeCount;
}
