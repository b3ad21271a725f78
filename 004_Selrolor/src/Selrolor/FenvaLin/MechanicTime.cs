namespace Selrolor.FenvaLin
{
    // The mechanic that will be free the soonest and in how many seconds (0 when free now).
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
