namespace BraroNia.Services.Accounts.Utils
{
    /// <summary>
    /// Typed initialization contract; force asks for initialization even when IsInit is set.
    /// </summary>
    public interface InitEx<T>
    {
        bool IsInit { get; set; }

        void Init(T t, bool force);
    }
}
