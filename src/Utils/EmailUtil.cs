/*
 * Maps an email address to the web page where its owner can read mail. It matches a fragment of
 * the domain against a fixed table and falls back to a web search for that fragment.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BraroNia.Services.Accounts.Utils
{
    public static class EmailUtil
    {
        public static string searchUrl = "https://www.baidu.com";
        public static Dictionary<string, string> emailUrlData = new Dictionary<string, string>()
        {
            {"qq", "https://mail.qq.com/"},
            {"163", "https://mail.163.com/"},
            {"gmail", "https://mail.google.com"},
            {"126", "https://www.126.com/"},
            {"sina", "https://mail.sina.com.cn/"},
            {"sohu", "https://mail.sohu.com/"},
            {"hotmail", "https://outlook.live.com/"},
            {"outlook", "https://outlook.live.com/"},
        };
        public static string GetEmailMainUrl(string confirmEmail)
        {
            var begin = confirmEmail.LastIndexOf('@') + 1;
            var end = confirmEmail.LastIndexOf('.');
            string emailMark;
            if (end - begin > 0)
            {
                emailMark = confirmEmail.Substring(begin, end - begin);
            }
            else
            {
                emailMark = confirmEmail.Substring(begin);
            }

            foreach (var keyValuePair in emailUrlData)
            {
                // This is a substring match, so "mail.xyz" would match a key "xyz". Dictionary
                // order is unspecified, so if several keys match, which one wins is not fixed.
                if (emailMark.Contains(keyValuePair.Key))
                {
                    return keyValuePair.Value;
                }
            }

            // The fragment is appended as the wd query value without URL encoding.
            return $"{searchUrl}/s?wd={emailMark}";
        }
    }
}
