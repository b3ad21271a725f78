using System;
using System.Collections;
using Selrolor.Belvinia;
using Selrolor.Belvinia.Services;
using UnityEngine;

namespace Selrolor.Authentication
{
    public interface ILoginFlow
    {
        Exception LoginError { get; }
        Exception PersistentAccountCreationError { get; }
        Exception PersistentAccountDisableError { get; }

        IEnumerator Login();
        IEnumerator PersistAccount();
        IEnumerator ResumeMerging(LoginData source, LoginData destination);
        IEnumerator DisableAccountPersistence();
    }

    /// <summary>
    /// Logs the device in: with the credentials kept on it, or on first start with a new guest account whose
    /// credentials are then kept. A persisted account (one attached to an OAuth provider) logs in with the provider's credentials.
    /// </summary>
    public class LoginFlow : ILoginFlow
    {
        private readonly PlayerPrefsEmailPasswordCredentialSource credentialSource;
        private readonly ISessionProvider sessionProvider;
        private readonly string applicationId;
        private readonly IGuestAccountCreator guestAccountCreator;
        private readonly FacebookCredentialsProvider persistentCredentialsProvider;
        private readonly string persistedKey;

        public Exception LoginError { get; private set; }
        public Exception PersistentAccountCreationError { get; private set; }
        public Exception PersistentAccountDisableError { get; private set; }

        public LoginFlow(PlayerPrefsEmailPasswordCredentialSource credentialSource, ISessionProvider sessionProvider, string applicationId, IGuestAccountCreator guestAccountCreator, FacebookCredentialsProvider persistentCredentialsProvider = null)
        {
            this.credentialSource = credentialSource;
            this.sessionProvider = sessionProvider;
            this.applicationId = applicationId;
            this.guestAccountCreator = guestAccountCreator;
            this.persistentCredentialsProvider = persistentCredentialsProvider;
            persistedKey = applicationId + "_account_persisted";
        }

        private bool IsAccountPersisted
        {
            get { return persistentCredentialsProvider != null && PlayerPrefs.GetInt(persistedKey, 0) == 1; }
            set
            {
                PlayerPrefs.SetInt(persistedKey, value ? 1 : 0);
                PlayerPrefs.Save();
            }
        }

        public IEnumerator Login()
        {
            LoginError = null;

            if (IsAccountPersisted)
            {
                MobileOAuthLoginData oauthLoginData;
                Exception error;
                if (!persistentCredentialsProvider.TryGetCredentials(out oauthLoginData, out error))
                {
                    LoginError = error;
                    yield break;
                }

                yield return CreateSession(oauthLoginData);
                LoginError = sessionProvider.SessionCreationError;
                yield break;
            }

            EmailPasswordLoginData loginData;
            if (!credentialSource.Load(out loginData))
            {
                yield return guestAccountCreator.CreateAccount();

                // the creator keeps an error of an earlier attempt; a new account is known by its address
                if (guestAccountCreator.EmailAddress == null)
                {
                    LoginError = guestAccountCreator.Error;
                    yield break;
                }

                loginData = new EmailPasswordLoginData(applicationId, guestAccountCreator.EmailAddress, guestAccountCreator.Password);
                credentialSource.Save(loginData);
            }

            yield return CreateSession(loginData);
            LoginError = sessionProvider.SessionCreationError;
        }

        /// <summary>
        /// Moves the device to the provider's account. When that account is not the guest one, the guest session is
        /// kept and ManualMergeRequired tells the caller to let the user pick whose progress stays (ResumeMerging).
        /// </summary>
        public IEnumerator PersistAccount()
        {
            PersistentAccountCreationError = null;

            MobileOAuthLoginData oauthLoginData = null;
            Exception error = new AuthenticationProviderError("No persistent account provider");
            if (persistentCredentialsProvider == null || !persistentCredentialsProvider.TryGetCredentials(out oauthLoginData, out error))
            {
                PersistentAccountCreationError = error;
                yield break;
            }

            LoginData guestLoginData = sessionProvider.LoginData;
            string guestAccountId = sessionProvider.Session != null ? sessionProvider.Session.AccountId : null;

            yield return CreateSession(oauthLoginData.LoggedInWith(sessionProvider.Session));
            if (sessionProvider.SessionCreationError != null)
            {
                PersistentAccountCreationError = sessionProvider.SessionCreationError;
                yield return CreateSession(guestLoginData);
                yield break;
            }

            if (sessionProvider.Session.AccountId != guestAccountId)
            {
                yield return CreateSession(guestLoginData);
                PersistentAccountCreationError = new ManualMergeRequired("/manual-merge-required", "Manual merge required", "The provider's account is another account");
                yield break;
            }

            IsAccountPersisted = true;
        }

        /// <summary>
        /// Ends a merge: the device goes on with the destination's account and progress. A provider's user as the source
        /// moves to the destination's account, so the device goes on logging in with the provider.
        /// </summary>
        public IEnumerator ResumeMerging(LoginData source, LoginData destination)
        {
            PersistentAccountCreationError = null;

            yield return CreateSession(destination);
            var oauthSource = source as MobileOAuthLoginData;
            if (sessionProvider.SessionCreationError == null && oauthSource != null)
            {
                yield return CreateSession(oauthSource.LoggedInWith(sessionProvider.Session, true));
            }
            if (sessionProvider.SessionCreationError != null)
            {
                PersistentAccountCreationError = sessionProvider.SessionCreationError;
                yield break;
            }

            var emailPasswordDestination = destination as EmailPasswordLoginData;
            if (emailPasswordDestination != null)
            {
                credentialSource.Save(emailPasswordDestination);
            }
            IsAccountPersisted = destination is MobileOAuthLoginData || oauthSource != null;
        }

        /// <summary>
        /// Detaches the device from the provider's account and logs in again with the device's own credentials.
        /// </summary>
        public IEnumerator DisableAccountPersistence()
        {
            PersistentAccountDisableError = null;
            IsAccountPersisted = false;

            yield return Login();
            PersistentAccountDisableError = LoginError;
        }

        private IEnumerator CreateSession(LoginData loginData)
        {
            sessionProvider.LoginData = loginData;
            yield return sessionProvider.CreateSession();
        }
    }
}
