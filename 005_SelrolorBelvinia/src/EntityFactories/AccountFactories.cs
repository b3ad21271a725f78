using System;
using System.Collections.Generic;
using Selrolor.Belvinia.Entities;

namespace Selrolor.Belvinia.EntityFactories
{
    public class AccountFactory : IEntityFactory<Account>
    {
        public Account FromDictionary(IDictionary<string, object> dict)
        {
            var result = new Account();

            foreach (var kvp in dict)
            {
                switch (kvp.Key)
                {
                    case "id":
                        result.Id = (string)kvp.Value;
                        break;
                    case "email":
                        result.EmailAddress = (string)kvp.Value;
                        break;
                    case "password":
                        result.Password = (string)kvp.Value;
                        break;
                }
            }

            return result;
        }
    }

    public class SessionFactory : IEntityFactory<Session>
    {
        public Session FromDictionary(IDictionary<string, object> dict)
        {
            var result = new Session();

            foreach (var kvp in dict)
            {
                switch (kvp.Key)
                {
                    case "id":
                        result.Id = (string)kvp.Value;
                        break;
                    case "access_token":
                        result.AccessToken = (string)kvp.Value;
                        break;
                    case "account_id":
                        result.AccountId = (string)kvp.Value;
                        break;
                    case "application_id":
                        result.ApplicationId = (string)kvp.Value;
                        break;
                    case "properties":
                        result.Properties = (IDictionary<string, object>)kvp.Value;
                        break;
                }
            }

            return result;
        }
    }

    public class ProfileFactory : IEntityFactory<Profile>
    {
        public Profile FromDictionary(IDictionary<string, object> dict)
        {
            var result = new Profile();

            foreach (var kvp in dict)
            {
                var value = kvp.Value;

                switch (kvp.Key)
                {
                    case "id":
                        result.Id = (string)value;
                        break;
                    case "account_id":
                        result.AccountId = (string)value;
                        break;
                    case "application_id":
                        result.ApplicationId = (string)value;
                        break;
                    case "name":
                        result.Name = (string)value;
                        break;
                    case "template_label":
                        result.TemplateLabel = (string)value;
                        break;
                    case "creation_time":
                        result.Created = Utils.Utils.FromISODateTimeFormat((string)value);
                        break;
                    case "update_time":
                        result.Updated = Utils.Utils.FromISODateTimeFormat((string)value);
                        break;
                    case "properties":
                        result.Properties = (IDictionary<string, object>)value;
                        break;
                }
            }

            return result;
        }
    }

    public class ScoreFactory : IEntityFactory<Score>
    {
        private readonly IEntityFactory<Profile> profileFactory;

        public ScoreFactory(IEntityFactory<Profile> profileFactory)
        {
            this.profileFactory = profileFactory;
        }

        public Score FromDictionary(IDictionary<string, object> dict)
        {
            var result = new Score();

            foreach (var kvp in dict)
            {
                var value = kvp.Value;

                switch (kvp.Key)
                {
                    case "id":
                        result.Id = (string)value;
                        break;
                    case "leaderboard_id":
                        result.LeaderboardId = (string)value;
                        break;
                    case "profile_id":
                        result.ProfileId = (string)value;
                        break;
                    case "value":
                        result.Value = value == null ? (int?)null : Convert.ToInt32(value);
                        break;
                    case "rank":
                        result.Rank = value == null ? (int?)null : Convert.ToInt32(value);
                        break;
                    case "profile":
                        result.Profile = value == null ? null : profileFactory.FromDictionary((IDictionary<string, object>)value);
                        break;
                }
            }

            return result;
        }
    }
}
