namespace BraroNia.Services.UserAuthService
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.15.10.0 (NJsonSchema v10.6.10.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum LoginType : int
    {
        Unknown = 0,
        AccountName = 1,
        Phone = 2,
        Email = 3,
        Carrier = 4,
        Sms = 5,
        HuLuXia = 6,
        Google = 8,
        AppleGameCenter = 9,
        Steam = 10,
        Guest = 11,
        Apple = 12,
        Bilibili = 13,
        ShangYou = 14,
        FourThreeNineNine = 15,
    }
}
