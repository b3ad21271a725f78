/*
 * Derives bike-wide effect totals and part lookups by level from five ItemDatabase.Instance part
 * lists: frames, handlebars, pedals, shifters and wheels. Each Maximum...Effect property sums one
 * influence over every entry of the five matching UpgradesDone lists. Each BasicBike...Effect
 * property sums only the index 0 entry of each list. Both kinds cache their first positive result.
 * GetBikeParts maps a BikePartType to its list, and the level methods build on it, so levels are
 * 1-based positions in those lists.
 */
using FenvaLin.ResourcesManagement;
using System.Collections.Generic;

public class BikeStaticData
{
    /// <summary>
    /// These fields are static, unlike the maximum caches below, so every BikeStaticData instance
    /// shares one basic-bike total for the rest of the process. A value of -1 marks it as not yet
    /// computed.
    /// </summary>
    private static int _basicBikeFlatEffect = -1;
    private static int _basicBikeMountainEffect = -1;
    private static int _basicBikeFinishingEffect = -1;
    private static int _basicBikeAerodynamicsEffect = -1;

    /// <summary>
    /// Per-instance cache for MaximumFlatEffect, where -1 means not yet computed. The other three
    /// maximum properties follow the same pattern, each with its own field.
    /// </summary>
    private int _maximumFlatEffect = -1;
    public int MaximumFlatEffect
    {
        get
        {
            // Only a positive total counts as cached, so a sum of zero or below is recomputed on
            // every read.
            if (_maximumFlatEffect > 0)
                return _maximumFlatEffect;
            
            // Resetting to 0 here keeps the -1 sentinel, or a previous non-positive sum, from
            // being added into the new total.
            _maximumFlatEffect = 0;
            // Each loop runs over the count of the part list but reads the parallel UpgradesDone
            // list, so every UpgradesDone list needs at least as many entries as its part list.
            // Example: 5 frames with flat influences 1 to 5 and all other lists empty give a total
            // of 15.
            for (int i = 0; i < ItemDatabase.Instance.I_Frames.Count; i++)
                _maximumFlatEffect += ItemDatabase.Instance.I_Frames_UpgradesDone[i].FlatEffectInfluence;
            for (int i = 0; i < ItemDatabase.Instance.I_Handlebars.Count; i++)
                _maximumFlatEffect += ItemDatabase.Instance.I_Handlebars_UpgradesDone[i].FlatEffectInfluence;
            for (int i = 0; i < ItemDatabase.Instance.I_Pedals.Count; i++)
                _maximumFlatEffect += ItemDatabase.Instance.I_Pedals_UpgradesDone[i].FlatEffectInfluence;
            for (int i = 0; i < ItemDatabase.Instance.I_Shifters.Count; i++)
                _maximumFlatEffect += ItemDatabase.Instance.I_Shifters_UpgradesDone[i].FlatEffectInfluence;
            for (int i = 0; i < ItemDatabase.Instance.I_Wheels.Count; i++)
                _maximumFlatEffect += ItemDatabase.Instance.I_Wheels_UpgradesDone[i].FlatEffectInfluence;
            
            return _maximumFlatEffect;
        }
    }

    private int _maximumMountainEffect = -1;
    /// <summary>
    /// Same scheme as MaximumFlatEffect, summing MountainEffectInfluence into its own per-instance
    /// cache.
    /// </summary>
    public int MaximumMountainEffect
    {
        get
        {
            if (_maximumMountainEffect > 0)
                return _maximumMountainEffect;
            
            _maximumMountainEffect = 0;
            for (int i = 0; i < ItemDatabase.Instance.I_Frames.Count; i++)
                _maximumMountainEffect += ItemDatabase.Instance.I_Frames_UpgradesDone[i].MountainEffectInfluence;
            for (int i = 0; i < ItemDatabase.Instance.I_Handlebars.Count; i++)
                _maximumMountainEffect += ItemDatabase.Instance.I_Handlebars_UpgradesDone[i].MountainEffectInfluence;
            for (int i = 0; i < ItemDatabase.Instance.I_Pedals.Count; i++)
                _maximumMountainEffect += ItemDatabase.Instance.I_Pedals_UpgradesDone[i].MountainEffectInfluence;
            for (int i = 0; i < ItemDatabase.Instance.I_Shifters.Count; i++)
                _maximumMountainEffect += ItemDatabase.Instance.I_Shifters_UpgradesDone[i].MountainEffectInfluence;
            for (int i = 0; i < ItemDatabase.Instance.I_Wheels.Count; i++)
                _maximumMountainEffect += ItemDatabase.Instance.I_Wheels_UpgradesDone[i].MountainEffectInfluence;
            
            return _maximumMountainEffect;
        }
    }

    private int _maximumFinishingEffect = -1;
    /// <summary>
    /// Same scheme, summing FinishingEffectInfluence.
    /// </summary>
    public int MaximumFinishingEffect
    {
        get
        {
            if (_maximumFinishingEffect > 0)
                return _maximumFinishingEffect;
            
            _maximumFinishingEffect = 0;
            for (int i = 0; i < ItemDatabase.Instance.I_Frames.Count; i++)
                _maximumFinishingEffect += ItemDatabase.Instance.I_Frames_UpgradesDone[i].FinishingEffectInfluence;
            for (int i = 0; i < ItemDatabase.Instance.I_Handlebars.Count; i++)
                _maximumFinishingEffect += ItemDatabase.Instance.I_Handlebars_UpgradesDone[i].FinishingEffectInfluence;
            for (int i = 0; i < ItemDatabase.Instance.I_Pedals.Count; i++)
                _maximumFinishingEffect += ItemDatabase.Instance.I_Pedals_UpgradesDone[i].FinishingEffectInfluence;
            for (int i = 0; i < ItemDatabase.Instance.I_Shifters.Count; i++)
                _maximumFinishingEffect += ItemDatabase.Instance.I_Shifters_UpgradesDone[i].FinishingEffectInfluence;
            for (int i = 0; i < ItemDatabase.Instance.I_Wheels.Count; i++)
                _maximumFinishingEffect += ItemDatabase.Instance.I_Wheels_UpgradesDone[i].FinishingEffectInfluence;
            
            return _maximumFinishingEffect;
        }
    }

    private int _maximumAerodynamicsEffect = -1;
    /// <summary>
    /// Same scheme, summing AerodynamicsEffectInfluence.
    /// </summary>
    public int MaximumAerodynamicsEffect
    {
        get
        {
            if (_maximumAerodynamicsEffect > 0)
                return _maximumAerodynamicsEffect;
            
            _maximumAerodynamicsEffect = 0;
            for (int i = 0; i < ItemDatabase.Instance.I_Frames.Count; i++)
                _maximumAerodynamicsEffect += ItemDatabase.Instance.I_Frames_UpgradesDone[i].AerodynamicsEffectInfluence;
            for (int i = 0; i < ItemDatabase.Instance.I_Handlebars.Count; i++)
                _maximumAerodynamicsEffect += ItemDatabase.Instance.I_Handlebars_UpgradesDone[i].AerodynamicsEffectInfluence;
            for (int i = 0; i < ItemDatabase.Instance.I_Pedals.Count; i++)
                _maximumAerodynamicsEffect += ItemDatabase.Instance.I_Pedals_UpgradesDone[i].AerodynamicsEffectInfluence;
            for (int i = 0; i < ItemDatabase.Instance.I_Shifters.Count; i++)
                _maximumAerodynamicsEffect += ItemDatabase.Instance.I_Shifters_UpgradesDone[i].AerodynamicsEffectInfluence;
            for (int i = 0; i < ItemDatabase.Instance.I_Wheels.Count; i++)
                _maximumAerodynamicsEffect += ItemDatabase.Instance.I_Wheels_UpgradesDone[i].AerodynamicsEffectInfluence;
            
            return _maximumAerodynamicsEffect;
        }
    }

    /// <summary>
    /// Sums the flat influence of the index 0 upgrade entry of each of the five part types, so
    /// every UpgradesDone list must be non-empty.
    /// </summary>
    public int BasicBikeFlatEffect
    {
        get
        {
            // The value is cached in a static field, so once it is positive it no longer follows
            // later changes to the item database, for this instance or any other.
            if (_basicBikeFlatEffect > 0)
                return _basicBikeFlatEffect;
            
            // Example: index 0 entries of 2, 1, 1, 3 and 3 give 10, which is then cached.
            _basicBikeFlatEffect = ItemDatabase.Instance.I_Frames_UpgradesDone[0].FlatEffectInfluence
                                        + ItemDatabase.Instance.I_Handlebars_UpgradesDone[0].FlatEffectInfluence
                                        + ItemDatabase.Instance.I_Pedals_UpgradesDone[0].FlatEffectInfluence
                                        + ItemDatabase.Instance.I_Shifters_UpgradesDone[0].FlatEffectInfluence
                                        + ItemDatabase.Instance.I_Wheels_UpgradesDone[0].FlatEffectInfluence;
            
            return _basicBikeFlatEffect;
        }
    }

    /// <summary>
    /// Same as BasicBikeFlatEffect but for mountain influence, with its own static cache.
    /// </summary>
    public int BasicBikeMountainEffect
    {
        get
        {
            if (_basicBikeMountainEffect > 0)
                return _basicBikeMountainEffect;
            
            _basicBikeMountainEffect = ItemDatabase.Instance.I_Frames_UpgradesDone[0].MountainEffectInfluence
                                        + ItemDatabase.Instance.I_Handlebars_UpgradesDone[0].MountainEffectInfluence
                                        + ItemDatabase.Instance.I_Pedals_UpgradesDone[0].MountainEffectInfluence
                                        + ItemDatabase.Instance.I_Shifters_UpgradesDone[0].MountainEffectInfluence
                                        + ItemDatabase.Instance.I_Wheels_UpgradesDone[0].MountainEffectInfluence;
            
            return _basicBikeMountainEffect;
        }
    }

    /// <summary>
    /// Same as BasicBikeFlatEffect but for finishing influence.
    /// </summary>
    public int BasicBikeFinishingEffect
    {
        get
        {
            if (_basicBikeFinishingEffect > 0)
                return _basicBikeFinishingEffect;
            
            _basicBikeFinishingEffect = ItemDatabase.Instance.I_Frames_UpgradesDone[0].FinishingEffectInfluence
                                        + ItemDatabase.Instance.I_Handlebars_UpgradesDone[0].FinishingEffectInfluence
                                        + ItemDatabase.Instance.I_Pedals_UpgradesDone[0].FinishingEffectInfluence
                                        + ItemDatabase.Instance.I_Shifters_UpgradesDone[0].FinishingEffectInfluence
                                        + ItemDatabase.Instance.I_Wheels_UpgradesDone[0].FinishingEffectInfluence;
            
            return _basicBikeFinishingEffect;
        }
    }

    /// <summary>
    /// Same as BasicBikeFlatEffect but for aerodynamics influence.
    /// </summary>
    public int BasicBikeAerodynamicsEffect
    {
        get
        {
            if (_basicBikeAerodynamicsEffect > 0)
                return _basicBikeAerodynamicsEffect;
            
            _basicBikeAerodynamicsEffect = ItemDatabase.Instance.I_Frames_UpgradesDone[0].AerodynamicsEffectInfluence
                                        + ItemDatabase.Instance.I_Handlebars_UpgradesDone[0].AerodynamicsEffectInfluence
                                        + ItemDatabase.Instance.I_Pedals_UpgradesDone[0].AerodynamicsEffectInfluence
                                        + ItemDatabase.Instance.I_Shifters_UpgradesDone[0].AerodynamicsEffectInfluence
                                        + ItemDatabase.Instance.I_Wheels_UpgradesDone[0].AerodynamicsEffectInfluence;
            
            return _basicBikeAerodynamicsEffect;
        }
    }


    /// <summary>
    /// Returns the part one level above currentLevel, clamped to the last part once the top is
    /// reached. Valid input runs from 0 to the part count.
    /// </summary>
    public BikePartItem GetNextPart(BikePartType part, int currentLevel)
    {
        // Here (currentLevel + 1) is the next level, and the -1 turns it into a list index, so the
        // result is simply currentLevel. Example: currentLevel 2 gives index 2, which is the level
        // 3 part.
        int usableIndex = ((currentLevel + 1) - 1);
        
        if (usableIndex < GetMaximumLevel(part))
            return GetBikeParts(part)[usableIndex];
        else
            return GetBikeParts(part)[usableIndex - 1];  //max level reached
    }

    /// <summary>
    /// Finds the part at a 1-based level by asking GetNextPart for the level below it. Example:
    /// level 3 becomes currentLevel 2, which gives index 2. Valid levels run from 1 to count+1, and
    /// count+1 also yields the last part.
    /// </summary>
    public BikePartItem GetPart(BikePartType part, int level)
    {
        return (GetNextPart(part, (level - 1)));
    }

    /// <summary>
    /// Example: a part type with 5 entries tops out at level 5.
    /// </summary>
    public int GetMaximumLevel(BikePartType part)
    {
        return GetBikeParts(part).Count;
    }

    /// <summary>
    /// Returns the database's own list object rather than a copy.
    /// </summary>
    private List<BikePartItem> GetBikeParts(BikePartType type)
    {   
        switch (type)
        {
            case BikePartType.FRAME:
                return ItemDatabase.Instance.I_Frames;

            case BikePartType.HANDLEBAR:
                return ItemDatabase.Instance.I_Handlebars;

            case BikePartType.PEDAL:
                return ItemDatabase.Instance.I_Pedals;

            case BikePartType.SHIFTER:
                return ItemDatabase.Instance.I_Shifters;

            case BikePartType.WHEEL:
                return ItemDatabase.Instance.I_Wheels;

            // For any other type this returns null, so GetMaximumLevel, GetNextPart and GetPart
            // throw a NullReferenceException.
            default:
                return null;
        }
    }
}
