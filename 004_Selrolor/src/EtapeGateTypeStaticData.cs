/*
 * Holds point tables for one competition type: an int array for each sprint finish kind, for
 * intermediate sprints and for each mountain category, plus arrival bonus times.
 */
using UnityEngine;

public class EtapeGateTypeStaticData
{
    public CompetitionType CompetitionTypeId;
    public bool ShouldPointsBeDoubledForMountainGatesOnFinishLine;
    public int[] SprintFinishFlat, SprintFinishMediumMountains, SprintFinishHardMountains, SprintFinishTimeTrial;
    public int[] SprintIntermediate;
    public int[] MountainHC;
    public int[] MountainCAT1;
    public int[] MountainCAT2;
    public int[] MountainCAT3;
    public int[] MountainCAT4;
    public int[] BonusTimeOnArrival;
}
