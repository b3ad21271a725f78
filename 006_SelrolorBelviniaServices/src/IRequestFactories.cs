using System;
using System.Collections.Generic;
using Selrolor.Belvinia.Entities;
using Selrolor.Belvinia.Services;
using Selrolor.Belvinia.Utils;

namespace Selrolor.Belvinia
{
    public interface IAccountRequestFactory
    {
        IRequest<Account> PrepareCreateAccountRequest(Account account);
        IRequest<Account> PrepareCreateRandomAccountRequest();
        IRequest<bool?> PrepareDeleteAccountRequest(string id);
        IRequest<bool?> PrepareUpdateAccountRequest(string id, Account account);
    }

    public interface IAsyncPollRequestFactory
    {
        IRequest<string> PrepareLocationPollRequest(string location, bool requiresSession);
    }

    public interface IProfileRequestFactory
    {
        IRequest<Profile> PrepareCreateProfileRequest(Profile profile);
        IRequest<bool?> PrepareDeleteProfileRequest(string id);
        IRequest<Profile> PrepareGetProfileRequest(string id);
        IRequest<IList<Profile>> PrepareGetProfilesRequest(string accountId);
        IRequest<IList<Profile>> PrepareGetProfilesRequest(ProfileCriteria criteria);
        IRequest<bool?> PrepareUpdateProfileRequest(string id, Profile profile);
        IRequest<uint> PrepareCountProfilesRequest(ProfileCriteria criteria);
    }

    public interface IResourceRequestFactory<TResource> where TResource : BaseResource
    {
        IRequest<TResource> PrepareGetResourceRequest(string id);
        IRequest<TResource> PrepareGetResourceByLabelRequest(string label, uint? version = null);
        IRequest<IList<TResource>> PrepareGetResourcesRequest(Criteria criteria);
    }

    public interface IRelationRequestFactory
    {
        IRequest<Relation> PrepareCreateRelationRequest(RelationCreation relation);
        IRequest<bool?> PrepareDeleteRelationElementRequest(string relationId, string elementId);
        IRequest<bool?> PrepareDeleteRelationElementRequest(string relationId, int ord);
        IRequest<bool?> PrepareDeleteRelationRequest(string relationId);
        IRequest<IList<Relation>> PrepareGetRelationRequest(string relationId);
        IRequest<IList<Relation>> PrepareGetRelationRequest(string relationId, Criteria criteria);
        IRequest<Relation> PrepareGetRelationElementRequest(string relationId, string elementId);
        IRequest<Relation> PrepareGetRelationElementRequest(string relationId, int ord);
        IRequest<bool?> PrepareUpdateRelationElementRequest(string relationId, string elementId, RelationUpdate relation);
        IRequest<bool?> PrepareUpdateRelationElementRequest(string relationId, int ord, RelationUpdate relation);
    }

    public interface IScoreRequestFactory
    {
        IRequest<Score> PrepareSubmitScoreRequest(string leaderboardId, string profileId, int score);
        IRequest<bool?> PrepareDeleteScoreRequest(string leaderboardId, string profileId);
        IRequest<Score> PrepareGetScoreRequest(string leaderboardId, string profileId);
        IRequest<IList<Score>> PrepareGetScoresRequest(ScoreFilteringParameters parameters);
        IRequest<uint> PrepareGetScoresCountRequest(string leaderboardId);
    }

    public interface ITransactionRequestFactory<TTransaction> where TTransaction : Transaction
    {
        IRequest<IList<TTransaction>> PrepareGetPlayersTransactionsRequest(string profileId, Criteria criteria = null);
    }

    public interface IUtilsRequestFactory
    {
        IRequest<DateTime> PrepareGetServerTimeRequest();
        IRequest<ServerVersion> PrepareGetVersionRequest();
    }

    public interface IPeriodicRewardRequestFactory
    {
        IRequest<PeriodicRewardTransaction> PrepareClaimRewardRequest(string profileId);
        IRequest<uint> PrepareGetProgressRequest(string profileId);
        IRequest<PeriodicRewardResetInfo> PrepareGetResetInfoRequest(string profileId);
    }

    public interface ILeaderboardRequestFactory
    {
        IRequest<Leaderboard> PrepareGetLeaderboardRequest(string name);
    }

    public interface IScheduledLeaderboardRequestFactory
    {
        IRequest<Leaderboard> PrepareGetLeaderboardRequest(string name);
    }

    public interface IClanLeaderboardRequestFactory
    {
        IRequest<Leaderboard> PrepareGetLeaderboardRequest(string name);
    }

    public interface IInventoryRequestFactory
    {
        IRequest<Inventory> PrepareGetInventoryRequest(string profileId);
        IRequest<bool?> PrepareAddToInventoryRequest(string profileId, ItemsCollection items, string idempotencyId);
        IRequest<bool?> PrepareRemoveFromInventoryRequest(string profileId, ItemsCollection items, string idempotencyId);
        IRequest<bool?> PrepareClaimRewardRequest(string messageId, string profileId);
    }

    public interface IMessageRequestFactory
    {
        IRequest<IList<Message>> PrepareGetIncomingMessagesRequest(Criteria criteria);
        IRequest<Message> PrepareSendMessageRequest(MessageCreation message);
        IRequest<bool?> PrepareDeleteMessageRequest(string id);
    }

    public interface ILeaguesRequestFactory
    {
        IRequest<LeaguesConfiguration> PrepareGetLeaguesConfigurationRequest(uint? version);
        IRequest<LeagueLeaderboard> PrepareGetLeagueLeaderboardRequest();
        IRequest<PlayerLeagueInfo> PrepareGetCurrentLeagueRequest(string profileId);
        IRequest<IList<Score>> PrepareGetScoresRequest(string profileId, IList<string> withProfileData);
        IRequest<Score> PrepareSubmitScoreChangeRequest(string profileId, int scoreChange);
    }

    public interface IClanRequestFactory
    {
        IRequest<IList<Clan>> PrepareGetProfileClansRequest(string profileId);
        IRequest<Clan> PrepareGetClanRequest(string clanId);
        IRequest<bool?> PrepareLeaveClanRequest(string clanId, string profileId);
    }

    public interface IOAuthRequestFactory
    {
        IRequest<IList<AccountOAuth>> PrepareGetAuthenticationsRequest(Criteria criteria);
    }

    public interface IItemUpgradeRequestFactory
    {
        IRequest<ItemUpgrade> PrepareStartUpgradeRequest(string profileId, string itemLabel);
        IRequest<IList<ItemUpgrade>> PrepareGetUpgradesRequest(string profileId);
        IRequest<ItemUpgradeTransaction> PrepareFinishUpgradeRequest(string profileId, string upgradeId, Price speedupFee);
    }

    public interface IExchangeRequestFactory
    {
        IRequest<BuyTransaction> PrepareBuyRequest(string profileId, string purchasableLabel, string resourceType, Price price, uint quantity);
    }

    public interface IIAPGoogleRequestFactory
    {
        IRequest<IAPTransaction> PrepareStartTransactionRequest(string profileId, IAPPackage package);
        IRequest<IAPTransaction> PrepareVerifyPurchaseRequest(string transactionId, string purchaseData, string signature, string localizedPrice);
        IRequest<bool?> PrepareCancelTransactionRequest(string transactionId);
    }

    public interface IIAPAppleRequestFactory
    {
        IRequest<IAPTransaction> PrepareVerifyPurchaseRequest(string transactionId, string receipt, string localizedPrice);
    }

    // The services below have no caller in the game yet.
    public interface IAchievementRequestFactory {}
    public interface IGachaRequestFactory {}
    public interface IIAPAmazonRequestFactory {}
    public interface IFriendListRequestFactory {}
    public interface IClanInvitationRequestFactory {}
}
