namespace BraroNia.Services.Accounts.Utils.UI
{
    /// <summary>
    /// Contract for an account view with an Active flag, show and hide calls, and navigation
    /// handling.
    /// </summary>
    public interface IView
    {
        bool Active { get; set; }
    
        void ShowView(params System.Object[] objects);
    
        void HideView(params System.Object[] objects);
    
        /// <summary>
        /// The bool result tells the caller whether the view handled the navigation event.
        /// </summary>
        System.Boolean OnEvent(BraroNia.Services.Accounts.Utils.UI.NavigationEvent navigationEvent);
    }
}
