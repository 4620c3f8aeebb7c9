namespace BraroNia.Services.Accounts.Sdk.UI
{
    /// <summary>
    /// UI events to open or close account views, or add an account, numbered 0 to 6.
    /// </summary>
    public enum NewUIEventEnum : int
    {
        OpenPhoneRegisteView = 0,
        OpenChangeAccountPasswordView = 1,
        CloseCloudSaveView = 2,
        OpenLoginView = 3,
        CloseLoginView = 4,
        OpenChangeEmailView = 5,
        AddUseAccount = 6,
    }
}
