/*
 * Horizontal InfiniteScroll: positions are read along negated x, and the screen width serves as
 * the border.
 */
using UnityEngine;
using Selrolor.UI;

public class InfiniteHorizontalScroll: InfiniteScroll
{
	protected override float GetSize(RectTransform item)
	{
		// Item size includes the gap, so a minWidth of 200 and a spacing of 10 give 210.
		return item.GetComponent<UnityEngine.UI.LayoutElement>().minWidth + content.GetComponent<UnityEngine.UI.HorizontalLayoutGroup>().spacing;
	}

	protected override float GetDimension(Vector2 vector)
	{
		return vector.x;
	}

	protected override Vector2 GetVector(float value)
	{
		return new Vector2(-value, 0);
	}

	protected override float GetPos(RectTransform item)
	{
		return -item.localPosition.x - content.localPosition.x;
	}

	protected override int OneOrMinusOne()
	{
		return -1;
	}

	protected override int ScreenBorder()
	{
		return Screen.width;
	}
}
