/*
 * Vertical axis for InfiniteScroll: positions and offsets use y, and the screen border is
 * Screen.height. An item's size is its height plus the spacing of the VerticalLayoutGroup that
 * content must carry.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.UI
{
    public class InfiniteVerticalScroll : InfiniteScroll
    {
        protected override float GetSize(RectTransform item)
        {
            // Example: an item 120 high with spacing 10 has size 130.
            float size = item.sizeDelta.y + content.GetComponent<VerticalLayoutGroup>().spacing;
            return size;
        }

        protected override float GetDimension(Vector2 vector)
        {
            return vector.y;
        }

        protected override Vector2 GetVector(float value)
        {
            return new Vector2(0, value);
        }

        protected override float GetPos(RectTransform item)
        {
            return item.localPosition.y + content.localPosition.y;
        }

        protected override int OneOrMinusOne()
        {
            return 1;
        }

        protected override int ScreenBorder()
        {
            return Screen.height;
        }
    }
}
