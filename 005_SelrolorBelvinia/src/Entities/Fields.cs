namespace Selrolor.Belvinia.Entities
{
    // The name of an entity field, as the platform's queries use it.
    public class EntityField
    {
        public string Value { get; private set; }

        public EntityField(string value)
        {
            Value = value;
        }
    }

    public class RelationField : EntityField
    {
        public RelationField(string value) : base(value) {}
    }

    public static class ProfileFields
    {
        public static readonly EntityField AccountId = new EntityField("account_id");
        public static readonly EntityField Name = new EntityField("name");
        public static readonly EntityField Updated = new EntityField("update_time");
    }

    public static class MessageFields
    {
        public static readonly EntityField Created = new EntityField("created");
        public static readonly EntityField Destination = new EntityField("destination");
    }

    public static class AccountOAuthFields
    {
        public static readonly EntityField UserId = new EntityField("user_id");
        public static readonly EntityField ProviderName = new EntityField("provider_name");
    }

    public static class RelationFields
    {
        public static readonly RelationField ElementId = new RelationField("element_id");
        public static readonly RelationField Ord = new RelationField("ord");
    }

    public static class ResourceFields
    {
        public static readonly EntityField Content = new EntityField("content");
        public static readonly EntityField Type = new EntityField("resource_type");
    }

    public static class TransactionFields
    {
        public static readonly EntityField ProfileId = new EntityField("profile_id");
        public static readonly EntityField Type = new EntityField("type");
    }

    public static class ClanFields
    {
        public static readonly EntityField MemberId = new EntityField("member_id");
    }

    public static class LeaderboardFields
    {
        public static readonly EntityField Type = new EntityField("type");
    }
}
