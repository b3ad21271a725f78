/// <summary>
/// One objective of a competition's current star: reach TargetValue (TargetValueSpecial is the rank it counts, for
/// "be in the top X" objectives); ImageName is its icon in the objectives icons bundle.
/// </summary>
public class CompetitionObjectivesSingleData
{
    public CareerObjectiveType Type;
    public int CurrentValue;
    public int TargetValue;
    public int TargetValueSpecial;

    public string ImageName
    {
        get { return Type.ToString().ToLowerInvariant(); }
    }
}
