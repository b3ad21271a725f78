using System;

// Tells that a rider's training has finished; confirming goes where the caller says (the training page)
public class TrainingFinishedInfoModal : AbstractModalController
{
	public void Setup(Action onConfirm)
	{
		confirmCallback = onConfirm;
		ScreenManager.Instance.OpenInteractiveElement(this);
	}
}
