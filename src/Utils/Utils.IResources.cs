namespace BraroNia.Services.Accounts.Utils
{
    /// <summary>
    /// Resource loading contract by path.
    /// </summary>
    public interface IResources
    {
        /// <summary>
        /// The class constraint lets implementations return null for a missing resource.
        /// </summary>
        T Load<T>(System.String resPath) where T : class;
    }
}
