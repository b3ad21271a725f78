/*
 * Drives a rest-day panel for the selected competition. It switches between available and
 * unavailable layouts, shows the replacements left, and blocks the team controller's listeners
 * when no replacements remain or the rest day cannot be used. Awake turns off the team
 * controller's automatic build before Start marks it as a rest day and shows the points.
 */
using Selrolor.Belvinia.Services;
using Selrolor.Resources;
using Selrolor.FenvaLin;
using Selrolor.FenvaLin.Constants;
using Selrolor.FenvaLin.Enums;
using Selrolor.FenvaLin.State_Data;
using Selrolor.FenvaLin.Static_Data;
using System;
using FenvaLin.Localization;
using FenvaLin.Managers;
using FenvaLin.ResourcesManagement.Loading;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class RestDaysController : MonoBehaviour {

    public TeamController TeamController;
    public GameObject AvaliableTopContainer;
    public GameObject AvaliableBottom;
    public GameObject NotAvaliableTopContainer;
    public GameObject NotAvaliableBottomContainer;

    public TMPro.TextMeshProUGUI PointsAvaliable1;
    public TMPro.TextMeshProUGUI PointsAvaliable2;

    public TMPro.TextMeshProUGUI ToAvaliableDescription;

    public TMPro.TextMeshProUGUI LabelTitle;

    private CompetitionStateData competitionStateData;
    /// <summary>
    /// Read by DisableRestDays to compare this rest day's stage number with the competition's
    /// current stage.
    /// </summary>
    public EtapeStaticData EtapeStaticData { get; internal set; }
    public Button ConfirmButton;
    public TMPro.TextMeshProUGUI ConfirmLabel;
    public int id;
    public GameObject Blocker;

    private void Awake()
    {
        TeamController.AutoBuild = false;
    }
    void Start () {
        TeamController.isRestDay = true;
        UpdatePoints();
    }

    /// <summary>
    /// Shows the available layout, stores the id, reloads the competition, sets the confirm text
    /// and removes the blocker.
    /// </summary>
    public void SetAvaliableState(int _id)
    {
        id = _id;
        NotAvaliableTopContainer.SetActive(false);
        NotAvaliableBottomContainer.SetActive(false);

        AvaliableTopContainer.SetActive(true);
        AvaliableBottom.SetActive(true);

        competitionStateData = GameDataManager.Instance.CareerStateData.GetSelectedCompetition();

        ConfirmLabel.text = "Keep your team";
        Blocker.SetActive(false);
    }

    public void SetNotAvaliableState()
    {
        NotAvaliableTopContainer.SetActive(true);
        NotAvaliableBottomContainer.SetActive(true);

        AvaliableTopContainer.SetActive(false);
        AvaliableBottom.SetActive(false);
    }


    /// <summary>
    /// Changes the confirm text once the team has been edited, and skips this when no label is
    /// assigned.
    /// </summary>
    public void ChangesMade()
    {
        if(ConfirmLabel!=null)
        ConfirmLabel.text = "Confirm Changes";

    }
    public void UpdatePoints()
    {
        // The competition is reloaded on each call, so the counts reflect the current selection.
        competitionStateData = GameDataManager.Instance.CareerStateData.GetSelectedCompetition();

        if (PointsAvaliable1 != null && PointsAvaliable2 !=null)
        {
            PointsAvaliable1.text = competitionStateData.ReplacementsLeft.ToString();
            PointsAvaliable2.text = competitionStateData.ReplacementsLeft.ToString();
        }

        // Listeners are blocked when zero or fewer replacements remain, and nothing here unblocks
        // them.
        if(competitionStateData.ReplacementsLeft<=0 && TeamController!=null)
        {
            TeamController.blockListeners = true;
        }
    }

    /// <summary>
    /// Blocks input and shows the unavailable layout. Its text says whether the rest days have
    /// passed or how many stages remain until they come.
    /// </summary>
    internal void DisableRestDays()
    {
        Blocker.SetActive(true);
        competitionStateData = GameDataManager.Instance.CareerStateData.GetSelectedCompetition();
        TeamController.blockListeners = true;
        SetNotAvaliableState();
        // When the current stage is past this rest day's stage, the rest days have passed.
        if (competitionStateData.CurrentEtapeNumber> EtapeStaticData.EtapeNumber)
        {
            ToAvaliableDescription.text = LocalizationManager.Instance.GetLocalizedString("ID_REST_DAYS_PASSED");
        }
        else
        {
           // Stages left, counting both ends. For example, a rest day at stage 5 while on stage 3
           // gives 5 − 3 + 1 = 3.
           ToAvaliableDescription.text = LocalizationManager.Instance.GetLocalizedString("ID_NEXT_DAYS_WILL_BE").Replace("{1}", (EtapeStaticData.EtapeNumber - competitionStateData.CurrentEtapeNumber + 1).ToString());
        }
    }
}
