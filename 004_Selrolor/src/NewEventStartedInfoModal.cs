using System;
using Selrolor.FenvaLin;
using TMPro;
using UnityEngine;

// Tells that a pack event has started or is coming soon; only a started event can be gone to
public class NewEventStartedInfoModal : AbstractModalController
{
	[SerializeField]
	private TextMeshProUGUI eventNameLabel;

	[SerializeField]
	private GameObject startedInfo;

	[SerializeField]
	private GameObject comingSoonInfo;

	public void Setup(PackEventStaticData eventData, bool comingSoon, Action onConfirm, Action onCancel)
	{
		eventNameLabel.text = eventData.EventNameLocalized;
		startedInfo.SetActive(!comingSoon);
		comingSoonInfo.SetActive(comingSoon);
		confirmCallback = onConfirm;
		cancelCallback = onCancel;
		ScreenManager.Instance.OpenInteractiveElement(this);
	}
}
