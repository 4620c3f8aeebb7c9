namespace BraroNia.Services.Accounts.Utils
{
    /// <summary>
    /// JSON contract that converts objects to and from strings, and also saves to or loads from
    /// files.
    /// </summary>
    public interface IJson
    {
        /// <summary>
        /// Output is compact unless isPretty is true.
        /// </summary>
        System.String ToJson<T>(System.Object data, System.Boolean isPretty = false);
    
        T ParseJson<T>(System.String json);
    
        void SaveJson(System.Object obj, System.String filePath, System.Boolean isPretty = false);
    
        T LoadJson<T>(System.String filePath);
    }
}
