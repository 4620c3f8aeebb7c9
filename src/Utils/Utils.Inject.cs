namespace BraroNia.Services.Accounts.Utils
{
    /// <summary>
    /// Single-dependency injection contract.
    /// </summary>
    public interface Inject<T>
    {
        void Inject(T t);
    }
}
