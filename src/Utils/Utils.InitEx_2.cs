namespace BraroNia.Services.Accounts.Utils
{
    /// <summary>
    /// Two-argument initialization contract; force defaults to false.
    /// </summary>
    public interface InitEx<T, U>
    {
        bool IsInit { get; set; }

        void Init(T t, U u, bool force = false);
    }
}
