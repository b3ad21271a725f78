/*
 * Base cyclist strategy. It stores the owner, an objective, a gate of interest and a rival, and
 * offers virtual hooks for setup, update and action validation that all do nothing here. The base
 * ActionFinished returns false and GetExecutorStrategyHandler returns null.
 */
using UnityEngine;

public class CyclistStrategyHandler
{
    protected Cyclist cyclist;

    public CyclistStrategyHandler(Cyclist _cyclist, CyclistAIObjectiveStaticData _objective, Gate _poi, Cyclist _rival)
    {
        cyclist = _cyclist;
        Objective = _objective;
        Poi = _poi;
        Rival = _rival;
    }

    public CyclistAIObjectiveStaticData Objective { get; protected set; }
    public bool IsStrategyExecutor { get; protected set; }

    public Gate Poi { get; protected set; }
    public Cyclist Rival { get; protected set; }

    public virtual void Setup() { }
    public virtual void Reset() { }
    /// <summary>
    /// This overload replaces Poi and Rival; Objective keeps its constructor value.
    /// </summary>
    public virtual void Reset(Gate _poi, Cyclist _rival) { Poi = _poi; Rival = _rival; }

    public virtual void Update() { }

    public virtual bool ActionFinished(CyclistActionType action) { return false; }
    public virtual void RevalidateAction(bool actionFinished = false) { }

    public virtual CyclistExecutorStrategyHandler GetExecutorStrategyHandler() { return null; }
}
