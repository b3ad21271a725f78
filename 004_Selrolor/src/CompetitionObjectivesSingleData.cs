// One of a competition's current objectives (CompetitionObjectivesData.GetCurrentObjectives): its target and progress.
public class CompetitionObjectivesSingleData
{
    public CareerObjectiveType Type;
    public int TargetValue;
    public int CurrentValue;
    public int TargetValueSpecial;

    // icon in the objectives icons bundle, numbered as the stage objectives' icons (top X "2", sprint "4", mountain "5")
    public string ImageName
    {
        get
        {
            switch (Type)
            {
                case CareerObjectiveType.BE_TOP_X_STAGE_RANKING:
                    return "2";
                case CareerObjectiveType.BE_TOP_X_TIME_RANKING:
                case CareerObjectiveType.DEFEND_TIME_RANKING_JERSEY:
                    return "3";
                case CareerObjectiveType.SPRINT_POINTS:
                case CareerObjectiveType.BE_TOP_X_SPRINT_RANKING:
                case CareerObjectiveType.DEFEND_SPRINT_RANKING_JERSEY:
                    return "4";
                case CareerObjectiveType.MOUNTAIN_POINTS:
                case CareerObjectiveType.BE_TOP_X_MOUNTAIN_RANKING:
                case CareerObjectiveType.DEFEND_MOUNTAIN_RANKING_JERSEY:
                    return "5";
                default:
                    return "1";
            }
        }
    }

    // the ranking the objective is about: the energy screen orders the riders by it
    public JerseyType RelatedToJersey
    {
        get
        {
            switch (Type)
            {
                case CareerObjectiveType.SPRINT_POINTS:
                case CareerObjectiveType.BE_TOP_X_SPRINT_RANKING:
                case CareerObjectiveType.DEFEND_SPRINT_RANKING_JERSEY:
                    return JerseyType.SPRINT_RANKING_JERSEY;
                case CareerObjectiveType.MOUNTAIN_POINTS:
                case CareerObjectiveType.BE_TOP_X_MOUNTAIN_RANKING:
                case CareerObjectiveType.DEFEND_MOUNTAIN_RANKING_JERSEY:
                    return JerseyType.MOUNTAIN_RANKING_JERSEY;
                default:
                    return JerseyType.TIME_RANKING_JERSEY;
            }
        }
    }
}
