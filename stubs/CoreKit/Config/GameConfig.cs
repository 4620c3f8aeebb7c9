// Stand-in for CoreKit.Config's game configuration (the maker's CoreKit module): GameConfig, its
// Distro with grant types, profile rules, privacy-policy kind and additional rules. Only the
// members the SDK reads; a test or the example builds one in code.
using System;
using System.Collections.Generic;

namespace CoreKit.Config
{
    public class GameConfig
    {
        /// <summary>The game's id; it also names the SDK's cache.</summary>
        public string Id { get; set; } = "";

        public Distro Distro { get; set; } = new Distro();

        /// <summary>The first grant type of the distro that names a sign-in type; Unknown (0) when none does.</summary>
        public UniversalSdkType GetDefaultGrantTypeKey()
        {
            foreach (var grantType in Distro?.GrantTypes ?? new List<GrantType>())
            {
                var key = GrantType.KeyOf(grantType?.Type);
                if (key != UniversalSdkType.Unknown)
                {
                    return key;
                }
            }

            return UniversalSdkType.Unknown;
        }

        /// <summary>The names (Type) of all the distro's grant types, in order.</summary>
        public List<string> GetAllGrantTypeKey()
        {
            var keys = new List<string>();
            foreach (var grantType in Distro?.GrantTypes ?? new List<GrantType>())
            {
                if (!string.IsNullOrEmpty(grantType?.Type))
                {
                    keys.Add(grantType.Type);
                }
            }

            return keys;
        }

        /// <summary>
        /// The store that bills: the first of Google and Apple among the grant types, else Google.
        /// </summary>
        public UniversalSdkType GetDefaultPayTypeKey()
        {
            foreach (var grantType in Distro?.GrantTypes ?? new List<GrantType>())
            {
                var key = GrantType.KeyOf(grantType?.Type);
                if (key == UniversalSdkType.Google || key == UniversalSdkType.Apple)
                {
                    return key;
                }
            }

            return UniversalSdkType.Google;
        }
    }

    public class Distro
    {
        public List<GrantType> GrantTypes { get; set; } = new List<GrantType>();
        public DistroProfiles Profiles { get; set; } = new DistroProfiles();
        public PrivacyPolicyKind ShowPrivacyPolicy { get; set; } = PrivacyPolicyKind.Show;

        /// <summary>May be null; the SDK then uses its defaults.</summary>
        public AdditionalRules AdditionalRules { get; set; }
    }

    /// <summary>A way to sign in, named by Type: "Password", "Google", "Apple", ...</summary>
    public class GrantType
    {
        public const string PasswordType = "Password";

        public string Type { get; set; }

        /// <summary>The sign-in type a grant-type name stands for; Unknown when it names none.</summary>
        internal static UniversalSdkType KeyOf(string type)
        {
            if (string.IsNullOrEmpty(type))
            {
                return UniversalSdkType.Unknown;
            }

            if (type == PasswordType)
            {
                return UniversalSdkType.SdkTypePassword;
            }

            return Enum.TryParse(type, true, out UniversalSdkType key) && Enum.IsDefined(typeof(UniversalSdkType), key)
                ? key
                : UniversalSdkType.Unknown;
        }
    }

    public class PasswordAuthGrantType : GrantType
    {
        public PasswordAuthGrantType()
        {
            Type = PasswordType;
        }

        /// <summary>Which accounts may log in with a password.</summary>
        public PasswordAuthAccountType AllowLogin { get; set; } = PasswordAuthAccountType.Mixed;

        public PasswordAuthAllowRegister AllowRegister { get; set; } = new PasswordAuthAllowRegister();

        /// <summary>The player must log in: the login window cannot be closed.</summary>
        public bool ForceLogin { get; set; }
    }

    public class PasswordAuthAllowRegister
    {
        /// <summary>Which accounts may register.</summary>
        public PasswordAuthAccountType AccountType { get; set; } = PasswordAuthAccountType.Mixed;

        public bool Disabled { get; set; }
    }

    public static class GrantTypeListExtensions
    {
        /// <summary>The password grant type of the list, or null when it has none.</summary>
        public static PasswordAuthGrantType GetPasswordAuth(this List<GrantType> grantTypes)
        {
            return grantTypes?.Find(grantType => grantType?.Type == GrantType.PasswordType) as PasswordAuthGrantType;
        }
    }

    /// <summary>The rules for each profile field.</summary>
    public class DistroProfiles
    {
        public ProfileRule Phone { get; set; } = new ProfileRule();
        public ProfileRule Email { get; set; } = new ProfileRule();
        public ProfileRule Google { get; set; } = new ProfileRule();
        public ProfileRule Apple { get; set; } = new ProfileRule();
        public ProfileRule Password { get; set; } = new ProfileRule();
    }

    public class ProfileRule
    {
        public EditableKind Editable { get; set; } = EditableKind.Editable;
        public bool Required { get; set; }
    }

    public class AdditionalRules
    {
        public bool ShowCloudInfoButton { get; set; } = true;
    }
}
