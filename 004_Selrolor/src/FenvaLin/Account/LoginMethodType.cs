namespace FenvaLin.Account
{
    // How the player last logged in; kept in PlayerPrefs by number
    public enum LoginMethodType
    {
        None = 0,
        Device,
        Facebook
    }
}
