// the steps of a tutorial that the stage end waits for: the one-on-one tutorial's third round ends with the stage
// (its finish line moves the tutorial from step 28 to this one)
public static class TutorialLevel
{
    public enum ONE_ON_ONE
    {
        ROUND3_STAGE_END = 29
    }
}
