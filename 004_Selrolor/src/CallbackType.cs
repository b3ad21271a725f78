public enum CallbackType
{
    ACTION_FINISHED = 0,
    ACTION_FAILED
}
