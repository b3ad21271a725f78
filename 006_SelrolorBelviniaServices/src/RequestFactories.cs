using System;
using System.Collections.Generic;
using Selrolor.Belvinia.Entities;
using Selrolor.Belvinia.EntityFactories;

namespace Selrolor.Belvinia.Services
{
    public class InventoryRequestFactory : PlatformRequestFactory, IInventoryRequestFactory
    {
        private const string serviceUrl = "/inventories";

        private readonly InventoryFactory inventoryFactory = new InventoryFactory();

        public IRequest<Inventory> PrepareGetInventoryRequest(string profileId)
        {
            AssertParameterIsNotNullOrEmpty("Profile id", profileId);

            var url = new UrlBuilder(serviceUrl)
                .WithUrlParameters(Registry.ApplicationId, profileId)
                .BuildFullUrl();

            return PrepareGetSingleEntityRequest(url, inventoryFactory, true, true);
        }

        public IRequest<bool?> PrepareAddToInventoryRequest(string profileId, ItemsCollection items, string idempotencyId)
        {
            return PrepareChangeInventoryRequest(profileId, "add", items, idempotencyId);
        }

        public IRequest<bool?> PrepareRemoveFromInventoryRequest(string profileId, ItemsCollection items, string idempotencyId)
        {
            return PrepareChangeInventoryRequest(profileId, "remove", items, idempotencyId);
        }

        public IRequest<bool?> PrepareClaimRewardRequest(string messageId, string profileId)
        {
            AssertParameterIsNotNullOrEmpty("Message id", messageId);
            AssertParameterIsNotNullOrEmpty("Profile id", profileId);

            var url = new UrlBuilder(serviceUrl)
                .WithUrlParameters(Registry.ApplicationId, profileId, "claim")
                .BuildFullUrl();
            var body = new Dictionary<string, object> { {"message_id", messageId} };

            return PrepareServerIdempotentModificationRequest(HttpMethods.POST, url, body);
        }

        private IRequest<bool?> PrepareChangeInventoryRequest(string profileId, string change, ItemsCollection items, string idempotencyId)
        {
            AssertParameterIsNotNullOrEmpty("Profile id", profileId);
            AssertParameterIsNotNullOrEmpty("Items", items);
            AssertParameterIsNotNullOrEmpty("Idempotency id", idempotencyId);

            var url = new UrlBuilder(serviceUrl)
                .WithUrlParameters(Registry.ApplicationId, profileId, change)
                .BuildFullUrl();
            var body = new Dictionary<string, object> { {"items", items} };

            return PrepareClientIdempotentModificationRequest(HttpMethods.POST, url, body, idempotencyId);
        }
    }

    public class MessageRequestFactory : PlatformRequestFactory, IMessageRequestFactory
    {
        private const string serviceUrl = "/messages";

        private readonly MessageFactory messageFactory = new MessageFactory();

        public IRequest<IList<Message>> PrepareGetIncomingMessagesRequest(Criteria criteria)
        {
            AssertParameterIsNotNull("Criteria", criteria);

            var url = new UrlBuilder(serviceUrl)
                .WithUrlParameters(Registry.ApplicationId)
                .WithQueryString(criteria)
                .BuildFullUrl();

            return PrepareGetMultipleEntitiesRequest(url, messageFactory);
        }

        public IRequest<Message> PrepareSendMessageRequest(MessageCreation message)
        {
            AssertParameterIsNotNull("Message", message);
            message.ApplicationId = Registry.ApplicationId;

            var url = new UrlBuilder(serviceUrl).BuildFullUrl();

            return PrepareCreateEntityRequest(url, message, messageFactory);
        }

        public IRequest<bool?> PrepareDeleteMessageRequest(string id)
        {
            AssertParameterIsNotNullOrEmpty("Id", id);

            var url = new UrlBuilder(serviceUrl)
                .WithUrlParameters(id)
                .BuildFullUrl();

            return PrepareDeleteEntityRequest(url);
        }
    }

    public class LeaguesRequestFactory : PlatformRequestFactory, ILeaguesRequestFactory
    {
        private const string serviceUrl = "/leagues";

        private readonly LeaguesConfigurationFactory configurationFactory = new LeaguesConfigurationFactory();
        private readonly LeagueLeaderboardFactory leaderboardFactory = new LeagueLeaderboardFactory();
        private readonly LeagueFactory<PlayerLeagueInfo> leagueFactory = new LeagueFactory<PlayerLeagueInfo>();
        private readonly ScoreFactory scoreFactory = new ScoreFactory(new ProfileFactory());

        public IRequest<LeaguesConfiguration> PrepareGetLeaguesConfigurationRequest(uint? version)
        {
            var urlBuilder = new UrlBuilder(serviceUrl)
                .WithUrlParameters(Registry.ApplicationId, "configuration");

            if (version != null)
            {
                urlBuilder.WithQueryString(new ResourceCriteria { Version = version });
            }

            return PrepareGetSingleEntityRequest(urlBuilder.BuildFullUrl(), configurationFactory, false, true);
        }

        public IRequest<LeagueLeaderboard> PrepareGetLeagueLeaderboardRequest()
        {
            var url = new UrlBuilder(serviceUrl)
                .WithUrlParameters(Registry.ApplicationId, "leaderboard")
                .BuildFullUrl();

            return PrepareGetSingleEntityRequest(url, leaderboardFactory, true, true);
        }

        public IRequest<PlayerLeagueInfo> PrepareGetCurrentLeagueRequest(string profileId)
        {
            AssertParameterIsNotNullOrEmpty("Profile id", profileId);

            var url = new UrlBuilder(serviceUrl)
                .WithUrlParameters(Registry.ApplicationId, "profiles", profileId)
                .BuildFullUrl();

            return PrepareGetSingleEntityRequest(url, leagueFactory, true, true);
        }

        public IRequest<IList<Score>> PrepareGetScoresRequest(string profileId, IList<string> withProfileData)
        {
            AssertParameterIsNotNullOrEmpty("Profile id", profileId);

            var url = new UrlBuilder(serviceUrl)
                .WithUrlParameters(Registry.ApplicationId, "profiles", profileId, "scores")
                .WithQueryString(new ScoreCriteria { JoinWithProfileData = withProfileData })
                .BuildFullUrl();

            return PrepareGetMultipleEntitiesRequest(url, scoreFactory);
        }

        public IRequest<Score> PrepareSubmitScoreChangeRequest(string profileId, int scoreChange)
        {
            AssertParameterIsNotNullOrEmpty("Profile id", profileId);

            var url = new UrlBuilder(serviceUrl)
                .WithUrlParameters(Registry.ApplicationId, "profiles", profileId, "scores")
                .BuildFullUrl();
            var body = new Dictionary<string, object> { {"value", scoreChange} };

            return PrepareCreateEntityRequest(url, body, scoreFactory);
        }
    }

    public class ClanRequestFactory : PlatformRequestFactory, IClanRequestFactory
    {
        private const string serviceUrl = "/clans";

        private readonly ClanFactory clanFactory = new ClanFactory();

        public IRequest<IList<Clan>> PrepareGetProfileClansRequest(string profileId)
        {
            AssertParameterIsNotNullOrEmpty("Profile id", profileId);

            var url = new UrlBuilder(serviceUrl)
                .WithUrlParameters(Registry.ApplicationId)
                .WithQueryStringParameter(ClanFields.MemberId, profileId)
                .BuildFullUrl();

            return PrepareGetMultipleEntitiesRequest(url, clanFactory);
        }

        public IRequest<bool?> PrepareLeaveClanRequest(string clanId, string profileId)
        {
            AssertParameterIsNotNullOrEmpty("Clan id", clanId);
            AssertParameterIsNotNullOrEmpty("Profile id", profileId);

            var url = new UrlBuilder(serviceUrl)
                .WithUrlParameters(clanId, "members", profileId)
                .BuildFullUrl();

            return PrepareDeleteEntityRequest(url);
        }
    }

    public class OAuthRequestFactory : PlatformRequestFactory, IOAuthRequestFactory
    {
        private const string serviceUrl = "/oauth";

        private readonly AccountOAuthFactory accountOAuthFactory = new AccountOAuthFactory();

        public IRequest<IList<AccountOAuth>> PrepareGetAuthenticationsRequest(Criteria criteria)
        {
            AssertParameterIsNotNull("Criteria", criteria);

            var url = new UrlBuilder(serviceUrl)
                .WithUrlParameters(Registry.ApplicationId)
                .WithQueryString(criteria)
                .BuildFullUrl();

            return PrepareGetMultipleEntitiesRequest(url, accountOAuthFactory, false);
        }
    }

    public class BaseLeaderboardRequestFactory<TLeaderboard> : PlatformRequestFactory where TLeaderboard : Leaderboard
    {
        private const string serviceUrl = "/leaderboards";

        private readonly IEntityFactory<TLeaderboard> leaderboardFactory;
        private readonly string typeIdentifier;

        public BaseLeaderboardRequestFactory(IEntityFactory<TLeaderboard> leaderboardFactory, string typeIdentifier)
        {
            this.leaderboardFactory = leaderboardFactory;
            this.typeIdentifier = typeIdentifier;
        }

        public IRequest<TLeaderboard> PrepareGetLeaderboardRequest(string name)
        {
            AssertParameterIsNotNullOrEmpty("Name", name);

            var urlBuilder = new UrlBuilder(serviceUrl)
                .WithUrlParameters(Registry.ApplicationId, name);

            if (typeIdentifier != null)
            {
                urlBuilder.WithQueryStringParameter(LeaderboardFields.Type, typeIdentifier);
            }

            return PrepareGetSingleEntityRequest(urlBuilder.BuildFullUrl(), leaderboardFactory, true, true);
        }
    }

    public class ScheduledLeaderboardRequestFactory : BaseLeaderboardRequestFactory<Leaderboard>, IScheduledLeaderboardRequestFactory
    {
        public ScheduledLeaderboardRequestFactory() : base(new LeaderboardFactory(), "Scheduled") {}
    }

    public class ClanLeaderboardRequestFactory : BaseLeaderboardRequestFactory<Leaderboard>, IClanLeaderboardRequestFactory
    {
        public ClanLeaderboardRequestFactory() : base(new LeaderboardFactory(), "Clan") {}
    }

    public class FriendListRequestFactory : PlatformRequestFactory, IFriendListRequestFactory
    {
        private readonly IRelationRequestFactory relationRequestFactory;

        public FriendListRequestFactory(IRelationRequestFactory relationRequestFactory)
        {
            this.relationRequestFactory = relationRequestFactory;
        }
    }

    // Services with no caller in the game yet.
    public class AchievementRequestFactory : PlatformRequestFactory, IAchievementRequestFactory {}
    public class ExchangeRequestFactory : PlatformRequestFactory, IExchangeRequestFactory {}
    public class GachaRequestFactory : PlatformRequestFactory, IGachaRequestFactory {}
    public class IAPAppleRequestFactory : PlatformRequestFactory, IIAPAppleRequestFactory {}
    public class IAPGoogleRequestFactory : PlatformRequestFactory, IIAPGoogleRequestFactory {}
    public class IAPAmazonRequestFactory : PlatformRequestFactory, IIAPAmazonRequestFactory {}
    public class ItemUpgradeRequestFactory : PlatformRequestFactory, IItemUpgradeRequestFactory {}
    public class ClanInvitationRequestFactory : PlatformRequestFactory, IClanInvitationRequestFactory {}
}
