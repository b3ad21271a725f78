namespace Selrolor.WheelOfFortune
{
    /// <summary>
    /// One field of the wheel: Quantity of Name, drawn with its Probability; Order is its place on the wheel.
    /// </summary>
    public class WoFReward
    {
        public int Order { get; private set; }
        public string Name { get; private set; }
        public int Quantity { get; private set; }
        public float Probability { get; private set; }

        public WoFReward(int order, string name, int quantity, float probability)
        {
            Order = order;
            Name = name;
            Quantity = quantity;
            Probability = probability;
        }
    }
}
