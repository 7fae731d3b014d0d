/*
 * Sets ServerTime from a response body's timestamp or from the local clock. NoOffset makes the
 * offset nearly zero, because Now is read twice.
 */
using System;

using CI.HttpClient;

namespace Api.Web
{
    public static class SetServerTime
    {
        public static void FromResponse( HttpResponseMessage<string> response )
        {
            FromDateTime( ConvertHttpResponseMessageToDateTime.Call( response ) );
        }
        public static void FromDateTime( DateTime time )
        {
            ServerTime.Time = time;
        }
        public static void NoOffset()
        {
            FromDateTime( DateTime.Now );
        }
    }
    
}
