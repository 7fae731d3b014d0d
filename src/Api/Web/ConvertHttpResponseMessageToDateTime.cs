/*
 * Strips surrounding quotes, keeps the first 19 characters and parses them invariantly, which
 * drops fractions and offset; shorter bodies throw.
 */
using System;
using System.Globalization;
using CI.HttpClient;
using UnityEngine;

namespace Api.Web
{
    public static class ConvertHttpResponseMessageToDateTime
    {
        public static DateTime Call( HttpResponseMessage<string> response )
        {
            return DateTimeOffset.ParseExact( response.Data.Trim( '"' ).Substring(0, 19), "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture ).DateTime;
        }
    }
}
