using System;
using System.Net;

namespace Api.Web
{
    /// <summary>
    /// Wraps text or byte responses in one type. Converting back to WebTextResponse yields null
    /// when it was built from a WebDataResponse.
    /// </summary>
    public class GenericWebResponse
    {
        /// <summary>
        /// The response HTTP status code.
        /// </summary>
        public HttpStatusCode StatusCode { get; set; }

        /// <summary>
        /// Whether the SuccessStatusCode property of the response is true or not.
        /// </summary>
        public bool IsSuccesStatusCode { get; private set; }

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
        /// The response HTTP status description.
        /// </summary>
        public string ReasonPhrase { get; private set; }

        /// <summary>
        /// The raw text result of the request.
        /// </summary>
        public string StringResult { get; private set; }

        /// <summary>
        /// The byte array result of the request.
        /// </summary>
        public byte[] DataResult { get; private set; }

        /// <summary>
        /// The percentage of the request that's been completed.
        /// </summary>
        public int PercentageComplete { get; private set; }

        public bool IsNewStreamResponse { get; private set; }

        public Uri ResponseUri { get; private set; }

        /// <summary>
        /// The response headers.
        /// </summary>
        public WebHeaderCollection Headers { get; private set; }

        /// <summary>
        /// Kept so the implicit conversion back returns the same WebTextResponse instance.
        /// </summary>
        private WebTextResponse webTextResponse { get; }

        /// <summary>
        /// Creates a new instance of the GenericWebResponse class.
        /// </summary>
        public GenericWebResponse( WebTextResponse response )
        {
            // Requires a non-null HttpResponseMessage, because every field is read from it or from
            // the wrapper.
            PercentageComplete = response.HttpResponseMessage.PercentageComplete;
            StatusCode = response.StatusCode;
            IsSuccesStatusCode = response.HttpResponseMessage.IsSuccessStatusCode;
            ReasonPhrase = response.HttpResponseMessage.ReasonPhrase;
            Exception = response.Exception;
            ExceptionBody = response.ExceptionBody;
            StringResult = response.RawResult;
            Headers = response.Headers;

            // ResponseUri stays null when there was no underlying response.
            if( response.HttpResponseMessage.OriginalResponse != null )
            {
                ResponseUri = response.HttpResponseMessage.OriginalResponse.ResponseUri;
            }

            ExceptionCode = response.ExceptionCode;
            webTextResponse = response;
            // True when everything read so far arrived in this round, meaning the first chunk. For
            // example, total 4096 and round 4096 gives true; total 8192 and round 4096 gives
            // false.
            IsNewStreamResponse = response.HttpResponseMessage.TotalContentRead == response.HttpResponseMessage.ContentReadThisRound;
        }

        /// <summary>
        /// The byte form leaves StringResult, Headers, ResponseUri and ExceptionCode unset. It is
        /// reached only through the implicit operator.
        /// </summary>
        private GenericWebResponse( WebDataResponse response )
        {
            PercentageComplete = response.HttpResponseMessage.PercentageComplete;
            StatusCode = response.StatusCode;
            IsSuccesStatusCode = response.HttpResponseMessage.IsSuccessStatusCode;
            ReasonPhrase = response.HttpResponseMessage.ReasonPhrase;
            Exception = response.Exception;
            ExceptionBody = response.ExceptionBody;
            DataResult = response.RawResult;
            webTextResponse = null;
            IsNewStreamResponse = response.HttpResponseMessage.TotalContentRead == response.HttpResponseMessage.ContentReadThisRound;
        }

        public static implicit operator GenericWebResponse( WebTextResponse response )
        {
            return new GenericWebResponse( response );
        }

        /// <summary>
        /// The argument must be non-null; byte-based responses give null.
        /// </summary>
        public static implicit operator WebTextResponse( GenericWebResponse response )
        {
            return response.webTextResponse;
        }

        public static implicit operator GenericWebResponse( WebDataResponse response )
        {
            return new GenericWebResponse( response );
        }
    }
}
