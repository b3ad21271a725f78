/*
 * Tracks a device login through two pieces of state: a PlayerPrefs flag recording that an account
 * was created and the SessionsService current session. LoginSucceed copies the authenticated
 * session from Registry.SessionProvider into SessionsService and then makes sure a player profile
 * exists; LoginFailed and Logout clear the copied session.
 */
using System;
using Belvinia.Entities;
using Belvinia.Services;
using UnityEngine;
using Session = Belvinia.Entities.Session;
using System.Collections.Generic;
using Selrolor.Belvinia.Services;

namespace FenvaLin.Account
{
    public class DeviceLogin : Singleton<DeviceLogin>, IAccountLogin
    {
        private const string USER_CREATED_KEY = "USER_CREATED_KEY";

        public bool IsLoggedIn
        {
            // True when either session store holds a session, so clearing only the SessionsService
            // copy can leave this true.
            get { return SessionsService.Instance.CurrentSession != null || Registry.SessionProvider.Session != null; }
        }

        public bool HasAccountCreated
        {
            // Stored as bool.ToString text ("True" or "False"), which Convert.ToBoolean parses
            // case-insensitively; a missing key reads as "false".
            get { return Convert.ToBoolean(PlayerPrefs.GetString(USER_CREATED_KEY, "false")); }
            set
            {
                PlayerPrefs.SetString(USER_CREATED_KEY, value.ToString());
                PlayerPrefs.Save();
            }
        }

        public void LoginSucceed(System.Action onLoginSuccess, System.Action<Exception> onLoginFail)
        {
            HasAccountCreated = true;
            // Properties is cast with as, so a value that is not a Dictionary<string, object>
            // becomes null in the copied session.
            SessionsService.Instance.CurrentSession = new Session()
            {
                id = Registry.SessionProvider.Session.Id,
                AccessToken = Registry.SessionProvider.Session.AccessToken,
                account_id = Registry.SessionProvider.Session.AccountId,
                application_id = Registry.SessionProvider.Session.ApplicationId,
				properties = Registry.SessionProvider.Session.Properties as Dictionary<string, object>
            };

            Singleton<AccountManager>.Instance.CreatePlayerProfile(onLoginSuccess, onLoginFail);
        }

        public void LoginFailed()
        {
            HasAccountCreated = false;
            SessionsService.Instance.CurrentSession = null;
        }

        public void Logout(Action onSuccess, Action<Exception> onFail)
        {
            // onSuccess is invoked whether or not a session existed, and onFail is never called.
            if (IsLoggedIn)
            {
                SessionsService.Instance.CurrentSession = null;
            }

            onSuccess?.Invoke();
        }

        public void DeleteLoginData()
        {
            PlayerPrefs.DeleteKey(USER_CREATED_KEY);
            PlayerPrefs.Save();
        }
    }
}
