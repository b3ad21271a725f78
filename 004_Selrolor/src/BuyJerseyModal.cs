using TMPro;
using UnityEngine;

// Asks to confirm buying a jersey: its name and its price
public class BuyJerseyModal : AbstractModalController
{
	public System.Action closeCallback;

	[SerializeField]
	private TextMeshProUGUI nameLabel;

	[SerializeField]
	private TextMeshProUGUI costLabel;

	public void setData(JerseyStaticData jersey)
	{
		nameLabel.text = jersey.Name;
		costLabel.text = jersey.Cost.ToString();
	}

	public override void Close(Object param = null)
	{
		if (!opened)
		{
			return;
		}
		base.Close(param);
		if (closeCallback != null)
		{
			closeCallback();
		}
	}
}
