// "when" of the promotions sheet (PromotionStaticData.WhenToShow), and what just happened in the game
public enum PromotionWhenToStart
{
    SCREEN_EXIT = 0,
    GAME_LAUNCH = 1,
    AFTER_GAMEPLAY = 2,
    ON_GAME_LAUNCH_OR_AFTER_GAMEPLAY = 3,
    AFTER_PURCHASE = 4
}
