/*
 * Shows one stage objective as an icon, a progress label and a green completion background. Build
 * stores the objective data and its static definition and must run first, because UpdateValues
 * reads both. UpdateValues then adds the live stage counts to the stored totals. Both methods
 * choose the objective in the same order: top-X finish, then sprint points, then mountain points,
 * using the first whose static value is positive.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using FenvaLin.ResourcesManagement.Loading;

public class InGameObjectives : MonoBehaviour
{
	public Image Icon;
	public TextMeshProUGUI CurrentValue;
	public TextMeshProUGUI TargetValue;

	public GameObject GreenBackground;

	private EtapeObjectivesData data;
	private EtapeObjectivesStaticData staticData;

	public void Build(EtapeObjectivesData _data, EtapeObjectivesStaticData _staticData, CompetitionType competitionType)
	{
		data = _data;
		staticData = _staticData;

		string iconName = String.Empty;
		int currentValue = 0;
		int targetValue = 0;

		// For a top-X objective the target is 1, and current is 1 when any player cyclist's
		// AssignedId is among the first BeTopX entries of the last gate's ranking; the loop also
		// stops at the end of a shorter ranking.
		if (staticData.BeTopX > 0)
		{
			iconName = "2";
			targetValue = 1;
			currentValue = GameplayController.Instance.PlayerCyclists.Find((c) => { var ranking = GameplayController.Instance.Map.LastGateData.Ranking; for (int i = 0; i < ranking.Count && i < staticData.BeTopX; i++) { if (c.AssignedId == ranking[i]) return true; } return false; }) != null ? 1 : 0;
		}
		else if (staticData.SprintPointsToGather > 0)
		{
			iconName = "4";
			targetValue = staticData.SprintPointsToGather;
			currentValue = data.SprintPointsGathered;
		}
		else if (staticData.MountainPointsToGather > 0)
		{
			iconName = "5";
			targetValue = staticData.MountainPointsToGather;
			currentValue = data.MountainPointsGathered;
		}

        // The sprite sheet depends on the competition rules. The icon name within it comes from
        // the branch above and stays empty when no objective kind is positive.
        string iconSource = competitionType == CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION ? "objectives-icons-lv" : "objectives-icons-fenvalin"; 
        SpriteLoader.LoadSprite(Icon, iconSource, iconName);

		bool containsSingleValue = targetValue < 2;
		string currentTargetValue = currentValue.ToString() + " / " + targetValue.ToString();

		// Example: "12 / 40" has 7 characters and fits in one label, while "120 / 400" has 9, so
		// current and target split into two labels and CurrentValue's lower anchor rises to
		// mid-height. With a target below 2 the single label shows "1" whatever the progress, and
		// only the green background shows completion.
		if (currentTargetValue.Length < 8)
		{
			CurrentValue.rectTransform.anchorMin = new Vector2(CurrentValue.rectTransform.anchorMin.x, 0f);
			CurrentValue.text = containsSingleValue ? "1" : currentTargetValue;
			TargetValue.text = string.Empty;
		}
		else
		{
			CurrentValue.rectTransform.anchorMin = new Vector2(CurrentValue.rectTransform.anchorMin.x, 0.5f);
			CurrentValue.text = currentValue.ToString();
			TargetValue.text = "/ " + targetValue.ToString();
		}
		
		GreenBackground.SetActive(currentValue >= targetValue);
	}

	public void UpdateValues ( int bestStageRanking, int sprintPointsGathered, int mountainPointsGathered, int currentBestOverallTimeRankingPosition, int currentBestOverallSprintRankingPosition, int currentBestOverallMountainRankingPosition )
	{
		int targetValue = 0;
		int currentValue = 0;

		if (staticData.BeTopX > 0)
		{
			targetValue = 1;
			// The stage's best ranking is compared directly: with BeTopX 3, a ranking of 3 counts
			// as done and 4 does not.
			currentValue = bestStageRanking <= staticData.BeTopX ? 1 : 0;
		}
		else if (staticData.SprintPointsToGather > 0)
		{
			targetValue = staticData.SprintPointsToGather;
			// Stored total plus this stage's points: with a target of 20, 15 stored and 6 new give
			// 21, so the background turns green.
			currentValue = data.SprintPointsGathered + sprintPointsGathered;
		}
		else if (staticData.MountainPointsToGather > 0)
		{
			targetValue = staticData.MountainPointsToGather;
			currentValue = data.MountainPointsGathered + mountainPointsGathered;
		}
		
		bool containsSingleValue = targetValue < 2;
		string currentTargetValue = currentValue.ToString() + " / " + targetValue.ToString();
		
		if (currentTargetValue.Length < 8)
		{
			CurrentValue.rectTransform.anchorMin = new Vector2(CurrentValue.rectTransform.anchorMin.x, 0f);
			CurrentValue.text = containsSingleValue ? "1" : currentTargetValue;
			TargetValue.text = string.Empty;
		}
		else
		{
			CurrentValue.rectTransform.anchorMin = new Vector2(CurrentValue.rectTransform.anchorMin.x, 0.5f);
			CurrentValue.text = currentValue.ToString();
			TargetValue.text = "/ " + targetValue.ToString();
		}
		
		GreenBackground.SetActive(currentValue >= targetValue);
	}
}
