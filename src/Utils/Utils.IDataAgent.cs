namespace BraroNia.Services.Accounts.Utils
{
    /// <summary>
    /// Key-value storage contract for ints, strings, floats and generic objects, with delete and
    /// save calls.
    /// </summary>
    public interface IDataAgent
    {
        System.Boolean HasKey(System.String key);
    
        void SetInt(System.String key, System.Int32 value);
    
        /// <summary>
        /// Typed getters take a fallback value; objects are read by key through the generic
        /// GetObject.
        /// </summary>
        System.Int32 GetInt(System.String key, System.Int32 default_value);
    
        void SetString(System.String key, System.String value);
    
        System.String GetString(System.String key, System.String default_value);
    
        void SetFloat(System.String key, System.Single value);
    
        System.Single GetFloat(System.String key, System.Single default_value);
    
        T GetObject<T>(System.String key);
    
        void SetObject<T>(System.String key, T t);
    
        void DeleteKey(System.String key);
    
        /// <summary>
        /// Save persists written values; DeleteData differs from DeleteKey by acting on all stored
        /// data instead of one key.
        /// </summary>
        void Save();
    
        void DeleteData();
    }
}
