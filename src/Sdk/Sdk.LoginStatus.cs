namespace BraroNia.Services.Accounts.Sdk
{
    /// <summary>
    /// Account login and registration states; UnLogin is the default 0.
    /// </summary>
    public enum LoginStatus : int
    {
        UnLogin = 0,
        LoggedIn = 1,
        Logining = 2,
        RegisteSuccess = 3,
        Registing = 4,
        ChangeAccountBind = 5,
        Banned = 6,
        Invalid = 7,
    }
}
