/*
 * Static helpers for the race simulation: a per-degree sine and cosine table, a halving search for
 * the cyclist nearest an x position, and two lane pickers. The lane pickers read flat arrays laid
 * out lane by lane, where entry tile + lane * mapLengthInTiles holds the value for that tile in
 * that lane, with lanes 0 to 8 in range. LoadTrigonometryCaches has to run before the cache arrays
 * are read, since both start as null.
 */
using UnityEngine;
using System.Collections.Generic;

public static class PhysicsHelpers
{
    /// <summary>
    /// Indexed by whole degree from 0 to 359 and filled by LoadTrigonometryCaches.
    /// </summary>
    public static float[] TrigonometrySineCache = null;
    public static float[] TrigonometryCosineCache = null;

    public static void LoadTrigonometryCaches()
    {
        // Builds both tables if either is missing, so calls after the first do nothing. Entry i
        // holds the value for i degrees; for example, index 90 holds Mathf.Sin(PI/2), which is 1.
        if (PhysicsHelpers.TrigonometrySineCache == null ||
            PhysicsHelpers.TrigonometryCosineCache == null)
        {
            PhysicsHelpers.TrigonometrySineCache = new float[360];
            PhysicsHelpers.TrigonometryCosineCache = new float[360];
            for (int i = 0; i < 360; i++)
            {
                PhysicsHelpers.TrigonometrySineCache[i] = Mathf.Sin(i * Mathf.PI / 180.0f);
                PhysicsHelpers.TrigonometryCosineCache[i] = Mathf.Cos(i * Mathf.PI / 180.0f);
            }
        }

    }



    /// <summary>
    /// Narrows the range from current to max by halving, which works only when the list is ordered
    /// by descending Position.x, and needs at least one cyclist. Once the two bounds are adjacent,
    /// the one closer to searchPosition in x is returned. Example with 5 cyclists: max starts at 4
    /// and index 2 is tested; if its x is below searchPosition, max becomes 2 and index 1 is tested
    /// next.
    /// </summary>
    public static Cyclist FindClosestCyclist(List<Cyclist> cyclists, float searchPosition)//binary search
    {
        int previousIndex = 0;
        int current = 0;
        int max = cyclists.Count - 1;
        int failsafeCounter = 0;
        while (true)
        {
            if (Mathf.Abs(max - current) == 1)
            {
                if (Mathf.Abs(cyclists[max].Position.x - searchPosition) < Mathf.Abs(cyclists[current].Position.x - searchPosition))
                {
                    return cyclists[max];
                }
                return cyclists[current];
            }

            int index = Mathf.FloorToInt(current + ((max - current) / 2.0f));
            if (cyclists[index].Position.x < searchPosition)
            {
                max = index;
            }
            else
            {
                current = index;
            }
            // Stops when the midpoint repeats; with a single cyclist, index is 0 on the first
            // pass, so cyclists[0] is returned at once.
            if (index == previousIndex)
            {
                return cyclists[previousIndex];
            }
            previousIndex = index;

            failsafeCounter++;
            // Caps the search at 300 passes, reports through Helpers.AssertError and falls back to
            // the first cyclist.
            if (failsafeCounter > 300)
            {
                Helpers.AssertError(false, "PhysicsHelpers::FindClosestCyclist - couldnt find the cyclist in " + failsafeCounter + " tries. Aborting. Returning random cyclist.");
                return cyclists[0];
            }
        }//end of while-true loop
    }

    /// <summary>
    /// Returns the lane within laneDistanceToConsider of currentLane with the least blockage at
    /// currentTile, breaking ties by blockage at the next tile. At each distance the lower lane is
    /// checked before the higher one, and a later lane replaces the choice only when strictly
    /// better.
    /// </summary>
    public static int WhichRoadLaneIsLessCrowded(int currentLane, int currentTile, int mapLengthInTiles, int[] blockageArray, int laneDistanceToConsider)
    {
        int optimalRoadLane = currentLane;
        // The current lane's value is lowered by one, so another lane wins outright only when it
        // is at least 2 less, or when it is exactly 1 less and has a smaller next-tile value. For
        // example, against a current value of 5, a neighbour with 4 wins only on a lower next
        // tile, and a neighbour with 3 wins at once.
        int optimalRoadLaneBlockageFactor = blockageArray[currentTile + (currentLane * mapLengthInTiles)] - 1;
        int optimalRoadLaneBlockageFactorNext = blockageArray[(currentTile + 1) + (currentLane * mapLengthInTiles)];
        for (int i = 1; i <= laneDistanceToConsider; i++)
        {
            // Lanes below 0 get int.MaxValue, so they are never chosen.
            int blockageValue = (currentLane - i >= 0) ? blockageArray[currentTile + ((currentLane - i) * mapLengthInTiles)] : int.MaxValue;
            int blockageValueNext = (currentLane - i >= 0) ? blockageArray[(currentTile + 1) + ((currentLane - i) * mapLengthInTiles)] : int.MaxValue;

            if (blockageValue < optimalRoadLaneBlockageFactor || (blockageValue == optimalRoadLaneBlockageFactor && blockageValueNext < optimalRoadLaneBlockageFactorNext))
            {
                optimalRoadLaneBlockageFactor = blockageValue;
                optimalRoadLaneBlockageFactorNext = blockageValueNext;
                optimalRoadLane = currentLane - i;
            }

            // Lanes 9 and above are out of range and are likewise scored int.MaxValue.
            blockageValue = (currentLane + i < 9) ? blockageArray[currentTile + ((currentLane + i) * mapLengthInTiles)] : int.MaxValue;
            blockageValueNext = (currentLane + i < 9) ? blockageArray[(currentTile + 1) + ((currentLane + i) * mapLengthInTiles)] : int.MaxValue;

            if (blockageValue < optimalRoadLaneBlockageFactor || (blockageValue == optimalRoadLaneBlockageFactor && blockageValueNext < optimalRoadLaneBlockageFactorNext))
            {
                optimalRoadLaneBlockageFactor = blockageValue;
                optimalRoadLaneBlockageFactorNext = blockageValueNext;
                optimalRoadLane = currentLane + i;
            }
        }
        return optimalRoadLane;
    }

    /// <summary>
    /// Picks the lane within laneDistanceToConsider whose airResistanceBubbleArray value at
    /// currentTile is largest. The current lane is kept unless another lane is strictly greater,
    /// and out-of-range lanes score int.MinValue, so they never win.
    /// </summary>
    internal static int WhichRoadLaneHasLowestAirResistance(int currentLane, int currentTile, int mapLengthInTiles, int[] airResistanceBubbleArray, int laneDistanceToConsider)
    {
        int optimalRoadLane = currentLane;
        int optimalRoadLaneResistanceFactor = airResistanceBubbleArray[currentTile + (currentLane * mapLengthInTiles)];

        for (int i = 1; i <= laneDistanceToConsider; i++)
        {
            int airResistanceBubbleValue = (currentLane >= i) ? airResistanceBubbleArray[currentTile + ((currentLane - i) * mapLengthInTiles)] : int.MinValue;

            //find optimal road for helping the escapee
            if (airResistanceBubbleValue > optimalRoadLaneResistanceFactor)
            {
                optimalRoadLaneResistanceFactor = airResistanceBubbleValue;
                optimalRoadLane = currentLane - i;
            }

            // currentLane < 9 - i is the same bound as currentLane + i < 9, which keeps the upper
            // lane inside lanes 0 to 8.
            airResistanceBubbleValue = (currentLane < 9 - i) ? airResistanceBubbleArray[currentTile + ((currentLane + i) * mapLengthInTiles)] : int.MinValue;

            //find optimal road for helping the escapee
            if (airResistanceBubbleValue > optimalRoadLaneResistanceFactor)
            {
                optimalRoadLaneResistanceFactor = airResistanceBubbleValue;
                optimalRoadLane = currentLane + i;
            }

        }
        return optimalRoadLane;
    }
}
