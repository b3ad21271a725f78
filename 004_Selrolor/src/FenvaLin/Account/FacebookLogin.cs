/*
 * Completes and ends Facebook logins, with login state taken from FacebookManager. LoginSucceed
 * clears the device-account flag, notifies FacebookManager, copies the Registry session into
 * SessionsService and ensures a player profile exists.
 */
using System;
using Belvinia.Entities;
using Belvinia.Services;
using UnityEngine;
using Session = Belvinia.Entities.Session;
using System.Collections.Generic;
using Selrolor.Belvinia.Services;
using FenvaLin.Event;
using FenvaLin.Localization;

namespace FenvaLin.Account
{
    public class FacebookLogin : Singleton<FacebookLogin>, IAccountLogin
    {
        public bool IsLoggedIn
        {
            get { return Singleton<FacebookManager>.Instance.IsLoggedIn; }
        }

        public void LoginSucceed(System.Action onLoginSuccess, System.Action<Exception> onLoginFail)
        {
            // Clearing the flag keeps HasAccountCreated false while a Facebook session is active.
            Singleton<DeviceLogin>.Instance.HasAccountCreated = false;
            Singleton<FacebookManager>.Instance.OnLoggedIn();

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

        /// <summary>
        /// onSuccess runs right after FacebookManager.Logout is started with a null callback, and
        /// also when not logged in; onFail is never called.
        /// </summary>
        public void Logout(System.Action onSuccess, Action<Exception> onFail)
        {
            if (IsLoggedIn)
            {
                Singleton<FacebookManager>.Instance.Logout(null);
            }

            onSuccess?.Invoke();
        }

        public void DeleteLoginData()
        {
        }
    }
}
