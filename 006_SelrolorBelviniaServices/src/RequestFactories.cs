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

    // Timed upgrades of a profile's items (the game's trainings): started for the item's upgrade price,
    // finished when their time is over, or earlier for a speed-up fee.
    public class ItemUpgradeRequestFactory : PlatformRequestFactory, IItemUpgradeRequestFactory
    {
        private const string serviceUrl = "/item_upgrades";

        private readonly ItemUpgradeFactory itemUpgradeFactory = new ItemUpgradeFactory();
        private readonly ItemUpgradeTransactionFactory transactionFactory = new ItemUpgradeTransactionFactory();

        public IRequest<ItemUpgrade> PrepareStartUpgradeRequest(string profileId, string itemLabel)
        {
            AssertParameterIsNotNullOrEmpty("Profile id", profileId);
            AssertParameterIsNotNullOrEmpty("Item label", itemLabel);

            var url = new UrlBuilder(serviceUrl)
                .BuildFullUrl();
            var body = new Dictionary<string, object> { {"application_id", Registry.ApplicationId}, {"profile_id", profileId}, {"item_label", itemLabel} };

            return PrepareCreateEntityRequest(url, body, itemUpgradeFactory);
        }

        public IRequest<IList<ItemUpgrade>> PrepareGetUpgradesRequest(string profileId)
        {
            AssertParameterIsNotNullOrEmpty("Profile id", profileId);

            var url = new UrlBuilder(serviceUrl)
                .WithUrlParameters(Registry.ApplicationId)
                .WithQueryStringParameter(TransactionFields.ProfileId, profileId)
                .BuildFullUrl();

            return PrepareGetMultipleEntitiesRequest(url, itemUpgradeFactory);
        }

        public IRequest<ItemUpgradeTransaction> PrepareFinishUpgradeRequest(string profileId, string upgradeId, Price speedupFee)
        {
            AssertParameterIsNotNullOrEmpty("Profile id", profileId);
            AssertParameterIsNotNullOrEmpty("Upgrade id", upgradeId);

            var url = new UrlBuilder(serviceUrl)
                .WithUrlParameters(Registry.ApplicationId, upgradeId, "finish")
                .BuildFullUrl();
            var body = new Dictionary<string, object> { {"profile_id", profileId} };
            if (speedupFee != null) body["speedup_fee"] = speedupFee;

            return PrepareCreateEntityRequest(url, body, transactionFactory);
        }
    }

    // Buying an item or item package with the profile's currencies.
    public class ExchangeRequestFactory : PlatformRequestFactory, IExchangeRequestFactory
    {
        private const string serviceUrl = "/exchanges";

        private readonly BuyTransactionFactory buyTransactionFactory = new BuyTransactionFactory();

        public IRequest<BuyTransaction> PrepareBuyRequest(string profileId, string purchasableLabel, string resourceType, Price price, uint quantity)
        {
            AssertParameterIsNotNullOrEmpty("Profile id", profileId);
            AssertParameterIsNotNullOrEmpty("Purchasable label", purchasableLabel);
            AssertParameterIsNotNull("Price", price);

            var url = new UrlBuilder(serviceUrl)
                .WithUrlParameters(Registry.ApplicationId, profileId, "buy")
                .BuildFullUrl();
            var body = new Dictionary<string, object>
            {
                {"purchasable_label", purchasableLabel},
                {"resource_type", resourceType},
                {"requested_price", price},
                {"quantity", quantity},
            };

            return PrepareCreateEntityRequest(url, body, buyTransactionFactory);
        }
    }

    // In-app purchases: a transaction started for an IAP package, then completed by the store's purchase (verified by
    // the platform, which then gives the package's items) or cancelled.
    public class IAPGoogleRequestFactory : PlatformRequestFactory, IIAPGoogleRequestFactory
    {
        internal const string serviceUrl = "/iap";

        private readonly IAPTransactionFactory transactionFactory = new IAPTransactionFactory();

        public IRequest<IAPTransaction> PrepareStartTransactionRequest(string profileId, IAPPackage package)
        {
            AssertParameterIsNotNullOrEmpty("Profile id", profileId);
            AssertParameterIsNotNull("Package", package);

            var url = new UrlBuilder(serviceUrl)
                .WithUrlParameters(Registry.ApplicationId, "transactions")
                .BuildFullUrl();
            var body = new Dictionary<string, object> { {"profile_id", profileId}, {"package_label", package.Label} };

            return PrepareCreateEntityRequest(url, body, transactionFactory);
        }

        public IRequest<IAPTransaction> PrepareVerifyPurchaseRequest(string transactionId, string purchaseData, string signature, string localizedPrice)
        {
            AssertParameterIsNotNullOrEmpty("Transaction id", transactionId);

            var url = new UrlBuilder(serviceUrl)
                .WithUrlParameters(Registry.ApplicationId, "transactions", transactionId, "google")
                .BuildFullUrl();
            var body = new Dictionary<string, object> { {"purchase_data", purchaseData}, {"signature", signature}, {"localized_price", localizedPrice} };

            return PrepareCreateEntityRequest(url, body, transactionFactory);
        }

        public IRequest<bool?> PrepareCancelTransactionRequest(string transactionId)
        {
            AssertParameterIsNotNullOrEmpty("Transaction id", transactionId);

            var url = new UrlBuilder(serviceUrl)
                .WithUrlParameters(Registry.ApplicationId, "transactions", transactionId)
                .BuildFullUrl();

            return PrepareDeleteEntityRequest(url);
        }
    }

    public class IAPAppleRequestFactory : PlatformRequestFactory, IIAPAppleRequestFactory
    {
        private readonly IAPTransactionFactory transactionFactory = new IAPTransactionFactory();

        public IRequest<IAPTransaction> PrepareVerifyPurchaseRequest(string transactionId, string receipt, string localizedPrice)
        {
            AssertParameterIsNotNullOrEmpty("Transaction id", transactionId);

            var url = new UrlBuilder(IAPGoogleRequestFactory.serviceUrl)
                .WithUrlParameters(Registry.ApplicationId, "transactions", transactionId, "apple")
                .BuildFullUrl();
            var body = new Dictionary<string, object> { {"receipt", receipt}, {"localized_price", localizedPrice} };

            return PrepareCreateEntityRequest(url, body, transactionFactory);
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

        public IRequest<Clan> PrepareGetClanRequest(string clanId)
        {
            AssertParameterIsNotNullOrEmpty("Clan id", clanId);

            var url = new UrlBuilder(serviceUrl)
                .WithUrlParameters(Registry.ApplicationId, clanId)
                .BuildFullUrl();

            return PrepareGetSingleEntityRequest(url, clanFactory);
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
    public class GachaRequestFactory : PlatformRequestFactory, IGachaRequestFactory {}
    public class IAPAmazonRequestFactory : PlatformRequestFactory, IIAPAmazonRequestFactory {}
    public class ClanInvitationRequestFactory : PlatformRequestFactory, IClanInvitationRequestFactory {}
}
