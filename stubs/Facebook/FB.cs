// Stand-in for the Facebook SDK for Unity (Facebook.Unity), a plain sign-in stand-in: Init completes at once, nobody
// is logged in (AccessToken.CurrentAccessToken is null) unless a test's own call signs a user in, LogOut signs out.
// Graph API calls answer on the next frame: "/me" with the signed-in user's id and name, anything else (and anything
// without a user) with an error, as the SDK does when there is no session. App requests answer with an error. App
// events are logged, not sent.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }

    public interface IResult
    {
        string Error { get; }
        string RawResult { get; }
    }

    public interface IGraphResult : IResult
    {
    }

    public interface IAppRequestResult : IResult
    {
    }

    internal class NotLoggedInResult : IGraphResult, IAppRequestResult
    {
        public string Error => "Not logged in to Facebook";
        public string RawResult => "{\"error\":{\"message\":\"Not logged in to Facebook\"}}";
    }

    internal class UserResult : IGraphResult
    {
        public UserResult(string id, string name) => RawResult = Newtonsoft.Json.JsonConvert.SerializeObject(new { id, name });
        public string Error => null;
        public string RawResult { get; }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; private set; }
        public string TokenString { get; private set; }
        public string UserId { get; private set; }

        internal string UserName { get; private set; }

        // Stand-in only, for a test's own call: a Facebook user signed in on the device.
        public static void SignInForTest(string userId, string userName) =>
            CurrentAccessToken = new AccessToken { UserId = userId, UserName = userName, TokenString = "token-" + userId };

        internal static void SignOut() => CurrentAccessToken = null;
    }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }
        public static string AppId => string.Empty;

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void ActivateApp()
        {
            Debug.Log("Facebook app activated");
        }

        public static void LogOut()
        {
            AccessToken.SignOut();
        }

        public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
        {
            Debug.Log("Facebook purchase event " + logPurchase + " " + currency);
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            AccessToken user = AccessToken.CurrentAccessToken;
            IGraphResult result = user != null && query.StartsWith("/me?") ? new UserResult(user.UserId, user.UserName) : (IGraphResult)new NotLoggedInResult();
            if (callback != null) Engine.Post(() => callback(result));
        }

        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            if (callback != null) Engine.Post(() => callback(new NotLoggedInResult()));
        }
    }
}
