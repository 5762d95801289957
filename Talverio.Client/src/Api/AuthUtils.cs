/*
 * Builds the Authorization header value for signed API calls. The public key and user email form a
 * Base64 access key that is put in the header. The private key and hashed password form an access
 * secret that is used only as the HMAC-SHA1 key over the request line, content type and date, so
 * the secret itself is not sent. CreateAuthorizationHeader calls the other helpers in that order,
 * and any change to the string layouts changes every signature.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace Talverio.Api
{
    // Utility to create authorization headers.
    public class AuthUtils
    {
        /// <summary>
        /// Private constructor: the class has only static helpers and is never instantiated.
        /// </summary>
        private AuthUtils()
        {
        }

        // returns hex encoded string
        public static string Sha1Hash(string toHash)
        {
            using (SHA1 sha1 = new SHA1CryptoServiceProvider()) {
                // Encoding.Default is the platform's default encoding, so text outside ASCII can
                // give different bytes, and so a different hash, on different systems.
                byte[] val = Encoding.Default.GetBytes(toHash.ToCharArray());
                byte[] hash = sha1.ComputeHash(val);

                // The 20-byte SHA-1 digest becomes 40 lowercase hex characters, two per byte,
                // which matches this capacity.
                StringBuilder stringBuilder = new StringBuilder(40);
                for (uint i = 0; i < hash.Length; i++)
                {
                    stringBuilder.Append(hash[i].ToString("x2"));
                }
                return stringBuilder.ToString();
            }
        }

        public static string AccessKey(string publicKey, string email)
        {
            // Joins the parts as "publicKey:email" before encoding, so "pk" and "user" give
            // "pk:user". A null argument throws NullReferenceException at .Length.
            string toEncode = new StringBuilder(publicKey.Length + 1 + email.Length)
                                    .Append(publicKey)
                                    .Append(':')
                                    .Append(email)
                                    .ToString();

            return TextUtils.Base64Encode(toEncode);
        }

        public static string AccessSecret(string privateKey, string password)
        {
            // Returned as plain text, not encoded, because CreateAuthorizationHeader uses it as
            // the HMAC key and does not put it in the header.
            return new StringBuilder(privateKey.Length + 1 + password.Length)
                                    .Append(privateKey)
                                    .Append(':')
                                    .Append(password)
                                    .ToString();
        }

        // Create message for authorization headers
        public static string CreateAuthorizationHeader(
                AppCredentials appCredentials,
                UserCredentials userCredentials,
                string requestLine,
                string date,
                string contentType = ""
        )
        {
            string accessKey = AccessKey(appCredentials.PublicKey, userCredentials.Email);
            string accessSecret = AccessSecret(appCredentials.PrivateKey, userCredentials.HashedPassword);

            string stringToSign = CreateStringToSign(requestLine, date, contentType);
            string hash = CalculateRfc2104Hmac(stringToSign, accessSecret);

            string authPrefix = "talverio";
            // Result has the form "talverio <base64 access key>:<base64 HMAC-SHA1>".
            return new StringBuilder(authPrefix.Length + 1 + accessKey.Length + 1 + hash.Length)
                        .Append(authPrefix)
                        .Append(' ')
                        .Append(accessKey)
                        .Append(':')
                        .Append(hash)
                        .ToString();
        }

        /// <summary>
        /// Both key and message are UTF-8 encoded, and the 20-byte HMAC-SHA1 comes back as 28
        /// Base64 characters.
        /// </summary>
        public static string CalculateRfc2104Hmac(string stringToSign, string key)
        {
            byte[] keyByte = Encoding.UTF8.GetBytes(key);
            using (HMACSHA1 hmacSha1 = new HMACSHA1(keyByte)) {
                byte[] messageBytes = Encoding.UTF8.GetBytes(stringToSign);
                byte[] hashMessage = hmacSha1.ComputeHash(messageBytes);

                return Convert.ToBase64String(hashMessage);
            }
        }

        public static string CreateStringToSign(
                string requestLine,
                string date,
                string contentType = ""
        )
        {
            // The three parts are joined by '\n' in a fixed order. An empty content type still
            // leaves both separators, so "GET /x" with date "D" gives "GET /x\n\nD".
            return new StringBuilder()
                        .Append(requestLine)
                        .Append('\n')
                        .Append(contentType)
                        .Append('\n')
                        .Append(date)
                        .ToString();
        }
    }
}
