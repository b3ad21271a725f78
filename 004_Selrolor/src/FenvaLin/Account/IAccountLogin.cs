using System;

namespace FenvaLin.Account
{
    // A way of logging in (device guest account or Facebook).
    public interface IAccountLogin
    {
        bool IsLoggedIn { get; }

        void LoginSucceed(Action onLoginSuccess, Action<Exception> onLoginFail);
        void Logout(Action onSuccess, Action<Exception> onFail);
        void DeleteLoginData();
    }
}
