/*
 * Builds an HTTP Basic authorization header whose parameter is the Base64 form of "user:password"
 * encoded as ISO-8859-1 bytes.
 */
using System;
using System.Net.Http.Headers;
using System.Text;

namespace NordaVio.Mobile.Services.RequestProvider
{
    public class BasicAuthenticationHeaderValue : AuthenticationHeaderValue
    {
        public BasicAuthenticationHeaderValue(string userName, string password)
            : base("Basic", EncodeCredential(userName, password))
        {
        }

        private static string EncodeCredential(string userName, string password)
        {
            var encoding = Encoding.GetEncoding("iso-8859-1");
            string credential = $"{userName}:{password}";

            // For example, "a" and "b" give "a:b", bytes 61 3A 62, and "YTpi".
            return Convert.ToBase64String(encoding.GetBytes(credential));
        }
    }
}
