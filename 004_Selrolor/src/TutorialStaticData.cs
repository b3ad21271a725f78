/*
 * Holds static tutorial definitions. A tutorial is an ordered list of steps, and its type comes
 * from the first step.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialStaticData
{
	public TutorialType TutorialType {
		get {
			// Gives NONE for a null or empty list. Only Steps[0] is read, and later steps' types
			// are not checked.
			return Steps != null && Steps.Count > 0 ? Steps[0].TutorialType : global::TutorialType.NONE;
		}
	}

	public List<TutorialStepStaticData> Steps = new List<TutorialStepStaticData>();
}

public class TutorialStepStaticData
{
	public TutorialType TutorialType;
	public int StepNumber;
	public string PersonImageName;
	public int PositionIndex;
	public string TextLocalizationId;
	public bool IsSpecialActionNeeded;
	public bool ShouldPauseGameplay;
	public string ScreenToTriggerOn;
}
