namespace BraroNia.Services.Accounts.Utils
{
    /// <summary>
    /// Logging contract with three levels, string or int tags, a stored history, and keyword or tag
    /// search.
    /// </summary>
    public interface ILog
    {
        void ShowLog(System.String data, BraroNia.Services.Accounts.Utils.LogType logType);
    
        /// <summary>
        /// Each level has three overloads: untagged, with a string tag, and with an int tag.
        /// </summary>
        void Log(System.Object data);
        void Log(System.Object data, System.String tag);
        void Log(System.Object data, System.Int32 tag);
    
        void LogWarning(System.Object message);
        void LogWarning(System.Object message, System.String tag);
        void LogWarning(System.Object message, System.Int32 tag);
    
        void LogError(System.Object message);
        void LogError(System.Object message, System.String tag);
        void LogError(System.Object message, System.Int32 tag);
    
        /// <summary>
        /// The stored history comes back as strings, and ClearLog empties it.
        /// </summary>
        System.String[] GetAllLog();
    
        void ClearLog();
    
        /// <summary>
        /// Defaults of an empty string and -1 stand for no string tag and no int tag, so one method
        /// covers all overloads.
        /// </summary>
        void AddLog(System.Object data, BraroNia.Services.Accounts.Utils.LogType logType, System.String tag1 = "", System.Int32 tag2 = (-1));
    
        void ReadLog(System.String data);
    
        /// <summary>
        /// The bool tells whether any entry matched; the matches come back through result.
        /// </summary>
        System.Boolean FindLog(System.String keyword, out System.String[] result);
    
        System.Boolean FindTagLog(System.String tag, out System.String[] result);
        System.Boolean FindTagLog(System.Int32 tag, out System.String[] result);
    }
}
