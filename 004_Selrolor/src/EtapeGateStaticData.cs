/*
 * Describes one gate on a stage's tile track and classifies it by Type for sprint or mountain
 * scoring.
 */
using UnityEngine;

public class EtapeGateStaticData
{
    public EtapeGateType Type;
    public string Name;
    public float SummitLength;
    public float SummitPercentage;
    public int TilePosition;

    public bool IsFinishLine;

    public EtapeStaticData EtapeStaticDataReference;

    /// <summary>
    /// A finish-line gate counts as a sprint gate. Only Type is read here, not the separate
    /// IsFinishLine flag.
    /// </summary>
    public bool IsSprintGate()
    {
        switch (Type)
        {
            case EtapeGateType.GATE_TYPE_INTERMEDIATE_SPRINT:
            case EtapeGateType.GATE_TYPE_FINISH_LINE:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// True for HC and for categories 1 to 4.
    /// </summary>
    public bool IsMountainGate()
    {
        switch (Type)
        {
            case EtapeGateType.GATE_TYPE_MOUNTAIN_HC:
            case EtapeGateType.GATE_TYPE_MOUNTAIN_1:
            case EtapeGateType.GATE_TYPE_MOUNTAIN_2:
            case EtapeGateType.GATE_TYPE_MOUNTAIN_3:
            case EtapeGateType.GATE_TYPE_MOUNTAIN_4:
                return true;
            default:
                return false;
        }
    }
}
