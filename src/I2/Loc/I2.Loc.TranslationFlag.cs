/*
 * Byte-backed marks that tell normal translations from automatic ones.
 */
namespace BraroNia.Services.Accounts.I2.Loc
{
    public enum TranslationFlag : byte
    {
        /// <summary>
        /// Neither member is zero, so a default value matches neither.
        /// </summary>
        Normal = 1,
        AutoTranslated = 2,
    }
}
