using TMPro;
using UnityEngine;

// One day of the daily rewards: what it gives (for bike parts, the part type drawn for the day), claimed or today's
public class DailyRewardDayEntry : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI amountLabel;

	[SerializeField]
	private GameObject claimedMark;

	[SerializeField]
	private GameObject todayMark;

	public int currentBikePartType;

	public void Setup(DailyRewardData reward, bool claimed, bool today)
	{
		if (reward.isBikeParts)
		{
			currentBikePartType = Random.Range((int)BikePartType.FRAME, (int)BikePartType.WHEEL + 1);
		}
		amountLabel.text = reward.isCurrency ? Mathf.Max(reward.softCurrency, reward.hardCurrency).ToString()
			: reward.isBikeParts ? reward.bikePartsAmount.ToString() : string.Empty;
		claimedMark.SetActive(claimed);
		todayMark.SetActive(today);
	}
}
