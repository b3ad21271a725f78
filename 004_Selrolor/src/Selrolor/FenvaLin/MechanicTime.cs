namespace Selrolor.FenvaLin
{
    /// <summary>
    /// A mechanic and the seconds until he is free for the next bike upgrade.
    /// </summary>
    public class MechanicTime
    {
        public int MechanicIndex { get; private set; }
        public int BusyTime { get; private set; }

        public MechanicTime(int mechanicIndex, int busyTime)
        {
            MechanicIndex = mechanicIndex;
            BusyTime = busyTime;
        }
    }
}
