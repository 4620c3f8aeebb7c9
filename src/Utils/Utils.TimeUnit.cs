namespace BraroNia.Services.Accounts.Utils
{
    /// <summary>
    /// Invalid marks a span that has no unit, such as zero or a negative span.
    /// </summary>
    public enum TimeUnit : int
    {
        Invalid = 0,
        Year = 1,
        Month = 2,
        Day = 3,
        Hour = 4,
        Minute = 5,
        Second = 6,
        Millsecond = 7,
    }
}
