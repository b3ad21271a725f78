using UnityEngine;

// The store: its pages, a loading cover while a purchase runs, and the page to open at when asked for
public class ShopScreen : AbstractScreen
{
	public PageView pageView;

	public GameObject loading;

	// entered from the HUD (true) or from a popup (false), for analytics
	public bool directEnter;

	public int OverrideStarterContentId = -1;

	public void SetLoading(bool show)
	{
		loading.SetActive(show);
	}

	public void RefreshShop()
	{
		for (int i = 0; i < pageView.contentList.Count; i++)
		{
			PacksController packs = pageView.contentList[i].container.GetComponent<PacksController>();
			if (packs != null)
			{
				packs.Refresh();
			}
			PurchasePageController purchases = pageView.contentList[i].container.GetComponent<PurchasePageController>();
			if (purchases != null)
			{
				purchases.Refresh();
			}
		}
	}

	private void Update()
	{
		if (OverrideStarterContentId >= 0)
		{
			pageView.GoTo(OverrideStarterContentId);
			OverrideStarterContentId = -1;
		}
	}
}
