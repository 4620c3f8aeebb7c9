namespace BraroNia.Services.Accounts.MEC
{
    /// <summary>
    /// Modes for grouping coroutine debug info by coroutine or by tag.
    /// </summary>
    public enum DebugInfoType : int
    {
        None = 0,
        SeperateCoroutines = 1,
        SeperateTags = 2,
    }
}
