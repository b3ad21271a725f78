// A filter tab of the ranking lists: a slider button that is lit when its filter is chosen
public class TeamButtonsTabs : SliderButton
{
}
