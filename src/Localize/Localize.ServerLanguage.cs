namespace BraroNia.Services.Accounts.Localize
{
    /// <summary>
    /// Short server language codes numbered 0 to 15, with En as the default 0.
    /// </summary>
    public enum ServerLanguage : int
    {
        En = 0,
        /// <summary>
        /// Numbers match ClientLanguage, e.g. Zh_Hant and ChineseTraditional are both 2.
        /// </summary>
        Zh = 1,
        Zh_Hant = 2,
        Jp = 3,
        Ru = 4,
        Kr = 5,
        Es = 6,
        Pt_Br = 7,
        Fr = 8,
        De = 9,
        Id = 10,
        Po = 11,
        Fa = 12,
        Ar = 13,
        Viet = 14,
        Thai = 15,
    }
}
