namespace BraroNia.Services.Accounts.Sdk
{
    /// <summary>
    /// Registration panel variants; the default 0 is phone.
    /// </summary>
    public enum RegisterPlaneType : int
    {
        Phone = 0,
        Email = 1,
    }
}
