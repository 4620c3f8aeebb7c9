namespace BraroNia.Services.Accounts.Utils
{
    /// <summary>
    /// File access contract for text, bytes and generic objects under an internal persistent path.
    /// </summary>
    public interface IFileAgent
    {
        /// <summary>
        /// Path arguments of the read and write methods can be built from this base path.
        /// </summary>
        System.String InternalPersistentPath { get; }
    
        void WriteFile(System.String path, System.String contents);
    
        System.String ReadFile(System.String path);
    
        void WriteByte(System.String path, System.Byte[] contents);
    
        System.Byte[] ReadByte(System.String path);
    
        /// <summary>
        /// WriteObject takes an object and a type argument; ReadObject returns the requested type
        /// from the same path.
        /// </summary>
        void WriteObject<T>(System.Object obj, System.String path);
    
        T ReadObject<T>(System.String path);
    
        System.Boolean Exists(System.String path);
    
        void DeleteFile(System.String path);
    }
}
