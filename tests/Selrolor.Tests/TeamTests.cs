using System.Collections.Generic;
using System.Linq;
using FenvaLin.Player;
using FenvaLin.ResourcesManagement;
using Selrolor.Belvinia.Entities;
using Selrolor.FenvaLin;
using Selrolor.Tests.Sdk;
using UnityEngine;
using Xunit;
using static TeamScene;

// Team, riders, training, morale, statistics and the bike, each driven from its handler in the menu scene's objects
// through the player loop against the server stand-in.
[Collection("Sdk")]
public class TeamTests
{
    readonly SdkFixture server;

    public TeamTests(SdkFixture server)
    {
        this.server = server;
    }

    [Fact]
    public void TrainingARiderFromHisCardRunsForItsLevelsTimeAndSpeedingItUpAtItsPriceGivesHimTheLevel()
    {
        NewPlayer(server, StartingInventory(), hard: 1000);
        Menu(typeof(ChoiceTrainingModalController), typeof(BenefitsTrainingModalController), typeof(NotEnoughCashModalController));
        CyclistStaticData rider = GameDataManager.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == PlayerInventory.Instance.BoughtCyclistsIds[0]);
        var card = Card();
        card.IsForTraining = true;
        card.gameObject.SetActive(true);
        card.buildCard(new CyclistData(rider));

        card.CardTapped();
        var modal = ModalManager.Instance.GetModal<ChoiceTrainingModalController>("ChoiceTrainingModal");
        Assert.True(modal.gameObject.activeSelf);
        modal.onConfirm();
        Assert.True(Engine.RunUntil(() => TrainingManager.Instance.IsCyclistInTraining(rider.CyclistId) && TrainingManager.Instance.CyclistIdWithOngoingRequests.Count == 0, 20000));
        TrainingState training = TrainingManager.Instance.GetCurrentTrainings().Single();
        TrainingStaticData level = TrainingManager.Instance.TrainingStaticDataList[(int)rider.LeagueLevel - 1][training.TargetLevel - 1];
        Assert.Equal((int)level.DurationInSeconds, training.TotalTimeInSeconds);
        Assert.Equal(5000 - (int)level.SoftCurrencyPrice, PlayerInventory.Instance.SoftCurrencyAmount);

        int price = training.CurrentSpeedUpPrice;
        card.SpeedUp();
        // the benefits and the inventory reload in parallel once the speed-up is paid
        Assert.True(Engine.RunUntil(() => TrainingManager.Instance.TrainingPopupsQueueFromSpeedUp.Count > 0 && PlayerInventory.Instance.HardCurrencyAmount != 1000, 20000));
        Assert.True(Engine.RunUntil(() => TrainingManager.Instance.GetCurrentBenefitsForCyclist(rider.CyclistId).CardLevel == training.TargetLevel, 20000));
        Assert.Equal(1000 - price, PlayerInventory.Instance.HardCurrencyAmount);
        Assert.Empty(TrainingManager.Instance.GetCurrentTrainings());

        Make<TeamManagmentScreen>("TeamManagmentScreen").gameObject.SetActive(true);
        Engine.RunFrames(2);
        var benefits = ModalManager.Instance.GetModal<BenefitsTrainingModalController>("BenefitsTrainingModal");
        Assert.True(benefits.gameObject.activeSelf);
        Assert.StartsWith(rider.Name + " ", benefits.titleLabel.text);
        Assert.Empty(TrainingManager.Instance.TrainingPopupsQueueFromSpeedUp);
    }

    [Fact]
    public void ALockedTrainingSlotOffersItsUnlockOnlyWhenItIsTheNextOneForItsHardCurrencyPriceOrTheNotEnoughCashModal()
    {
        NewPlayer(server, StartingInventory());
        Menu(typeof(NotEnoughCashModalController));
        List<InventoryItem> slots = ItemDatabase.Instance.GetTrainingSlotsList();
        var next = Make<TrainingSlot>("slot1");
        var later = Make<TrainingSlot>("slot2");
        next.cardPrefab = later.cardPrefab = Card().gameObject;
        next.id = 1;
        later.id = 2;
        foreach (TrainingSlot slot in new[] { next, later })
        {
            slot.gameObject.SetActive(true);
            slot.slotState = TrainingSlot.TrainingSlotState.REACH;
            Call(slot, "setReachLevel", 5, slots[slot.id], true);
            slot.updateState();
        }
        Assert.True(next.unlockWithHardCurrencyButton.gameObject.activeSelf);
        Assert.False(later.unlockWithHardCurrencyButton.gameObject.activeSelf);
        int price = slots[1].GetHardCurrencyPrice();
        Assert.True(price > 0);
        Assert.Equal(price.ToString(), next.unlockWithHardCurrencyLabel.text);

        next.UnlockWithHardCurrencyClick();
        Assert.True(Engine.RunUntil(() => next.slotState == TrainingSlot.TrainingSlotState.ADD, 20000));
        Assert.Equal(2, PlayerInventory.Instance.GetTrainingSlotsNumber());
        Assert.Equal(100 - price, PlayerInventory.Instance.HardCurrencyAmount);

        // the slot after it is the next one now, and costs more cash than is left: the not-enough-cash modal opens
        Assert.True(slots[2].GetHardCurrencyPrice() > PlayerInventory.Instance.HardCurrencyAmount);
        later.updateState();
        later.UnlockWithHardCurrencyClick();
        Engine.RunFrames(2);
        Assert.True(ScreenManager.Instance.NotEnoughCashModal.IsStillOpen());
        Assert.Equal(2, PlayerInventory.Instance.GetTrainingSlotsNumber());
    }

    [Fact]
    public void AMoraleItemRaisesTheRidersMoraleByItsInfluenceUntilHisLeaguesMaximum()
    {
        var inventory = StartingInventory();
        inventory.Add("Morale_DirectorAttention", 2);
        NewPlayer(server, inventory);
        Menu(typeof(GenericInformationPopup));
        CyclistStaticData rider = GameDataManager.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == PlayerInventory.Instance.BoughtCyclistsIds[0]);
        CyclistMoraleData morale = BelviniaManager.Instance.GetCyclistMoraleData(rider.CyclistId);
        var list = Make<MoraleItemsListController>("MoraleItemsList");
        Set(list, "prefab", Make<GenericPromotionInShop>("MoraleCard").gameObject);
        list.gameObject.SetActive(true);
        list.Refresh(new CyclistData(rider));

        list.SimulateMoraleCardClicked();
        Assert.True(Engine.RunUntil(() => morale.MoraleValue == GameDataManager.Instance.MoraleInfluences[MoraleInfluenceType.ATTENTION_FROM_DIRECTOR], 20000));
        Assert.Equal(1, PlayerInventory.Instance.MoraleItemDirectorAttention);

        int max = morale.MoraleValue = GameDataManager.Instance.MoraleMaxValue[rider.LeagueLevel];
        list.SimulateMoraleCardClicked();
        Engine.RunFrames(30);
        Assert.Equal(max, morale.MoraleValue);
        Assert.Equal(1, PlayerInventory.Instance.MoraleItemDirectorAttention);
        Assert.True(ScreenManager.Instance.InfoModal.gameObject.activeSelf);
    }

    [Fact]
    public void ARidersStatisticsUpdatedAfterARaceAreFoundAgainOnTheNextLoad()
    {
        NewPlayer(server, StartingInventory());
        int id = PlayerInventory.Instance.BoughtCyclistsIds[0];
        CyclistStatisticData statistics = BelviniaManager.Instance.GetCyclistStatisticsData(id);
        statistics.StageFinishedUpdate(1);
        statistics.CompetitionFinishedUpdate(1012, 2, 5, 7);

        BelviniaManager.Instance.LoadCyclistStatisticsData();
        CyclistStatisticData loaded = BelviniaManager.Instance.GetCyclistStatisticsData(id);
        Assert.NotSame(statistics, loaded);
        Assert.Equal(1, loaded.VictoriesCount);
        Assert.Equal(1, loaded.CompetitionsParticipationCounts[1012]);
        Assert.Equal(2, loaded.BestCompetitionsRanks[1012]);
    }

    [Fact]
    public void AGivenRiderJoinsTheInventoryAtTheTrainingLevelGiven()
    {
        NewPlayer(server, StartingInventory());
        Assert.DoesNotContain(7, PlayerInventory.Instance.BoughtCyclistsIds);

        Wait((ok, fail) => BelviniaManager.Instance.GiveCyclist(7, 2, ok, fail));
        Assert.Contains(7, PlayerInventory.Instance.BoughtCyclistsIds);
        Assert.Equal(2, TrainingManager.Instance.GetCurrentBenefitsForCyclist(7).CardLevel);
    }


    [Fact]
    public void ARidersDetailShowsHisLevelSkillsBikeAndACellPerCompetitionRidden()
    {
        NewPlayer(server, StartingInventory());
        Menu();
        CyclistStaticData rider = GameDataManager.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == PlayerInventory.Instance.BoughtCyclistsIds[0]);
        int competition = GameDataManager.Instance.CareerStaticData.Competitions[0].CompetitionId;
        var statistics = new CyclistStatisticData(rider.CyclistId, 3, 5, new Dictionary<int, int> { { competition, 2 } }, new Dictionary<int, int> { { competition, 4 } });
        var screen = Make<CyclistDetailScreen>("CyclistDetailScreen");
        Set(screen, "skillGauges", Enumerable.Range(0, 10).Select(i => Make<CyclistDetailsPopupSkillGauge>("gauge" + i, screen.transform)).ToList());
        Set(screen, "bikePartViewList", Enumerable.Range(0, 5).Select(i => Make<InBikePartView>("part" + i, screen.transform)).ToList());
        Set(screen, "bikePartImageBgList", Enumerable.Range(0, 5).Select(i => Make<UnityEngine.UI.Image>("partBg" + i, screen.transform)).ToList());
        Set(screen, "competitionsStatsPrefab", Make<CyclistDetailsStatistisTableCell>("cell").gameObject);
        screen.gameObject.SetActive(true);

        var data = new CyclistData(rider);
        screen.Setup(data, statistics);
        Assert.EndsWith(": " + TrainingManager.Instance.GetCurrentBenefitsForCyclist(rider.CyclistId).CardLevel, Get<TMPro.TextMeshProUGUI>(screen, "levelLabel").text);
        Assert.EndsWith(": " + (int)data.StatFlatEaseWithTraining, Get<TMPro.TextMeshProUGUI>(screen, "flatValue").text);
        Assert.EndsWith(" 1", Get<TMPro.TextMeshProUGUI>(screen, "bikeFrameLevel").text);
        var cells = Get<List<CyclistDetailsStatistisTableCell>>(screen, "cells");
        Assert.Equal(12, cells.Count);
        Assert.Equal("4th", Get<TMPro.TextMeshProUGUI>(cells[0], "bestRankLabel").text);
        Assert.False(Get<TMPro.TextMeshProUGUI>(screen, "statisticsNoDataLabel").gameObject.activeSelf);
    }

    [Fact]
    public void ARiderPutInTheTeamThroughTheChangeCardsModalReplacesTheSelectedOne()
    {
        NewPlayer(server, StartingInventory());
        Menu(typeof(ChangeCardsModalController), typeof(NotEnoughCashModalController));
        GameDataManager.Instance.PlayerStateData.PlayerDefinedTeamJersey = GameDataManager.Instance.JerseysStaticDataList[0];
        GameDataManager.Instance.PlayerStateData.TeamDataList[0] = new TeamData(null, true, false, PlayerInventory.Instance.BoughtCyclistsIds.Take(5).ToArray());
        var team = Make<TeamController>("TeamController");
        team.PrefabCard = Card().gameObject;
        team.PrefabCard.SetActive(true);
        team.replacePanel = null;
        Set(team, "moraleFillController", null);
        team.gameObject.SetActive(true);
        Engine.RunFrames(2);
        List<CyclistData> riders = GameDataManager.Instance.PlayerStateData.TeamDataList[0].Cyclists;
        int outsider = PlayerInventory.Instance.BoughtCyclistsIds.First(id => !riders.Exists(c => c.StaticData.CyclistId == id));

        var modal = ModalManager.Instance.GetModal<ChangeCardsModalController>("ChangeCardsModal");
        Set(modal, "cardIn", Card());
        Set(modal, "cardOut", Card());
        team.currentSelectedID = 2;
        team.currenteSelectedCyclist = riders[2];
        Call(team, "setCyclistToChange", new CyclistData(GameDataManager.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == outsider)), false);
        Assert.True(modal.gameObject.activeSelf);
        modal.onConfirm();

        Assert.Equal(outsider, GameDataManager.Instance.PlayerStateData.TeamDataList[0].Cyclists[2].StaticData.CyclistId);
    }

    [Fact]
    public void BuyingATeamSlotFromTheTeamScreenPaysItThroughTheShopAndUnlocksTheNextTeam()
    {
        NewPlayer(server, StartingInventory(), soft: 6000);
        Menu(typeof(NotEnoughCashModalController));
        GameDataManager.Instance.PlayerStateData.PlayerDefinedTeamJersey = GameDataManager.Instance.JerseysStaticDataList[0];
        var team = Make<TeamController>("TeamController");
        team.PrefabCard = Card().gameObject;
        for (int i = 0; i < 3; i++) Make<TeamsetButton>("teamset" + i, team.buttonListPanel.transform).gameObject.SetActive(true);
        team.gameObject.SetActive(true);
        Engine.RunFrames(2);
        int unlocked = GameDataManager.Instance.PlayerStateData.LastUnlockedTeamSlot();

        team.openUnlockModal();
        Assert.True(Engine.RunUntil(() => GameDataManager.Instance.PlayerStateData.LastUnlockedTeamSlot() == unlocked + 1, 20000));
        Assert.Equal(1000, PlayerInventory.Instance.SoftCurrencyAmount);
        Assert.False(team.unlockPanel.activeSelf);
    }

    [Fact]
    public void BuyingAJerseyTakesItsHardCurrencyAndKeepsItAmongTheBoughtOnes()
    {
        NewPlayer(server, StartingInventory(), hard: 1000);
        var menu = Menu(typeof(BuyJerseyModal), typeof(NotEnoughCashModalController));
        JerseyStaticData jersey = GameDataManager.Instance.JerseysStaticDataList.Where(j => j.Cost > 0).OrderBy(j => j.Cost).First();
        Call(Make<JerseyShop>("JerseyShop"), "CardSelected", jersey);
        Assert.True(menu.BuyJerseyModal.gameObject.activeSelf);

        menu.BuyJerseyModal.onConfirm();
        Assert.True(Engine.RunUntil(() => PlayerProfile.Instance.GetBoughtJerseysIds().Contains(jersey.JerseyDataId), 20000));
        Assert.Equal(1000 - jersey.Cost, PlayerInventory.Instance.HardCurrencyAmount);
    }

    // The bike screen on a rider's bike, with the five parts of its list and drawing.
    static BikeManagementController BikeOf(FENVALINScreenManager menu, int cyclistId)
    {
        var screen = Make<BikeScreen>("BikeScreen");
        menu.BikeScreen = screen;
        var bike = screen.bikeManagementController;
        bike.screenManager = menu;
        bike.buyPanel.gameObject.AddComponent<UnityEngine.UI.AspectRatioFitter>();
        Set(bike, "cyclistCardPrefab", Card().gameObject);
        for (int i = 0; i < 5; i++)
        {
            bike.partsPanelList.Add(Make<FenvaLin.GUI.BikePartPanelView>("part" + i, bike.transform));
            bike.inBikePartList.Add(Make<InBikePartView>("inBike" + i, bike.transform));
        }
        screen.ShowWaitingForServerOverlay(false);
        screen.gameObject.SetActive(true);
        screen.CyclistBikeSelected(cyclistId);
        Engine.RunFrames(30);
        return bike;
    }

    // Picks the frame in the part list and taps the upgrade's buy button.
    static void UpgradeFrame(BikeManagementController bike)
    {
        bike.partsPanelList[0].button.onClick.Invoke();
        bike.purchaseUpgradeButton.onClick.Invoke();
        Assert.True(Engine.RunUntil(() => !bike.BikeScreen.WaitingForServerVisible(), 20000));
    }

    [Fact]
    public void ABikeUpgradeIsPaidAndGivenToTheMechanicOneWithTooFewCoinsIsRefusedAndANextWaitsForTheBusyMechanic()
    {
        var inventory = StartingInventory();
        inventory.Add("BikeSlot_2", 1);
        NewPlayer(server, inventory, soft: 500);
        var menu = Menu(typeof(BikePartUpgradeModalController), typeof(NotEnoughCashModalController));
        int first = PlayerInventory.Instance.BoughtCyclistsIds[0], second = PlayerInventory.Instance.BoughtCyclistsIds[1];
        UpgradeFrame(BikeOf(menu, first));
        BikeUpgradeData upgrade = BikeManager.Instance.GetOngoingUpgrades().Single();
        Assert.Equal(first, upgrade.GetCyclistId());
        Assert.Equal(BikePartType.FRAME, upgrade.BikePartToBeGranted);
        Assert.Equal(0, upgrade.MechanicIndex);
        Assert.InRange(upgrade.RemainingTimeInSeconds, 595, 600);
        Assert.Equal(100, PlayerInventory.Instance.SoftCurrencyAmount);

        var bike = BikeOf(menu, second);
        UpgradeFrame(bike);
        Assert.True(ScreenManager.Instance.NotEnoughCashModal.gameObject.activeSelf);
        Assert.Single(BikeManager.Instance.GetOngoingUpgrades());

        Give(new ItemsCollection { { "C_SOFT", 400 } });
        Engine.RunFrames(30);
        UpgradeFrame(bike);
        BikeUpgradeData waiting = BikeManager.Instance.GetOngoingUpgrades().Find(u => u.GetCyclistId() == second);
        Assert.Equal(0, waiting.MechanicIndex);
        Assert.True(waiting.IsUpgradeInQueue());
        Assert.InRange(waiting.RemainingTimeInSeconds, 1195, 1200);
    }
}
