using System;
using System.Collections.Generic;
using Facebook.Unity;
using Selrolor.Belvinia;
using Selrolor.Belvinia.Entities;
using Selrolor.Belvinia.Services;
using UnityEngine;

namespace Selrolor.Authentication
{
    /// <summary>
    /// The e-mail and password of the device's account, kept in PlayerPrefs per application.
    /// </summary>
    public class PlayerPrefsEmailPasswordCredentialSource
    {
        private readonly string applicationId;
        private readonly string emailKey;
        private readonly string passwordKey;

        public PlayerPrefsEmailPasswordCredentialSource(string applicationId)
        {
            this.applicationId = applicationId;
            emailKey = applicationId + "_email";
            passwordKey = applicationId + "_password";
        }

        public bool Load(out EmailPasswordLoginData loginData)
        {
            loginData = null;
            if (!PlayerPrefs.HasKey(emailKey) || !PlayerPrefs.HasKey(passwordKey))
            {
                return false;
            }

            loginData = new EmailPasswordLoginData(applicationId, PlayerPrefs.GetString(emailKey), PlayerPrefs.GetString(passwordKey));
            return true;
        }

        public void Save(EmailPasswordLoginData loginData)
        {
            PlayerPrefs.SetString(emailKey, loginData.EmailAddress);
            PlayerPrefs.SetString(passwordKey, loginData.Password);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Credentials of an OAuth provider's user (POST /sessions with the provider's access token).
    /// </summary>
    public class MobileOAuthLoginData : LoginData
    {
        public string ApplicationId { get; private set; }
        public OAuthProvider Provider { get; private set; }
        public string UserId { get; private set; }
        public string AccessToken { get; private set; }
        public string SessionId { get; private set; }
        public bool Merge { get; private set; }

        public MobileOAuthLoginData(string applicationId, OAuthProvider provider, string userId, string accessToken)
        {
            ApplicationId = applicationId;
            Provider = provider;
            UserId = userId;
            AccessToken = accessToken;
        }

        /// <summary>
        /// The same user's session opened while another session is logged in: a user new to the game becomes that
        /// session's account's; with merge (a merge's end) a user who has another account moves to that session's.
        /// </summary>
        public MobileOAuthLoginData LoggedInWith(Session session, bool merge = false)
        {
            return new MobileOAuthLoginData(ApplicationId, Provider, UserId, AccessToken) { SessionId = session != null ? session.Id : null, Merge = merge };
        }

        public override IDictionary<string, object> ToDictionary()
        {
            var dict = new Dictionary<string, object>
            {
                {"application_id", ApplicationId},
                {"oauth_provider_name", Provider.Value},
                {"user_id", UserId},
                {"access_token", AccessToken},
            };
            if (SessionId != null)
            {
                dict["session_id"] = SessionId;
                dict["merge"] = Merge;
            }
            return dict;
        }
    }

    /// <summary>
    /// The Facebook user logged in on the device, as OAuth login data.
    /// </summary>
    public class FacebookCredentialsProvider
    {
        private readonly string applicationId;

        public FacebookCredentialsProvider(string applicationId)
        {
            this.applicationId = applicationId;
        }

        public bool TryGetCredentials(out MobileOAuthLoginData loginData, out Exception error)
        {
            loginData = null;
            error = null;

            if (!FB.IsInitialized)
            {
                error = new AuthenticationProviderError("Facebook SDK is not initialized");
                return false;
            }

            AccessToken token = AccessToken.CurrentAccessToken;
            if (token == null)
            {
                error = new AuthenticationCanceled("No Facebook user is logged in");
                return false;
            }

            loginData = new MobileOAuthLoginData(applicationId, OAuthProviders.FromString("facebook"), token.UserId, token.TokenString);
            return true;
        }
    }

    // The user did not finish the provider's login.
    public class AuthenticationCanceled : Exception
    {
        public AuthenticationCanceled(string message) : base(message) {}
    }

    // The provider's SDK failed.
    public class AuthenticationProviderError : Exception
    {
        public AuthenticationProviderError(string message) : base(message) {}
    }
}
