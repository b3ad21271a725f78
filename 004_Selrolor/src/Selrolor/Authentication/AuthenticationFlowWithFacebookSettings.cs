using Selrolor.Belvinia.Services;
using Registry = Selrolor.Belvinia.Services.Registry;

namespace Selrolor.Authentication
{
    /// <summary>
    /// Guest accounts that can be persisted to (and later log in with) Facebook.
    /// </summary>
    public class AuthenticationFlowWithFacebookSettings : AuthenticationFlowSettings
    {
        public string FacebookApplicationId;

        public override LoginFlow Build()
        {
            var guestAccountCreator = this.CreateGuestAccountCreator();
            var credentialSource = new PlayerPrefsEmailPasswordCredentialSource(Registry.ApplicationId);
            var facebookCredentialsProvider = new FacebookCredentialsProvider(Registry.ApplicationId);

            return new LoginFlow(credentialSource, Registry.SessionProvider, Registry.ApplicationId, guestAccountCreator, facebookCredentialsProvider);
        }
    }
}
