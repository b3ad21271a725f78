namespace FenvaLin.Account
{
    // How the player logged in last (kept in PlayerPrefs as an int).
    public enum LoginMethodType
    {
        None,
        Device,
        Facebook
    }
}
