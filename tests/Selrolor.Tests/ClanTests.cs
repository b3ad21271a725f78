using Selrolor.Social.Clans;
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
}
