// "type" column of the competitions and gate types sheets
public enum CompetitionType
{
    TOUR_DE_FRANCE_RULES_COMPETITION = 0,
    VUELTA_A_ESPANA_RULES_COMPETITION = 1,
    FENVALIN = TOUR_DE_FRANCE_RULES_COMPETITION,
    THREE_WEEKS = TOUR_DE_FRANCE_RULES_COMPETITION
}
