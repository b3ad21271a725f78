using System.Collections.Generic;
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

        string Member(string name, string kickedOut)
        {
            var properties = new Dictionary<string, object> { { "ClansKickedOutList", kickedOut } };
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
