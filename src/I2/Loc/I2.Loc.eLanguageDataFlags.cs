namespace BraroNia.Services.Accounts.I2.Loc
{
    /// <summary>
    /// Language data states, each a distinct bit, so DISABLED|NOT_LOADED gives 5.
    /// </summary>
    public enum eLanguageDataFlags : int
    {
        DISABLED = 1,
        KEEP_LOADED = 2,
        NOT_LOADED = 4,
    }
}
