/*
 * Holds one competition's configuration and stages, plus values that exist only after
 * InitializeDependencies runs: the localized Name and the stage counts per subtype. That method
 * also initializes every stage with this competition, so stage names can embed the competition
 * name. Because Name and the counts have private setters, that method is the only place they
 * change.
 */
using UnityEngine;
using System.Collections.Generic;

public class CompetitionStaticData
{
    public int CompetitionId;
    public int Order;
    public bool IsActive;

    public string NameLocalizationId;
    public string Name { get; private set; }

    public string BoxImageName;
	public string LogoImageName;
    public string LogoImageAssetBundle;

    public int TypeRawValue;
    public CompetitionType Type;

    public List<LeagueCategory> AllowedRiders;
    public List<int> ParticipatingTeamsIdList;
    public List<float> ParticipatingTeamsOverridenStrengthsList;
    public int RecommendedBikeLevel;
    public int RecommendedTeamRating;
    public float RecommendedBikeLevelSeasonMultiplier;
    public float RecommendedTeamLevelSeasonMultiplier;

	public string ImageName;
    public string ImageBundleName;

    public List<int> RestDaysList;
    public int MaxReplacementsAllowed;

    public CompetitionObjectivesStaticData ObjectivesStaticData;
    public List<EtapeStaticData> EtapeStaticDataList;
    public int NumberOfEtapes { get; private set; }
    public int NumberOfSoloTimeTrials { get; private set; }
    public int NumberOfTeamTimeTrials { get; private set; }
    public int NumberOfFlatStages { get; private set; }
    public int NumberOfClobberstoneStages { get; private set; }
    public int NumberOfAccidentalStages { get; private set; }
    public int NumberOfMountainStages { get; private set; }

	/// <summary>
	/// Call this after NameLocalizationId and EtapeStaticDataList are filled. The counts are
	/// snapshots, so stages added later are not counted until it runs again.
	/// </summary>
	public void InitializeDependencies()
    {
        // Name must be set before the stage loop below, because each stage's
        // InitializeDependencies substitutes competition.Name into its own name.
        Name = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString(NameLocalizationId);
        NumberOfEtapes = EtapeStaticDataList.Count;
        NumberOfSoloTimeTrials = EtapeStaticDataList.FindAll((EtapeStaticData e) => { return e.SubType == EtapeSubType.TIME_TRIAL; }).Count;
        NumberOfTeamTimeTrials = EtapeStaticDataList.FindAll((EtapeStaticData e) => { return e.SubType == EtapeSubType.TEAM_TIME_TRIAL; }).Count;
        NumberOfFlatStages = EtapeStaticDataList.FindAll((EtapeStaticData e) => { return e.SubType == EtapeSubType.NORMAL_FLAT; }).Count;
        NumberOfClobberstoneStages = EtapeStaticDataList.FindAll((EtapeStaticData e) => { return e.SubType == EtapeSubType.CLOBBERSTONE; }).Count;
        NumberOfAccidentalStages = EtapeStaticDataList.FindAll((EtapeStaticData e) => { return e.SubType == EtapeSubType.NORMAL_BUMPY; }).Count;
        NumberOfMountainStages = EtapeStaticDataList.FindAll((EtapeStaticData e) => { return e.SubType == EtapeSubType.NORMAL_MOUNTAIN; }).Count;
         
		for (int i=0; i<EtapeStaticDataList.Count; i++)
		{
			EtapeStaticDataList[i].InitializeDependencies(this);
		}

    }

    /// <summary>
    /// Requires AllowedRiders to be set. A league is accepted if the list contains it at least
    /// once.
    /// </summary>
    public bool IsAccepted(LeagueCategory league)
    {
        return AllowedRiders.Contains(league);
    }


}
