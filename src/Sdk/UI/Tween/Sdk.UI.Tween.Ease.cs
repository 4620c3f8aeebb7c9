namespace BraroNia.Services.Accounts.Sdk.UI.Tween
{
    /// <summary>
    /// Any method taking four floats and returning a float can be plugged in as an easing function.
    /// </summary>
    public delegate float Ease(float current, float initialValue, float totalChange, float duration);
}
