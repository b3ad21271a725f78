using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Selrolor.Belvinia;
using Selrolor.Belvinia.Entities;
using Selrolor.Belvinia.Services;
using Selrolor.Belvinia.Services.Admin;
using Selrolor.Resources;
using Xunit;
using static Selrolor.Tests.Sdk.SdkFixture;

namespace Selrolor.Tests.Sdk
{
    // One test per request family, through Registry as the game's BelviniaSDK configures it.
    [Collection("Sdk")]
    public class SdkRequestTests
    {
        public SdkRequestTests(SdkFixture fixture)
        {
            UnityEngine.Engine.Reset();
            fixture.Configure();
        }

        static Profile NewProfile(string name) =>
            Send(Registry.ProfileRequestFactory.PrepareCreateProfileRequest(new Profile { Name = name }));

        static FileHandler Upload(string label, byte[] content, string mimetype)
        {
            AdminRegistry.Configure();
            var request = AdminRegistry.FileResourceRequestFactory.PrepareFileCreationRequest(new FileCreation(label, content, mimetype));
            Run(request.Send());
            Assert.True(request.IsSuccessful, request.Error?.ToString());
            return request.Result;
        }

        [Fact]
        public void TemporaryAccountLogsInWithASession()
        {
            var creator = new TemporaryAccountCreator(Registry.AccountRequestFactory);
            Run(creator.CreateAccount());
            Assert.Null(creator.Error);

            Registry.SessionProvider.LoginData = new EmailPasswordLoginData(Registry.ApplicationId, creator.EmailAddress, creator.Password);
            Run(Registry.SessionProvider.CreateSession());

            Assert.True(Registry.SessionProvider.IsSessionValid);
            Assert.False(string.IsNullOrEmpty(Registry.SessionProvider.Session.AccountId));
        }

        [Fact]
        public void ProfileIsCreatedReadUpdatedAndFoundByAccount()
        {
            var created = NewProfile("Team Alpha");
            Assert.Equal(Registry.SessionProvider.Session.AccountId, created.AccountId);

            var update = Send(Registry.ProfileRequestFactory.PrepareUpdateProfileRequest(created.Id, new Profile { Name = "Team Beta" }));
            Assert.True(update);

            Assert.Equal("Team Beta", Send(Registry.ProfileRequestFactory.PrepareGetProfileRequest(created.Id)).Name);
            var mine = Send(Registry.ProfileRequestFactory.PrepareGetProfilesRequest(created.AccountId));
            Assert.Contains(mine, p => p.Id == created.Id && p.Name == "Team Beta");
        }

        [Fact]
        public void ResourcesAreReadByLabelAndListedByType()
        {
            var maintenance = Send(Registry.CustomResourceRequestFactory.PrepareGetResourceByLabelRequest("GAME_MAINTENANCE_INFO", 217u));
            var data = (Dictionary<string, object>)((Dictionary<string, object>)maintenance.Content)["data"];
            Assert.Equal("2.3.3", data["android"]);

            var settings = Send(Registry.SettingResourceRequestFactory.PrepareGetResourcesRequest(new Criteria()));
            var setting = Assert.Single(settings, s => s.Label == "GAME_MAINTENANCE_INFO");
            Assert.Equal(SettingDataType.JSON, setting.Content.Type);
        }

        [Fact]
        public void RelationElementIsCreatedReadAndUpdated()
        {
            var created = Send(Registry.RelationRequestFactory.PrepareCreateRelationRequest(new RelationCreation
            {
                RelationType = "CyclistsBikes", ElementId = "7", Properties = new Dictionary<string, object> { { "bike", 1 } },
            }));

            var update = new RelationUpdate { Properties = new Dictionary<string, object> { { "bike", 2 } } };
            Assert.True(Send(Registry.RelationRequestFactory.PrepareUpdateRelationElementRequest(created.RelationId, "7", update)));

            var element = Send(Registry.RelationRequestFactory.PrepareGetRelationElementRequest(created.RelationId, "7"));
            Assert.Equal("CyclistsBikes", element.RelationType);
            Assert.Equal(2, element.Properties["bike"]);
            Assert.Single(Send(Registry.RelationRequestFactory.PrepareGetRelationRequest(created.RelationId)));
        }

        [Fact]
        public void SubmittedScoresAreListedByRankWithProfileData()
        {
            var first = NewProfile("First");
            var second = NewProfile("Second");
            Send(Registry.ScoreRequestFactory.PrepareSubmitScoreRequest("LB_TEST", first.Id, 50));
            Send(Registry.ScoreRequestFactory.PrepareSubmitScoreRequest("LB_TEST", second.Id, 80));

            var scores = Send(Registry.ScoreRequestFactory.PrepareGetScoresRequest(new ScoreFilteringParameters
            {
                LeaderboardId = "LB_TEST", WithProfileData = new List<string> { "name" },
            }));

            Assert.Equal(new[] { second.Id, first.Id }, scores.Select(s => s.ProfileId));
            Assert.Equal(new int?[] { 1, 2 }, scores.Select(s => s.Rank));
            Assert.Equal("Second", scores[0].Profile.Name);
        }

        [Fact]
        public void InventoryCreditIsListedAsACreditTransaction()
        {
            var profile = NewProfile("Spender");
            var items = new ItemsCollection { { "C_SOFT", 25 } };
            Assert.True(Send(Registry.InventoryRequestFactory.PrepareAddToInventoryRequest(profile.Id, items, "credit-" + profile.Id)));

            Assert.Equal(25u, Send(Registry.InventoryRequestFactory.PrepareGetInventoryRequest(profile.Id)).Items["C_SOFT"]);
            var credit = Assert.Single(Send(Registry.CreditHistoryRequestFactory.PrepareGetPlayersTransactionsRequest(profile.Id)));
            Assert.Equal("C_SOFT", credit.Properties.ItemLabel);
            Assert.Equal(25u, credit.Properties.ItemQuantity);
        }

        [Fact]
        public void ServerTimeAndMaintenanceInfoAreRead()
        {
            var time = Send(Registry.UtilsRequestFactory.PrepareGetServerTimeRequest());
            Assert.InRange(time, System.DateTime.UtcNow.AddMinutes(-1), System.DateTime.UtcNow.AddMinutes(1));

            Run(Registry.ServerMaintenance.GetInfo());
            Assert.Null(Registry.ServerMaintenance.Error);
            Assert.Null(Registry.ServerMaintenance.Info);
        }

        [Fact]
        public void UploadedFileIsDownloadedFromItsPath()
        {
            var content = Encoding.UTF8.GetBytes("spreadsheet rows");
            var uploaded = Upload("SDK_TEST_FILE", content, "text/plain");

            var file = Send(Registry.FileResourceRequestFactory.PrepareGetResourceByLabelRequest("SDK_TEST_FILE"));
            Assert.Equal(uploaded.Id, file.Id);
            Assert.StartsWith("https://platform.example/", file.Path);
            Assert.Equal(content, Send(Registry.ExternalDownloadRequestFactory.PrepareDownloadBinaryRequest(file.Path)));
        }

        [Fact]
        public void UploadedSettingAndItemAreReadBackWithTheirContent()
        {
            AdminRegistry.Configure();
            string label = "SDK_TEST_" + System.Guid.NewGuid().ToString("N");
            var setting = new Setting { Label = label, Version = 3, Content = new Setting.Configuration { Type = SettingDataType.JSON, Data = new Dictionary<string, object> { { "minutes", 15 } } } };
            Send(AdminRegistry.SettingResourceRequestFactory.PrepareCreateResourceRequest(setting));
            var readSetting = Send(Registry.SettingResourceRequestFactory.PrepareGetResourceByLabelRequest(label));
            Assert.Equal(3u, readSetting.Version);
            Assert.Equal(SettingDataType.JSON, readSetting.Content.Type);
            Assert.Equal(15, ((IDictionary<string, object>)readSetting.Content.Data)["minutes"]);

            // an item created, then updated with a new content, then deleted (the game's item list has no place for it)
            var item = new Item { Label = label + "_ITEM", Content = new Item.Configuration { Name = "Spa", Price = new List<Price> { new Price { { "C_HARD", 5 } } } } };
            var created = Send(AdminRegistry.ItemResourceRequestFactory.PrepareCreateResourceRequest(item));
            try
            {
                Assert.Equal("Spa", created.Content.Name);
                item.Content.Name = "Spa day";
                Assert.True(Send(AdminRegistry.ItemResourceRequestFactory.PrepareUpdateResourceRequest(created.Id, item)));
                var readItem = Send(Registry.ItemResourceRequestFactory.PrepareGetResourceByLabelRequest(item.Label));
                Assert.Equal("Spa day", readItem.Content.Name);
                Assert.Equal(5u, readItem.Content.Price[0]["C_HARD"]);
            }
            finally
            {
                Assert.True(Send(AdminRegistry.ItemResourceRequestFactory.PrepareDeleteResourceRequest(created.Id)));
            }

            Assert.ThrowsAny<System.ArgumentException>(() => AdminRegistry.ItemResourceRequestFactory.PrepareCreateResourceRequest(new Item()));   // no label
        }

        [Fact]
        public void ResourcesInitializerReadsTheInitializationZip()
        {
            var initializer = new ResourcesInitializer(Registry.FileResourceRequestFactory, Registry.ExternalDownloadRequestFactory, Registry.ProtocolSerializer, Registry.PlatformURL.Scheme);
            Run(initializer.Initialize());

            Assert.True(initializer.IsSuccessful, initializer.Error?.ToString());
            Assert.Equal(200u, initializer.Items.Single(item => item.Label == "I_Frame_1").Content.Price[0]["C_SOFT"]);
            Assert.Contains(initializer.Settings, setting => setting.Label == "SpeedupFactors");
            Assert.Equal("bronze", initializer.LeaguesConfig.Content.Leagues[0].Name);
        }
    }
}
