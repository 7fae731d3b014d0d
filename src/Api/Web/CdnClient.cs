/*
 * A WebClient subtype that adds nothing to WebClient's queueing and timeouts.
 */
using Api.Web;
using CI.HttpClient;

namespace Api.Web
{
    public class CdnClient : WebClient
    {
        public CdnClient()
        {
        }
    }
}
