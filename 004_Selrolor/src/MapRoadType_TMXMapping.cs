/*
 * Converts road types to and from the tile value strings used in TMX map data, in both directions.
 */
using System;
using UnityTmx;
using UnityEngine;

// Static class to map MapTile type to tmx string
public static class MapRoadType_TMXMapping
{
    /// <summary>
    /// Position in this array is the MapRoadType value, so the order must follow the enum:
    /// GetMapRoadType casts the matching index straight to the type.
    /// </summary>
    public static string[] tmxValues = {
        "2",   // MapRoadType.FLAT
        "4",   // MapRoadType.LIGHT_ASC
        "12",  // MapRoadType.LIGHT_DESC
        "6",   // MapRoadType.HARD_ASC
        "14",  // MapRoadType.HARD_DESC
        "40",  // MapRoadType.START
        "41"   // MapRoadType.END
    };

    public static MapRoadType GetMapRoadType(string tmx_value)
    {
        for (int i = 0; i < tmxValues.Length; i++)
        {
            if (tmx_value.Equals(tmxValues[i]))
            {
                return (MapRoadType)i;
            }
        }

        // A null argument throws in the Equals call above; an unknown string ends here as FLAT.
        return MapRoadType.FLAT;
    }

    /// <summary>
    /// START and END have no case, so they fall to the default and come back as "2", not "40" or
    /// "41".
    /// </summary>
    public static string GetMapRoadString(MapRoadType type)
    {
        switch(type) {

            // Normal road types
            case MapRoadType.FLAT: 
            default:
                return "2";

            case MapRoadType.LIGHT_ASC:
                return "4";

            case MapRoadType.LIGHT_DESC:
                return "12";

            case MapRoadType.HARD_ASC:
                return "6";

            case MapRoadType.HARD_DESC:
                return "14";
        }
            
            
    }
}
