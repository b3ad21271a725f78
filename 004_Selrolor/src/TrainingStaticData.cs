/*
 * Per-level training record of duration, prices and benefits; Item is set only by the constructor.
 */
using Selrolor.Belvinia.Entities;

public class TrainingStaticData
{
    public int TrainingLevel;
    public uint DurationInSeconds;
    public uint SoftCurrencyPrice;
    public uint SpeedUpFullHardCurrencyPrice;
    public Price TrainingPrice;
    public Price SpeedupPrice;

    public TrainingBenefits Benefits;

    public Selrolor.Belvinia.Entities.Item Item { get; private set; }

    public TrainingStaticData(TrainingBenefits _benefits, Item _item)
    {
        Benefits = _benefits;
        Item = _item;
    }
}
