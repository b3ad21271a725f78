using System.Collections.Generic;
using System.Linq;
using FenvaLin.ResourcesManagement;
using System.Net.Http;
using System.Reflection;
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
using Zenject;

namespace Selrolor.Tests
{
    // Clan jobs driven from their handlers, with the game's player loaded from the server stand-in and in a clan.
    [Collection("Sdk")]
    public class ClanJobTests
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

        string Member(string name, string kickedOut, string bikePartRequest = null)
        {
            var properties = new Dictionary<string, object> { { "ClansKickedOutList", kickedOut } };
            if (bikePartRequest != null) properties["BikePartRequest"] = bikePartRequest;
            return SdkFixture.Send(Registry.ProfileRequestFactory.PrepareCreateProfileRequest(new Profile { Name = name, AccountId = "other", Properties = properties })).Id;
        }

        void Clan(params string[] members)
        {
            string json = "{\"id\":\"" + clanId + "\",\"name\":\"Riders\",\"properties\":{},\"members\":[\"" + string.Join("\",\"", members) + "\"]}";
            server.Http.PostAsync(server.Url + "/_test/clans", new StringContent(json, Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
        }

        static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
        }

        static void Set(object target, string name, object value)
        {
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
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

        [Fact]
        public void MarketRefusesANewRequestWhileOneIsOpenAndADonationToOnesOwnRequest()
        {
            long hourAgo = ServerTime.Now.AddHours(-1).Ticks;
            string owner = Member("Owner", "", Request("owner-id", "Owner", hourAgo));
            Clan(owner, me.Id);
            ClanSystem.myClansID = clanId;
            PlayerProfile.Instance.SetBikePartRequest(Request(me.Id, "Me", hourAgo));
            SdkFixture.Send(Registry.InventoryRequestFactory.PrepareAddToInventoryRequest(me.Id, new ItemsCollection { { "I_Frame_2", 1 }, { "TrainingSlots_1", 1 } }, "clan-test-" + me.Id));
            bool loaded = false;
            ItemDatabase.Instance.LoadItemDatabase(() => PlayerInventory.Instance.LoadPlayerInventory(() => loaded = true), null);
            Assert.True(Engine.RunUntil(() => loaded, 2000));
            GameDataManager.Instance.ClanMarketTimeLimitations = new MarketTimeLimitations();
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
            var list = new GameObject("List").AddComponent<ScrollRect>();
            list.content = new GameObject("Content").AddComponent<RectTransform>();
            var listController = list.gameObject.AddComponent<ClanMarketListController>();
            var requests = new GameObject("Requests").AddComponent<ClanMarketMakingRequestsController>();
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

            market.SetActive(true);
            Assert.True(Engine.RunUntil(() => list.content.childCount == 2 && Field<Transform>(requests, "container").childCount > 0, 2000));

            Assert.False(controller.CanMakeNewRequest);
            Assert.False(Field<Transform>(requests, "container").GetChild(0).GetComponentInChildren<Button>().interactable);
            var views = list.content.GetComponentsInChildren<ClanMarketElementView>();
            Assert.Equal(new[] { false, true }, views.Select(v => Field<Button>(v, "donateButton").interactable).OrderBy(b => b));
            Assert.False(views.Single(v => Field<TextMeshProUGUI>(v, "membersName").text == "Me").GetComponentInChildren<Button>().interactable);
        }

        [Fact]
        public void ClubViewOffersNoClaimOfAClaimedGoalAndTheOwnerKicksOutAMember()
        {
            string other = Member("Other", "");
            Clan(other, me.Id);
            GameDataManager.Instance.ClanRewardStaticDataList = new List<ClanRewardStaticData> { new ClanRewardStaticData { PlayerFansGoalMultiplier = 1, PackRewardName = "Pack_Bronze", ClanRewardLengthInMinutes = 10080 } };
            var goal = new System.Collections.Hashtable { { "date", ServerTime.Now.AddDays(1).ToString() }, { "goalG", "100" }, { "rewardName", "Pack_Bronze" }, { "reachedP", "100" }, { "goalP", "100" }, { "claimedP", "1" } };
            var history = new System.Collections.Hashtable { { "ClanGD_UpdateTime", ServerTime.Now.ToString() }, { "ClanGD_0", MiniJSON.JsonEncode(goal) } };
            PlayerProfile.Instance.SetProperty("ClanData", MiniJSON.JsonEncode(history));
            bool saved = false;
            PlayerProfile.Instance.UpdateProfile(() => saved = true);
            Assert.True(Engine.RunUntil(() => saved, 2000));
            PlayerPrefs.SetInt("ClubOwner", 1);
            new GameObject("ClanKickedoutChecker").AddComponent<ClanKickedoutChecker>();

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

            view.SetActive(true);
            Transform content = Field<Transform>(members, "content");
            Assert.True(Engine.RunUntil(() => content.childCount == 2, 2000));
            Assert.False(Field<Button>(progress, "packClaimButton").interactable);

            Button kickOut = content.GetChild(0).GetComponentInChildren<Button>();
            kickOut.onClick.Invoke();
            Assert.Equal(other, Field<TextMeshProUGUI>(popup, "memberLabel").text);
            Field<Button>(progress, "confirmKickoutButton").onClick.Invoke();

            Assert.Equal(other, PlayerProfile.Instance.GetClanKickedList());
            Assert.False(kickOut.interactable);
            Assert.False(popup.gameObject.activeSelf);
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
            Assert.Equal("Riders", Field<TextMeshProUGUI>(modal, "_clubName").text);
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
