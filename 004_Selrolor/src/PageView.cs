using System.Collections.Generic;
using UnityEngine;

// The pages of a screen, shown one at a time (the shop's pages, the team screen's pages)
public class PageView : MonoBehaviour
{
	[System.Serializable]
	public class PageContent
	{
		public string label;
		public RectTransform container;
	}

	public List<PageContent> contentList;

	public PageContent currentContent;

	public void GoTo(int id)
	{
		for (int i = 0; i < contentList.Count; i++)
		{
			contentList[i].container.gameObject.SetActive(i == id);
		}
		currentContent = contentList[id];
	}
}
