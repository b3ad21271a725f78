/*
 * Fills one objective row of the UI with a localized description, an icon, a progress counter and
 * a completion check. drawObjective reads these from a competition objective's type and its
 * current and target values. drawStageObjective derives the same values from a stage's static
 * settings and its live data. Both pick the icon folder from the competition type and then lay out
 * the counter the same way: a short "current / target" text goes on one line, and a longer one is
 * split between currentValue and nextValue.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class SingleObjectiveController : MonoBehaviour 
{
    /// <summary>
    /// Shows the whole counter when it fits on one line; otherwise shows only the current value.
    /// </summary>
    public TextMeshProUGUI currentValue;
    /// <summary>
    /// Holds "/ target" when the counter is split, and is emptied otherwise.
    /// </summary>
    public TextMeshProUGUI nextValue;
	public TextMeshProUGUI currentSpecialValue;
	public TextMeshProUGUI nextSpecialValue;

	/// <summary>
	/// Turned on by drawObjective once the current value reaches the target; drawStageObjective
	/// always hides it.
	/// </summary>
	public GameObject check;

	public TextMeshProUGUI description;
	public Image ObjectiveImage;

	internal void drawObjective( CompetitionObjectivesSingleData competitionObjectivesSingleData, CompetitionType competitionType )
	{
		string objectiveDescription = string.Empty;
		// Maps the objective type to a localization key. Only the three BE_TOP_X stage, sprint and
		// mountain ranking keys get their {1} replaced with TargetValueSpecial. Any type not
		// listed leaves the description empty.
		switch (competitionObjectivesSingleData.Type) 
		{
			case CareerObjectiveType.BE_TOP_1_STAGE_RANKING:
				objectiveDescription = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("OBJECTIVE_WIN_STAGE_X_TIMES");
			break;
			case CareerObjectiveType.BE_TOP_X_STAGE_RANKING:
				objectiveDescription = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("OBJECTIVE_BE_TOP_X_PARTICULAR_AMOUNT_OF_TIMES").Replace("{1}",competitionObjectivesSingleData.TargetValueSpecial.ToString());
			break;
			case CareerObjectiveType.SPRINT_POINTS:
				objectiveDescription = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("OBJECTIVE_GATHER_X_SPRINT_POINTS");
			break;
			case CareerObjectiveType.MOUNTAIN_POINTS:
				objectiveDescription = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("OBJECTIVE_GATHER_X_MOUNTAIN_POINTS");
			break;
			case CareerObjectiveType.BE_TOP_X_TIME_RANKING:
				objectiveDescription = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("OBJECTIVE_BE_TOP_X_FINAL_TIME_RANKING");
			break;
			case CareerObjectiveType.DEFEND_TIME_RANKING_JERSEY:
				objectiveDescription = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("OBJECTIVE_DEFEND_TIME_RANKING_JERSEY_X_TIMES");
			break;
			case CareerObjectiveType.BE_TOP_X_SPRINT_RANKING:
				objectiveDescription = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("OBJECTIVE_BE_TOP_X_FINAL_SPRINT_RANKING").Replace("{1}",competitionObjectivesSingleData.TargetValueSpecial.ToString());
			break;
			case CareerObjectiveType.DEFEND_SPRINT_RANKING_JERSEY:
				objectiveDescription = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("OBJECTIVE_DEFEND_SPRINT_RANKING_JERSEY_X_TIMES");
			break;
			case CareerObjectiveType.BE_TOP_X_MOUNTAIN_RANKING:
				objectiveDescription = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("OBJECTIVE_BE_TOP_X_FINAL_MOUNTAIN_RANKING").Replace("{1}",competitionObjectivesSingleData.TargetValueSpecial.ToString());
			break;
			case CareerObjectiveType.DEFEND_MOUNTAIN_RANKING_JERSEY:
				objectiveDescription = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("OBJECTIVE_DEFEND_MOUNTAIN_RANKING_JERSEY_X_TIMES");
			break;
			case CareerObjectiveType.OBJECTIVE_TUTORIAL_1:
				objectiveDescription = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("OBJECTIVE_TUTORIAL_1");
			break;
			case CareerObjectiveType.OBJECTIVE_TUTORIAL_2:
				objectiveDescription = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("OBJECTIVE_TUTORIAL_2");
			break;
			case CareerObjectiveType.OBJECTIVE_TUTORIAL_3:
				objectiveDescription = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("OBJECTIVE_TUTORIAL_3");
			break;
			default:
			break;
		}
		// The Vuelta rules competition takes its icons from a separate sprite folder; every other
		// competition type shares the other folder.
		string spriteFolder = (competitionType == CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION)? "objectives-icons-lv" : "objectives-icons-fenvalin";
		FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(ObjectiveImage, spriteFolder, competitionObjectivesSingleData.ImageName, false, false);

		// A target of 0 or 1 marks a one-step objective, which on the single-line path shows "1"
		// whatever CurrentValue is.
		bool isFirstCompetition = competitionObjectivesSingleData.TargetValue < 2;
		string currentPlusNextValue = competitionObjectivesSingleData.CurrentValue.ToString() + " / " + competitionObjectivesSingleData.TargetValue.ToString();

		// For example, current 3 and target 10 give "3 / 10", 6 characters, which fits on one
		// line. Current 120 and target 1000 give "120 / 1000", 10 characters, which is split.
		bool fitInSingleLine = currentPlusNextValue.Length < 8;

		if (fitInSingleLine) 
		{
			// A bottom anchor of 0 lets the label reach down to the bottom of its parent.
			currentValue.rectTransform.anchorMin = new Vector2(currentValue.rectTransform.anchorMin.x, 0f);

			currentValue.text = ( isFirstCompetition ) ? "1" : currentPlusNextValue;
			nextValue.text = string.Empty;
		}
		else
		{
			// Raising the bottom anchor to the middle frees the lower space for nextValue.
			currentValue.rectTransform.anchorMin = new Vector2(currentValue.rectTransform.anchorMin.x, 0.5f);

			currentValue.text = competitionObjectivesSingleData.CurrentValue.ToString();
			nextValue.text = "/ " + competitionObjectivesSingleData.TargetValue.ToString();
		}


		description.text = objectiveDescription;

		// Uses >=, so overshooting still counts as done, and a target of 0 always shows the check.
		if(competitionObjectivesSingleData.CurrentValue >= competitionObjectivesSingleData.TargetValue)
		{
			check.gameObject.SetActive(true);
		}
		else
		{
			check.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Tests BeTopX first, then sprint points, then mountain points, and the first positive setting
	/// wins. If none is positive, the description and image name stay empty and the counter is 0
	/// against a target of 0.
	/// </summary>
	internal void drawStageObjective( EtapeObjectivesStaticData staticData, EtapeObjectivesData data, CompetitionType competitionType, bool isPassed)
	{
		string objectiveDescription = string.Empty;
		string objectiveImageName = string.Empty;
		int targetValue = 0;
		int currentValueTemp = 0;


		if (staticData.BeTopX > 0)
		{
			objectiveDescription = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("OBJECTIVE_BE_TOP_X_PARTICULAR_AMOUNT_OF_TIMES").Replace("{1}",staticData.BeTopX.ToString());
			objectiveImageName = "2";
			targetValue = 1;
			// A top-X objective is all-or-nothing: it counts 1 of 1 only when the stage is passed
			// and the data reports it achieved.
			currentValueTemp = ( isPassed && data.IsAchieved() )? 1 : 0;

		}
		else if (staticData.SprintPointsToGather > 0)
		{
			objectiveDescription = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("OBJECTIVE_GATHER_X_SPRINT_POINTS");
			objectiveImageName = "4";
			targetValue = staticData.SprintPointsToGather;
			currentValueTemp =  data.SprintPointsGathered;
		}
		else if (staticData.MountainPointsToGather > 0)
		{
			objectiveDescription = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("OBJECTIVE_GATHER_X_MOUNTAIN_POINTS");
			objectiveImageName = "5";
			targetValue = staticData.MountainPointsToGather;
			currentValueTemp = data.MountainPointsGathered;
		}

		// if we are in the tutorial, show always 100% 
		if( TutorialController.OUTGAME_TUTORIAL_V && isPassed && currentValueTemp < targetValue )
			currentValueTemp = targetValue;
		
		string spriteFolder = (competitionType == CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION)? "objectives-icons-lv" : "objectives-icons-fenvalin";
		FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(ObjectiveImage, spriteFolder, objectiveImageName, false, false);

		// A top-X objective always has target 1, so on the single-line path its counter reads "1"
		// even when not achieved.
		bool isFirstCompetition = targetValue < 2;
		string currentPlusNextValue = currentValueTemp.ToString() + " / " + targetValue.ToString();
		
		bool fitInSingleLine = currentPlusNextValue.Length < 8;
		
		if (fitInSingleLine) 
		{
			currentValue.rectTransform.anchorMin = new Vector2(currentValue.rectTransform.anchorMin.x, 0f);
			
			currentValue.text = ( isFirstCompetition ) ? "1" : currentPlusNextValue;
			nextValue.text = string.Empty;
		}
		else
		{
			currentValue.rectTransform.anchorMin = new Vector2(currentValue.rectTransform.anchorMin.x, 0.5f);
			
			currentValue.text = currentValueTemp.ToString();
			nextValue.text = "/ " + targetValue.ToString();
		}
		
		
		description.text = objectiveDescription;

		// Unlike drawObjective, this method tests check for null before hiding it, so a row
		// without a check object still works here.
		if(check != null) check.gameObject.SetActive(false);
	}

}
