/*
 * Wraps one backend call and its outcome. The constructor copies the path, payload, content type
 * and headers from a BackendRequest. Content builds the body from that same request. Track, Finish
 * and Dispose move the object through started, done and reset states, and Finish stores the
 * response and derives an error string from it. SetForOffline and SetForFailure build a response
 * locally, with no network call.
 */
using System.Collections.Generic;
using CI.HttpClient;
using System;
using System.Linq;
using Api;
using Api.Web;
using System.Net;
using TORLAVAN.Model.Data;

namespace TORLAVAN.Model.Services
{
    public class RemoteBackendRequest
    {
        public string fullPath{ get; private set; }                     // The full URL (with any appropriate params)
        public byte[] data{ get; private set; }
        public string dataType{ get; private set; }
        public bool useURLParams{ get; private set; }
		public Dictionary<string, string> customHeaders{ get; private set; }
        public GenericWebResponse Response{ get; private set; }
        public BackendRequest backendRequest { get; private set; }
        
        /// <summary>
        /// False until Finish has run, even if error is empty, and false after Finish whenever any
        /// error text is set.
        /// </summary>
        public bool Success { get { return IsDone && string.IsNullOrEmpty(error); } }
        public bool Started { get; private set; }
        public bool IsDone { get; private set; }
        public string error { get; set; }
        

        public IHttpContent Content
        {
            get 
            { 
                // Built fresh on each get: either raw bytes with dataType, or the request's fields
                // form-encoded after each value is turned into a string with ToString.
                if(backendRequest.UseByteArrayContent)
                    return new ByteArrayContent(data, dataType); 
                else
                {
                    var fields = backendRequest.fields.ToDictionary(k => k.Key, k => k.Value.ToString());
                    return fields.ToFormUrlEncodedContent();
                }
            }
        }

        public RemoteBackendRequest(BackendRequest vo, bool isDataRequest = false)
        {
            backendRequest = vo;

            dataType = vo.dataType;
            fullPath = vo.path;
            data = vo.GetData();
            customHeaders = vo.customHeaders;

            // Only BackendRequestACE carries this flag; for any other request type useURLParams
            // stays false.
            if (vo is BackendRequestACE) {
                var backendRequestACE = vo as BackendRequestACE;
                useURLParams = backendRequestACE.UseURLParams;
            }
        }

        // =================================================================================================================
        // INTERFACE ---------------------------------------------------------------------------------------------------------
        public void Track()
        {
            // Repeat calls do nothing, so Started stays true until Dispose clears it.
            if(Started)
                return;

            Started = true;
        }

        public void Finish(string errorOverride = null, GenericWebResponse response=null)
        {
            // IsDone is set even when response is null; in that case Response, error and
            // errorOverride are all left untouched.
            IsDone = true;

			if(response!=null) {
				if (!response.IsSuccesStatusCode) {
					error = response.ReasonPhrase;
					if (string.IsNullOrEmpty (error)) {
						// The status code is compared as text: with no reason phrase, "498" gives
						// "UNAUTHORIZED" and any other code gives "UNKNOWN".
						error = response.StatusCode + "" == "498" ? "UNAUTHORIZED" : "UNKNOWN";
					}
					UnityEngine.Debug.Log ("error : " + error);
				}

				Response = response;

	            // Applied after the derived error, so a non-null override replaces it, but only
	            // inside the response branch.
	            if(errorOverride != null)
	                error = errorOverride;
			}
        }

        public void Dispose()
        {
            // Clears the flags and error so the object can be tracked again; Response keeps its
            // last value.
            error = null;
            Started = false;
            IsDone = false;
        }

        public void SetForOffline()
        {
            // The synthetic response has a RequestTimeout status and no exception, and error is
            // not changed here.
            HttpResponseMessage<string> raw = new HttpResponseMessage<string>();
            raw.StatusCode = HttpStatusCode.RequestTimeout;
            var characterData = new WebTextResponse(raw);

            Response = new GenericWebResponse(characterData);
        }

        public void SetForFailure(HttpStatusCode code = HttpStatusCode.RequestTimeout)
        {
            HttpResponseMessage<string> raw = new HttpResponseMessage<string>();
            raw.StatusCode = code;
            raw.Exception = new WebException("failure");
            raw.ExceptionBody = "This is a fake error, caused by debug settings";
            var characterData = new WebTextResponse(raw);

            Response = new GenericWebResponse(characterData);
            // error is set from the fabricated exception body, so Success is false once the
            // request is marked done.
            error = raw.ExceptionBody.ToString();
        }
    }
}
