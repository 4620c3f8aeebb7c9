/*
 * Validates phone numbers, emails, six-digit strings and passwords with regular expressions. Each
 * Is* method returns false for null or empty input before matching. ValidatePassword returns its
 * failure text through localized lookups.
 */
using System.Text.RegularExpressions;
using BraroNia.Services.Accounts.Localize;

namespace BraroNia.Services.Accounts.Utils
{
    public static class RegexUtil
    {
        /// <summary>
        /// Matches exactly 11 characters beginning with 1, for example 13812345678.
        /// </summary>
        public const string PhoneNumberRegex = @"^[1][0,1,2,3,4,5,6,7,8,9][0-9]{9}$";
        public const string EmailRegex = @"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$";
        public const string SixNumberRegex = @"^[0-9]{6}$";

        public static bool IsPhoneNumber(string phoneNumber)
        {
            if (string.IsNullOrEmpty(phoneNumber))
                return false;
            return Regex.IsMatch(phoneNumber, PhoneNumberRegex);
        }

        public static bool IsEmail(string email)
        {
            if (string.IsNullOrEmpty(email))
                return false;

            return Regex.IsMatch(email,EmailRegex);
        }

        public static bool IsSixNumber(string number)
        {
            if (string.IsNullOrEmpty(number))
                return false;
            return Regex.IsMatch(number, SixNumberRegex);
        }

        public static string EmailToLowerCase(string email)
        {
            var at = email.LastIndexOf('@');
            string emailLowerCase=email;
            if (at > 0)
            {
                string domain = email.Substring(at);
                emailLowerCase = string.Concat(email.Substring(0, at), domain.ToLower());
            }

            return emailLowerCase;
        }
        
            /// <summary>
            /// Checks run in a fixed order and the first failure decides the message: whitespace,
            /// then length, then mixed case, then digit-or-symbol. Null input makes Regex.IsMatch
            /// throw.
            /// </summary>
            public static bool ValidatePassword(string userInput, out string errorMessage)
        {
            errorMessage = string.Empty;
            (bool, string) result;
            string mixedCase = @"^(?=.*[a-z])(?=.*[A-Z])";
            string digitCase = @"^(?=.*[0-9])";
            string symbolCase = @"^(?=.*[!@#$%^&*""'()+,-./:;<=>?[\]^_`{|}~])";
            string lengthInRange = @"^(?=.{8,32}$)";
            // This branch is reached only when the length is outside 8 to 32, so this lookahead in
            // effect catches 33 or more characters.
            string tooLong = @"^(?=.{32,})";
            string hasBlankString = @"^(?=.*\s+)";
            if (Regex.IsMatch(userInput, hasBlankString))
            {
                result = (false, Localization.Instance.GetNetLocalization("cloudsave/password_cannot_contain_blank",
                    "密码格式错误，请确保密码中不含空格"));
            }
            else if (!Regex.IsMatch(userInput, lengthInRange))
            {
                // For example, 40 characters gets the too-long message, while 5 characters gets
                // the general length message.
                if (Regex.IsMatch(userInput, tooLong))
                {
                    result = (false,
                        Localization.Instance.GetNetLocalization("cloudsave/pass_long", "密码长度过长，不能超过32位"));
                }
                else
                {
                    result = (false,
                        Localization.Instance.GetNetLocalization("account/password_len_invalid",
                            "密码不能小于八位，且必须同时包含大小写字母、数字或特殊字符"));
                }
            }
            else if (!Regex.IsMatch(userInput, mixedCase))
            {
                result = (false,
                    Localization.Instance.GetNetLocalization("account/password_special_invalid",
                        "密码必须同时包含大小写字母、数字或特殊字符"));
            }
            else if (!Regex.IsMatch(userInput, digitCase) && !Regex.IsMatch(userInput, symbolCase))
            {
                result = (false,
                    Localization.Instance.GetNetLocalization("account/password_special_invalid",
                        "密码必须同时包含大小写字母、数字或特殊字符"));
            }
            else
            {
                result = (true, string.Empty);
            }

            errorMessage = result.Item2;
            return result.Item1;
        }
    }
}
