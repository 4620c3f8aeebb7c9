namespace BraroNia.Services.Accounts.MEC
{
    /// <summary>
    /// Update loops a coroutine can run in, with Invalid at -1.
    /// </summary>
    public enum Segment : int
    {
        Invalid = -1,
        Update = 0,
        FixedUpdate = 1,
        LateUpdate = 2,
        SlowUpdate = 3,
    }
}
