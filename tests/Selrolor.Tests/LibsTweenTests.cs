using UnityEngine;
using Xunit;

namespace Selrolor.Tests
{
    // Panels fade with DOTween tweens that advance with the player loop; Fader.AutoFade hides a panel once it has faded out.
    public class LibsTweenTests
    {
        [Fact]
        public void AutoFadeHidesAPanelOnlyAfterItHasFadedOut()
        {
            Engine.Reset();
            var fadingOut = new GameObject("FadingOut").AddComponent<CanvasGroup>();
            var fadingIn = new GameObject("FadingIn").AddComponent<CanvasGroup>();
            fadingIn.gameObject.SetActive(false);

            Fader.AutoFade(fadingOut, 1f, 0f, 0.5f);
            Fader.AutoFade(fadingIn, 0f, 1f, 0.5f, 0.3f);
            Engine.RunFrames(5, 0.05f);

            Assert.True(fadingOut.gameObject.activeSelf);
            Assert.InRange(fadingOut.alpha, 0.01f, 0.99f);
            Assert.Equal(0f, fadingIn.alpha);

            Engine.RunFrames(20, 0.05f);

            Assert.False(fadingOut.gameObject.activeSelf);
            Assert.Equal(0f, fadingOut.alpha);
            Assert.True(fadingIn.gameObject.activeSelf);
            Assert.Equal(1f, fadingIn.alpha);
        }
    }
}
