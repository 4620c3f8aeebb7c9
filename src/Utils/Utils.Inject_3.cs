namespace BraroNia.Services.Accounts.Utils
{
    /// <summary>
    /// Three-dependency injection contract taking all three values in one call.
    /// </summary>
    public interface Inject<T, U, J>
    {
        void Inject(T t, U u, J j);
    }
}
