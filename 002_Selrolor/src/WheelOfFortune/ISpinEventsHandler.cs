namespace Selrolor.WheelOfFortune
{
    /// <summary>
    /// Told by the wheel when a spin starts, fails or ends.
    /// </summary>
    public interface ISpinEventsHandler
    {
        void OnSpinStarted();
        void OnSpinFailure();
        void OnSpinFinished();
    }
}
