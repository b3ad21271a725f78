/*
 * Wraps a rider card's level and a loose stat dictionary, and reads the benefits from two effect
 * keys; a missing key gives 0 instead of an error.
 */
using Selrolor.Belvinia.Entities;
using System;
using System.Collections.Generic;

public class TrainingBenefits
{
    const string TRAIN_EFFECT_1 = "train_effect1"; //for flat trainings
    const string TRAIN_EFFECT_2 = "train_effect2"; //for mountain trainings


    public TrainingBenefits(string cyclistId, int level, Dictionary<string, object> stats)
    {
        CyclistId = cyclistId;
        CardLevel = level;
        Stats = stats;

        // A null dictionary becomes an empty one, so every benefit getter returns 0.
        if (Stats == null)
            Stats = new Dictionary<string, object>();
    }

    public string CyclistId { get; private set; }

    public int CardLevel { get; private set; }

    public Dictionary<string, object> Stats { get; private set; }

    public int Stars
    {
        get
        {
            // Integer division: level 37 gives 3 stars, and any level below 10 gives none.
            return CardLevel / 10;
        }
    }

    public float FlatBenefit
    {
        get
        {
            if( Stats.ContainsKey(TRAIN_EFFECT_1) )
                return Convert.ToSingle(Stats[TRAIN_EFFECT_1]);
            return 0f;
        }
    }

    public float MountainBenefit
    {
        get
        {
            if (Stats.ContainsKey(TRAIN_EFFECT_2))
                return Convert.ToSingle(Stats[TRAIN_EFFECT_2]);
            return 0f;
        }
    }

    public float DeterminationBenefit
    {
        get
        {
            // The average of both effects, and 0 unless both keys exist: effects 4 and 6 give 5.
            // Cooperation and finishing use the same formula.
            if (Stats.ContainsKey(TRAIN_EFFECT_1) && Stats.ContainsKey(TRAIN_EFFECT_2))
                return (Convert.ToSingle(Stats[TRAIN_EFFECT_1]) + Convert.ToSingle(Stats[TRAIN_EFFECT_2])) / 2f;
            return 0f;
        }
    }

    public float CooperationBenefit
    {
        get
        {
            if (Stats.ContainsKey(TRAIN_EFFECT_1) && Stats.ContainsKey(TRAIN_EFFECT_2) )
                return (Convert.ToSingle(Stats[TRAIN_EFFECT_1]) + Convert.ToSingle(Stats[TRAIN_EFFECT_2])) / 2f;
            return 0f;
        }
    }

    public float FinishingBenefit
    {
        get
        {
            if (Stats.ContainsKey(TRAIN_EFFECT_1) && Stats.ContainsKey(TRAIN_EFFECT_2))
                return (Convert.ToSingle(Stats[TRAIN_EFFECT_1]) + Convert.ToSingle(Stats[TRAIN_EFFECT_2])) / 2f;
            return 0f;
        }
    }
}
