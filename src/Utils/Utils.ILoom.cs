namespace BraroNia.Services.Accounts.Utils
{
    /// <summary>
    /// Thread dispatch contract: queue an action on the main thread, optionally delayed, or run it
    /// on a background thread.
    /// </summary>
    public interface ILoom
    {
        void RunOnMainThread(System.Action action, System.Single delayTime = 0f);
    
        void RunAsyncThread(System.Action action);
    }
}
