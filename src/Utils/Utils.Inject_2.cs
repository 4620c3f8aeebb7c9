namespace BraroNia.Services.Accounts.Utils
{
    /// <summary>
    /// Two-dependency injection contract taking both values in one call.
    /// </summary>
    public interface Inject<T, U>
    {
        void Inject(T t, U u);
    }
}
