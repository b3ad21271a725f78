public enum TutorialType
{
    NONE = 0,
    ONE_ON_ONE = 1
}
