using System.Linq;
using Assets.SimpleAndroidNotifications;
using FenvaLin.Player;
using FenvaLin.UI;
using Selrolor.Belvinia.Entities;
using Selrolor.Tests.Sdk;
using UnityEngine;
using Xunit;
using static TeamScene;

// Surveys, local notifications, the level-up and special rewards, each from its handler in the menu scene's objects
// through the player loop against the server stand-in.
[Collection("Sdk")]
public class RewardsTests
{
    readonly SdkFixture server;

    public RewardsTests(SdkFixture server)
    {
        this.server = server;
    }

    // A new player's menu with the survey modals and the web view's handler.
    FENVALINScreenManager SurveyMenu()
    {
        NewPlayer(server, StartingInventory(), soft: 1000, hard: 10);
        var menu = Menu(typeof(SurveyQuestionModal), typeof(SurveyRewardModal));
        menu.PlayerSurveyHandler = Make<PlayerSurveyHandler>("PlayerSurveyHandler");
        return menu;
    }

    [Fact]
    public void ASurveyTakenFromItsQuestionPaysItsRewardWhenItsAnswerPageLoads()
    {
        var menu = SurveyMenu();
        SurveyStaticData survey = GameDataManager.Instance.Surveys[1];

        menu.SurveyQuestionModal.Setup(survey);
        menu.SurveyQuestionModal.CustomConfirm();
        Engine.RunFrames(2);
        var webView = Get<UniWebView>(menu.PlayerSurveyHandler, "webView");
        Assert.Equal(survey.SurveyLinkEnglish, webView.currentUrl);
        webView.LoadCompletedForTests(survey.SurveyLinkEnglish + "/viewform");
        Assert.False(menu.SurveyRewardModal.gameObject.activeSelf);

        webView.LoadCompletedForTests(survey.SurveyLinkEnglish + "/formResponse");
        Assert.False(menu.PlayerSurveyHandler.gameObject.activeSelf);
        Assert.True(PlayerProfile.Instance.WasSurveyFilled(survey.Id));
        menu.SurveyRewardModal.CustomConfirm();
        Assert.True(Engine.RunUntil(() => PlayerProfile.Instance.GetPropertyAsInt("SurveyRewardsGiven_" + survey.Id) == 1, 20000));
        Assert.Equal(1000 + survey.SoftCurrencyReward, PlayerInventory.Instance.SoftCurrencyAmount);
        Assert.Equal(10 + survey.HardCurrencyReward, PlayerInventory.Instance.HardCurrencyAmount);
    }

    [Fact]
    public void ASkippedSurveyIsNotAskedAgainAndPaysNothingWhileOnePutOffStaysOpen()
    {
        var menu = SurveyMenu();
        SurveyStaticData survey = GameDataManager.Instance.Surveys[1];

        menu.SurveyQuestionModal.Setup(survey);
        menu.SurveyQuestionModal.CustomIgnore();
        Assert.False(PlayerProfile.Instance.WasSurveyFilled(survey.Id));
        menu.SurveyQuestionModal.Setup(survey);
        menu.SurveyQuestionModal.CustomCancel();
        Engine.RunFrames(5);
        Assert.False(menu.SurveyQuestionModal.gameObject.activeSelf || menu.PlayerSurveyHandler.gameObject.activeSelf || menu.SurveyRewardModal.gameObject.activeSelf);
        Assert.True(PlayerProfile.Instance.WasSurveyFilled(survey.Id));
        Assert.Equal(1000, PlayerInventory.Instance.SoftCurrencyAmount);
    }

    // The notification of the first training to end follows the trainings: when that one is sped up it moves to the next,
    // and goes with the last. A rider given at level 2 trains to level 3 (30 min), a new one to level 2 (20 min).
    [Fact]
    public void ATrainingNotificationIsScheduledForTheFirstToEndAndRescheduledWhenItIsSpedUp()
    {
        var inventory = StartingInventory();
        inventory.Add("TrainingSlots_2", 1);
        NewPlayer(server, inventory, hard: 1000);
        Menu();
        NotificationManager.CancelAll();
        Wait((ok, fail) => BelviniaManager.Instance.GiveCyclist(7, 2, ok, fail));
        CyclistStaticData quick = GameDataManager.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == PlayerInventory.Instance.BoughtCyclistsIds.First(id => id != 7));
        CyclistStaticData slow = GameDataManager.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == 7);
        Wait((ok, fail) => TrainingManager.Instance.TrainCyclist(slow, 1, ok, fail));
        Wait((ok, fail) => TrainingManager.Instance.TrainCyclist(quick, 2, ok, fail));
        Assert.True(Engine.RunUntil(() => TrainingManager.Instance.GetCurrentTrainings().Count == 2 && TrainingManager.Instance.CyclistIdWithOngoingRequests.Count == 0, 20000));
        NotificationParams scheduled = NotificationManager.Scheduled.Single();
        Assert.Equal(NotificationIcon.Training, scheduled.SmallIcon);
        Assert.InRange(scheduled.Delay.TotalSeconds, 1195, 1200);

        Wait((ok, fail) => TrainingManager.Instance.SpeedUpTraining(quick.CyclistId, ok, fail, 2));
        Assert.True(Engine.RunUntil(() => TrainingManager.Instance.GetCurrentTrainings().Count == 1, 20000));
        Assert.InRange(NotificationManager.Scheduled.Single().Delay.TotalSeconds, 1795, 1800);

        Wait((ok, fail) => TrainingManager.Instance.SpeedUpTraining(slow.CyclistId, ok, fail, 1));
        Assert.True(Engine.RunUntil(() => TrainingManager.Instance.GetCurrentTrainings().Count == 0, 20000));
        Assert.Empty(NotificationManager.Scheduled);
    }

    // Reaching a level opens its modal with the rewards of the levels passed; a claim the server refuses says so and
    // can be tried again, the rewards are added once, and more experience within the same level gives nothing again.
    [Fact]
    public void ALevelUpRewardIsClaimedFromItsModalOnce()
    {
        NewPlayer(server, StartingInventory(), soft: 1000, hard: 10);
        var menu = Menu(typeof(LevelUpModalController), typeof(DisappearingMessageModal));
        Call(menu, "InitializePopups");
        Set(menu.DisappearingMessageModal, "timeOfVisibility", 2f);
        PlayerStateData state = GameDataManager.Instance.PlayerStateData;
        int level = state.Level;
        ItemsCollection reward = GameDataManager.Instance.LevelStaticData.RewardsForLevels[level - 1];
        var modal = ModalManager.Instance.GetModal<LevelUpModalController>("LevelUpModal");
        foreach (var icon in new[] { modal.softCurrencyIcon, modal.hardCurrencyIcon })
        {
            // each currency in its row's box, as the prefab holds it (the modal shows or hides the row)
            icon.transform.SetParent(new GameObject("box").transform);
            icon.transform.parent.SetParent(new GameObject("row").transform);
            icon.transform.parent.parent.SetParent(modal.transform);
        }

        bool saved = false;
        state.GrantXP(GameDataManager.Instance.LevelStaticData.ExpRequiredForNextLevel[level - 1] - state.XP, () => saved = true);
        Assert.True(modal.gameObject.activeInHierarchy);
        Assert.Equal((level + 1).ToString(), modal.levelReachedLabel.text);
        server.Fault("{\"path\":\"/inventories/\",\"method\":\"POST\",\"status\":500,\"count\":10}");
        modal.ClaimedClicked();
        Assert.True(Engine.RunUntil(() => menu.DisappearingMessageModal.gameObject.activeSelf, 20000));
        Assert.True(Get<GameObject>(modal, "claimButtonReference").activeSelf);
        server.Http.DeleteAsync(server.Url + "/_test/faults").Wait();
        modal.ClaimedClicked();
        modal.ClaimedClicked();
        Assert.True(Engine.RunUntil(() => saved, 20000));
        Assert.False(modal.gameObject.activeSelf);
        Assert.Equal(1000 + (int)reward["C_SOFT"], PlayerInventory.Instance.SoftCurrencyAmount);

        saved = false;
        state.GrantXP(1, () => saved = true);
        Assert.True(Engine.RunUntil(() => saved, 20000));
        Assert.False(modal.gameObject.activeSelf);
        Wait((ok, fail) => PlayerInventory.Instance.LoadPlayerInventory(ok, fail));
        Assert.Equal(1000 + (int)reward["C_SOFT"], PlayerInventory.Instance.SoftCurrencyAmount);
    }

    // The first-week reward opened through the profile's callback pays once; a second claim only closes it.
    [Fact]
    public void TheSpecialRewardIsPaidOnce()
    {
        NewPlayer(server, StartingInventory(), soft: 1000, hard: 10);
        var menu = Menu(typeof(SpecialRewardModalController));
        Call(menu, "InitializePopups");
        var modal = ModalManager.Instance.GetModal<SpecialRewardModalController>("SpecialRewardModal");
        for (int i = 0; i < 2; i++)
        {
            PlayerProfile.Instance.SpecialRewardCallback();
            Assert.True(modal.gameObject.activeSelf);
            modal.Claim();
            Assert.True(Engine.RunUntil(() => !modal.gameObject.activeSelf, 20000));
        }
        Wait((ok, fail) => PlayerInventory.Instance.LoadPlayerInventory(ok, fail));
        Assert.Equal(101000, PlayerInventory.Instance.SoftCurrencyAmount);
        Assert.Equal(1010, PlayerInventory.Instance.HardCurrencyAmount);
    }
}
