using System;
using System.Net;
using CI.HttpClient;
using UnityEngine;

namespace Api.Web
{
    /// <summary>
    /// The response for the specified url.
    /// </summary>
    public class AbstractWebResponse<T>
    {
        public HttpResponseMessage<T> HttpResponseMessage { get; private set; }

        /// <summary>
        /// The response HTTP status code.
        /// </summary>
        public HttpStatusCode StatusCode { get; private set; }

        /// <summary>
        /// The error that may occured while handling the response.
        /// </summary>
        public Exception Exception { get; private set; }

        /// <summary>
        /// The error body that might of occured while handling the response.
        /// </summary>
        public string ExceptionBody { get; private set; }

        public string ExceptionCode { get; private set; }

        /// <summary>
        /// The response headers.
        /// </summary>
        public WebHeaderCollection Headers { get; private set; }

        /// <summary>
        /// The raw text result of the request.
        /// </summary>
        public T RawResult { get; private set; }

        /// <summary>
        /// The response must be non-null. Headers stays null when there is no underlying response.
        /// </summary>
        public AbstractWebResponse( HttpResponseMessage<T> response )
        {
            HttpResponseMessage = response;
            StatusCode = response.StatusCode;
            Exception = response.Exception;
            ExceptionBody = response.ExceptionBody;
            RawResult = response.Data;
            ExceptionCode = response.ExceptionCode;

            if( response.OriginalResponse != null && response.OriginalResponse.Headers != null )
            {
                Headers = response.OriginalResponse.Headers;
            }

            // Runs after every field is set, because the log below reads HttpResponseMessage.
            CheckException();
        }

        /// <summary>
        /// Only for class extenders
        /// </summary>
        protected AbstractWebResponse()
        {
        }

        /// <summary>
        /// WebException failures are left for callers to inspect through Exception. Any other
        /// exception is logged with the request URI.
        /// </summary>
        protected void CheckException()
        {
            if( this.Exception != null && !( this.Exception is WebException ) )
            {
                Debug.LogError( "No call has been made to: " + HttpResponseMessage.OriginalRequest.RequestUri.AbsoluteUri + Environment.NewLine + Exception.Message );
            }
        }
    }
}
