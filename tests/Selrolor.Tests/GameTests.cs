using System.Collections;
using FenvaLin.ResourcesManagement;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Selrolor.Tests
{
    public class GameTests
    {
        [Fact]
        public void DelayedCallsFireAfterTheirDelayInGameTimeOrRealTime()
        {
            Engine.Reset();
            bool scaled = false, unscaled = false;
            Coroutiner.CallMethodWithDelay(() => scaled = true, 1f);
            Coroutiner.CallMethodWithDelayUnscaled(() => unscaled = true, 1f);

            Engine.RunFrames(20);
            Assert.False(scaled || unscaled);

            Time.timeScale = 0f;
            Engine.RunFrames(20);
            Assert.True(unscaled);
            Assert.False(scaled);

            Time.timeScale = 1f;
            Engine.RunFrames(20);
            Assert.True(scaled);
        }

        [Fact]
        public void SingletonIsCreatedOnFirstUseAndKeptAcrossSceneLoads()
        {
            Engine.Reset();
            SoundManager manager = Singleton<SoundManager>.Instance;

            SceneManager.LoadScene("MainMenu");
            Engine.RunFrames(2);

            Assert.True(manager != null);
            Assert.Same(manager, SoundManager.Instance);
        }

        [Fact]
        public void SoundSwitchesAreKeptAndSilenceTheGame()
        {
            Engine.Reset();
            SoundManager.Instance.MusicOn = false;
            SoundManager.Instance.SoundOn = false;
            SoundManager.Instance.PlayMusic("OUTGAME_MUSIC", true, 15f);
            SoundManager.Instance.PlaySound("MENU_SELECT");

            AudioSource[] sources = SoundManager.Instance.GetComponents<AudioSource>();
            Assert.Single(sources);
            Assert.True(sources[0].mute);

            SoundManager.Instance.MusicOn = true;
            SoundManager.Instance.SoundOn = true;
            Assert.False(sources[0].mute);
        }
    }
}
