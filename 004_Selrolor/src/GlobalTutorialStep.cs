// the player profile's TUTORIAL_STEP values; the in-game tutorials sit between them (1, 6, 9, 12, 15)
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
