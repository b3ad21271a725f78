/*
 * Shows the player's first team before the first stage and starts that stage. TransitionIn builds
 * five cards, shows their average overall rating and hides the shared UI. ButtonAction resets the
 * career state and selects competition 1012. Once that competition's data is loaded, it sets the
 * competition up with a new player team and loads the gameplay scene.
 */
using System.Collections.Generic;
using GameAnalyticsSDK;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ShowTeamScreen : AbstractScreen
{
    public RectTransform CardsParent;

    public GameObject PrefabCard;

    public List<CyclistCardView> ListCyclists;

    public TextMeshProUGUI averageLabel;

    public Button StartButton;

    public FENVALINScreenManager FENVALINScreenManager;

    public bool forceToMainMenu = false;

    public TextMeshProUGUI infoText;

    static System.Action bgl;

    public override void TransitionIn()
    {
        base.TransitionIn();

        TeamData td = Singleton<GameDataManager>.Instance.PlayerStateData.TeamDataList[0];
        ListCyclists = new List<CyclistCardView>();

        // Exactly five cards are built from the first five cyclists, so the first team needs at
        // least five cyclists.
        for (int i = 0; i < 5; i++)
        {
            GameObject obj = Instantiate(PrefabCard) as GameObject;
            obj.transform.SetParent(CardsParent.transform, false);

            CyclistCardView cyclistCard = obj.GetComponent<CyclistCardView>();
            cyclistCard.buildCard(td.Cyclists[i]);
            cyclistCard.HideAllStates();
            cyclistCard.inTemSet = false;
            cyclistCard.updateState();
            ListCyclists.Add(cyclistCard);
        }

        updateAverage();

        (ScreenManager.Instance as FENVALINScreenManager).hideUI();
    }

    public void ButtonAction()
    {
        Singleton<GameDataManager>.Instance.CareerStateData.InitInside ();

        Singleton<GameDataManager>.Instance.CareerStateData.SetSelectedCompetition (1012);

        Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition ().LoadDynamicData (
            () => {
                // A new player team is made with no data and passed in as a first launch from
                // player selection.
                TeamData teamData = new TeamData(
                    data: null, 
                    isPlayerTeam: true, 
                    isMultiplayerTeam: false);

                Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition ().InitializeWithTeam (teamData, firstLaunchFromPlayerSelection: true);

                SceneRedirector.LoadScene ("Gameplay", "gameplay-scene");

            });

        // The analytics step is logged right after LoadDynamicData returns, not inside its
        // callback.
        GameAnalytics.NewDesignEvent("Tutorial:TutorialBeforeIngame1:Step01");
    }

    public override void Build()
    {
        base.Build();
    }

    void updateAverage()
    {
        float total = 0;

        foreach (CyclistCardView cyclistCard in ListCyclists)
        {
            CyclistData currentModel = cyclistCard.cyclistModel;
            total += currentModel.GetOverallValue();
            cyclistCard.HideAllStates();
            cyclistCard.inTemSet = false;
            cyclistCard.updateState();
            cyclistCard.HideAllStates();
        }

        // The sum is divided by 5 to match the five cards and then floored; for example, a total
        // of 377 shows 75. The label is written only when its text changes.
        total /= 5f;

        if (averageLabel.text == Mathf.Floor(total).ToString())
            return;

        averageLabel.text = Mathf.Floor(total).ToString();
    }
}
