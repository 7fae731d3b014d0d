/*
 * Sends a GET to the root service path plus the health-check endpoint through the client's request
 * queue. A successful response sets ServerTime from its body; any other response resets the offset
 * to roughly zero. The handler is called afterwards in both cases.
 */
using UnityEngine;
using CI.HttpClient;
using System;

namespace Api.Web
{
    public class HealthCheck : SolrarelServices
    {
        public HealthCheck( WebClient client ) : base( client )
        { }

        protected override string endPoint()
        {
            return "UserAccessControlService/Account/HealthCheck";
        }

        public delegate void TimeHandler( HttpResponseMessage<string> response );

        public void Call( TimeHandler handler )
        {
            _client.GetString( new Uri( path ), ( response ) =>
            {
                if( response.IsSuccessStatusCode )
                {
                    SetServerTime.FromResponse( response );
                }
                else
                {
                    SetServerTime.NoOffset();
                }
                handler( response );
            } );
        }

        public static void Call( WebClient client, TimeHandler handler )
        {
            new HealthCheck( client ).Call( handler );
        }
    }
}
