/*
 * Unity component that persists across scene loads and builds the LoginFlow. Build wires together
 * a PlayerPrefs email-and-password credential source keyed by the registry's application id, the
 * registry's session provider and that application id. It also supplies a guest-account creator,
 * chosen by the serialized GuestAccountType.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Selrolor.Belvinia;
using Selrolor.Belvinia.Services;
using UnityEngine;
using Registry = Selrolor.Belvinia.Services.Registry;

namespace Selrolor.Authentication
{
    public class AuthenticationFlowSettings : MonoBehaviour
    {
        public InitialAccountType GuestAccountType;

        private void Awake()
        {
            // Keeping the object alive across scene loads lets Build be called from later scenes.
            DontDestroyOnLoad(transform.gameObject);
        }

        public virtual LoginFlow Build()
        {
            var guestAccountCreator = this.CreateGuestAccountCreator();
            var credentialSource = new PlayerPrefsEmailPasswordCredentialSource(Registry.ApplicationId);

            return new LoginFlow(credentialSource, Registry.SessionProvider, Registry.ApplicationId, guestAccountCreator);
        }

        protected IGuestAccountCreator CreateGuestAccountCreator()
        {
            IGuestAccountCreator creator = null;

            // Only TemporaryAccount is supported. Any other value throws NotImplementedException,
            // so Build fails for it as well.
            switch (GuestAccountType)
            {
                case InitialAccountType.TemporaryAccount:
                    creator = new TemporaryAccountCreator(Registry.AccountRequestFactory);
                    break;
                default:
                    throw new NotImplementedException("This mode is not implemented.");
            }

            return creator;
        }
    }
}
