namespace BraroNia.Services.Accounts.I2.Loc
{
    /// <summary>
    /// Spreadsheet update modes: none, full replace, merge, or adding only new terms.
    /// </summary>
    public enum eSpreadsheetUpdateMode : int
    {
        None = 0,
        Replace = 1,
        Merge = 2,
        AddNewTerms = 3,
    }
}
