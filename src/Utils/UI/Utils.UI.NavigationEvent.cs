namespace BraroNia.Services.Accounts.Utils.UI
{
    /// <summary>
    /// Navigation inputs a view can receive, numbered 0 to 6 from Back.
    /// </summary>
    public enum NavigationEvent : int
    {
        Back = 0,
        Home = 1,
        Click = 2,
        Left = 3,
        Right = 4,
        Up = 5,
        Down = 6,
    }
}
