using System.Reflection;
using TMPro;
using UnityEngine;
using Xunit;

namespace Selrolor.Tests
{
    // Panels and messages fade with DOTween tweens that advance with the player loop; Fader.AutoFade hides a panel once it has faded out.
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

        [Fact]
        public void DisappearingMessageStaysItsTimeThenFadesOutAndCloses()
        {
            Engine.Reset();
            var go = new GameObject("DisappearingMessage");
            go.SetActive(false);
            var modal = go.AddComponent<DisappearingMessageModal>();
            var message = new GameObject("Message").AddComponent<TextMeshProUGUI>();
            var container = go.AddComponent<CanvasGroup>();
            foreach (var (field, value) in new (string, object)[] { ("Message", message), ("Container", container), ("timeOfVisibility", 1f), ("animationTime", 0.5f) })
                typeof(DisappearingMessageModal).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(modal, value);

            modal.Setup("Saved");
            Engine.RunFrames(27, 0.05f);

            Assert.True(go.activeSelf);
            Assert.Equal("Saved", message.text);
            Assert.InRange(container.alpha, 0.01f, 0.99f);

            Engine.RunFrames(10, 0.05f);

            Assert.False(go.activeSelf);
            Assert.False(modal.IsStillOpen());
            Assert.Equal(0f, container.alpha);
        }
    }
}
