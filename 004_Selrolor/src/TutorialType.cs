// "id" of the tutorials sheet; the tutorial state saves each by number
public enum TutorialType
{
    NONE = 0,
    ONE_ON_ONE = 1
}
