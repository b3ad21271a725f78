using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Selrolor.Belvinia.Entities;
using Selrolor.Belvinia.Services;
using Selrolor.Social.Clans;
using Selrolor.Tests.Sdk;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Selrolor.Tests
{
    // Clans: the clan views as additive scenes.
    public class ClanTests
    {
        [Fact]
        public void ClanViewsLoadAsAdditiveScenesAndASecondLevelViewClosesBackToTheFirst()
        {
            Engine.Reset();
            ClanSystem.ClearCurrentView();
            new GameObject("ClanSceneTransitionHelper").AddComponent<ClanSceneTransitionHelper>();

            ClanSystem.LoadView(ClanView.BUDGET);
            ClanSystem.LoadClanView(ClanView.Detail, true, "clan1");
            Engine.RunFrames(3);

            Assert.Equal(new[] { "ClanBUDGET", "ClanDetail" }, SceneManager.LoadedScenes);
            Assert.False(ClanSystem.IsViewFirstLevel(ClanSystem.CurrentView));

            ClanSystem.CloseView(ClanSystem.CurrentView);
            Assert.Equal(ClanView.BUDGET, ClanSystem.CurrentView);

            ClanSystem.LoadView(ClanView.SEARCH);
            Engine.RunFrames(2);
            Assert.Equal(ClanView.SEARCH, ClanSystem.CurrentView);
            Assert.Equal("ClanSEARCH", SceneManager.LoadedScenes[2]);
        }
    }

    // Clans on the game server: a clan, its members and their profiles (where the members' clan data is kept).
    [Collection("Sdk")]
    public class ClanServerTests
    {
        readonly SdkFixture server;

        public ClanServerTests(SdkFixture fixture)
        {
            server = fixture;
            Engine.Reset();
            fixture.Configure();
        }

        [Fact]
        public void ClanInfoHasTheMembersAndTheirProfilesAndAMemberWhoLeftIsNoLongerInIt()
        {
            Profile me = SdkFixture.Send(Registry.ProfileRequestFactory.PrepareCreateProfileRequest(new Profile { Name = "Me" }));
            Profile owner = SdkFixture.Send(Registry.ProfileRequestFactory.PrepareCreateProfileRequest(new Profile { Name = "Owner",
                Properties = new Dictionary<string, object> { { "ClansKickedOutList", "someone" } } }));
            string clan = "{\"id\":\"clan-" + me.Id + "\",\"name\":\"Riders\",\"properties\":{},\"members\":[\"" + owner.Id + "\",\"" + me.Id + "\"]}";
            server.Http.PostAsync(server.Url + "/_test/clans", new StringContent(clan, Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();

            ClanInfo info = null;
            var profiles = new List<Profile>();
            SdkFixture.Run(BelviniaCoroutineHandler.Instance.GetClanInfo("clan-" + me.Id, (i, ok) => info = ok ? i : null, profiles, new List<string> { "ClansKickedOutList" }, null));

            Assert.Equal("Riders", info.Info.ClanName);
            Assert.Equal(new[] { owner.Id, me.Id }, info.Members.Select(m => m.MemberID));
            Assert.Equal("someone", profiles[0].Properties["ClansKickedOutList"]);

            Assert.True(SdkFixture.Send(Registry.ClanRequestFactory.PrepareLeaveClanRequest("clan-" + me.Id, me.Id)));
            List<ClanMemberInfo> members = null;
            SdkFixture.Run(BelviniaCoroutineHandler.Instance.GetClanMembers("clan-" + me.Id, (m, ok) => members = m, new List<Profile>(), new List<string>()));
            Assert.Equal(owner.Id, Assert.Single(members).MemberID);
            Assert.Empty(SdkFixture.Send(Registry.ClanRequestFactory.PrepareGetProfileClansRequest(me.Id)));

            bool? found = null;
            SdkFixture.Run(BelviniaCoroutineHandler.Instance.GetClanInfo("no-such-clan", (i, ok) => found = ok, new List<Profile>(), new List<string>(), null));
            Assert.False(found);
        }
    }
}
