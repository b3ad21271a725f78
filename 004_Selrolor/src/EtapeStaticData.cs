/*
 * Holds one stage's schedule, route, terrain, gates and messages. Its Name exists only after
 * InitializeDependencies runs with the owning competition. EnvironmentTypeName falls back to an
 * available environment when the stored one is not listed.
 */
using UnityEngine;

public class EtapeStaticData
{
    public int CompetitionId;
    public long EtapeId;
    public int EtapeNumber;
    public string NameLocalizationId;
    public string NameLocalizationParam;
    public string Name { get; private set; }
    public int DayOfTheWeek;
    public int DayOfTheMonth;
    public int Month;
    public int Year;
    public string StartCity;
    public string EndCity;
    public float DistanceKM;
    public EtapeType Type;
    public float BestTimeTrialTime;
    public float WorstTimeTrialTime;
    public float DifficultyMultiplier;
    public float PlayerEnergyMultiplier;
    public string MapFileName;
    private string _environmentTypeName;
    /// <summary>
    /// Each read consults GameDataManager. It returns the stored name if AvailableEnvironments
    /// contains it, otherwise the first available environment, and otherwise the literal default
    /// when the manager is null or the list is empty. The setter stores the value unchecked, so a
    /// read can differ from what was written.
    /// </summary>
    public string EnvironmentTypeName 
    { 
        get 
        {             
            if (Singleton<GameDataManager>.Instance != null && Singleton<GameDataManager>.Instance.AvailableEnvironments.Contains(_environmentTypeName)) 
                return _environmentTypeName; 
            else if (Singleton<GameDataManager>.Instance != null && Singleton<GameDataManager>.Instance.AvailableEnvironments.Count > 0)
                return Singleton<GameDataManager>.Instance.AvailableEnvironments[0]; 
            else
                return "CountrysideFrance"; 
        }
        set { _environmentTypeName = value; }
    }
    public EtapeFinishType FinishType;
    public float TimeSpaceContinuumCurvatureParam;
    public float TimeFakingMultiplicator;
    public EtapeTerrainType TerrainType;
    public EtapeSubType SubType;
    public bool IsMythical;
    public string Country;

    public EtapeObjectivesStaticData ObjectivesStaticData;
    public EtapeGateStaticData[] EtapeGatesStaticData;
    public EtapeGateStaticData LastGateStaticData;
    public EtapeMessageStaticData[] EtapeMessagesStaticData;
    public int[] RawData;

    public void InitializeDependencies(CompetitionStaticData competition)
    {
        // Fills the localized template: {1} becomes the competition name, {2} the localized
        // ID_ETAPE_DETAILS_STAGE text and {3} the stage number, so EtapeNumber 4 gives "4".
        // competition.Name must already be set.
        this.Name = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString(NameLocalizationId).Replace("{1}",competition.Name).Replace("{2}",Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_ETAPE_DETAILS_STAGE")).Replace("{3}",EtapeNumber.ToString());       
    }
}
