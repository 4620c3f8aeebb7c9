/*
 * Client-side language choices numbered 0 to 15, with English as the default 0.
 */
namespace BraroNia.Services.Accounts.Localize
{
    /// <summary>
    /// Each member shares its number with a ServerLanguage member, e.g. Japanese and Jp are both 3,
    /// so a cast between the two keeps the position.
    /// </summary>
    public enum ClientLanguage : int
    {
        English = 0,
        Chinese = 1,
        ChineseTraditional = 2,
        Japanese = 3,
        Russian = 4,
        Korean = 5,
        Spanish = 6,
        Portuguese = 7,
        French = 8,
        German = 9,
        Indonesian = 10,
        Polish = 11,
        FarsiIran = 12,
        ArabicEgypt = 13,
        Vietnamese = 14,
        Thai = 15,
    }
}
