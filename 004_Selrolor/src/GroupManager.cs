/*
 * Rebuilds the race's groups each update from the cyclists sorted front-first. A rider closer than
 * the merging gap to the rider ahead joins that rider's group. A gap wider than the splitting gap
 * inside one group starts a new group. Emptied groups are reset and kept in a static pool for
 * reuse. Afterwards each group's riders and the group list are re-sorted front-first and types are
 * assigned, so callers must use the returned list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class GroupManager
{
    /// <summary>
    /// Filled with five groups on the first UpdateGroups call; groups leave it on splits and return
    /// when emptied.
    /// </summary>
    private static List<Group> GroupsUnusedPool;

    public static float CyclistsGroupFinishTime = 0;

    /// <summary>
    /// Checks if groups should be merged or split and what is the type of each group.
    /// </summary>
    public static List<Group> UpdateGroups(List<Group> groups, List<Cyclist> cyclistsOrderedByPosition)
    {
        //Init group cache
        if (GroupsUnusedPool == null)
        {
            GroupsUnusedPool = new List<Group>();
            for (int i = 0; i < 5; i++) GroupsUnusedPool.Add(new Group(GameplayController.Instance.Map.LengthInTiles));
        }

        // Needs at least one cyclist; the front rider's group starts as current.
        Group currentGroup = cyclistsOrderedByPosition[0].Group;
        Cyclist previousCyclist = cyclistsOrderedByPosition[0];


        for (int k = 1; k < cyclistsOrderedByPosition.Count; ++k)
        {
            Cyclist cyclist = cyclistsOrderedByPosition[k];

            
            // The gap is previous minus current x, positive because the list runs front-first.
            // After a split, riders behind that still belong to the old group merge into the new
            // one here when close enough.
            if (cyclist.Group != currentGroup && previousCyclist.Position.x - cyclist.Position.x < Globals.GROUPS_MERGING_GAP)
            {
                cyclist.Group.Cyclists.Remove(cyclist);
                if (cyclist.Group.Cyclists.Count == 0) // solo cyclist group
                {
                    cyclist.Group.Reset();
                    groups.Remove(cyclist.Group);
                    GroupsUnusedPool.Add(cyclist.Group);
                }
                cyclist.Group = currentGroup;
                cyclist.Group.Cyclists.Add(cyclist);
            }
            else if (cyclist.Group == currentGroup && previousCyclist.Position.x - cyclist.Position.x > Globals.GROUPS_SPLITTING_GAP)
            {
                if (GroupsUnusedPool.Count == 0)
                {
                    GroupsUnusedPool.Add(new Group(GameplayController.Instance.Map.LengthInTiles));
                }


                currentGroup = GroupsUnusedPool[0];
                GroupsUnusedPool.Remove(currentGroup);
                groups.Add(currentGroup);

                // The new group inherits the parent's times and starts recording from the tile of
                // the split.
                currentGroup.AssignIntermediateTimes(cyclist.Group.IntermediateTimes, GameplayController.Instance.Map.GetRoadTile(cyclist.Position.x));
                cyclist.Group.Cyclists.Remove(cyclist);
                if (cyclist.Group.Cyclists.Count == 0) // solo cyclist group
                {
                    cyclist.Group.Reset();
                    groups.Remove(cyclist.Group);
                    GroupsUnusedPool.Add(cyclist.Group);
                }
                cyclist.Group = currentGroup;

                cyclist.Group.Cyclists.Add(cyclist);
            }
            else
            {
                // Otherwise the rider's own group becomes current: either a different group too
                // far behind to merge, or a same-group rider within the splitting gap.
                currentGroup = cyclist.Group;
            }

            previousCyclist = cyclist;
        }
        for (int l = 0; l < groups.Count; l++)
        {
            groups[l].Cyclists = groups[l].Cyclists.OrderByDescending(c => c.Position.x).ToList();
            // Set when any member is in the slow-down-group-ahead action and its state reports it
            // is slowing down.
            groups[l].IsGroupBeingSlowedDown = groups[l].Cyclists.Find(c => c.State.GetActionType() == CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD && (c.State as CyclistStateOffensiveSlowDownGroupAhead).IsSlowingDown) != null;
        }
        // A new list with the front group first, which AssignGroupTypes relies on for groups[0].
        groups = groups.OrderByDescending(g => g.GroupBegining).ToList();

        groups = AssignGroupTypes(groups);

        return groups;
    }


    /// <summary>
    /// Assigns types to given groups
    /// </summary>
    private static List<Group> AssignGroupTypes(List<Group> groups)
    {
        //Find peloton and set type for each group
        Group groupWithMostCyclists = groups[0];
        // The largest group becomes the peloton; on equal sizes the front-most wins, since only a
        // strictly larger count replaces it.
        int maxSize = groupWithMostCyclists.Cyclists.Count;
        for (int i = 0; i < groups.Count; ++i)
        {
            Group g = groups[i];
            g.Type = GroupType.UNKNOWN;

            if (g.CyclistsCount > maxSize)
            {
                groupWithMostCyclists = g;
                maxSize = g.CyclistsCount;
            }
        }
        groupWithMostCyclists.Type = GroupType.PELOTON;
        bool foundMainGroup = false;

        //Assign other groups types
        for (int i = 0; i < groups.Count; ++i)
        {
            Group g = groups[i];
            if (g.Type == GroupType.PELOTON)
            {
                foundMainGroup = true;
            }
            else if (g.Type == GroupType.UNKNOWN)
            {
                // Groups behind the peloton become LAGGERS, the front group ahead of it ECHAPE,
                // and the rest FOLLOWERS. Sizes 3, 2, 40, 5 front-first give ECHAPE, FOLLOWERS,
                // PELOTON, LAGGERS.
                if (foundMainGroup)
                {
                    g.Type = GroupType.LAGGERS;
                }
                else if (g == groups[0])
                {
                    g.Type = GroupType.ECHAPE;
                }
                else
                {
                    g.Type = GroupType.FOLLOWERS;
                }
            }
        }
        return groups;
    }

}
