using Selrolor.Belvinia.Entities;

namespace FenvaLin.ResourcesManagement
{
    // A bike part of one type and level: an item with the properties "Type" (a BikePartType name), "Level"
    // and "Image" ("bundle:image").
    public class BikePartItem : InventoryItem
    {
        public BikePartItem(Item _belviniaItem) : base(_belviniaItem)
        {
            Type = (BikePartType)System.Enum.Parse(typeof(BikePartType), GetItemType());
            Level = GetItemLevel();

            string[] image = belviniaItem.Properties["Image"].ToString().Split(':');
            BundleName = image[0];
            ImageName = image[1];
        }

        public BikePartType Type { get; private set; }
        public int Level { get; private set; }
        public string BundleName { get; private set; }
        public string ImageName { get; private set; }

        public string Name
        {
            get { return belviniaItem.Content.Name; }
        }

        public string ItemName
        {
            get { return label; }
        }
    }
}
