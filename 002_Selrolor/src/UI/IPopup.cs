namespace Selrolor.UI
{
    public interface IPopup
    {
        void Show(string _message);
    }
}
