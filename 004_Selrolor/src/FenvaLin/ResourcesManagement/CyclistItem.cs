using Selrolor.Belvinia.Entities;

namespace FenvaLin.ResourcesManagement
{
    // A cyclist card: the item "I_Cyclist_<cyclist id>"
    public class CyclistItem : InventoryItem
    {
        public const string LABEL_PREFIX = "I_Cyclist_";

        public CyclistItem(Item _belviniaItem) : base(_belviniaItem)
        {
            CyclistId = int.Parse(label.Substring(LABEL_PREFIX.Length));
        }

        public int CyclistId { get; private set; }
    }
}
