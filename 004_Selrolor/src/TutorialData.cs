using System;
using System.Collections;
using System.Linq;

public class TutorialData
{
    public TutorialStaticData StaticData
    {
        get;
        private set;
    }

    public int CurrentStep
    {
        get;
        private set;
    }

    private Action progressedCallback;

    public TutorialData(Action _progressedCallback, TutorialStaticData _staticData)
    {
        progressedCallback = _progressedCallback;
        StaticData = _staticData;
    }

    public bool IsFinished()
    {
        return StaticData == null || StaticData.Steps.Count == 0 || CurrentStep > StaticData.Steps.Max(s => s.StepNumber);
    }

    public bool IsNeededNowForScreen(string screenName)
    {
        TutorialStepStaticData step = StaticData != null ? StaticData.Steps.Find(s => s.StepNumber == CurrentStep) : null;
        return step != null && step.ScreenToTriggerOn == screenName;
    }

    public void NextStep()
    {
        CurrentStep++;
        if (progressedCallback != null)
        {
            progressedCallback();
        }
    }

    public string SaveToJSON()
    {
        Hashtable hash = new Hashtable();
        hash["CurrentStep"] = CurrentStep;
        return MiniJSON.JsonEncode(hash);
    }

    public void LoadFromJSON(string json)
    {
        Hashtable hash = (Hashtable)MiniJSON.JsonDecode(json);
        if (hash != null && hash.ContainsKey("CurrentStep"))
        {
            CurrentStep = Convert.ToInt32(hash["CurrentStep"]);
        }
    }
}
