/*
 * Holds the outcome of a backend call together with the BackendRequest that produced it. One
 * constructor copies a GenericWebResponse, and the other builds a response from plain data and
 * error text. In both, Success means the error text is null or empty.
 */
using System;
using Api.Web;
using UnityEngine;

namespace TORLAVAN.Model.Data
{
    public class BackendResponse
    {
        public BackendResponse(GenericWebResponse response, BackendRequest request)
        {
            RawStatusCode = response.StatusCode;
            PercentageComplete = response.PercentageComplete;
            this.data = response.StringResult;
            this.byteData = response.DataResult;
            // Only exactly 200 counts as no error. A 204, for example, stores the reason phrase as
            // error, so Success is false unless that phrase is empty, while IsSuccessStatusCode is
            // true.
            this.error = (RawStatusCode != System.Net.HttpStatusCode.OK) ? response.ReasonPhrase : string.Empty;
            this.Success = string.IsNullOrEmpty(this.error);
            this.request = request;
            this.ResponseUri = response.ResponseUri;
            this.exceptionCode = response.ExceptionCode;
            this.IsNewStreamResponse = response.IsNewStreamResponse;
        }

        /// <summary>
        /// RawStatusCode stays 0 here, so IsSuccessStatusCode is false even when Success is true.
        /// ResponseUri and exceptionCode stay null.
        /// </summary>
        public BackendResponse(string data, byte[] byteData, string error, BackendRequest request)
        {
            this.data = data;
            this.byteData = byteData;
            this.error = error;
            this.Success = string.IsNullOrEmpty(error);
            this.request = request;
            IsNewStreamResponse = false;
        }

        public byte[] byteData { get; private set; }

        public string data { get; private set; }

        public string error { get; private set; }

        public string exceptionCode { get; private set; }

        public bool Success { get; private set; }

        public BackendRequest request { get; private set; }

        public int PercentageComplete { get; private set; }

        public bool IsNewStreamResponse { get; private set; }

        public Uri ResponseUri { get; private set; }

        public System.Net.HttpStatusCode RawStatusCode { get; private set; }

        public bool IsSuccessStatusCode => (int)this.RawStatusCode >= 200 && (int)this.RawStatusCode <= 299;

        public void OverrideExceptionCode(string code)
        {
            this.exceptionCode = code;
        }
    }
}
