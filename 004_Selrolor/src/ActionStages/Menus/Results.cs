/*
 * Fills an end-of-stage results screen from the gameplay and game data singletons.
 * ResultController.Build shows the current competition objectives in single player and hides the
 * objectives block in multiplayer. It then walks the last gate ranking and fills one
 * DetailResultController row for each player cyclist. Finally it sets the title and tints the
 * mountain points pin by competition type. DetailResultController writes the given strings into
 * its labels and skips point labels left unassigned.
 */
using System;
using System.Collections.Generic;
using FenvaLin.Localization;
using FenvaLin.ResourcesManagement.Loading;
using UnityEngine;
using UnityEngine.UI;

namespace ActionStages.Menus
{
	public class DetailResultController : UnityEngine.MonoBehaviour
	{

		public TMPro.TextMeshProUGUI label;
		public TMPro.TextMeshProUGUI pos;
		public TMPro.TextMeshProUGUI sprintPoints;
		public TMPro.TextMeshProUGUI mountainPoints;

		public void Build(string _label,string _pos, string _sprint, string _mountain)
		{
			label.text = _label;
			pos.text = _pos;

			// Sprint and mountain labels may be left unassigned, so null ones are skipped; label
			// and pos are always written.
			if(sprintPoints != null)
				sprintPoints.text = _sprint;

			if(mountainPoints!=null)
				mountainPoints.text = _mountain;
		}
	}

	public class ResultController : MonoBehaviour
	{

		public List<DetailResultController> DetailList;
		public List<SingleObjectiveController> ObjectivesList;
		public TMPro.TextMeshProUGUI LabelTitle;
		public Image ImageMountainPointsPin;
		public GameObject ObjectivesTopParent;

		internal void Build()
		{

			if (GameplayController.Instance != null)
			{
				// Every objective slot is hidden first, so slots beyond the current objective
				// count stay hidden.
				foreach (var o in ObjectivesList)
					o.gameObject.SetActive(false);

				CompetitionStateData CSD = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition();

				if (!GameplayController.Instance.IsMultiplayer)
				{
					List<CompetitionObjectivesSingleData> completionObjectiveStates = CSD.Objectives.GetCurrentObjectives();


					// The loop stops at the shorter list, so objectives beyond the available slots
					// are not drawn.
					for (int i = 0; i < completionObjectiveStates.Count && i < ObjectivesList.Count; i++)
					{
						ObjectivesList[i].gameObject.SetActive(true);
						ObjectivesList[i].drawObjective(completionObjectiveStates[i],CSD.StaticData.Type);
					}
				}
				else
				{
					ObjectivesTopParent.SetActive(false);
				}

				// string_pos counts DetailList rows apart from the ranking index, so only player
				// cyclists fill rows and the rows stay consecutive. For example, player cyclists
				// at i=2 and i=5 fill rows 0 and 1 with positions 3 and 6.
				int string_pos = 0;

				for (int i = 0; i < GameplayController.Instance.Map.LastGateData.Ranking.Count; i++)
				{
					int cyclistAssignedId = GameplayController.Instance.Map.LastGateData.Ranking[i];

					Cyclist cyclist = GameplayController.Instance.Cyclists.Find(c => c.AssignedId == cyclistAssignedId);

					if (cyclist != null)
					{
						if (cyclist.IsPlayerCyclist)
						{
							// Shown points are virtual totals minus stored totals; virtual 12 and
							// stored 8 displays 4.
							int mountainPoints = cyclist.VirtualMountainPoints - cyclist.Data.MountainPoints;
							int sprintPoints = cyclist.VirtualSprintPoints - cyclist.Data.SprintPoints;


							// Ranking indices start at zero, so the shown position is i + 1.
							int pos = i + 1;

							string name = cyclist.Data.Name;

							DetailList[string_pos++].Build(name, pos.ToString(), sprintPoints.ToString(),mountainPoints.ToString());
						}
					}
				}

				if (GameplayController.Instance.IsMultiplayer)
				{
					string title = string.Empty;

					if (Singleton<GameDataManager>.Instance.MultiplayerStateData.SelectedMultiEventData != null)
						title = Singleton<LocalizationManager>.Instance.GetLocalizedString(Singleton<GameDataManager>.Instance.MultiplayerStateData.SelectedMultiEventData.StaticData.EventName);

					// These checks run after the event name is set, so a matching mode replaces
					// that title; with no event and no mode the title stays empty.
					if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode)
						title = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_HEAD_TO_HEAD");
					else if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingDailyChallengeMode)
						title = Singleton<LocalizationManager>.Instance.GetLocalizedString(Singleton<GameDataManager>.Instance.MultiplayerStateData.CurrentDailyChallengeData.StaticData.ChallengeName);
					else if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingPackEvent)
						title = Singleton<GameDataManager>.Instance.MultiplayerStateData.CurrentPackEventData.StaticData.EventNameLocalized;

					LabelTitle.text = title;
				}
				else
				{
					LabelTitle.text = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition().GetSelectedEtapeData().StaticData.Name;
				}

				CompetitionType competitionType = CSD.StaticData.Type;

				// In multiplayer the type comes from the current mode and not from the selected
				// career competition.
				if (GameplayController.Instance.IsMultiplayer)
					competitionType = Singleton<GameDataManager>.Instance.MultiplayerStateData.GetCurrentMultiplayerModeCompetitionType();

				// Under these rules the pin gets a white sprite tinted blue; otherwise only its
				// color is reset to white.
				if (ImageMountainPointsPin != null && competitionType == CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION)
				{
                    SpriteLoader.LoadSprite(ImageMountainPointsPin, "small-icons-gfx", "pin_white", false, false);
					ImageMountainPointsPin.color = new Color(0.1f, 0.3f, 0.65f);
				}
				else if (ImageMountainPointsPin != null)
				{
					ImageMountainPointsPin.color = Color.white;
				}
			}
			else
			{
				print("GameplayController not instantiated");
			}

		}
	} 
}
