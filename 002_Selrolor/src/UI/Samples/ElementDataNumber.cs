namespace Selrolor.UI.Samples
{
    // The sample scroll element's other half: its number in the list, as a dynamic scroller asks for it
    public partial class ElementData
    {
        public int Number;

        public int GetNumber()
        {
            return Number;
        }
    }
}
