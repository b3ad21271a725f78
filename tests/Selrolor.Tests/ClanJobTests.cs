using System.Collections.Generic;
using System.Linq;
using FenvaLin.ResourcesManagement;
using System.Net.Http;
using System.Text;
using FenvaLin.Player;
using Selrolor.Belvinia;
using Selrolor.Belvinia.Entities;
using Selrolor.Belvinia.Services;
using Selrolor.FenvaLin;
using Selrolor.Social.Clans;
using Selrolor.Tests.Sdk;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static TeamScene;
using Zenject;

namespace Selrolor.Tests
{
    // Clan jobs driven from their handlers, with the game's player loaded from the server stand-in and in a clan.
    [Collection("Sdk")]
    public class ClanJobTests : System.IDisposable
    {
        readonly SdkFixture server;
        readonly Profile me;
        readonly string clanId;

        public ClanJobTests(SdkFixture fixture)
        {
            server = fixture;
            Engine.Reset();
            ClanSystem.ClearCurrentView();
            ClanSystem.myClansID = null;
            fixture.Configure();
            PlayerPrefs.SetInt("ClubOwner", 0);
            var creator = new TemporaryAccountCreator(Registry.AccountRequestFactory);
            SdkFixture.Run(creator.CreateAccount());
            Registry.SessionProvider.LoginData = new EmailPasswordLoginData(Registry.ApplicationId, creator.EmailAddress, creator.Password);
            SdkFixture.Run(Registry.SessionProvider.CreateSession());
            me = SdkFixture.Send(Registry.ProfileRequestFactory.PrepareCreateProfileRequest(new Profile { Name = "Me" }));
            bool loaded = false;
            PlayerProfile.Instance.LoadPlayerProfile(() => loaded = true, null);
            Assert.True(Engine.RunUntil(() => loaded, 2000));
            clanId = "clan-" + me.Id;
        }

        // GameDataManager asks the server for its time every frame: let an asked time arrive before the next test resets the engine.
        public void Dispose()
        {
            Engine.RunUntil(() => ServerTime.IsUpdated, 300);
        }

        string Member(string name, string kickedOut, string bikePartRequest = null, string bikePartDonation = null)
        {
            var properties = new Dictionary<string, object> { { "ClansKickedOutList", kickedOut } };
            if (bikePartRequest != null) properties["BikePartRequest"] = bikePartRequest;
            if (bikePartDonation != null) properties["BikePartDonation"] = bikePartDonation;
            return SdkFixture.Send(Registry.ProfileRequestFactory.PrepareCreateProfileRequest(new Profile { Name = name, AccountId = "other", Properties = properties })).Id;
        }

        void Clan(params string[] members)
        {
            string json = "{\"id\":\"" + clanId + "\",\"name\":\"Riders\",\"properties\":{},\"members\":[\"" + string.Join("\",\"", members) + "\"]}";
            server.Http.PostAsync(server.Url + "/_test/clans", new StringContent(json, Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
        }

        static T Text<T>(string name) where T : Component
        {
            return new GameObject(name).AddComponent<T>();
        }

        [Fact]
        public void PlayerInAClanSeesClanOnlyObjectsAndOpensItsClanDetail()
        {
            Clan(Member("Owner", ""), me.Id);
            var container = new DiContainer();
            new GameObject("ClansInstaller").AddComponent<ClansInstaller>().InstallBindings(container);
            new GameObject("ClanSceneTransitionHelper").AddComponent<ClanSceneTransitionHelper>();

            var clanOnly = new GameObject("ClanOnly");
            clanOnly.SetActive(false);
            var conditional = new GameObject("Conditional");
            conditional.SetActive(false);
            Set(conditional.AddComponent<ConditionalOnPlayerInAClanActivation>(), "gameObjectToHandle", clanOnly);
            Set(conditional.GetComponent<ConditionalOnPlayerInAClanActivation>(), "activate", true);
            container.Inject(conditional.GetComponent<ConditionalOnPlayerInAClanActivation>());
            var button = new GameObject("MyClanButton");
            button.SetActive(false);
            button.AddComponent<Button>();
            container.Inject(button.AddComponent<PlayerClanDetailLoadButton>());

            conditional.SetActive(true);
            button.SetActive(true);
            Assert.True(Engine.RunUntil(() => clanOnly.activeSelf, 2000));

            button.GetComponent<Button>().onClick.Invoke();
            Assert.True(Engine.RunUntil(() => SceneManager.LoadedScenes.Contains("ClanDetail"), 2000));
            Assert.Equal(clanId, ClanSystem.DetailClanID);
        }

        [Fact]
        public void ClansOpenFromTheMenuOnlyWhenClubsAreEnabled()
        {
            Clan(Member("Owner", ""), me.Id);
            new GameObject("ClanSceneTransitionHelper").AddComponent<ClanSceneTransitionHelper>();
            var screens = new GameObject("FENVALINScreenManager");
            screens.SetActive(false);
            ScreenManager.Instance = screens.AddComponent<FENVALINScreenManager>();
            var hud = new GameObject("MainHUD");
            hud.SetActive(false);
            MainHUD mainHud = hud.AddComponent<MainHUD>();

            GameDataManager.Instance.ClubsEnabled = false;
            mainHud.BurgerMenuItemTapped(8);
            Engine.RunFrames(30);
            Assert.Empty(SceneManager.LoadedScenes);

            GameDataManager.Instance.ClubsEnabled = true;
            mainHud.BurgerMenuItemTapped(8);
            Assert.True(Engine.RunUntil(() => SceneManager.LoadedScenes.Contains("ClanBUDGET"), 2000));
            Assert.Equal(MainHUD.ECurrentScene.ClanList, mainHud.CurrentScene);
            Assert.Equal(ClanView.BUDGET, ClanSystem.CurrentView);
        }

        static string Request(string askerId, string askerName, long ticks)
        {
            return "{\"requests\":[{\"timeRequested_ticks\":" + ticks + ",\"askerID\":\"" + askerId + "\",\"askerName\":\"" + askerName +
                "\",\"bikePartName\":\"I_Frame_2\",\"ammountOfElementsRequested\":3,\"costInSoftCurrency\":300,\"ended\":false,\"collected\":false}]}";
        }

        static T Child<T>(GameObject parent, string name) where T : Component
        {
            GameObject child = Engine.NewPrefab(name, typeof(T));
            child.transform.SetParent(parent.transform);
            return child.GetComponent<T>();
        }

        // The player's inventory (a level 2 frame, coins) and the market's time limits, as start-up loads them.
        void LoadInventory()
        {
            SdkFixture.Send(Registry.InventoryRequestFactory.PrepareAddToInventoryRequest(me.Id, new ItemsCollection { { "I_Frame_2", 1 }, { "TrainingSlots_1", 1 }, { "C_SOFT", 500 }, { "C_HARD", 10 } }, "clan-test-" + me.Id));
            bool loaded = false;
            ItemDatabase.Instance.LoadItemDatabase(() => PlayerInventory.Instance.LoadPlayerInventory(() => loaded = true), null);
            Assert.True(Engine.RunUntil(() => loaded, 2000));
            GameDataManager.Instance.ClanMarketTimeLimitations = new MarketTimeLimitations();
        }

        // The clan market view: the clan's requests list and the player's request panel (inactive until shown).
        ClanMarketController Market(out ClanMarketMakingRequestsController requests, out ScrollRect list)
        {
            LoadInventory();
            GameDataManager.Instance.BikePartsMarketDataList = new List<BikePartMarketData> { new BikePartMarketData("I_Frame_2", 3, 300) };

            GameObject element = Engine.NewPrefab("ClanMarketElement", typeof(ClanMarketElementView));
            foreach (string text in new[] { "membersName", "bikePartName", "donatedAndRequestedPartsCount", "statusText", "timer" })
                Set(element.GetComponent<ClanMarketElementView>(), text, Child<TextMeshProUGUI>(element, text));
            Set(element.GetComponent<ClanMarketElementView>(), "bikePartImage", Child<Image>(element, "bikePartImage"));
            Button donate = Child<Button>(element, "donateButton");
            donate.image = donate.gameObject.AddComponent<Image>();
            Set(element.GetComponent<ClanMarketElementView>(), "donateButton", donate);
            Set(element.GetComponent<ClanMarketElementView>(), "timerContainer", Child<Transform>(element, "timerContainer").gameObject);
            GameObject requestElement = Engine.NewPrefab("MarketRequestElement", typeof(MarketRequestElementView));
            foreach (string text in new[] { "itemsLevel", "itemsInRequest", "itemsInInventory", "price" })
                Set(requestElement.GetComponent<MarketRequestElementView>(), text, Child<TextMeshProUGUI>(requestElement, text));
            Set(requestElement.GetComponent<MarketRequestElementView>(), "bikePartImage", Child<Image>(requestElement, "bikePartImage"));
            Set(requestElement.GetComponent<MarketRequestElementView>(), "requestButton", Child<Button>(requestElement, "requestButton"));
            GameObject locked = Engine.NewPrefab("LockedMarketRequestPanel", typeof(LockedMarketRequestPanelView));
            Set(locked.GetComponent<LockedMarketRequestPanelView>(), "bikePartImage", Child<Image>(locked, "bikePartImage"));

            var market = new GameObject("ClanMarket");
            market.SetActive(false);
            list = new GameObject("List").AddComponent<ScrollRect>();
            list.content = new GameObject("Content").AddComponent<RectTransform>();
            var listController = list.gameObject.AddComponent<ClanMarketListController>();
            requests = new GameObject("Requests").AddComponent<ClanMarketMakingRequestsController>();
            var controller = market.AddComponent<ClanMarketController>();
            Set(listController, "marketController", controller);
            Set(listController, "elementListPrefab", element.GetComponent<ClanMarketElementView>());
            Set(requests, "marketController", controller);
            Set(requests, "makeRequestViewPrefab", requestElement.GetComponent<MarketRequestElementView>());
            Set(requests, "lockedRequestVievPrefab", locked.GetComponent<LockedMarketRequestPanelView>());
            Set(requests, "container", new GameObject("Container").transform);
            Set(requests, "sideTabs", new List<MarketTabsAdjuster>());
            Set(controller, "listController", listController);
            Set(controller, "requestController", requests);
            var container = new DiContainer();
            new GameObject("ClansInstaller").AddComponent<ClansInstaller>().InstallBindings(container);
            container.Inject(controller);

            return controller;
        }

        [Fact]
        public void MarketRefusesANewRequestWhileOneIsOpenAndADonationToOnesOwnRequest()
        {
            long hourAgo = ServerTime.Now.AddHours(-1).Ticks;
            string owner = Member("Owner", "", Request("owner-id", "Owner", hourAgo));
            Clan(owner, me.Id);
            ClanSystem.myClansID = clanId;
            PlayerProfile.Instance.SetBikePartRequest(Request(me.Id, "Me", hourAgo));
            ClanMarketMakingRequestsController requests;
            ScrollRect list;
            ClanMarketController controller = Market(out requests, out list);

            controller.gameObject.SetActive(true);
            Assert.True(Engine.RunUntil(() => list.content.childCount == 2 && Get<Transform>(requests, "container").childCount > 0, 2000));
            Assert.Equal(9, Get<Transform>(requests, "container").childCount); // the frame it can ask for, then the locked levels up to 9

            Assert.False(controller.CanMakeNewRequest);
            Assert.False(Get<Transform>(requests, "container").GetChild(0).GetComponentInChildren<Button>().interactable);
            var views = list.content.GetComponentsInChildren<ClanMarketElementView>();
            Assert.Equal(new[] { false, true }, views.Select(v => Get<Button>(v, "donateButton").interactable).OrderBy(b => b));
            Assert.False(views.Single(v => Get<TextMeshProUGUI>(v, "membersName").text == "Me").GetComponentInChildren<Button>().interactable);
        }

        // An ended request (two days old) with one of its three frames donated by a clan member.
        [Fact]
        public void EndedRequestGivesItsDonatedPartAndTheRestOfItsCoinsAfterTheClanIsRead()
        {
            string donation = "{\"t0\":\"" + ServerTime.Now.AddDays(-2).Ticks + "\",\"r0\":\"" + me.Id + "\",\"l0\":\"I_Frame_2\"}";
            Clan(Member("Owner", "", null, donation), me.Id);
            ClanSystem.myClansID = clanId;
            PlayerProfile.Instance.SetBikePartRequest(Request(me.Id, "Me", ServerTime.Now.AddDays(-2).AddHours(-1).Ticks));
            ClanMarketController controller = Market(out _, out _);
            TopBar();
            int coins = PlayerInventory.Instance.SoftCurrencyAmount;
            server.Fault("{\"path\":\"/clans/\",\"method\":\"GET\",\"status\":404,\"count\":2}");

            controller.gameObject.SetActive(true);
            Engine.RunFrames(60);
            Assert.Equal(coins, PlayerInventory.Instance.SoftCurrencyAmount); // nothing collected while the clan cannot be read

            controller.gameObject.SetActive(false);
            controller.gameObject.SetActive(true);
            Assert.True(Engine.RunUntil(() => PlayerInventory.Instance.SoftCurrencyAmount == coins + 200, 2000));
            Assert.Equal(2, PlayerInventory.Instance.GetAmountOfBikeParts(BikePartType.FRAME, 2)); // its frame and the donated one
        }

        // Two ended requests of three frames, none donated: the server refuses one refund, the other is paid and kept as collected.
        [Fact]
        public void EndedRequestRefundedBeforeAnotherFailedIsNotRefundedAgain()
        {
            Clan(Member("Owner", ""), me.Id);
            ClanSystem.myClansID = clanId;
            var frames = new BikePartMarketData("I_Frame_2", 3, 300);
            PlayerProfile.Instance.SetBikePartRequest(LitJson.JsonMapper.ToJson(new ClanMembersBikePartRequests { requests = new List<BikePartRequest> {
                new BikePartRequest(me.Id, "Me", frames, ServerTime.Now.AddDays(-2).AddHours(-1).Ticks, true), new BikePartRequest(me.Id, "Me", frames, ServerTime.Now.AddDays(-2).AddHours(-2).Ticks, true) } }));
            ClanMarketController controller = Market(out _, out _);
            TopBar();
            int coins = PlayerInventory.Instance.SoftCurrencyAmount;
            server.Fault("{\"path\":\"/inventories/\",\"method\":\"POST\",\"status\":400,\"count\":1}");

            controller.gameObject.SetActive(true);
            Assert.True(Engine.RunUntil(() => PlayerInventory.Instance.SoftCurrencyAmount == coins + 300, 2000));
            Engine.RunFrames(60);
            string saved = SdkFixture.Send(Registry.ProfileRequestFactory.PrepareGetProfileRequest(me.Id)).Properties["BikePartRequest"].ToString();
            Assert.Equal(1, JsonUtility.FromJson<ClanMembersBikePartRequests>(saved).requests.Count(r => r.collected));

            controller.gameObject.SetActive(false);
            controller.gameObject.SetActive(true);
            Engine.RunFrames(120);
            Assert.Equal(coins + 600, PlayerInventory.Instance.SoftCurrencyAmount);
        }

        [Fact]
        public void ConfirmedRequestIsPaidAndShownToTheClan()
        {
            Clan(Member("Owner", ""), me.Id);
            ClanSystem.myClansID = clanId;
            ClanMarketMakingRequestsController requests;
            ScrollRect list;
            ClanMarketController controller = Market(out requests, out list);
            var popup = new GameObject("MarketRequestConfirmationPopup").AddComponent<MarketRequestConfirmationPopup>();
            Set(popup, "canvasGroup", popup.gameObject.AddComponent<CanvasGroup>());
            foreach (string text in new[] { "bodyText", "priceOfRequest" })
                Set(popup, text, Text<TextMeshProUGUI>(text));
            Set(popup, "bikePartImage", new GameObject("Image").AddComponent<Image>());
            foreach (string button in new[] { "confirmationButton", "cancelButton" })
                Set(popup, button, new GameObject(button).AddComponent<Button>());
            Set(popup, "loadingIndicator", new GameObject("Loading"));
            Set(requests, "requestConfirmationPopup", popup);
            TopBar();
            controller.gameObject.SetActive(true);
            Assert.True(Engine.RunUntil(() => Get<Transform>(requests, "container").childCount > 0, 2000));
            int coins = PlayerInventory.Instance.SoftCurrencyAmount;

            requests.MakeRequest("I_Frame_2");
            Assert.True(ClanSystem.PopupOpened);
            Get<Button>(popup, "confirmationButton").onClick.Invoke();

            Assert.True(Engine.RunUntil(() => PlayerProfile.Instance.GetBikePartRequest() != null, 2000));
            Assert.Equal(coins - 300, PlayerInventory.Instance.SoftCurrencyAmount);
            BikePartRequest request = Assert.Single(JsonUtility.FromJson<ClanMembersBikePartRequests>(PlayerProfile.Instance.GetBikePartRequest()).requests);
            Assert.Equal((me.Id, "I_Frame_2", 3), (request.askerID, request.bikePartName, request.ammountOfElementsRequested));
            Assert.Equal(1, list.content.childCount);
            Assert.False(controller.CanMakeNewRequest);
        }

        // The player's clan goal, a Pack_Bronze with the clan's and the player's fans reached, claimed or not.
        void ReachedGoal(bool claimed)
        {
            GameDataManager.Instance.ClanRewardStaticDataList = new List<ClanRewardStaticData> { new ClanRewardStaticData { PlayerFansGoalMultiplier = 1, PackRewardName = "Pack_Bronze", ClanRewardLengthInMinutes = 10080 } };
            var goal = new System.Collections.Hashtable { { "date", ServerTime.Now.AddDays(1).ToString() }, { "goalG", "100" }, { "rewardName", "Pack_Bronze" }, { "reachedP", "100" }, { "goalP", "100" } };
            if (claimed) goal["claimedP"] = "1";
            var history = new System.Collections.Hashtable { { "ClanGD_UpdateTime", ServerTime.Now.ToString() }, { "ClanGD_0", MiniJSON.JsonEncode(goal) } };
            PlayerProfile.Instance.SetProperty("ClanData", MiniJSON.JsonEncode(history));
            bool saved = false;
            PlayerProfile.Instance.UpdateProfile(() => saved = true);
            Assert.True(Engine.RunUntil(() => saved, 2000));
        }

        // The club view: the goals' progress, the pack's claim button, the members' list with its kick-out popup (inactive).
        static ClanProgress ProgressView()
        {
            var view = new GameObject("ClanProgress");
            view.SetActive(false);
            ClanProgress progress = view.AddComponent<ClanProgress>();
            foreach (string bar in new[] { "clanGoalBar", "personalGoalBar" })
                Set(progress, bar, new GameObject(bar).AddComponent<RectTransform>());
            foreach (string text in new[] { "NextChestEndsLabel", "NextChestEndsCounter", "clanGoalBarText", "PersonalGoalBarText" })
                Set(progress, text, Text<TextMeshProUGUI>(text));
            foreach (string image in new[] { "progressPercentageFiller", "packImage" })
                Set(progress, image, new GameObject(image).AddComponent<Image>());
            foreach (string button in new[] { "packClaimButton", "confirmKickoutButton", "cancelKickoutButton" })
                Set(progress, button, new GameObject(button).AddComponent<Button>());
            foreach (string container in new[] { "buttonActivePartsContainer", "contributionContainer", "cannontContributeContainer" })
                Set(progress, container, new GameObject(container));
            var popup = new GameObject("KickOutPopup").AddComponent<ClanKickOutConfirmationPopup>();
            Set(popup, "memberLabel", Text<TextMeshProUGUI>("MemberLabel"));
            Set(progress, "kickOutPanel", popup);
            GameObject element = Engine.NewPrefab("Member", typeof(ClanMemberListElementView));
            Set(element.GetComponent<ClanMemberListElementView>(), "kickOutButton", Child<Button>(element, "KickOut"));
            var members = new GameObject("Members").AddComponent<ClanMemberListController>();
            Set(members, "elementPrefab", element.GetComponent<ClanMemberListElementView>());
            Set(members, "content", new GameObject("Content").transform);
            Set(progress, "memberList", members);
            return progress;
        }

        // With no goal yet, the club view sets one from the game's data: each member's head-to-head fans at stake times
        // the clan reward's multiplier, 70% of it in hundreds (the player, who joined after this goal began, not counted).
        [Fact]
        public void ClubViewSetsANewGoalFromTheClanRewardData()
        {
            Clan(Member("Other", ""), me.Id);
            LoadSpreadsheets();
            GameDataManager.Instance.Load();
            var errors = new List<string>();
            Application.LogCallback log = (condition, stack, type) => { if (condition.Contains("wrong goal")) errors.Add(condition); };
            ClanProgress progress = ProgressView();
            Application.logMessageReceived += log;
            try
            {
                progress.gameObject.SetActive(true);
                Assert.True(Engine.RunUntil(() => PlayerProfile.Instance.ClanGoalHistory?.History.Count > 0, 2000));
            }
            finally { Application.logMessageReceived -= log; }
            Assert.Empty(errors);
            int stake = GameDataManager.Instance.LeagueStaticDataList[0].HeadToHeadMatchFansReward * GameDataManager.Instance.ClanRewardStaticDataList[0].PlayerFansGoalMultiplier;
            Assert.Equal(Mathf.RoundToInt(stake * 0.7f) / 100 * 100, PlayerProfile.Instance.ClanGoalHistory.History.Single().GoalFansToReachWholeClan);
        }

        [Fact]
        public void ClubViewOffersNoClaimOfAClaimedGoalAndTheOwnerKicksOutAMember()
        {
            string other = Member("Other", "");
            Clan(other, me.Id);
            ReachedGoal(true);
            PlayerPrefs.SetInt("ClubOwner", 1);
            new GameObject("ClanKickedoutChecker").AddComponent<ClanKickedoutChecker>();
            ClanProgress progress = ProgressView();
            var members = Get<ClanMemberListController>(progress, "memberList");
            var popup = Get<ClanKickOutConfirmationPopup>(progress, "kickOutPanel");

            progress.gameObject.SetActive(true);
            Transform content = Get<Transform>(members, "content");
            Assert.True(Engine.RunUntil(() => content.childCount == 2, 2000));
            Assert.False(Get<Button>(progress, "packClaimButton").interactable);

            Button kickOut = content.GetChild(0).GetComponentInChildren<Button>();
            kickOut.onClick.Invoke();
            Assert.Equal(other, Get<TextMeshProUGUI>(popup, "memberLabel").text);
            Get<Button>(progress, "confirmKickoutButton").onClick.Invoke();

            Assert.Equal(other, PlayerProfile.Instance.GetClanKickedList());
            Assert.False(kickOut.interactable);
            Assert.False(popup.gameObject.activeSelf);
        }

        [Fact]
        public void AReachedGoalsPackIsClaimedThroughItsButtonOnce()
        {
            Clan(Member("Other", ""), me.Id);
            ReachedGoal(false);
            LoadInventory();
            TopBar();
            GameDataManager.Instance.CyclistsStaticDataList = new List<CyclistStaticData>(); // no rider in the pack: its coins count thrice
            GameDataManager.Instance.DailyRewardsList = new List<DailyRewardData>();
            var main = new GameObject("MainScreen");
            main.SetActive(false);
            Set(main.AddComponent<MainScreen>(), "dailyRewardsContainer", main.AddComponent<DailyRewardsContainer>());
            Set(main.GetComponent<DailyRewardsContainer>(), "dayEntries", new List<DailyRewardDayEntry>());
            ((FENVALINScreenManager)ScreenManager.Instance).MainScreen = main.GetComponent<MainScreen>();
            var pack = new GameObject("PackOpenModal").AddComponent<PackOpenModalController>();
            pack.Title = Text<TextMeshProUGUI>("Title");
            pack.Content = Text<TextMeshProUGUI>("Content");
            pack.RewardCards = new List<ShopPackRewardCardView>();
            pack.confirmButton = new GameObject("Confirm").AddComponent<Button>();
            var modals = new GameObject("ModalManager").AddComponent<ModalManager>();
            modals.modalNames.Add("PackOpenModal");
            modals.modals.Add(pack);
            ClanProgress progress = ProgressView();
            Button claim = Get<Button>(progress, "packClaimButton");

            progress.gameObject.SetActive(true);
            Assert.True(Engine.RunUntil(() => claim.interactable, 2000));
            int coins = PlayerInventory.Instance.SoftCurrencyAmount;
            claim.onClick.Invoke();
            claim.onClick.Invoke();

            Assert.True(Engine.RunUntil(() => SdkFixture.Send(Registry.ProfileRequestFactory.PrepareGetProfileRequest(me.Id)).Properties["ClanData"].ToString().Contains("claimedP"), 50));
            Assert.Contains(PlayerInventory.Instance.SoftCurrencyAmount - coins, new[] { 300, 900 });
            var parts = new[] { BikePartType.FRAME, BikePartType.HANDLEBAR, BikePartType.PEDAL, BikePartType.SHIFTER, BikePartType.WHEEL };
            Assert.Equal(1 + 3, parts.Sum(type => PlayerInventory.Instance.GetAmountOfBikeParts(type, 2))); // its frame and the pack's three level 2 parts
            Assert.False(claim.interactable);
        }

        // The menu's top bar, refreshed after currency changes, with the static data it shows.
        static void TopBar()
        {
            var screens = new GameObject("FENVALINScreenManager");
            screens.SetActive(false);
            var manager = screens.AddComponent<FENVALINScreenManager>();
            ScreenManager.Instance = manager;
            var hud = new GameObject("MainHUD");
            hud.SetActive(false);
            manager.topUI = hud.AddComponent<MainHUD>();
            Set(manager.topUI, "currencyController", new GameObject("Currency").AddComponent<CurrencyController>());
            var stamina = new GameObject("Stamina").AddComponent<StaminaController>();
            Set(stamina, "labelCounter", Text<TextMeshProUGUI>("Counter"));
            Set(stamina, "labelTimer", Text<TextMeshProUGUI>("Timer"));
            Set(stamina, "progressBarImage", new GameObject("Bar").AddComponent<Image>());
            Set(manager.topUI, "staminaController", stamina);
            var level = new GameObject("Level").AddComponent<LevelXpController>();
            Set(level, "levelLabel", Text<TextMeshProUGUI>("Level"));
            Set(level, "levelProgressNumbersLabel", Text<TextMeshProUGUI>("Numbers"));
            Set(level, "levelProgressBar", new GameObject("LevelBar").AddComponent<Image>());
            Set(manager.topUI, "levelXpController", level);
            foreach (string badge in new[] { "bikeUpgradeToClaimRedExclamation", "trainingsToClaimRedExclamation" })
                Set(manager.topUI, badge, new GameObject(badge));
            foreach (string count in new[] { "bikeUpgradesAwaitingCountLabel", "trainingsAwaitingCountLabel" })
                Set(manager.topUI, count, Text<TextMeshProUGUI>(count));
            GameDataManager.Instance.TicketsStaticData = new List<TicketsStaticData> { new TicketsStaticData { MaxTickets = 5, MinutesToRefill = 60 } };
            GameDataManager.Instance.LevelStaticData = new LevelStaticData(new List<object> { new Dictionary<string, object> { { "level", "1" }, { "points_req", "100" }, { "belvinia_items", "\"C_SOFT\":100" } } });
            PlayerProfile.Instance.LoadPlayerStateData(false);
        }

        [Fact]
        public void DonationGivesTheBikePartForCoinsAndIsKeptOnTheDonorsProfile()
        {
            LoadInventory();
            TopBar();
            int coins = PlayerInventory.Instance.SoftCurrencyAmount;

            var view = new GameObject("ClanMarketElement").AddComponent<ClanMarketElementView>();
            foreach (string text in new[] { "membersName", "bikePartName", "donatedAndRequestedPartsCount", "statusText", "timer" })
                Set(view, text, Text<TextMeshProUGUI>(text));
            Set(view, "bikePartImage", new GameObject("Image").AddComponent<Image>());
            Button donate = new GameObject("Donate").AddComponent<Button>();
            donate.image = donate.gameObject.AddComponent<Image>();
            Set(view, "donateButton", donate);
            Set(view, "timerContainer", new GameObject("TimerContainer"));
            var request = new BikePartRequest("owner-id", "Owner", new BikePartMarketData("I_Frame_2", 3, 300), ServerTime.Now.AddHours(-1).Ticks, false);
            view.SetData(new ClanMarketElementData(request, 0));

            donate.onClick.Invoke();

            Assert.True(Engine.RunUntil(() => PlayerInventory.Instance.GetAmountOfBikeParts(BikePartType.FRAME, 2) == 0, 2000));
            Assert.Equal(coins + 100, PlayerInventory.Instance.SoftCurrencyAmount);
            var donations = new ClanMembersBikePartDonations();
            donations.LoadFromJSON(PlayerProfile.Instance.GetBikePartDonations(1));
            Assert.Equal("owner-id", Assert.Single(donations.donations).receiverID);
        }

        [Fact]
        public void LeagueScoreGoesToTheClanLeaderboard()
        {
            Clan(Member("Owner", ""), me.Id);
            new GameObject("ClanLeaderboardUpdater").AddComponent<ClanLeaderboardUpdater>();

            PlayerProfile.Instance.SetLeagueScore(150, false);

            Assert.True(Engine.RunUntil(() =>
            {
                var request = Registry.ScoreRequestFactory.PrepareGetScoreRequest(clanId, me.Id);
                SdkFixture.Run(request.Send());
                return request.IsSuccessful && request.Result.Value == 150;
            }, 50));
            Assert.Equal(clanId, ClanSystem.myClansID);
        }

        ClanKickedoutChecker KickedOutChecker()
        {
            new GameObject("ScreenManager").AddComponent<ScreenManager>();
            var modal = new GameObject("KickedOutOfClanModal").AddComponent<KickedOutOfClanModal>();
            Set(modal, "_clubName", Text<TextMeshProUGUI>("ClubName"));
            Set(modal, "_clanMembersCount", Text<TextMeshProUGUI>("MembersCount"));
            var checker = new GameObject("ClanKickedoutChecker");
            checker.SetActive(false);
            Set(checker.AddComponent<ClanKickedoutChecker>(), "kickedOutOfClanModal", modal);
            return checker.GetComponent<ClanKickedoutChecker>();
        }

        [Fact]
        public void MemberKickedOutByAnotherLeavesTheClanAndIsToldSo()
        {
            Clan(Member("Owner", "x," + me.Id), me.Id);
            ClanKickedoutChecker checker = KickedOutChecker();

            checker.gameObject.SetActive(true);

            Assert.True(Engine.RunUntil(() => ScreenManager.Instance.CurrentElement != null, 2000));
            var modal = (KickedOutOfClanModal)ScreenManager.Instance.CurrentElement;
            Assert.Equal("Riders", Get<TextMeshProUGUI>(modal, "_clubName").text);
            Assert.Empty(SdkFixture.Send(Registry.ClanRequestFactory.PrepareGetProfileClansRequest(me.Id)));
            Assert.EndsWith("," + clanId, PlayerProfile.Instance.GetListOfClansThatBannedPlayer());
        }

        [Fact]
        public void PlayerWhoAlreadyLeftIsNotKickedOutAgainNorAMemberNobodyKicked()
        {
            Clan(Member("Owner", "x"), me.Id);
            ClanKickedoutChecker checker = KickedOutChecker();
            checker.gameObject.SetActive(true);
            Engine.RunFrames(60);
            Assert.Single(SdkFixture.Send(Registry.ClanRequestFactory.PrepareGetProfileClansRequest(me.Id)));

            Clan(Member("Owner", me.Id));
            checker.CheckIfPlayerHasToBeKickedOut();
            Engine.RunFrames(60);
            Assert.Null(ScreenManager.Instance.CurrentElement);
            Assert.Null(PlayerProfile.Instance.GetListOfClansThatBannedPlayer());
        }
    }
}
