using System.Collections;
using System.Net.Http;
using Selrolor.Authentication;
using Selrolor.Belvinia;
using Selrolor.Belvinia.Services;
using Selrolor.Tests.Sdk;
using UnityEngine;
using Xunit;

namespace Selrolor.Tests
{
    // The start-up's login against the server stand-in: the login flow the game's authentication settings build.
    [Collection("Sdk")]
    public class StartupLoginTests
    {
        readonly SdkFixture server;
        readonly string root = Path.Combine(Path.GetTempPath(), "startup-login-" + System.Guid.NewGuid().ToString("N"));

        public StartupLoginTests(SdkFixture server)
        {
            this.server = server;
            server.Http.DeleteAsync(server.Url + "/_test/faults").Wait();
            StubsNet.HostMap.Set("platform.example", server.Url); // other fixtures point it at their servers
        }

        // One launch of the app on this device: the SDK prefab, then the flow AccountFlowManager builds, logging in.
        ILoginFlow Launch()
        {
            Engine.Reset();
            Engine.SetRoot(root);
            new GameObject("BelviniaSDK").AddComponent<BelviniaSDK>();
            var settings = new GameObject("Authentication").AddComponent<AuthenticationFlowWithFacebookSettings>();
            settings.GuestAccountType = InitialAccountType.TemporaryAccount;
            ILoginFlow flow = settings.Build();
            SdkFixture.Run(flow.Login());
            return flow;
        }

        [Fact]
        public void FirstLaunchMakesAGuestAccountAndTheNextLogsInToIt()
        {
            Assert.Null(Launch().LoginError);
            string accountId = Registry.SessionProvider.Session.AccountId;
            Assert.NotNull(accountId);

            Assert.Null(Launch().LoginError);
            Assert.Equal(accountId, Registry.SessionProvider.Session.AccountId);
        }

        [Fact]
        public void ALostConnectionFailsTheLoginAndTheRetryLogsIn()
        {
            server.Fault("{\"path\":\"/accounts/tmp\",\"status\":0,\"count\":6}");
            ILoginFlow flow = Launch();
            Assert.IsType<ServerUnreachableException>(flow.LoginError);

            SdkFixture.Run(flow.Login());
            Assert.Null(flow.LoginError);
            Assert.NotNull(Registry.SessionProvider.Session);
        }
    }
}
