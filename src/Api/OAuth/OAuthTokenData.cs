/*
 * Holds one set of login credentials, built either from a JSON token response or from OIDC values
 * the caller already has. Both static factories go through the private constructor, which sets
 * Pcheck, and then fill the public fields. If reading a value fails, they log the error and return
 * null. Issued and Expires parse their raw strings only on first read and cache the result.
 */
using System;
using System.Globalization;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Api.Web;

namespace Api.OAuth
{
    // Auth Tokens for Web Front End (WFE) connections to LMS
    // This is auth credentials required to do web operations
    public class OAuthTokenData
    {
        // Token lifetime (12 hours minus one second) used when the expiry is calculated locally from the issued time.
        private const int tokenExpiryPeriodInSeconds = 43199;
       
        /// <summary>
        /// Null until the matching property is first read; after that, later changes to IssuedRaw
        /// or ExpiresRaw are not seen.
        /// </summary>
        private DateTime? issued;
        private DateTime? expires;

        public string AccessToken;
        public string RefreshToken;
        public string TokenType;
        public string ExpiresIn;
        public string UserId;
        public string Username;
        public string IssuedRaw;
        public string ExpiresRaw;
        public string ActionRequired;
        public bool RememberMe;
        public string Pcheck; // Product Check. What direction to go after token.
        public bool IsTeacher;
        public bool IsSolrarelPlatformUser;
        public string MachineIdentifier;
        public string Cookies;
        
        //Getter properties using the _raw value lazy load on
        //first property call
        public DateTime Issued
        {
            get
            {
                if (!issued.HasValue)
                {
                    issued = BaseWebFrontEndServiceProxy.GetRealDateTime(IssuedRaw);
                }
                return issued.Value;
            }
        }

        public DateTime Expires
        {
            get
            {
                if (!expires.HasValue)
                {
                    expires = BaseWebFrontEndServiceProxy.GetRealDateTime(ExpiresRaw);
                }
                return expires.Value;
            }
        }

        //Initializes keeps track of which direction to go
        private OAuthTokenData()
        {
            // Default for every instance; neither factory overrides it.
            Pcheck = "Student";
        }

        public static OAuthTokenData CreateFromMessageData(string messageData, bool rememberMe, bool isTeacher,
            bool isSolrarelPlatformUser, string machineIdentifier, string cookies)
        {
            // Parsing sits outside the try block, so malformed JSON throws to the caller instead
            // of returning null.
            JObject jObject = JObject.Parse(messageData);

            if (jObject == null)
            {
                return null;
            }

            OAuthTokenData oAuthTokenData = null;
            try
            {
                // A missing key makes the indexer return null and ToString throw, so the catch
                // below leaves the result null.
                oAuthTokenData = new OAuthTokenData()
                {
                    // Oauth 2.0 standard
                    AccessToken = jObject["access_token"].ToString()
                    ,RefreshToken = jObject["refresh_token"].ToString()
                    ,TokenType = jObject["token_type"].ToString()
                    ,ExpiresIn = jObject["expires_in"].ToString()
                        
                    // Service specific
                    ,UserId = jObject["userId"].ToString()
                    ,Username = jObject["username"].ToString()
                    ,IssuedRaw = jObject[".issued"].ToString()
                    ,ExpiresRaw = jObject[".expires"].ToString()
                    
                    ,RememberMe = rememberMe
                    ,IsTeacher = isTeacher
                    ,IsSolrarelPlatformUser = isSolrarelPlatformUser
                    ,MachineIdentifier = machineIdentifier
                    ,Cookies = cookies
                };
            }
            catch (Exception ex)
            {
                Debug.LogError("Error: " + ex);
            }
            
            return oAuthTokenData;
        }
        
        /// <summary>
        /// Used when there is no token JSON: TokenType and ExpiresIn stay null, and the issued and
        /// expiry times come from ServerTime.
        /// </summary>
        public static OAuthTokenData CreateFromOIDC(string accessToken, string refreshToken, string userId, string userName, bool rememberMe, bool isTeacher, bool isSolrarelPlatformUser, string machineIdentifier, string cookies)
        {
            OAuthTokenData oAuthTokenData = null;
            try
            {
                // Both times are written in RFC 1123 form with the invariant culture so that
                // Issued and Expires can parse them later. Example: issued at 10:00:00 gives an
                // expiry of 21:59:59, 43199 seconds later.
                oAuthTokenData = new OAuthTokenData()
                {
                    AccessToken = accessToken,
                    RefreshToken = refreshToken,
                    UserId = userId,
                    Username = userName
                    ,IssuedRaw = ServerTime.Time.ToString("r", DateTimeFormatInfo.InvariantInfo)
                    ,ExpiresRaw = ServerTime.Time.AddSeconds(tokenExpiryPeriodInSeconds).ToString("r", DateTimeFormatInfo.InvariantInfo)
                    ,RememberMe = rememberMe
                    ,IsTeacher = isTeacher
                    ,IsSolrarelPlatformUser = isSolrarelPlatformUser
                    ,MachineIdentifier = machineIdentifier
                    ,Cookies = cookies
                };
            }
            catch (Exception ex)
            {
                Debug.LogError("Error: " + ex);
            }
            // Null only when an exception was caught above.
            return oAuthTokenData;
        }
    }
}
