namespace Selrolor.UI
{
    // An element of a dynamic scroller, known by its number in the list
    public interface IGetNumber
    {
        int GetNumber();
    }
}
