/// <summary>
/// A modal that offers a survey. Setup stores the survey data and opens it. Confirming closes it
/// and opens the survey in PlayerSurveyHandler, ignoring just closes it, and cancelling closes it
/// and records that survey's Id as filled. Transitioning out disables the modal.
/// </summary>
public class SurveyQuestionModal : AbstractModalController
{
    private SurveyStaticData surveyData;
    
    public void Setup(SurveyStaticData data)
    {
        surveyData = data;
        Open();
    }

    public void CustomConfirm()
    {
        onConfirm();
        ((FENVALINScreenManager)ScreenManager.Instance).PlayerSurveyHandler.OpenSurvey(surveyData);
    }

    public void CustomIgnore()
    {
        onConfirm();
    }

    public void CustomCancel()
    {
        onConfirm();

        Singleton<FenvaLin.Player.PlayerProfile>.Instance.SetSurveyFilled(surveyData.Id);
    }

    #region UIElement

    public override void TransitionOut(UIManager.IInteractiveElement _nextScreen = null, System.Collections.Generic.List<System.Action> callbacks = null)
    {
        this.Disable();
    }

    #endregion UIElement
}
