/*
 * Holds per-competition progress objects built from CareerStaticData and tracks which competition
 * is selected. Init must run first: it creates the state list, picks the saved or first
 * competition and resets all of them. InitInside, Reset and SetAsSaved iterate that list without
 * checking it for null. InitInside loads gate and message data for every etape once. The
 * progression percentage and the previous/next lookups work over the competitions' Order and
 * IsActive values, wrapping around at either end.
 */
using System.Collections.Generic;
using System.Linq;
using FenvaLin.Player;
using UnityEngine;

public class CareerStateData
{
	CareerStaticData StaticData;

	public List<CompetitionStateData> CompetitionStateDataList;
	CompetitionStateData selectedCompetition;
	/// <summary>
	/// Guards InitInside so that etape loading and competition Init run once per instance.
	/// </summary>
	bool initInsideDone;

	public CareerStateData(CareerStaticData _data)
	{
		StaticData = _data;
	}

	public void Reset(bool fromInit = false)
	{
		for(int i=0; i<CompetitionStateDataList.Count; i++)
		{
			CompetitionStateDataList[i].Reset(false, fromInit, true);
		}
	}

	public void SaveProgressIfNeeded()
	{
		// Unlike the other loops, this one tolerates a list that Init has not yet created.
		if (CompetitionStateDataList != null) {
			foreach (CompetitionStateData competitionState in CompetitionStateDataList) {
				competitionState.SaveProgressIfNeeded();
			}
		}
	}

	public void Init()
	{
		InitIfNeeded();
	}

	public void SetAsSaved()
	{
		for (int i = 0; i < CompetitionStateDataList.Count; i++) {
			CompetitionStateDataList[i].SetAsSaved();
		}
	}

	public void InitInside()
	{
		if (!initInsideDone) {
			initInsideDone = true;

			// Etape data for all static competitions is loaded before any
			// CompetitionStateData.Init runs.
			for (int i = 0; i < StaticData.Competitions.Count; i++) {
				for (int j = 0; j < StaticData.Competitions[i].EtapeStaticDataList.Count; j++) {
					SaveHelper.LoadStaticEtapeGatesAndMessages(StaticData.Competitions[i].EtapeStaticDataList[j]);
				}
			}

			for (int i = 0; i < CompetitionStateDataList.Count; i++) {
				CompetitionStateDataList[i].Init();
			}
		}
	}

	void InitIfNeeded()
	{
		// Each call replaces the list, discarding any earlier state objects and the earlier
		// selection.
		CompetitionStateDataList = new List<CompetitionStateData>();
		for (int i=0; i<StaticData.Competitions.Count; i++)
		{
			CompetitionStateDataList.Add(new CompetitionStateData(StaticData.Competitions[i]));
		}

		// Falls back to the first competition; a saved id with no matching competition keeps that
		// fallback.
		selectedCompetition = CompetitionStateDataList.Count > 0 ? CompetitionStateDataList[0] : null;
		// set selected competition from saved progress
		int colCCId = PlayerProfile.Instance.GetSeasonCurrentCompetitionId();
		CompetitionStateData comp = FindCompetition(colCCId);
		if (comp != null) {
			selectedCompetition = comp;
		}

		Reset (true);
	}



	/// <summary>
	/// Takes the first competition whose id matches, and an unknown id leaves the selection
	/// unchanged.
	/// </summary>
	public void SetSelectedCompetition(int competitionId)
	{
		for (int i = 0; i < CompetitionStateDataList.Count; i++) {
			if (CompetitionStateDataList [i].StaticData.CompetitionId == competitionId) {
				selectedCompetition = CompetitionStateDataList [i];
				break;
			}
		}
	}

	public CompetitionStateData GetSelectedCompetition()
	{
		return selectedCompetition;
	}

	public CompetitionStateData GetCompetition(int competitionId)
	{
		return CompetitionStateDataList.Find(c=>(c.StaticData.CompetitionId == competitionId));
	}

	public float GetOverallProgressionPercentage()
	{
		float prog = 0f;
		int allActiveCompetitionsCnt = 0;

		for (int i = 0; i < CompetitionStateDataList.Count; i++) 
		{
			CompetitionStateData csd = CompetitionStateDataList [i];
			// Inactive competitions count in neither the numerator nor the denominator.
			if (csd.StaticData.IsActive) {

				int forgedEtapeCnt = 0;
				if (PlayerProfile.Instance != null && PlayerProfile.Instance.PlayerProgress != null ) {
					LVL1ProgressData lvl1Data = PlayerProfile.Instance.PlayerProgress.GetLVL1ProgressData();

					if (lvl1Data != null) {
						forgedEtapeCnt = lvl1Data.GetCompetitionProgressInt(csd.StaticData.CompetitionId);
					}

				}

				// A competition counts as complete at a progress of 5 or more; for example, 3
				// active competitions with 2 complete give 200 / 3 ≈ 66.7.
				prog += forgedEtapeCnt >= 5 ? 1 : 0;

				allActiveCompetitionsCnt++;
			}

		}

		// With no active competitions the result is 0 rather than a division by zero.
		if (allActiveCompetitionsCnt > 0) {
			return (prog * 100) / allActiveCompetitionsCnt;
		}

		return 0f;
	}

	public CompetitionStaticData FindCompetitionStaticData(int competitionId)
	{
		return StaticData.Competitions.Find(c=>(c.CompetitionId == competitionId));
	}

	public CompetitionStateData FindCompetition(int competitionId)
	{
		return CompetitionStateDataList.Find(c=>(c.StaticData.CompetitionId == competitionId));
	}

	public CompetitionStateData FindPreviousCompetition(int competitionId)
	{
		CompetitionStateData prevCompetition;
		CompetitionStateData forCompetion =  FindCompetition(competitionId);

		int index = forCompetion.StaticData.Order;
		// Order 1 or lower wraps to the competition with the highest Order, whether or not it is
		// active.
		if (index <= 1) {

			CompetitionStateData prev = Enumerable.ToList (from c in CompetitionStateDataList
				orderby c.StaticData.Order descending
				select c).FirstOrDefault ();
			if (prev != null) {
				return prev;
			}
		} else {
		
			prevCompetition =	CompetitionStateDataList.Find(c=>c.StaticData.Order == index - 1);
			// An inactive neighbour also sends the search to the highest Order; for example, with
			// Orders 1 to 4, starting from 3 returns 2 if it is active, else 4.
			if (prevCompetition.StaticData.IsActive) {
				return prevCompetition;
			} else {
				CompetitionStateData last = Enumerable.ToList (from c in CompetitionStateDataList
					orderby c.StaticData.Order descending
					select c).FirstOrDefault ();
				if (last != null) {
					return last;
				}
			}
		}

		// Reached only when the list is empty, since otherwise the ordered query returns an
		// element.
		Debug.LogError ("CareerStateData::FindPreviousCompetition - couldnt find previous competition for competition with id: " + competitionId);

		return null;
	}

	public CompetitionStateData FindNextCompetition(int competitionId)
	{
		CompetitionStateData nextCompetition;
		CompetitionStateData forComp =  FindCompetition(competitionId);

		int index = forComp.StaticData.Order ;

		// The wrap test compares Order with the list count, so it relies on Orders running from 1
		// to Count; with four competitions, Order 4 wraps to Order 1.
		if(index >= CompetitionStateDataList.Count )
		{
			CompetitionStateData first = Enumerable.ToList (from c in CompetitionStateDataList
				orderby c.StaticData.Order
				select c).FirstOrDefault ();
			if (first != null) {
				return first;
			}
		} else
		{
			nextCompetition =	CompetitionStateDataList.Find(c=>c.StaticData.Order == index + 1);
			// The skip is one step only: an inactive next competition returns the lowest Order
			// rather than searching further.
			if (nextCompetition.StaticData.IsActive) {
				return nextCompetition;
			} else {
				CompetitionStateData first = Enumerable.ToList (from c in CompetitionStateDataList
					orderby c.StaticData.Order
					select c).FirstOrDefault ();

				if (first != null) {
					return first;
				}
			}
		}

		Debug.LogError ("CareerStateData::FindNextCompetition - couldnt find next competition for competition with id: " + competitionId);

		return null;
	}
}
