/*
 * Singleton proxy that owns the WebServices instance and its clients, and turns BackendRequest
 * objects into network calls. SendRequest tracks each request, picks a verb helper from the
 * request's type and method, and returns at once. Each helper later finishes the request in the
 * client callback and calls the optional handler. Update refreshes tokens while a session exists.
 * On mobile, losing focus pauses and aborts all three clients, and regaining focus resumes them.
 */
using System;
using System.Collections.Generic;
using Api.Web;
using CI.HttpClient;
using Newtonsoft.Json.Linq;
using TORLAVAN.Model;
using TORLAVAN.Model.Data;
using TORLAVAN.Model.Services;
using UnityEngine;
using UnityEngine.Networking;

namespace TORLAVAN.Model
{
    public class WebServicesProxy : AbstractProxy
    {
        // Webservice Controllers
        #region Region

        public WebServices Webservices;

        /// <summary>
        /// These fields are read back from Webservices in Awake and are used by the verb helpers
        /// and by pause, resume and abort.
        /// </summary>
        private AceClient ACEClient;
        private SolrarelClient SOLRARELClient;
        private CdnClient CDNClient;
        private HealthCheckClient HealthCheckClient;

        /// <summary>
        /// Called with the finished request after the response has been handled.
        /// </summary>
        public delegate void RemoteBackendServiceHandler(RemoteBackendRequest request);

        #endregion

        // Singleton
        #region Singleton

        /// <summary>Static accessor to the ModelProxy Singleton.</summary>
        public static WebServicesProxy instance
        {
            // Gets the existing proxy or creates one through AbstractProxy, which is when Awake
            // runs.
            get { return AbstractProxy.GetOrCreateProxy<WebServicesProxy>(); }
        }

        /// <summary>State tracker for the Singleton - should everything be loaded?</summary>
        public static bool IsLoaded { get; set; }

        /// <summary>Ensures that the Singleton is loaded.</summary>
        protected  void Awake()
        {
            // The three clients are built here and handed to WebServices; the fields below are
            // then read from what WebServices exposes.
            var solrarelClient = new SolrarelClient();
            var aceClient = new AceClient();
            var cdnClient = new CdnClient();
            Webservices = new WebServices(solrarelClient, aceClient, cdnClient);
         
            ACEClient = Webservices.ACEClient;
            SOLRARELClient = Webservices.Meeclient;
            CDNClient = Webservices.CDNClient;

            // Subscribes to focus changes so the mobile pause and abort logic in OnFocusChange
            // runs.
            ApplicationFocusProxy.instance.OnFocusChanged += OnFocusChange;

            if (!IsLoaded) {
                Load();
            }
        }
        #endregion

        #region INIT
        /// <summary>Method holdover from the previous architecture - all child objects load when the Singleton is created.</summary>
        public static void Load()
        {

            // IsLoaded is static, so only the first call logs and sets the flag; Awake skips the
            // call once it is set.
            if (IsLoaded) {
                return;
            }
            IsLoaded = true;
            Debug.Log("[WebServicesProxy] Loaded");
        }
        #endregion

        /// <summary>
        /// Rebuilds the ACE headers from the stored token data. Custom headers are cleared first so
        /// none survive from the previous platform, then session and authorization are re-applied
        /// and the SOLRAREL user id header is set from the active user.
        /// </summary>
        public void ResetHeaders(bool isSOLRARELPlatform)
        {
            Webservices.isSolrarelPlatformUser = isSOLRARELPlatform;
            Webservices.ACEClient.CustomHeaders.Clear();
            Webservices.SetSessionData(
                Webservices.TokenData.AccessToken,
                Webservices.TokenData.RefreshToken,
                Webservices.TokenData.UserId,
                Webservices.TokenData.Username);
            Webservices.SetAuthorizationHeaderACE(Webservices.TokenData.AccessToken, Webservices.TokenData.RefreshToken);

            // Runs after the session data is set, using the active user's ID from UserProxy.
            Webservices.UpdateSolrarelUserIdHeader(UserProxy.instance.activeUserID);
        }

        protected override void Update()
        {
            base.Update();
            if (Webservices != null && Webservices.HasSession()) {
                // This runs every frame while a session exists, so RefreshTokens is called on each
                // frame that under 5 minutes remain on the SOLRAREL token or a new token is flagged.
                if (Webservices.TimeTillSolrarelExpires.TotalMinutes < 5 || Webservices.DesiresNewToken) {
                    Webservices.RefreshTokens(null);
                }
            }
        }

        /// <summary>Takes a <c>BackendRequest</c> and generates a network request.
        /// <para>This method currently ignores all of the passed in data other than the remote URL and the RestMethod.</para>
        /// </summary>
        public RemoteBackendRequest SendRequest(BackendRequest br, RemoteBackendServiceHandler resultHandler = null, object context = null)
        {
            // For CDN requests with stored cookies, customHeaders is replaced by a new dictionary
            // holding only the Cookie header, and any headers already on the request are dropped.
            if (br is BackendRequestCDN && !string.IsNullOrEmpty(Webservices.cookies)) {
                br.customHeaders = new Dictionary<string, string>();
                br.customHeaders.Add("Cookie", Webservices.cookies);
            }
            RemoteBackendRequest rmr = new RemoteBackendRequest(br);
            // Tracking starts before dispatch, and the tracked object is returned right away; its
            // result arrives later when a helper calls Finish.
            rmr.Track();

            // ACE requests are handled only for Post, PostHighPrio and Get, always on the ACE
            // client. For any other method the request is tracked but no call is made.
            if (br is BackendRequestACE) {
                var ace_br = br as BackendRequestACE;
                if (ace_br.RESTmethod == BackendRequest.Method.Post) {
                    Post(rmr, resultHandler, ACEClient);
                } else if (ace_br.RESTmethod == BackendRequest.Method.PostHighPrio) {
                    Post(rmr, resultHandler, ACEClient, true);
                } else if (ace_br.RESTmethod == BackendRequest.Method.Get) {
                    Get(rmr, resultHandler, ACEClient);
                }
            } else if (br is BackendRequestCDN) {
                var cdn_br = br as BackendRequestCDN;
                // CDN requests use Head for Head; every other method reads bytes, streamed only
                // when the method is BytesStreamResponseContent.
                if (cdn_br.RESTmethod == BackendRequest.Method.Head) {
                    Head(rmr, resultHandler, CDNClient);
                } else {
                    bool isStreaming = cdn_br.RESTmethod == BackendRequest.Method.BytesStreamResponseContent;
                    GetBytes(rmr, isStreaming, resultHandler, CDNClient, context);
                }

            } else if (br.RESTmethod == BackendRequest.Method.Search) {
                Search(rmr, resultHandler);
            } else if (br.RESTmethod == BackendRequest.Method.Put) {
                Put(rmr, resultHandler);
            } else if (br.RESTmethod == BackendRequest.Method.BytesAllResponseContent) {
                // Byte reads that are neither ACE nor CDN go to the SOLRAREL client with the whole
                // response buffered.
                GetBytes(rmr, false, resultHandler, SOLRARELClient, context);
            } else if (br.RESTmethod == BackendRequest.Method.Post) {
                Post(rmr, resultHandler);
            } else if (br.RESTmethod == BackendRequest.Method.PostHighPrio) {
                // Uses the same Post helper with the high-priority flag set; with a null client it
                // falls back to the SOLRAREL client.
                Post(rmr, resultHandler, null, true);
            } else {
                // Any method not matched above, Head included for non-CDN requests, is sent as a
                // GET.
                Get(rmr, resultHandler);
            }

            return rmr;
        }

        /// <summary>
        /// Each verb helper below defaults to SOLRARELClient, lets the client handle the response,
        /// finishes the request, and only then calls resultHandler, so the handler sees the
        /// finished result.
        /// </summary>
        private void Head(RemoteBackendRequest request,
            RemoteBackendServiceHandler resultHandler = null,
            WebClient client = null)
        {
            if (client == null) {
                client = SOLRARELClient;
            }
            client.Head(new Uri(request.fullPath), message => {
                client.HandleResponse(message);
                request.Finish(null, new WebTextResponse(message));
                if (resultHandler != null) {
                    resultHandler(request);
                }
            });
        }
        private void Get(RemoteBackendRequest request,
            RemoteBackendServiceHandler resultHandler = null,
            WebClient client = null)
        {
            if (client == null) {
                client = SOLRARELClient;
            }
            client.GetString(new Uri(request.fullPath), message => {
                
                client.HandleResponse(message);
                request.Finish(null, new WebTextResponse(message));
                if (resultHandler != null) {
                    resultHandler(request);
                }
            }, request.customHeaders);
        }
        private void Search(RemoteBackendRequest request, 
            RemoteBackendServiceHandler resultHandler = null,
            WebClient client = null)
        {
            if (client == null) {
                client = SOLRARELClient;
            }
            // The body is built from the request's raw data and data type.
            var content = new ByteArrayContent(request.data, request.dataType);
            client.Search(new Uri(request.fullPath), content, message => {
                client.HandleResponse(message);
                request.Finish(null, new WebTextResponse(message));
                if (resultHandler != null) {
                    resultHandler(request);
                }
            });
        }
        private void Put(RemoteBackendRequest request, 
            RemoteBackendServiceHandler resultHandler = null,
            WebClient client = null)
        {
            if (client == null) {
                client = SOLRARELClient;
            }
            // Uploads backendRequest.fileToUpload rather than the request's data bytes.
            client.Put(new Uri(request.fullPath), request.backendRequest.fileToUpload, message => {
                client.HandleResponse(message);
                request.Finish(null, new WebTextResponse(message));
                if (resultHandler != null) {
                    resultHandler(request);
                }
            });
        }

        private void Post(RemoteBackendRequest request, 
            RemoteBackendServiceHandler resultHandler = null,
            WebClient client = null, bool highPrio = false)
        {
            if (client == null) {
                client = SOLRARELClient;
            }

            // Sends request.Content and forwards the priority flag and any custom headers to the
            // client.
            client.Post(new System.Uri(request.fullPath), request.Content, 
                m =>
            {
                client.HandleResponse(m);
                request.Finish(null, new WebTextResponse(m));

                if (resultHandler != null)
                {
                    resultHandler(request);
                }
            }, null, highPrio, request.customHeaders);
        }



        /// <summary>Requests bytes from a server.</summary>
        private void GetBytes(RemoteBackendRequest request, bool isStreaming,
            RemoteBackendServiceHandler resultHandler = null,
            WebClient client = null,
            object context = null)
        {
            if (client == null) {
                client = SOLRARELClient;
            }
            string url = request.fullPath;
            // isStreaming chooses the completion option passed to the client. The context object
            // is passed through unchanged along with the custom headers.
            client.GetByteArray(new Uri(url), isStreaming ? HttpCompletionOption.StreamResponseContent : HttpCompletionOption.AllResponseContent, message => {
                client.HandleResponse(message);
                // Byte reads finish with a WebDataResponse, while the other helpers wrap the
                // message in a WebTextResponse.
                request.Finish(null, new WebDataResponse(message));
                if (resultHandler != null) {
                    resultHandler(request);
                }
            }, context, request.customHeaders);
        }

        /// <summary>
        /// Acts only on mobile platforms. Pause runs before AbortAllCallbacks, and regaining focus
        /// only resumes; it does not reissue aborted requests.
        /// </summary>
        private void OnFocusChange(bool focused)
        {
            if (Application.isMobilePlatform) {
                if (!focused) {
                    Pause();
                    AbortAllCallbacks();
                } else {
                    Resume();
                }
            }
        }

        public void SetAuthorizationToken(string token)
        {
            // Sets the bearer token on the SOLRAREL client only. ACE authorization goes through
            // ResetHeaders.
            SOLRARELClient.Headers[System.Net.HttpRequestHeader.Authorization] = "Bearer " + token;
        }

        /// <summary>
        /// Covers the SOLRAREL, ACE and CDN clients; Pause and Resume below act on the same three.
        /// </summary>
        public void AbortAllCallbacks()
        {
            SOLRARELClient.Abort();
            ACEClient.Abort();
            CDNClient.Abort();
        }

        public void Pause()
        {
            SOLRARELClient.Pause();
            ACEClient.Pause();
            CDNClient.Pause();
        }

        public void Resume()
        {
            SOLRARELClient.Resume();
            ACEClient.Resume();
            CDNClient.Resume();
        }
    }

}
