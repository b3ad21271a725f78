using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Selrolor.Belvinia.Services;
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

        // A server whose clock runs ahead of this machine's: GET /utils/time answers its time as the SDK reads it
        static HttpListener ClockServer(Func<TimeSpan> ahead, out string url)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            System.Threading.Tasks.Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch (HttpListenerException) { return; } catch (ObjectDisposedException) { return; }
                    byte[] body = Encoding.UTF8.GetBytes((DateTime.UtcNow + ahead()).ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'"));
                    context.Response.ContentType = "text/plain";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
            return listener;
        }

        [Fact]
        public void ServerTimeKeepsTheServersOffsetUntilInvalidated()
        {
            Engine.Reset();
            Engine.SetRoot(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-tests"));
            TimeSpan ahead = TimeSpan.FromHours(2);
            using (HttpListener server = ClockServer(() => ahead, out string url))
            {
                new GameObject("BelviniaSDK").AddComponent<BelviniaSDK>();
                Registry.PlatformURL = new Uri("https://clock.example");
                StubsNet.HostMap.Set("clock.example", url);
                ServerTime.InvalidateServerTime();
                // a sync an earlier test started was ended by Engine.Reset, not by its answer
                typeof(ServerTime).GetField("isSynchronizing", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);

                ServerTime.Update();
                Assert.True(Engine.RunUntil(() => { System.Threading.Thread.Sleep(1); return ServerTime.IsUpdated; }, 5000));
                Assert.InRange((ServerTime.UtcNow - DateTime.UtcNow).TotalMinutes, 119, 121);
                Assert.InRange((ServerTime.Now - DateTime.Now).TotalMinutes, 119, 121);

                ahead = TimeSpan.FromHours(-1);
                ServerTime.Update();
                Engine.RunFrames(10);
                Assert.InRange((ServerTime.UtcNow - DateTime.UtcNow).TotalMinutes, 119, 121);

                ServerTime.InvalidateServerTime();
                ServerTime.Update();
                Assert.True(Engine.RunUntil(() => { System.Threading.Thread.Sleep(1); return ServerTime.IsUpdated; }, 5000));
                Assert.InRange((ServerTime.UtcNow - DateTime.UtcNow).TotalMinutes, -61, -59);
            }
        }
    }
}
