/*
 * Models one bunch of riders: its cyclists, kept front-first by GroupManager.UpdateGroups, its
 * type, a speed taken from those cyclists, and a table of times recorded every five road tiles.
 * The position properties read the two ends of the list, so GroupBegining, GroupEnding,
 * GroupCenter and PositioningForCyclist only make sense after that sort. UpdateIntermediateTimes
 * records times as the group moves forward. AssignIntermediateTimes seeds a newly split group from
 * its parent, and GetIntermediateTime reads the table back, falling back to earlier segments.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public enum GroupType
{
    UNKNOWN = 0,
    PELOTON,
    LAGGERS,
    FOLLOWERS,
    ECHAPE,
    /// <summary>
    /// BROKEN_OFF_PELOTON and BREAKAWAY share the values of LAGGERS and FOLLOWERS, so switches and
    /// CompareByType cannot tell them apart.
    /// </summary>
    BROKEN_OFF_PELOTON = LAGGERS,
    BREAKAWAY = FOLLOWERS
}

public enum GroupPositioning
{
    BEHIND = 0,
    BACK,
    MIDDLE,
    FRONT,
    AHEAD,
    UNKNOWN
}

public class Group
{
    public GroupType Type;

    public List<Cyclist> Cyclists = new List<Cyclist>();

    /// <summary>
    /// One entry per five tiles, so a 52-tile map gets 10 entries; GetIntermediateTime treats zero
    /// as not yet recorded.
    /// </summary>
    public float[] IntermediateTimes; //Stores times on intermediary points - every 5 tiles

    /// <summary>
    /// Starts at -1 so the first call with any tile from 0 up counts as progress; -1 / 5 truncates
    /// to index 0.
    /// </summary>
    private int currentTile = -1; //Current tile for field IntermediateTimes

    /// <summary>
    /// Starts at 60, the same value UpdateVelocity gives a peloton on flat road.
    /// </summary>
    public float Velocity = 60;
    /// <summary>
    /// Keeps the speed read from the cyclists before the peloton's road-type override.
    /// </summary>
    public float DisplayVelocity;

    public int CurrentTileCalculatingIntermediateTimes { get { return currentTile; } }

    public bool IsGroupBeingSlowedDown;

    public Group(int mapLengthInTiles, GroupType groupType = GroupType.UNKNOWN)
    {
        // Reset also sets UNKNOWN, which the next line overrides.
        Reset();

        Type = groupType;

        IntermediateTimes = new float[mapLengthInTiles / 5];
    }

    /// <summary>
    /// Picks a speed from cyclists sorted front-first. Riders in the sprint-train actions are
    /// skipped. For a peloton the pick moves to the first eligible rider at or behind
    /// GroupBegining, and a rider following the escape with the team takes precedence over that.
    /// </summary>
    public void UpdateVelocity()
    {
        //Set velocity to most front cyclist
        if (Cyclists.Count > 0) Velocity = Cyclists[0].ForwardVelocity;
        // If every cyclist is in a train, the speed of Cyclists[0] stays.
        for (int i = 0; i < Cyclists.Count; i++)
        {
            Cyclist c = Cyclists[i];
            if (c.State.GetActionType() != CyclistActionType.SPRINTING_CREATE_TRAIN && c.State.GetActionType() != CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER)
            {
                Velocity = c.ForwardVelocity;
                break;
            }
        }

        //Read road type in group begin
        MapRoadType roadType = MapRoadType.FLAT;

        // Stays null for non-peloton groups and when no peloton rider qualifies; roadType then
        // stays FLAT.
        Cyclist velocityCyclist = null;
        if (Type == GroupType.PELOTON)
        {
            for (int i = 0; i < Cyclists.Count; i++)
            {
                Cyclist c = Cyclists[i];
                var currentState = c.State.GetActionType();
                if (c.Position.x <= GroupBegining && currentState != CyclistActionType.SPRINTING_CREATE_TRAIN && currentState != CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER)
                {
                    velocityCyclist = c;
                    Velocity = c.ForwardVelocity;
                    roadType = c.GetCurrentRoadType();
                    break;
                }
            }

            // Runs after the loop above and overwrites its choice, so a follower of the escape
            // sets the speed wherever it rides.
            for (int i = 0; i < Cyclists.Count; ++i)
            {
                Cyclist c = Cyclists[i];
                if (c.State.GetActionType() == CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM) // for cyclists that are following the escape helpers
                {
                    velocityCyclist = c;
                    Velocity = c.ForwardVelocity;
                    roadType = c.GetCurrentRoadType();
                    break;
                }
            }
        }

        DisplayVelocity = Velocity;

        //Clip velocity to road type for peloton
        if (Type == GroupType.PELOTON )
        {
            // Followers of the escape, or their helpers, keep their own speed up to 90. Every
            // other peloton case replaces Velocity with a fixed value for the chosen rider's road:
            // for example 42 on any hard ascent even if riders move at 55. Road types not listed
            // keep the rider-derived value.
            if (velocityCyclist != null
                && (velocityCyclist.State.GetActionType() == CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM || velocityCyclist.State.GetActionType() == CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM_HELPER)) // for cyclists that are following the escape helpers
            {
                //Clip velocity to absolute maximum
                if (Velocity > 90f) Velocity = 90f;
            }
            else
            {
                //Clip velocity to road maximum velocity
                switch (roadType)
                {
                    case MapRoadType.FLAT:
                    case MapRoadType.SECOND_TYPE_OF_ROAD_BEGINING:
                    case MapRoadType.SECOND_TYPE_OF_ROAD_ENDING:
                        Velocity = 60;
                        break;
                    case MapRoadType.HARD_ASC:
                    case MapRoadType.HARD_ASC_BEGIN:
                    case MapRoadType.HARD_ASC_END:
                        Velocity = 42;
                        break;
                    case MapRoadType.LIGHT_ASC:
                    case MapRoadType.LIGHT_ASC_BEGIN:
                    case MapRoadType.LIGHT_ASC_END:
                        Velocity = 51;
                        break;
                    case MapRoadType.HARD_DESC:
                    case MapRoadType.HARD_DESC_BEGIN:
                    case MapRoadType.HARD_DESC_END:
                        Velocity = 69;
                        break;
                    case MapRoadType.LIGHT_DESC:
                    case MapRoadType.LIGHT_DESC_BEGIN:
                    case MapRoadType.LIGHT_DESC_END:
                        Velocity = 62.999996f;
                        break;
                }
            }
            
        }
    }

    /// <summary>
    /// Simple beginning Property (for bikers position is a center of the bike)
    /// </summary>
    public float GroupBegining
    {
        // An empty group reports 0. For a peloton this is the first cyclist that
        // ShouldBeCountedAsPelotonBegining accepts, falling back to the rearmost. For other groups
        // it is the first one not in a sprint train, falling back to the front one.
        get
        {
            if (Cyclists.Count == 0)
            {
                return 0.0f;
            }

            if (Type == GroupType.PELOTON)
            {
                float resultPosition = Cyclists[Cyclists.Count - 1].Position.x;
                for (int i = 0; i < Cyclists.Count; i++)
                {
                    if (Cyclists[i].ShouldBeCountedAsPelotonBegining())
                    {
                        resultPosition = Cyclists[i].Position.x;
                        break;
                    }
                }

                return resultPosition;
            }

            else
            {
                float resultPosition = Cyclists[0].Position.x;
                for (int i = 0; i < Cyclists.Count; ++i)
                {
                    if ( Cyclists[i].State.GetActionType() != CyclistActionType.SPRINTING_CREATE_TRAIN && Cyclists[i].State.GetActionType() != CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER)
                    {
                        resultPosition = Cyclists[i].Position.x;
                        break;
                    }
                }

                return resultPosition;
            }
        }
    }

    /// <summary>
    /// Simple end Property (for bikers position is a center of the bike)
    /// </summary>
    public float GroupEnding
    {
        get
        {
            if (Cyclists.Count == 0)
            {
                return 0.0f;
            }
            // The last entry is the rearmost rider because the list is sorted by descending x.
            return Cyclists[Cyclists.Count - 1].Position.x;
        }
    }

    /// <summary>
    /// Simple center Property (for bikers position is a center of the bike)
    /// </summary>
    public float GroupCenter
    {
        get
        {
            if (Cyclists.Count == 0)
            {
                return 0.0f;
            }

            if (Cyclists.Count == 1)
            {
                return Cyclists[0].Position.x;
            }

            // Ending 100 and beginning 140 give 100 + 40 * 0.5 = 120.
            return GroupEnding + ((GroupBegining - GroupEnding) * 0.5f);
        }
    }

    /// <summary>
    /// Count Property
    /// </summary>
    public int CyclistsCount
    {
        get
        {
            return Cyclists.Count;
        }
    }

    /// <summary>
    /// Removes all cyclists and sets type to UNKNOWN
    /// </summary>
    public void Reset()
    {
        Cyclists.Clear();
        Type = GroupType.UNKNOWN;
    }

    /// <summary>
    /// Returns GroupPositioning for a given cyclist. Beginning, end and size of the group have to be evaluated prior to this call.
    /// </summary>
    public GroupPositioning PositioningForCyclist(Cyclist cyclist)
    {
        // Reads the transform's local x and splits the group length into tenths from the rear.
        // With ending 100 and beginning 200 each chunk is 10, so x 90 is BEHIND, 105 BACK, 140
        // MIDDLE, 165 FRONT and 180 AHEAD.
        float cyclistPosition = cyclist.transform.localPosition.x;

        float groupBegining = GroupBegining;
        float groupEnding = GroupEnding;
        if (cyclistPosition < groupEnding)
        {
            return GroupPositioning.BEHIND;
        }

        float chunkSize = (groupBegining - groupEnding) / 10.0f;
        if (cyclistPosition < GroupEnding + chunkSize)
        {
            return GroupPositioning.BACK;
        }
        if (cyclistPosition < groupEnding + (chunkSize * 5.0f))
        {
            return GroupPositioning.MIDDLE;
        }
        if (cyclistPosition < groupEnding + (chunkSize * 7.0f))
        {
            return GroupPositioning.FRONT;
        }

        return GroupPositioning.AHEAD;
    }

    /// <summary>
    /// Order by type for sorting using List.Sort
    /// </summary>
    public static int CompareByType(Group group, Group other)
    {
        // Null sorts first; other groups order by numeric GroupType, UNKNOWN first and ECHAPE
        // last.
        if (group == null)
        {
            if (other == null)
            {
                return 0;
            }
            return -1;
        }

        if (other == null)
        {
            return 1;
        }

        if (group.Type == other.Type)
        {
            return 0;
        }

        return group.Type > other.Type ? 1 : -1;
    }

    public bool HasJersey(JerseyType jersey)
    {
        for (int i = 0; i < Cyclists.Count; i++)
        {
            if (Cyclists[i].Data.JerseyType == jersey)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Any jersey except NONE and UNKNOWN_JERSEY counts.
    /// </summary>
    public bool HasImportantJersey()
    {
        for (int i = 0; i < Cyclists.Count; i++)
        {
            if (Cyclists[i].Data.JerseyType != JerseyType.NONE && Cyclists[i].Data.JerseyType != JerseyType.UNKNOWN_JERSEY)
            {
                return true;
            }
        }

        return false;
    }

    public int GetCyclistsDoingAction(CyclistActionType action)
    {
        int count = 0;
        if (Cyclists != null)
        {
            for (int i = 0; i < Cyclists.Count; i++)
            {
                if (Cyclists[i].State.GetActionType() == action)
                {
                    count += 1;
                }
            }
        }

        return count;
    }

    /// <summary>
    /// Uses to calculate intermediate times
    /// </summary>
    /// <param name="_currentTile">New index of current tile</param>
    public void UpdateIntermediateTimes(int _currentTile, float _currentTime)
    {
        // Only forward progress records a time, into the segment of the tile being left: tile 4 to
        // 5 writes index 0, tile 5 to 6 writes index 1. Later moves inside a segment overwrite its
        // entry.
        if (currentTile < _currentTile) //Has the group passed a segment?
        {
            int index = currentTile / 5;
            // Segments past the table, such as a partial last one, are skipped, but currentTile
            // still advances.
            if (index >= 0 && index < IntermediateTimes.Length)
            {
                //Assign currentTime to a k'th index where k/5 = currentTile
                IntermediateTimes[index] = _currentTime;
            }
            currentTile = _currentTile;
        }
    }

    /// <summary>
    /// Gets intermediate time for required tile
    /// </summary>
    public float GetIntermediateTime(int tile)
    {
        // Clamps into the table; tile 999 on a 10-entry table reads index 9.
        int index = tile / 5;
        if (index < 0)
        {
            index = 0;
        }
        else if (index >= IntermediateTimes.Length)
        {
            index = IntermediateTimes.Length - 1;
        }

        if (IntermediateTimes[index] > 0)
        {
            return IntermediateTimes[index];
        }
        else //Fall back to the latest earlier intermediate time.
        {
            // Walks back to the nearest earlier recorded segment; with none, 0 is returned and the
            // assertion expects the rearmost cyclist to have finished.
            for (int i = index - 1; i >= 0; i--)
            {
                if (IntermediateTimes[i] > 0)
                {
                    return IntermediateTimes[i];
                }
            }

            //Calculating intermediate times wasnt possible.
            Helpers.AssertError(Cyclists != null && Cyclists.Count > 0 && Cyclists[Cyclists.Count - 1].Finished, "Group::GetIntermediateTime - wrong index!");
            return 0;
        }
    }

    /// <summary>
    /// Assigns intermediate times to a group different then ones being assigned in update procedure
    /// </summary>
    public void AssignIntermediateTimes(float[] times, int _currentTile)
    {
        // Copies only the overlapping length; moving currentTile to the split point makes the new
        // group record only segments it leaves afterwards.
        for (int i = 0; i < times.Length && i < IntermediateTimes.Length; i++)
        {
            IntermediateTimes[i] = times[i];
        }

        currentTile = _currentTile;
    }

    public bool AllCyclistsFinished()
    {
        // An empty group counts as finished.
        for (int i = 0; i < Cyclists.Count; i++)
        {
            if (!Cyclists[i].Finished)
            {
                return false;
            }
        }

        return true;
    }
}
