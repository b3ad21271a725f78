/*
 * Ensures the signed-in player has a profile: it asks BelviniaManager for the current profile and,
 * when none comes back, creates one from the template. Failures of either the fetch or the
 * creation are logged and passed to onFail, while an existing or newly created profile ends in
 * onSuccess.
 */
using System;
using Selrolor.Belvinia;
using Selrolor.Belvinia.Entities;
using UnityEngine;

namespace FenvaLin.Account
{
    public class AccountManager : Singleton<AccountManager>
    {
        public void CreatePlayerProfile(Action onSuccess, Action<Exception> onFail)
        {
            Singleton<BelviniaManager>.Instance.GetProfile((profile) =>
            {
                OnReceiveProfiles(profile, onSuccess, onFail);
            }, (ex) =>
            {
                OnReceiveProfileFail(ex, onFail);
            });
        }

        private void OnReceiveProfiles(Profile profile, Action onSuccess, Action<Exception> onFail)
        {
            // A null profile, not an error, is what triggers creation from the template.
            if (profile == null)
            {
                Singleton<BelviniaManager>.Instance.CreateProfileFromTemplate((newProfile) =>
                {
                    OnPlayerProfileCreated(newProfile, onSuccess);
                }, (ex) =>
                {
                    OnPlayerProfileCreationFail(ex, onFail);
                });
            }
            else
            {
                onSuccess?.Invoke();
            }
        }
        
        private void OnReceiveProfileFail(Exception ex, Action<Exception> onFail)
        {
            Debug.LogError(String.Format("[AccountManager] OnReceiveProfileFail. ex:{0}", ex.Message));
            onFail?.Invoke(ex);
        }

        /// <summary>
        /// The created profile itself is not passed on; callers only learn that creation succeeded.
        /// </summary>
        private void OnPlayerProfileCreated(Profile playerProfile, Action onSuccess)
        {
            onSuccess?.Invoke();
        }

        private void OnPlayerProfileCreationFail(Exception ex, Action<Exception> onFail)
        {
            Debug.LogError(String.Format("[AccountManager] OnPlayerProfileCreationFail. ex:{0}", ex.Message));
            onFail?.Invoke(ex);
        }
    }
}
