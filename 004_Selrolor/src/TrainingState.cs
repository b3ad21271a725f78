/*
 * Tracks one running training upgrade, taking its dates and base speed-up price from an
 * ItemUpgrade. The price to finish early comes from the remaining server time and three static
 * factors, which SetSpeedUpFactors must set first.
 */
using Selrolor.Belvinia.Entities;
using System;
using UnityEngine;

public class TrainingState
{
    static float speedUpFactorA;
    static float speedUpFactorB;
    static float speedUpFactorC;

    public TrainingState(ItemUpgrade item, int cyclistId, int targetLevel, int slot)
    {
        UpgradedItem = item;
        TrainingId = item.Id;
        CyclistId = cyclistId;
        TargetLevel = targetLevel;
        Slot = slot;
        SpeedUpPriceFactor = item.UpgradePrice.BaseSpeedupPrice["C_HARD"];
        StartTime = item.StartDate;
        EndTime = item.EndDate;
    }

    public ItemUpgrade UpgradedItem { get; private set; }

    public string TrainingId { get; private set; }

    public int CyclistId { get; private set; }

    public int TargetLevel { get; private set; }

    public int Slot { get; private set; }

    public uint SpeedUpPriceFactor { get; private set; }

    public DateTime StartTime { get; private set; }

    public DateTime EndTime { get; private set; }

    public int TotalTimeInSeconds
    {
        get
        {
            return (int)EndTime.Subtract(StartTime).TotalSeconds;
        }
    }

    public int RemainingTimeInSeconds
    {
        get
        {
            // Measured against ServerTime.Now and clamped to 0 once the end time has passed.
            return Math.Max( (int)EndTime.Subtract(ServerTime.Now).TotalSeconds, 0);
        }
    }

    public int CurrentSpeedUpPrice
    {
        get   
        {
            int t = RemainingTimeInSeconds;
            // Floors A·t^B + C, multiplies by the base factor, rounds, and keeps at least 1. For
            // example, A 2, B 0.5, C 1, t 100 and factor 3 give floor(21)·3 = 63.
            return Mathf.Max(1, Mathf.RoundToInt(Mathf.FloorToInt(speedUpFactorA * Mathf.Pow(t, speedUpFactorB) + speedUpFactorC) * SpeedUpPriceFactor));
        }
    }

    public static void SetSpeedUpFactors(float A, float B, float C)
    {
        speedUpFactorA = A;
        speedUpFactorB = B;
        speedUpFactorC = C;
    }

    public Price GetCurrentSpeedUpPrice()
    {
        Price currentSpeedupPrice = new Price();
        currentSpeedupPrice.Add("C_HARD", (uint)CurrentSpeedUpPrice);
        
        return currentSpeedupPrice;
    }
}
