namespace BraroNia.Services.Accounts.Utils
{
    /// <summary>
    /// Initialization contract taking any number of arguments, with an IsInit flag.
    /// </summary>
    public interface Init
    {
        bool IsInit { get; set; }

        void Init(params object[] data);
    }
}
