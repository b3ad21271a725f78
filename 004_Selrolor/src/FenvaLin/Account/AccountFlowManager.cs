/*
 * Drives sign-in and account linking on top of one ILoginFlow, built in Awake from Facebook-backed
 * settings with temporary guest accounts. TryToLogin reads the last login method from PlayerPrefs
 * and either reports it at once or runs the flow's login, after which OnUserAuthenticated picks
 * Facebook or device login from the session properties. AttachFacebook makes the current account
 * persistent; when the flow reports ManualMergeRequired, both accounts' profiles are fetched and
 * the merge modal decides which credentials become merge source and destination. DetachFacebook
 * and LogoutFacebook undo the link. Every completed authentication, link, merge or detach saves
 * the new login method and hands off to FacebookLogin or DeviceLogin, which copy the session and
 * ensure a player profile exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Selrolor.Authentication;
using Selrolor.Belvinia;
using Selrolor.Belvinia.Entities;
using Selrolor.Belvinia.Services;
using FenvaLin.Player;
using UnityEngine;

namespace FenvaLin.Account
{
    public class AccountFlowManager : Singleton<AccountFlowManager>
    {
        /// <summary>
        /// PlayerPrefs key holding the last LoginMethodType as an int; LoadLoginMethod falls back
        /// to None when the key is absent.
        /// </summary>
        private const string USER_LOGIN_METHOD_KEY = "USER_LOGIN_METHOD_KEY";

        /// <summary>
        /// Looked up from ModalManager on first use and then cached; while ModalManager.Instance is
        /// null the getter returns null and tries again on the next access.
        /// </summary>
        private AbstractModalController _MergeModal;
        AbstractModalController MergeModal
        {
            get
            {
                if (_MergeModal == null && ModalManager.Instance != null)
                {
                    _MergeModal = ModalManager.Instance.GetModal<AbstractModalController>("MergeModal");
                }

                return _MergeModal;
            }
        }

        AuthenticationFlowSettings settings;
        /// <summary>
        /// Shared by every coroutine below; its LoginError, PersistentAccountCreationError and
        /// PersistentAccountDisableError are read straight after the matching yielded call, so they
        /// describe only the most recent operation.
        /// </summary>
        ILoginFlow flow;

        /// <summary>
        /// TryToLogin's authentication path, AttachFacebook and DetachFacebook all dereference
        /// flow, so Awake must have run before any of them is called.
        /// </summary>
        private void Awake()
        {
			// We're using Facebook as authentication provider, with additional guest accounts management.
			var facebookSettings = gameObject.AddComponent<AuthenticationFlowWithFacebookSettings>();
			settings = facebookSettings;
			facebookSettings.GuestAccountType = InitialAccountType.TemporaryAccount;
			facebookSettings.FacebookApplicationId = "YOUR_FACEBOOK_APP_ID";

			flow = settings.Build();
        }

        /// <summary>
        /// Authenticates only when needed: a stored Device or Facebook method with no session in
        /// SessionsService or the Registry session provider, or no stored method at all. Otherwise
        /// the stored method is returned at once. Example: stored Facebook with
        /// DeviceLogin.IsLoggedIn true goes straight to onSuccess(Facebook); stored None always
        /// runs Authenticate, and onSuccess then receives the method OnUserAuthenticated has just
        /// saved.
        /// </summary>
        public void TryToLogin(Action<LoginMethodType> onSuccess, Action<Exception> onFail)
        {
            LoginMethodType lastUserLogin = LoadLoginMethod();

            if ((!Singleton<DeviceLogin>.Instance.IsLoggedIn && lastUserLogin == LoginMethodType.Device) ||
                (!Singleton<DeviceLogin>.Instance.IsLoggedIn && lastUserLogin == LoginMethodType.Facebook) ||
                lastUserLogin == LoginMethodType.None)
            {
                StartCoroutine(Authenticate(() => onSuccess.Invoke(LoadLoginMethod()), onFail));
            }
            else
            {
                onSuccess.Invoke(lastUserLogin);
            }
        }

        /// <summary>
        /// Saved immediately so the chosen method persists even if the app exits without a normal
        /// shutdown.
        /// </summary>
        void SaveLoginMethod(LoginMethodType method)
        {
            PlayerPrefs.SetInt(USER_LOGIN_METHOD_KEY, (int)method);
            PlayerPrefs.Save();
        }

        LoginMethodType LoadLoginMethod()
        {
            return (LoginMethodType)PlayerPrefs.GetInt(USER_LOGIN_METHOD_KEY, (int)LoginMethodType.None);
        }

        /// <summary>
        /// The outcome is decided by flow.LoginError after the yield: null means success; an error
        /// for which OnUserAuthenticationFailed returns true (local data was wiped) is reported as
        /// onFail(null), so callers must accept a null exception; any other error is passed through
        /// unchanged.
        /// </summary>
        IEnumerator Authenticate(Action onSuccess, Action<Exception> onFail)
        {
			// At first, try to login with existing credentials is such exists.
			yield return flow.Login();

			if (flow.LoginError == null)
			{
                OnUserAuthenticated(onSuccess, onFail);
            }
            else if (OnUserAuthenticationFailed(flow.LoginError))
            {
                onFail?.Invoke(null);
            }
            else
            {
                onFail?.Invoke(flow.LoginError);
            }
        }

        /// <summary>
        /// forceRemote skips the merge modal if a manual merge turns out to be required and keeps
        /// the remote progress directly.
        /// </summary>
        public void AttachFacebook(GameObject loadingScreen, Action onSuccess, Action<Exception> onFail, bool forceRemote = false)
        {
            StartCoroutine(PersistAccount(loadingScreen, onSuccess, onFail, forceRemote));
        }

        /// <summary>
        /// On success the method becomes Facebook and FacebookLogin finishes the login; any
        /// creation error goes to HandlePersistentAccountCreationFailure, which decides whether a
        /// merge choice is needed.
        /// </summary>
        IEnumerator PersistAccount(GameObject loadingScreen, Action onSuccess, Action<Exception> onFail, bool forceRemote)
        {
            yield return flow.PersistAccount();

            if (flow.PersistentAccountCreationError != null)
            {
                HandlePersistentAccountCreationFailure(loadingScreen, flow.PersistentAccountCreationError, onSuccess, onFail, forceRemote);
            }
            else
            {
                SaveLoginMethod(LoginMethodType.Facebook);
                Singleton<FacebookLogin>.Instance.LoginSucceed(onSuccess, onFail);
            }
        }

        /// <summary>
        /// Runs only after ManualMergeRequired. Finds the persistent account by filtering OAuth
        /// records on the Facebook credentials' user ID and provider name, then fetches the
        /// profiles of that account and of the current session's account before any choice is
        /// offered.
        /// </summary>
        IEnumerator PresentProgressToUser(GameObject loadingScreen, Action onSuccess, Action<Exception> onFail, bool forceRemote)
        {
            var persistentCredentials = LoadPersistentAccountCredentials();

            var getOAuthsCriteria = new Criteria();
            getOAuthsCriteria.SetFieldFilter(AccountOAuthFields.UserId, persistentCredentials.UserId, null);
            getOAuthsCriteria.SetFieldFilter(AccountOAuthFields.ProviderName, persistentCredentials.Provider.Value, null);
            var getOAuthsRequest = Registry.OAuthRequestFactory.PrepareGetAuthenticationsRequest(getOAuthsCriteria);

            yield return getOAuthsRequest.Send();

            if (getOAuthsRequest.Error != null)
            {
                Debug.LogError($"[AccountFlowManager] Could not find persistent account: {getOAuthsRequest.Error}");
                onFail(getOAuthsRequest.Error);
                yield break;
            }
            else if (getOAuthsRequest.Result.Count == 0)
            {
                Debug.LogError($"[AccountFlowManager] Could not find persistent account - there is no OAuth account with such user ID.");
                onFail(new Exception($"[AccountFlowManager] Could not find persistent account - there is no OAuth account with such user ID."));
                yield break;
            }
            
            // If several OAuth records match, only the first one's AccountId is used.
            var persistentAccountId = getOAuthsRequest.Result[0].AccountId;

            var getPersistentAccountProfilesCriteria = new ProfileCriteria();
            getPersistentAccountProfilesCriteria.SetFieldFilter(ProfileFields.AccountId, persistentAccountId, null);
            var getPersistentAccountProfilesRequest = Registry.ProfileRequestFactory.PrepareGetProfilesRequest(getPersistentAccountProfilesCriteria);

            var getCurrentAccountProfilesCriteria = new ProfileCriteria();
            getCurrentAccountProfilesCriteria.SetFieldFilter(ProfileFields.AccountId, Registry.SessionProvider.Session.AccountId, null);
            var getCurrentAccountProfilesRequest = Registry.ProfileRequestFactory.PrepareGetProfilesRequest(getCurrentAccountProfilesCriteria);

            // The two profile requests are sent one after the other, and both must finish without
            // error for the merge step to go ahead.
            yield return getCurrentAccountProfilesRequest.Send();
            yield return getPersistentAccountProfilesRequest.Send();

            if (getCurrentAccountProfilesRequest.Error == null && getPersistentAccountProfilesRequest.Error == null)
            {
                if (forceRemote)
                {
                    // With forceRemote the modal is skipped and, after the merge, the player
                    // profile is reloaded before onSuccess runs.
                    StartCoroutine(KeepRemoteProgress(loadingScreen, () => Singleton<PlayerProfile>.Instance.LoadPlayerProfile(onSuccess, onFail), onFail));
                }
                else
                {
                    // The loading screen is hidden while the user decides; whichever callback runs
                    // turns it back on.
                    loadingScreen.SetActive(false);

                    MergeModal.TransitionIn();
                    // Confirm maps to KeepRemoteProgress and cancel to KeepLocalProgress.
                    MergeModal.confirmCallback = () => StartCoroutine(KeepRemoteProgress(loadingScreen, onSuccess, onFail));
                    MergeModal.cancelCallback = () => StartCoroutine(KeepLocalProgress(loadingScreen, onSuccess, onFail));
                }
            }
            else
            {
                // Each failing request is logged and reported separately, so onFail is called
                // twice when both requests fail.
                if (getCurrentAccountProfilesRequest.Error != null)
                {
                    Debug.LogError($"[AccountFlowManager] An error ocurred when fetching local account progress: {getCurrentAccountProfilesRequest.Error.Message}");
                    onFail(getCurrentAccountProfilesRequest.Error);
                }

                if (getPersistentAccountProfilesRequest.Error != null)
                {
                    Debug.LogError($"[AccountFlowManager] An error ocurred when fetching persistent account progress: {getPersistentAccountProfilesRequest.Error.Message}");
                    onFail(getPersistentAccountProfilesRequest.Error);
                }
            }
        }

        /// <summary>
        /// Same steps as KeepRemoteProgress with the roles swapped: here the Facebook credentials
        /// are the merge source and the local email/password credentials the destination. On
        /// success the method is saved as Facebook and FacebookLogin finishes the login; the
        /// loading screen is hidden in both outcomes.
        /// </summary>
        IEnumerator KeepLocalProgress(GameObject loadingScreen, Action onSuccess, Action<Exception> onFail)
        {
            loadingScreen.SetActive(true);
            MergeModal.TransitionOut();

            EmailPasswordLoginData destinationCredentials = LoadLocalAccountCredentials();
            MobileOAuthLoginData sourceCredentials = LoadPersistentAccountCredentials();

            yield return flow.ResumeMerging(sourceCredentials, destinationCredentials);

            if (flow.PersistentAccountCreationError != null)
            {
                Debug.LogError($"[AccountFlowManager] Failed to merge progress: {flow.PersistentAccountCreationError.Message}");
                onFail(flow.PersistentAccountCreationError);
            }
            else
            {
                SaveLoginMethod(LoginMethodType.Facebook);
                Singleton<FacebookLogin>.Instance.LoginSucceed(onSuccess, onFail);
            }

            loadingScreen.SetActive(false);
        }

        /// <summary>
        /// Local email/password credentials are the merge source and the Facebook credentials the
        /// destination; error and success handling match KeepLocalProgress.
        /// </summary>
        IEnumerator KeepRemoteProgress(GameObject loadingScreen, Action onSuccess, Action<Exception> onFail)
        {
            loadingScreen.SetActive(true);
            MergeModal.TransitionOut();

            MobileOAuthLoginData destinationCredentials = LoadPersistentAccountCredentials();
            EmailPasswordLoginData sourceCredentials = LoadLocalAccountCredentials();

            yield return flow.ResumeMerging(sourceCredentials, destinationCredentials);

            if (flow.PersistentAccountCreationError != null)
            {
                Debug.LogError($"[AccountFlowManager] Failed to merge progress: {flow.PersistentAccountCreationError.Message}");
                onFail(flow.PersistentAccountCreationError);
            }
            else
            {
                SaveLoginMethod(LoginMethodType.Facebook);
                Singleton<FacebookLogin>.Instance.LoginSucceed(onSuccess, onFail);
            }

            loadingScreen.SetActive(false);
        }

        public void DetachFacebook(Action onSuccess, Action<Exception> onFail)
        {
            StartCoroutine(DisableAccountPersistence(onSuccess, onFail));
        }

        /// <summary>
        /// On success the stored method falls back to Device, Facebook is logged out with no
        /// callbacks, and DeviceLogin re-registers the session and ensures a player profile; on
        /// failure nothing is saved.
        /// </summary>
        IEnumerator DisableAccountPersistence(Action onSuccess, Action<Exception> onFail)
        {
            yield return flow.DisableAccountPersistence();

            if (flow.PersistentAccountDisableError == null)
            {
                SaveLoginMethod(LoginMethodType.Device);
                Singleton<FacebookLogin>.Instance.Logout(null, null);
                Singleton<DeviceLogin>.Instance.LoginSucceed(onSuccess, onFail);
            }
            else
            {
                Debug.LogError("[AccountFlowManager] Failed to disable account persistence: " + flow.PersistentAccountDisableError.Message);
                onFail(flow.PersistentAccountDisableError);
            }
        }

        /// <summary>
        /// Does not touch the flow; only when FacebookLogin reports success is the stored method
        /// reset to None, which makes the next TryToLogin authenticate again.
        /// </summary>
        public void LogoutFacebook(Action onSuccess, Action<Exception> onFail)
        {
            Singleton<FacebookLogin>.Instance.Logout(() =>
            {
                SaveLoginMethod(LoginMethodType.None);
                onSuccess?.Invoke();
            }, (ex) =>
            {
                Debug.LogError($"[AccountFlowManager] LogoutFacebook ex: {ex.Message}");
                onFail?.Invoke(ex);
            });
        }

        /// <summary>
        /// Both access_token and oauth_provider_name keys in the session properties mean a Facebook
        /// login; anything else, including null Properties, is treated as a device login.
        /// </summary>
        void OnUserAuthenticated(Action onSuccess, Action<Exception> onFail)
        {
            var session = Registry.SessionProvider.Session;

            var hasAccessToken = session.Properties != null && session.Properties.ContainsKey("access_token");
            var hasProviderName = session.Properties != null && session.Properties.ContainsKey("oauth_provider_name");
            if (hasAccessToken && hasProviderName)
            {
                SaveLoginMethod(LoginMethodType.Facebook);
                Singleton<FacebookLogin>.Instance.LoginSucceed(onSuccess, onFail);
            }
            else
            {
                SaveLoginMethod(LoginMethodType.Device);
                Singleton<DeviceLogin>.Instance.LoginSucceed(onSuccess, onFail);
            }
        }

        /// <summary>
        /// Returns true only for an unrecognised error type when the
        /// NEW_SERVER_ACCOUNT_CREATED_FLAG key is missing; then every PlayerPrefs entry, including
        /// the saved login method, is deleted and DeviceLogin.LoginFailed is skipped. The four
        /// known error types, and an unrecognised one with the flag present, only log, mark the
        /// device login failed and return false.
        /// </summary>
        bool OnUserAuthenticationFailed(Exception error)
        {
            if (error is ServerUnreachableException)
            {
                Debug.LogError("[AccountFlowManager] Server is unreachable. Please try again later.");
            }
            else if (error is ProtocolBrokenException)
            {
                Debug.LogError("[AccountFlowManager] Server responded in unexpected way. Please contact support.");
            }
            else if (error is AuthenticationCanceled)
            {
                Debug.LogError("[AccountFlowManager] User canceled authentication.");
            }
            else if (error is AuthenticationProviderError)
            {
                Debug.LogError("[AccountFlowManager] Provider's SDK failure.");
            }
            else
            {
                Debug.LogError($"[AccountFlowManager] Failed to login using login flow: {error.Message}");
                if (!PlayerPrefs.HasKey("NEW_SERVER_ACCOUNT_CREATED_FLAG"))
                {
                    Debug.LogError("[AccountFlowManager] Detected now NEW_SERVER_ACCOUNT_CREATED_FLAG, RESSETING GAME PROGRESS");
                    PlayerPrefs.DeleteAll();
                    PlayerPrefs.Save();
                    return true;
                }
            }

            Singleton<DeviceLogin>.Instance.LoginFailed();
            return false;
        }

        void HandlePersistentAccountCreationFailure(GameObject loadingScreen, Exception error, Action onSuccess, Action<Exception> onFail, bool forceRemote)
        {
            // ManualMergeRequired starts the profile comparison and merge choice; every other
            // error is logged and forwarded.
            if (error is ManualMergeRequired)
            {
                StartCoroutine(PresentProgressToUser(loadingScreen, onSuccess, onFail, forceRemote));
            }
            else
            {
                Debug.LogError($"[AccountFlowManager] Failed to persist account: {error.Message}");
                onFail(error);
            }
        }

        /// <summary>
        /// Reads the current local account's email/password credentials from the PlayerPrefs-backed
        /// source keyed by the application ID.
        /// </summary>
        EmailPasswordLoginData LoadLocalAccountCredentials()
        {
            EmailPasswordLoginData loginData;
            new PlayerPrefsEmailPasswordCredentialSource(Registry.ApplicationId).Load(out loginData);

            return loginData;
        }

        /// <summary>
        /// Supplies the UserId and Provider for the OAuth lookup and one side of each merge.
        /// </summary>
        MobileOAuthLoginData LoadPersistentAccountCredentials()
        {
            MobileOAuthLoginData loginData;
            Exception error;
            new FacebookCredentialsProvider(Registry.ApplicationId).TryGetCredentials(out loginData, out error);

            return loginData;
        }
    }
}
