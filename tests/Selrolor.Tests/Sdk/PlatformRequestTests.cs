using Selrolor.Belvinia;
using Selrolor.Belvinia.Entities;
using Selrolor.Belvinia.Services;
using Xunit;
using static Selrolor.Tests.Sdk.SdkFixture;

namespace Selrolor.Tests.Sdk
{
    // The branches of PlatformRequest: retries, session renewal, async polling, error mapping.
    [Collection("Sdk")]
    public class PlatformRequestTests
    {
        readonly SdkFixture server;

        public PlatformRequestTests(SdkFixture fixture)
        {
            server = fixture;
            UnityEngine.Engine.Reset();
            fixture.Configure();
        }

        static Profile NewProfile(string name) =>
            Send(Registry.ProfileRequestFactory.PrepareCreateProfileRequest(new Profile { Name = name }));

        [Fact]
        public void NoResponseAndServerErrorsAreRetriedUntilTheRetriesRunOut()
        {
            server.Fault("{\"path\":\"/utils/time\",\"status\":0,\"count\":1}");
            server.Fault("{\"path\":\"/utils/time\",\"status\":500,\"count\":1}");
            var retried = Registry.UtilsRequestFactory.PrepareGetServerTimeRequest();
            Run(retried.Send());
            Assert.True(retried.IsSuccessful, retried.Error?.ToString());

            server.Fault("{\"path\":\"/utils/time\",\"status\":503,\"count\":6}");
            var exhausted = Registry.UtilsRequestFactory.PrepareGetServerTimeRequest();
            Run(exhausted.Send());
            Assert.IsType<ServerIsBusyException>(exhausted.Error);
        }

        [Fact]
        public void ForbiddenRequestRenewsAnExpiredSessionAndRetriesButNotAValidOne()
        {
            var profile = NewProfile("Renewed");
            var oldSession = Registry.SessionProvider.Session.Id;

            server.Post("/_test/expire-sessions");
            var renewed = Registry.ProfileRequestFactory.PrepareGetProfileRequest(profile.Id);
            Run(renewed.Send());
            Assert.True(renewed.IsSuccessful, renewed.Error?.ToString());
            Assert.NotEqual(oldSession, Registry.SessionProvider.Session.Id);

            server.Fault("{\"path\":\"/profiles/\",\"method\":\"GET\",\"status\":403,\"count\":1}");
            var forbidden = Registry.ProfileRequestFactory.PrepareGetProfileRequest(profile.Id);
            Run(forbidden.Send());
            Assert.IsType<IllegalAccessException>(forbidden.Error);
        }

        [Fact]
        public void AcceptedCreationAndUpdateArePolledUntilReady()
        {
            server.Fault("{\"path\":\"/profiles\",\"method\":\"POST\",\"status\":202,\"polls\":2}");
            var created = NewProfile("Async");
            Assert.Equal("Async", created.Name);

            server.Fault("{\"path\":\"/profiles\",\"method\":\"PUT\",\"status\":202}");
            Assert.True(Send(Registry.ProfileRequestFactory.PrepareUpdateProfileRequest(created.Id, new Profile { Name = "Polled" })));
            Assert.Equal("Polled", Send(Registry.ProfileRequestFactory.PrepareGetProfileRequest(created.Id)).Name);
        }

        [Fact]
        public void ErrorResponsesMapToTheSdksExceptions()
        {
            var profile = NewProfile("Errors");

            var missing = Registry.ProfileRequestFactory.PrepareGetProfileRequest("no-such-profile");
            Run(missing.Send());
            Assert.IsType<UndefinedObjectException>(missing.Error);

            var items = new ItemsCollection { { "C_HARD", 5 } };
            var remove = Registry.InventoryRequestFactory.PrepareRemoveFromInventoryRequest(profile.Id, items, "remove-" + profile.Id);
            Run(remove.Send());
            Assert.IsType<Selrolor.Belvinia.InvalidOperationException>(remove.Error);

            Send(Registry.InventoryRequestFactory.PrepareAddToInventoryRequest(profile.Id, items, "add-" + profile.Id));
            var again = Registry.InventoryRequestFactory.PrepareAddToInventoryRequest(profile.Id, items, "add-" + profile.Id);
            Run(again.Send());
            Assert.IsType<PreconditionFailedException>(again.Error);

            server.Fault("{\"path\":\"/profiles\",\"status\":414,\"count\":1}");
            var tooLong = Registry.ProfileRequestFactory.PrepareGetProfileRequest(profile.Id);
            Run(tooLong.Send());
            Assert.IsType<URITooLargeException>(tooLong.Error);
        }
    }
}
