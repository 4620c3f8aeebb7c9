namespace BraroNia.Services.Accounts.I2.Loc
{
    /// <summary>
    /// Plural categories numbered 0 to 5, from Zero up to the general Plural.
    /// </summary>
    public enum ePluralType : int
    {
        Zero = 0,
        One = 1,
        Two = 2,
        Few = 3,
        Many = 4,
        Plural = 5,
    }
}
