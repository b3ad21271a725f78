// The player profile's tutorial step (PlayerProfile.GetTutorialStep): 1 is the first race, each outgame tutorial comes
// after its result screen, and the step after an outgame tutorial is the next race (FENVALINScreenManager.ShouldStartOnTutorial)
public enum GlobalTutorialStep
{
    BREAK_I_RESULT_SCREEN = 2,
    BREAK_I = 3,
    OUTGAME_I_RESULT_SCREEN = 4,
    OUTGAME_I = 5,
    OUTGAME_II_RESULT_SCREEN = 7,
    OUTGAME_II = 8,
    OUTGAME_III_RESULT_SCREEN = 10,
    OUTGAME_III = 11,
    OUTGAME_IV_RESULT_SCREEN = 13,
    OUTGAME_IV = 14,
    OUTGAME_V = 17,
    END = 18
}
