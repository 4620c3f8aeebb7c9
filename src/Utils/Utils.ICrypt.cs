namespace BraroNia.Services.Accounts.Utils
{
    /// <summary>
    /// String encryption and decryption contract keyed by a password and an optional second one.
    /// </summary>
    public interface ICrypt
    {
        /// <summary>
        /// Decrypt takes the same two passwords, so both must match the values used for Encrypt.
        /// </summary>
        System.String Encrypt(System.String content, System.String password, System.String password2 = "");
    
        System.String Decrypt(System.String content, System.String password, System.String password2 = "");
    }
}
