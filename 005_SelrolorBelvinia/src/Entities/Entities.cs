using System;
using System.Collections.Generic;
using System.Linq;

namespace Selrolor.Belvinia.Entities
{
    public class Account : Entity
    {
        public string EmailAddress { get; set; }
        public string Password { get; set; }

        public override IDictionary<string, object> ToDictionary()
        {
            var dict = base.ToDictionary();
            dict["email"] = EmailAddress;
            dict["password"] = Password;
            return dict;
        }
    }

    public class Session : Entity
    {
        public string AccessToken { get; set; }
        public string AccountId { get; set; }
        public string ApplicationId { get; set; }
        public IDictionary<string, object> Properties { get; set; }
    }

    public class Profile : Entity
    {
        public string AccountId { get; set; }
        public string ApplicationId { get; set; }
        public string Name { get; set; }
        public string TemplateLabel { get; set; }
        public DateTime? Created { get; set; }
        public DateTime Updated { get; set; }
        public IDictionary<string, object> Properties { get; set; }

        public override IDictionary<string, object> ToDictionary()
        {
            var dict = base.ToDictionary();
            if (ApplicationId != null) dict["application_id"] = ApplicationId;
            if (Name != null) dict["name"] = Name;
            if (TemplateLabel != null) dict["template_label"] = TemplateLabel;
            if (Properties != null) dict["properties"] = Properties;
            return dict;
        }
    }

    public class Score : Entity
    {
        public string LeaderboardId { get; set; }
        public string ProfileId { get; set; }
        public int? Value { get; set; }
        public int? Rank { get; set; }
        public Profile Profile { get; set; }
    }

    public class Leaderboard : Entity
    {
        public string Name { get; set; }
        public string Type { get; set; }
    }

    public class LeagueLeaderboard : Leaderboard
    {
        public DateTime? Expires { get; set; }
    }

    public class RewardConfiguration
    {
        public ItemsCollection Rewards { get; set; }
    }

    public class League : Entity
    {
        public string Name { get; set; }
        public int MinRating { get; set; }
        public int MaxRating { get; set; }
        public IList<RewardConfiguration> Rewards { get; set; }

        // as LeagueFactory reads it
        public override IDictionary<string, object> ToDictionary()
        {
            var dict = base.ToDictionary();
            dict["name"] = Name;
            dict["min_rating"] = MinRating;
            dict["max_rating"] = MaxRating;
            if (Rewards != null) dict["rewards"] = Rewards.Select(r => new Dictionary<string, object> { { "rewards", r.Rewards } }).ToList();
            return dict;
        }
    }

    // The league a profile is in now.
    public class PlayerLeagueInfo : League
    {
    }

    public class Relation : Entity
    {
        public string RelationId { get; set; }
        public string RelationType { get; set; }
        public string ElementId { get; set; }
        public int Ord { get; set; }
        public string AuthorAccountId { get; set; }
        public string ApplicationId { get; set; }
        public DateTime Created { get; set; }
        public IDictionary<string, object> Properties { get; set; }
    }

    public class RelationCreation : IDictConvertable
    {
        public string ApplicationId { get; set; }
        public string RelationType { get; set; }
        public string ElementId { get; set; }
        public int? Ord { get; set; }
        public IDictionary<string, object> Properties { get; set; }

        public IDictionary<string, object> ToDictionary()
        {
            var dict = new Dictionary<string, object>
            {
                {"application_id", ApplicationId},
                {"relation_type", RelationType},
                {"element_id", ElementId},
            };
            if (Ord != null) dict["ord"] = Ord.Value;
            if (Properties != null) dict["properties"] = Properties;
            return dict;
        }
    }

    public class RelationUpdate : IDictConvertable
    {
        public string RelationId { get; set; }
        public IDictionary<string, object> Properties { get; set; }

        public IDictionary<string, object> ToDictionary()
        {
            var dict = new Dictionary<string, object> { {"relation_id", RelationId} };
            if (Properties != null) dict["properties"] = Properties;
            return dict;
        }
    }

    public class Message : Entity
    {
        public string ApplicationId { get; set; }
        public string Sender { get; set; }
        public string Destination { get; set; }
        public string Body { get; set; }
        public MessageStatus Status { get; set; }
        public MessageDeliveryMode DeliveryMode { get; set; }
        public string ScheduleId { get; set; }
        public DateTime Created { get; set; }
        public DateTime? Expires { get; set; }
        public IDictionary<string, object> Properties { get; set; }
    }

    public class MessageCreation : IDictConvertable
    {
        public string ApplicationId { get; set; }
        public string SenderProfileId { get; set; }
        public string Destination { get; set; }
        public string Body { get; set; }
        public MessageDeliveryMode DeliveryMode { get; set; }
        public IDictionary<string, object> Properties { get; set; }

        public IDictionary<string, object> ToDictionary()
        {
            var dict = new Dictionary<string, object>
            {
                {"application_id", ApplicationId},
                {"sender", SenderProfileId},
                {"destination", Destination},
                {"body", Body},
            };
            if (DeliveryMode != null) dict["delivery_mode"] = DeliveryMode.Value;
            if (Properties != null) dict["properties"] = Properties;
            return dict;
        }
    }

    public class Topic : Entity
    {
        public string ApplicationId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public IDictionary<string, object> Properties { get; set; }
    }

    public class AccountOAuth : Entity
    {
        public string AccountId { get; set; }
        public string ApplicationId { get; set; }
        public DateTime Created { get; set; }
        public OAuthProvider Provider { get; set; }
        public string UserId { get; set; }
        public string UserName { get; set; }
        public IDictionary<string, object> Properties { get; set; }
    }

    public class Inventory : Entity
    {
        public string ProfileId { get; set; }
        public ItemsCollection Items { get; set; }
    }

    public class Clan : Entity
    {
        public string Name { get; set; }
        public IDictionary<string, object> Properties { get; set; }
        public IList<string> Members { get; set; }
    }

    public class ItemUpgrade : Entity
    {
        public string ItemLabel { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public UpgradePrice UpgradePrice { get; set; }
    }

    public enum TestGroupType
    {
        None,
        TEST_GROUP_A,
        TEST_GROUP_B,
    }
}
