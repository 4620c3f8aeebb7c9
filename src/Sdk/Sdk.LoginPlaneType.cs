namespace BraroNia.Services.Accounts.Sdk
{
    /// <summary>
    /// Login panel variants; the default 0 allows phone or email.
    /// </summary>
    public enum LoginPlaneType : int
    {
        PhoneOrEmail = 0,
        EmailOnly = 1,
    }
}
