/*
 * Shows whether the chosen team passes and which league tiers accept it. SetCorrect and SetWrong
 * switch the verdict panels in opposite ways, and setAccepteds lights one medal for each tier
 * found in the given list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ConfirmTeamModalController : AbstractModalController {

	public GameObject aceptableContainer;
	public GameObject wrong;
	public GameObject correct;

	public GameObject gold;
	public GameObject silver;
	public GameObject bronze;
	
	internal void SetCorrect ()
	{
		aceptableContainer.gameObject.SetActive (false);
		wrong.gameObject.SetActive (false);
		correct.gameObject.SetActive (true);
	}

	internal void SetWrong ()
	{
		aceptableContainer.gameObject.SetActive (true);
		wrong.gameObject.SetActive (true);
		correct.gameObject.SetActive (false);
	}

	public override void Open (UnityEngine.Object param = null)
	{
		base.Open (param);
		buttonClose.gameObject.SetActive (true);
	}

	internal void setAccepteds (List<LeagueCategory> accepteds)
	{
		bronze.SetActive (false);
		silver.SetActive (false);
		gold.SetActive (false);

		// A null list counts as accepted by every tier, so all three medals are shown.
		if (accepteds == null) {
			bronze.SetActive (true);
			silver.SetActive (true);
			gold.SetActive (true);
			return;
		}

		foreach (var item in accepteds) {
			switch (item) {
			// An ANY entry lights no medal by itself. Only the explicit BRONZE, SILVER and GOLD
			// entries do, and a repeated entry has no extra effect.
			case LeagueCategory.ANY:
				continue;
			case LeagueCategory.BRONZE:
				bronze.SetActive (true);
				break;
			case LeagueCategory.SILVER:
				silver.SetActive (true);
				break;
			case LeagueCategory.GOLD:
				gold.SetActive (true);
				break;
			default:
				break;
			}
		}
	}
}
