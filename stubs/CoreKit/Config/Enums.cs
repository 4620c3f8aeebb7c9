// Stand-in for the enums of CoreKit.Config (the maker's CoreKit module), with the members the SDK
// names. Where the SDK names one value twice, the two names are one value; the short name is
// declared first and the members go in rising order, so ToString gives the short name, which is
// the name the grant-type config uses.
namespace CoreKit.Config
{
    public enum UniversalSdkType
    {
        Unknown = 0,
        Google = 1,
        SdkTypeGpgs = 1,
        Apple = 2,
        SdkTypeApple = 2,
        Email = 3,
        SdkTypeMail = 3,
        Phone = 4,
        SdkTypePhone = 4,
        SdkTypePassword = 5,
        SdkTypeEmp = 6,
        SdkTypeGpgsV2 = 7,
        VKontakte = 8,
    }

    /// <summary>Which accounts a password grant lets log in or register.</summary>
    public enum PasswordAuthAccountType
    {
        Email = 0,
        Phone = 1,
        Mixed = 2,
    }

    /// <summary>Whether the player may change a profile field.</summary>
    public enum EditableKind
    {
        ReadOnly = 0,
        Editable = 1,
        Allow = 1,
        Modifiable = 1,
    }

    /// <summary>How the privacy-policy consent is shown.</summary>
    public enum PrivacyPolicyKind
    {
        Show = 0,
        NoShow = 1,
        Disabled = 1,
        ChinaMainland = 2,
    }
}
