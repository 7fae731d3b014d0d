/*
 * A WebClient that asks every request for JSON by setting the Accept header.
 */
using System.Net;
using Api.Web;
using CI.HttpClient;
using UnityEngine;

namespace Api.Web
{
    public class SolrarelClient : WebClient
    {
        public SolrarelClient() : base()
        {
            Headers[HttpRequestHeader.Accept] = "application/json";
        }
    }
}
