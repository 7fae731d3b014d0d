/*
 * Keeps the signed-in user's OAuth token data in memory and in PlayerPrefs, and copies the access
 * token into the request headers of the SOLRAREL and ACE clients. A login or refresh response goes
 * through one of the SetSessionData overloads, which builds a new OAuthTokenData from the current
 * flag fields, sets the Bearer header and saves the token JSON. RefreshTokens holds every caller's
 * handler in one shared list and runs a chain: the SOLRAREL refresh, then a user-details fetch,
 * then an ACE token refresh, and finally answers all queued handlers with a single result. The
 * PlayerPrefs entry under MEETOKEN_ISSUED is written only while it is empty, so its Issued time
 * sets the keep-logged-in window that TryLoadStoredTokens checks on the next start.
 * RemoveSessionData clears the headers, the stored keys and the in-memory token.
 */
using Api.OAuth;
using CI.HttpClient;
using Newtonsoft.Json.Linq;
using TORLAVAN;
using TORLAVAN.Model;
using static TORLAVAN.Model.BackendProxy;
using TORLAVAN.Model.Data;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Api.Web
{
    /// <summary>
    /// Holds the signed-in user's token data, mirrors it to PlayerPrefs and keeps the authorization
    /// headers on the SOLRAREL and ACE clients in step with it.
    /// </summary>
    public class WebServices
    {
        /// <summary>
        /// Null means no session; HasTokens, HasSession and most update methods test this field
        /// before using it.
        /// </summary>
        private OAuthTokenData tokenData;
        /// <summary>
        /// Time the last token was stored or a refresh was sent; RefreshTokens sends no new refresh
        /// request within 5 seconds of it.
        /// </summary>
        private DateTime localLastTokenTime;
        public const string KEY_USER_TOKEN_DATA = "keyUserTokenData";
        /// <summary>
        /// PlayerPrefs key for a snapshot of the first token stored in a session; it is written
        /// only when empty and deleted in RemoveSessionData.
        /// </summary>
        public const string MEETOKEN_ISSUED = "SolrarelToken_Issued";

        /// <summary>
        /// These flag fields are copied into every new OAuthTokenData by the SetSessionData
        /// overloads, so they must hold the right values before a login or refresh response comes
        /// in.
        /// </summary>
        public bool keepLoggedIn;
        public bool isTeacher;
        public bool isSolrarelPlatformUser;
        public string machineIdentifier;
        public string cookies;
        /// <summary>
        /// Static, so the count is shared by all instances; it counts successful user-details
        /// fetches during refreshes since the last successful ACE token refresh.
        /// </summary>
        private static int countRefreshApi;

        public SolrarelClient Meeclient { get; private set; }
        public CdnClient CDNClient { get; set; }
        public AceClient ACEClient { get; set; }
        /// <summary>
        /// Set when a refresh request is held back by the 5-second limit, and cleared once any
        /// refresh response arrives.
        /// </summary>
        public bool DesiresNewToken { get; private set; }

        public OAuthTokenData TokenData { get => tokenData; }
        public TimeSpan TimeTillSolrarelExpires
        {
            get
            {
                // Goes negative once the stored expiry time has passed; HasSession treats anything
                // under one second as expired.
                return tokenData.Expires - ServerTime.Time;
            }
        }
        public bool IsRememberMeOn
        {
            get
            {
                if (!HasTokens)
                {
                    return false;    
                }
                return tokenData.RememberMe;
            }
        }

        public bool HasTokens
        {
            get
            {
                return tokenData != null;
            }
        }

        /// <summary>
        /// Cancels the downloads for this context on all three clients, so all three clients must
        /// be assigned before this is called.
        /// </summary>
        public void CancelDownloadsForContext(object context)
        {
            Meeclient.CancelDownloadsForContext(context);
            ACEClient.CancelDownloadsForContext(context);
            CDNClient.CancelDownloadsForContext(context);
        }

        /// <summary>
        /// Handlers waiting on the refresh that is in progress; OnRefreshTokensRequestComplete
        /// calls each one and then empties the list.
        /// </summary>
        private List<BackendProxyJSONHandler> refreshTokens = new List<BackendProxyJSONHandler>();
        public WebServices()
        {

        }

        /// <summary>
        /// Only this constructor assigns Meeclient, which has a private setter; the header methods
        /// and RemoveSessionData use it.
        /// </summary>
        public WebServices(SolrarelClient MEEclient, AceClient ACEClient, CdnClient CDNclient)
        {
            Meeclient = MEEclient;
            this.ACEClient = ACEClient;
            CDNClient = CDNclient;
        }

        /// <summary>
        /// Try to load previously stored tokens, saving expensive login requests.
        /// </summary>
        public void TryLoadStoredTokens()
        {
            var tokenData = JsonUtility.FromJson<OAuthTokenData>(PlayerPrefs.GetString(KEY_USER_TOKEN_DATA));

            var tokenDataIssued = JsonUtility.FromJson<OAuthTokenData>(PlayerPrefs.GetString(MEETOKEN_ISSUED));
            Debug.Log($"tokenDataIssued: {tokenDataIssued}");
            if (tokenData != null)
            {
                // How long a stored session stays usable after the first token was issued, counted
                // from the Issued time in the MEETOKEN_ISSUED snapshot.
                TimeSpan solrarelTokenValidityDuration;
                if (EndpointProxy.IsLiveStreamBuild)
                {
                    solrarelTokenValidityDuration = new TimeSpan(14, 0, 0, 0);//Live stream build has a 14 days validity
                }
                else
                {
                    // Read as 0 days, 24 hours, 15 minutes, 0 seconds, which is one day and a
                    // quarter hour.
                    solrarelTokenValidityDuration = new TimeSpan(0, 24, 15, 0);
                }

                // Example for a normal build: issued at 10:00 and now 20:00 on the same day gives
                // 24h15m minus 10h, so 14h15m remain. With no snapshot, the result is null.
                TimeSpan? solrarelValid = tokenDataIssued?.Issued + solrarelTokenValidityDuration - ServerTime.Time; ;
                Debug.Log($"solrarelToken.Issued {tokenDataIssued?.Issued}solrarelValid.TotalSeconds : {solrarelValid?.TotalSeconds}");
                // A null TimeSpan compares as false here, so a missing snapshot leads to
                // RemoveSessionData just as an expired one does.
                if (solrarelValid?.TotalSeconds > 1)
                {
                    Debug.Log("Inside KMLI");
                    // Restores the flags from the stored token so that later SetSessionData calls
                    // carry them into new tokens.
                    keepLoggedIn = tokenData.RememberMe;
                    isTeacher = tokenData.IsTeacher;
                    this.tokenData = tokenData;
                    isSolrarelPlatformUser = tokenData.IsSolrarelPlatformUser;
                    machineIdentifier = tokenData.MachineIdentifier;
                    EndpointProxy.SetSolrarelPlatformUserStatus(isSolrarelPlatformUser);
                    SetAuthorizationHeader(this.tokenData.AccessToken);
                }
                else
                {
                    RemoveSessionData();
                }
            }
            else
            {
                RemoveSessionData();
            }
        }

        /// <summary>
        /// Performs login to SOLRAREL user account.
        /// </summary>
        /// <param name="username">The users username.</param>
        /// <param name="password">The users password.</param>
        /// <param name="responseCallback">The callback to continue execute a given action.</param>
        public void LoginSOLRAREL(string username, string password, BackendProxyJSONHandler responseCallback)
        {
            // A failed login is blocked without a popup and may be marked as needing different
            // parameters, so the caller can ask for other credentials.
            BackendRequest request = new BackendRequest(BackendRequest.Method.Post, EndpointProxy.SOLRAREL_LOGIN_URL,
                BackendRequest.CacheType.DontCache,
                new BackendRequest.FailureResponse[] { BackendRequest.FailureResponse.BlockNoPopup, BackendRequest.FailureResponse.NeedDifferentParams },
                dataType: "application/json");
            request.AddField("grant_type", "password");
            request.AddField("username", username);
            request.AddField("password", password);
            request.AddField("client_id", TORLAVAN.ApplicationDefs.AppSecrets.SOLRAREL_CLIENT_ID);
            request.AddField("client_secret", EndpointProxy.CLIENT_SECRET);
            request.failTestIdentifier = "LoginSOLRAREL";

            // Session data is stored before the caller's callback runs, so the caller already sees
            // the new tokenData and headers.
            BackendProxy.instance.StringRequest(request, delegate (FrontEndAction frontEndAction, BackendResponse response, JObject json)
            {
                if (frontEndAction == FrontEndAction.Continue)
                {
                    SetSessionData(response.data);
                }
                if (responseCallback != null)
                {
                    responseCallback(frontEndAction, response, json);
                }

                // ACE is started with the UserId that SetSessionData has just parsed from the
                // login response.
                if (frontEndAction == FrontEndAction.Continue)
                {
                    // Perform login to ACE
                    AceProxy.instance.Initialise(this.tokenData.UserId);
                }
            });
        }

        /// <summary>
        /// Each queued handler receives the same result, and clearing the list afterwards lets the
        /// next refresh start a new queue.
        /// </summary>
        private void OnRefreshTokensRequestComplete(FrontEndAction frontEndAction, BackendResponse response, JObject json)
        {
            // Give all interested parties the results
            foreach (BackendProxyJSONHandler responseCallback in refreshTokens)
            {
                if (responseCallback != null)
                {
                    responseCallback(frontEndAction, response, json);
                }
            }
            refreshTokens.Clear();
        }

        /// <summary>
        /// Refreshes the Access token and replaces the Refresh token.
        /// Will place all requesting calls in a queue and process them when the refresh is complete.
        /// </summary>
        /// <param name="response">Just one of possibly many handlers for results from the refresh call.</param>
        public bool RefreshTokens(BackendProxyJSONHandler response)
        {
            // With no token there is nothing to refresh. This caller is answered with Cancel at
            // once and is not queued, and true is returned.
            if (tokenData == null)
            {
                Debug.LogWarning("<color=yellow>Can't refresh token: no token available</color>");
                if (response != null)
                {
                    response(FrontEndAction.Cancel, null, null);
                }
                return true;
            }
            // The handler is queued before the time check, so a caller held back by the 5-second
            // limit is still answered when the refresh in progress completes.
            refreshTokens.Add(response);

            // If we have been waiting for 5 seconds, allow another check this run
            if ((System.DateTime.Now - localLastTokenTime).TotalSeconds < 5)
            {
                // Example: tokens stored at t=0 and a refresh asked for at t=3 s means no request
                // is sent; the method returns false and the handler waits in the queue.
                DesiresNewToken = true;
                return false;
            }
            // The time is stamped before sending, so calls that follow within 5 seconds join the
            // queue and do not start a second request.
            localLastTokenTime = System.DateTime.Now;

            // Sent as a high-priority POST; any failure is blocked without a popup and reaches the
            // queued handlers as a failure result.
            BackendRequest request = new BackendRequest(BackendRequest.Method.PostHighPrio, EndpointProxy.SOLRAREL_OIDC_LOGIN_URL,
                BackendRequest.CacheType.DontCache,
                new BackendRequest.FailureResponse[] { BackendRequest.FailureResponse.BlockNoPopup },
                dataType: "application/json");
            request.AddField("grant_type", "refresh_token");
            request.AddField("refresh_token", tokenData.RefreshToken);
            request.AddField("client_id", TORLAVAN.ApplicationDefs.AppSecrets.SOLRAREL_CLIENT_ID);
            request.AddField("client_secret", EndpointProxy.CLIENT_SECRET);
            TORLAVAN.DebugUtility.Log($"grant_type:refresh_token\nclient_id:{TORLAVAN.ApplicationDefs.AppSecrets.SOLRAREL_CLIENT_ID}");
            request.failTestIdentifier = "RefreshTokenSOLRAREL";
            Debug.LogWarning("<color=cyan>REFRESHING TOKENS</color>");
            BackendProxy.instance.StringRequest(request, delegate (FrontEndAction frontEndAction, BackendResponse responsee, JObject json)
            {
                // Cleared on success and on failure, because a response has arrived either way.
                DesiresNewToken = false;
                // Get the new Access token out and place it in ace request ensure that this is passed up for persistent admin login
                if (frontEndAction == FrontEndAction.Continue)
                {
                    //We just need the Access token to authenticate.
                    SetSessionData(json.SelectToken("access_token").ToString(), json.SelectToken("refresh_token").ToString(), "", "");
                    // The refresh stores empty user id and name, so the current user's details are
                    // fetched to fill them in again and to start ACE.
                    SolrarelProxy.instance.GetCurrentUserDetails(delegate (FrontEndAction action, BackendResponse backendResponse, JObject data)
                    {
                        if (action == FrontEndAction.Continue)
                        {
                            string userID = null;
                            // Takes userId when the response has it and falls back to id; if
                            // neither is present, userID stays null.
                            var idToken = data.SelectToken("$.userId") ?? data.SelectToken("$.id");
                            if (idToken != null)
                            {
                                userID = idToken.ToString();
                            }
                            string username = data.SelectToken("$.username").ToString();
                            UpdateUserDetails(userID, username);
                            AceProxy.instance.Initialise(userID);
                            // Reset to zero only when the ACE token refresh succeeds. Three
                            // refreshes in a row that reach this point without an ACE success end
                            // the session.
                            countRefreshApi++;
                            Debug.Log("Counting................" + countRefreshApi);
                            // Example: two earlier refreshes whose ACE step did not succeed leave
                            // the count at 2; this one raises it to 3, so the session and stored
                            // token are removed, the user is logged out, and every waiting handler
                            // gets Cancel.
                            if (countRefreshApi >= 3)
                            {
                                countRefreshApi = 0;
                                Debug.Log("Removed session data......");
                                RemoveSessionData();
                                RemoveKMLI(true);
                                OnRefreshTokensRequestComplete(FrontEndAction.Cancel, null, null);
                                return;
                            }
                            // The id_token from the SOLRAREL refresh response is passed to ACE, not the
                            // access token.
                            AceProxy.instance.TokenRefresh(json.SelectToken("$.id_token").ToString(), delegate (FrontEndAction tokenRefreshFrontendAction, BackendResponse tokenRefreshResponse, JObject tokenRefreshData)
                            {
                                // On success, the handlers get the user-details response, not the
                                // ACE response.
                                if (tokenRefreshFrontendAction == FrontEndAction.Continue)
                                {
                                    countRefreshApi = 0;
                                    // Give all interested parties the results
                                    OnRefreshTokensRequestComplete(action, backendResponse, data);
                                }
                                else
                                {
                                    // An ACE failure is passed on with ACE's own response data.
                                    OnRefreshTokensRequestComplete(tokenRefreshFrontendAction, tokenRefreshResponse, tokenRefreshData);
                                }
                            });
                        }
                        else
                        {
                            // A failed user-details fetch is passed to the handlers with that
                            // fetch's result.
                            OnRefreshTokensRequestComplete(action, backendResponse, data);
                        }

                    });
                }
                else
                {
                    // Pass on a fail 
                    OnRefreshTokensRequestComplete(frontEndAction, responsee, json);
                    // The handlers are answered first, then the status code is logged.
                    Debug.LogError("ERROR IN RESPONSE FROM SOLRAREL: " + responsee.RawStatusCode.ToString());
                }
            });
            // True means a refresh request was sent.
            return true;
        }

        /// <summary>
        /// Performs logout from the current user account.
        /// </summary>
        /// <param name="responseCallback">The callback to execute upon successful logout.</param>
        public void Logout(BackendProxyJSONHandler responseCallback)
        {
            // Only clears local headers and stored data; no request to the backend is made here.
            RemoveSessionData();
        }

        /// <summary>
        /// Sets users session data extracting correspondent access token from specified messageData.
        /// </summary>
        /// <param name="messageData">The message data from the Login request's responce.</param>
        private void SetSessionData(string messageData)
        {
            // The new token takes keepLoggedIn, isTeacher, the platform-user flag,
            // machineIdentifier and cookies from the current fields, not from the response.
            tokenData = OAuthTokenData.CreateFromMessageData(messageData, keepLoggedIn, isTeacher, isSolrarelPlatformUser, machineIdentifier, cookies);

            if (tokenData != null)
            {
                EndpointProxy.SetSolrarelPlatformUserStatus(isSolrarelPlatformUser);
                SetAuthorizationHeader(tokenData.AccessToken);
                Debug.Log("MEETOKEN_ISSUED :" + PlayerPrefs.GetString(MEETOKEN_ISSUED));
                // Only the first token of a session is saved as the issued snapshot, so later
                // refreshes do not extend the window that TryLoadStoredTokens checks.
                if (string.IsNullOrEmpty(PlayerPrefs.GetString(MEETOKEN_ISSUED)))
                {
                    PlayerPrefs.SetString(MEETOKEN_ISSUED, JsonUtility.ToJson(tokenData));
                    Debug.Log("LogTimed:" + JsonUtility.FromJson<OAuthTokenData>(PlayerPrefs.GetString(MEETOKEN_ISSUED))?.ToString());
                }
                PlayerPrefs.SetString(KEY_USER_TOKEN_DATA, JsonUtility.ToJson(tokenData));
                // Restarts the 5-second window, so a refresh asked for right after a login is held
                // and not sent.
                localLastTokenTime = System.DateTime.Now;
            }
            else
            {
                Debug.LogError("no token found in response");
            }
        }

        /// <summary>
        /// Sets users session data.
        /// </summary>
        /// <param name="accessToken">The current Access token.</param>
        /// <param name="refreshToken">Refresh token.</param>
        /// <param name="userId">The id of the current user.</param>
        /// <param name="userName">The Username of the current user.</param>
        public void SetSessionData(string accessToken, string refreshToken, string userId = "", string userName = "")
        {
            // Used for refresh results, where only the two tokens are known; the user id and name
            // default to empty and are filled in later by UpdateUserDetails.
            tokenData = OAuthTokenData.CreateFromOIDC(accessToken, refreshToken, userId, userName, keepLoggedIn, isTeacher, isSolrarelPlatformUser, machineIdentifier, cookies);

            if (tokenData != null)
            {
                Debug.Log("is Solrarel user:: " + isSolrarelPlatformUser.ToString());
                EndpointProxy.SetSolrarelPlatformUserStatus(isSolrarelPlatformUser);
                SetAuthorizationHeader(tokenData.AccessToken);

                if (string.IsNullOrEmpty(PlayerPrefs.GetString(MEETOKEN_ISSUED)))
                {
                    PlayerPrefs.SetString(MEETOKEN_ISSUED, JsonUtility.ToJson(tokenData));
                    Debug.Log("LogTimed:" + JsonUtility.FromJson<OAuthTokenData>(PlayerPrefs.GetString(MEETOKEN_ISSUED))?.ToString());
                }
                PlayerPrefs.SetString(KEY_USER_TOKEN_DATA, JsonUtility.ToJson(tokenData));
                localLastTokenTime = System.DateTime.Now;
            }
            else
            {
                Debug.LogError("no token found in response");
            }
        }

        /// <summary>
        /// Does nothing without a token. Otherwise it saves the updated token, and also writes the
        /// issued snapshot if that entry is still empty.
        /// </summary>
        public void UpdateUserDetails(string userId, string userName)
        {
            if( tokenData != null )
            {
                tokenData.UserId = userId;
                tokenData.Username = userName;
                if (string.IsNullOrEmpty(PlayerPrefs.GetString(MEETOKEN_ISSUED)))
                {
                    PlayerPrefs.SetString(MEETOKEN_ISSUED, JsonUtility.ToJson(tokenData));
                    Debug.Log("LogTimed:" + JsonUtility.FromJson<OAuthTokenData>(PlayerPrefs.GetString(MEETOKEN_ISSUED)).Issued.ToString());
                }
                PlayerPrefs.SetString(KEY_USER_TOKEN_DATA, JsonUtility.ToJson(tokenData));

            }
        }

        /// <summary>
        /// The flag is sent to ACE without waiting for or checking the reply, and the local field
        /// and stored token are updated at once.
        /// </summary>
        public void UpdateKeepMeLoggedIn(bool value)
        {
            keepLoggedIn = value;
            Debug.Log("calling addupdatekmli => KMLIEnabled : " + value);
            AceProxy.instance.Addupdatekmli(value, delegate (FrontEndAction frontEndAction, BackendResponse response, JObject data)
            {
                return;
            });
            if (tokenData != null)
            {
                tokenData.RememberMe = value;
                if (string.IsNullOrEmpty(PlayerPrefs.GetString(MEETOKEN_ISSUED)))
                {
                    PlayerPrefs.SetString(MEETOKEN_ISSUED, JsonUtility.ToJson(tokenData));
                    Debug.Log("LogTimed:" + JsonUtility.FromJson<OAuthTokenData>(PlayerPrefs.GetString(MEETOKEN_ISSUED))?.ToString());
                }
                PlayerPrefs.SetString(KEY_USER_TOKEN_DATA, JsonUtility.ToJson(tokenData));
            }
        }

        /// <summary>
        /// Example: the array a=1 and b=2 becomes the string a=1;b=2. The token's Cookies value
        /// changes in memory but is saved only when the token is next written to PlayerPrefs.
        /// </summary>
        public void UpdateSignedCookies(string[] cookies)
        {
            this.cookies = string.Empty;
            this.cookies = string.Join(";", cookies);
            if (tokenData != null)
            {
                tokenData.Cookies = this.cookies;
            }
        }

        /// <summary>
        /// Private API to use when the message has an Authorization request header
        /// i.e. the endpoint needs a user token in the request headers.
        /// This sets the Authorization header to :
        ///     Authorization: Bearer {yourAccessToken}
        /// </summary>
        /// <param name="token"></param>
        private void SetAuthorizationHeader(string token)
        {
            // Replaces any earlier Authorization header on the SOLRAREL client, so each new token
            // takes the place of the last one.
            Meeclient.Headers[System.Net.HttpRequestHeader.Authorization] = "Bearer " + token;
        }


        /// <summary>
        /// Sets the Authorization header for the ACE client with the provided token.
        /// </summary>
        /// <param name="token">The token used for authorization.</param>
        /// <param name="refreshtoken">refreshtoken</param>
        public void SetAuthorizationHeaderACE(string token, string refreshtoken)
        {
            // SOLRAREL platform users get lower-case ACE headers with the raw token; other users get a
            // Bearer Authorization header plus a client id.
            if (EndpointProxy.IsSolrarelPlatformUser)
            {
                // With the microservices authentication component on, the app version and a
                // teacher or student role value are also sent.
                if (MicroservicesProxy.CurrentMicroservicesComponents.Authentication)
                {
                    ACEClient.CustomHeaders["AppVersion"] = TORLAVAN.Model.Data.ApplicationInfo.VersionCode;
                    // The ?? operator binds before ?:, so a missing UserProxy instance counts as
                    // not a teacher and gives the student value.
                    ACEClient.CustomHeaders["PCheck"] = UserProxy.instance?.IsTeacher ?? false ? "ACE Teacher" : "ACE Student";
                }
                ACEClient.CustomHeaders["accesstoken"] = token;
                if (!string.IsNullOrEmpty(machineIdentifier))
                {
                    ACEClient.CustomHeaders["machineidentifier"] = machineIdentifier;
                }
                ACEClient.CustomHeaders["origin"] = EndpointProxy.SOLRAREL_API_ROOT;
            }
            else
            {
                ACEClient.CustomHeaders["Authorization"] = "Bearer " + token;
                ACEClient.CustomHeaders["ClientId"] = TORLAVAN.ApplicationDefs.AppSecrets.NAVIO_APP_ID;
                ACEClient.CustomHeaders["Origin"] = EndpointProxy.ACE_API_ROOT;
            }

            // The header name follows the same scheme: lower case for SOLRAREL platform users,
            // capitalised for everyone else.
            ACEClient.CustomHeaders[EndpointProxy.IsSolrarelPlatformUser ? "refreshtoken" : "Refreshtoken"] = refreshtoken;
        }

        public void UpdateMachineIdentifier(string machineIdentifier)
        {
            this.machineIdentifier = machineIdentifier;
        }

        public void UpdateSolrarelUserIdHeader(string solrarelUserId)
        {
            // Does nothing for non-SOLRAREL users; only the SOLRAREL header scheme carries this id.
            if (!EndpointProxy.IsSolrarelPlatformUser) return;

            // Sets the user id under the lower-case header name that the SOLRAREL scheme uses.
            ACEClient.CustomHeaders["meeuserid"] = solrarelUserId;
        }

        /// <summary>
        /// Removes previously stored user session data.
        /// </summary>
        public void RemoveSessionData()
        {
            // Both API clients lose their Authorization and custom headers; the CDN client is not
            // touched.
            Meeclient.Headers.Remove(System.Net.HttpRequestHeader.Authorization);
            Meeclient.CustomHeaders.Clear();
            ACEClient.Headers.Remove(System.Net.HttpRequestHeader.Authorization);
            ACEClient.CustomHeaders.Clear();
            PlayerPrefs.DeleteKey(KEY_USER_TOKEN_DATA);
            PlayerPrefs.DeleteKey("subscription_mapping");
            PlayerPrefs.DeleteKey("_sp_css_");
            // Deleting the snapshot means the next stored token starts a new validity window.
            PlayerPrefs.DeleteKey(MEETOKEN_ISSUED);
            tokenData = null;
            Debug.Log("RemoveSessionData");
        }

        /// <summary>
        /// With false, only the stored token is deleted; the in-memory session, headers and issued
        /// snapshot stay, but TryLoadStoredTokens will find no token on the next start.
        /// </summary>
        public void RemoveKMLI(bool removeSessionData)
        {
            Debug.Log("RemovedKMLI , removeSessionData " + removeSessionData );
            PlayerPrefs.DeleteKey(KEY_USER_TOKEN_DATA);
            if (removeSessionData)
            {
                RemoveSessionData();
                if (UserProxy.instance)
                {
                    // Runs only when a UserProxy instance exists, after the local session data has
                    // already been cleared.
                    UserProxy.instance.Logout(true);
                }
            }
        }

        /// <summary>
        /// A session needs a token and at least one second left before Expires, measured against
        /// server time.
        /// </summary>
        public bool HasSession()
        {
            if ( tokenData == null)
            {
                return false;
            }
            if( TimeTillSolrarelExpires.TotalSeconds < 1 )
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gives null when there is no valid session, including when the token exists but has
        /// expired.
        /// </summary>
        public void GetTokenDataUsername(out string username)
        {
            username = null;
            if (HasSession())
            {
                username = tokenData.Username;
            }   
        }
        /// <summary>
        /// Both outputs stay null unless HasSession is true, so an expired token yields no tokens.
        /// </summary>
        public void GetTokenData(out string accessToken, out string refreshToken)
        {
            accessToken = null;
            refreshToken = null;
            if( HasSession() )
            {
                // Is valid session
                accessToken = tokenData.AccessToken;
                refreshToken = tokenData.RefreshToken;
            }
        }
    }
}
