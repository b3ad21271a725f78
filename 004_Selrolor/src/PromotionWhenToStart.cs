/// <summary>
/// When a promotion may start (the promotions sheet's "when to show" number).
/// </summary>
public enum PromotionWhenToStart
{
    SCREEN_EXIT = 0,
    GAME_LAUNCH = 1,
    AFTER_GAMEPLAY = 2,
    ON_GAME_LAUNCH_OR_AFTER_GAMEPLAY = 3,
    AFTER_PURCHASE = 4
}
