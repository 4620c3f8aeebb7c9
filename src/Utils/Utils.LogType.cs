namespace BraroNia.Services.Accounts.Utils
{
    /// <summary>
    /// Log levels for ILog entries, from Log 0 to Error 2.
    /// </summary>
    public enum LogType : int
    {
        Log = 0,
        Warning = 1,
        Error = 2,
    }
}
