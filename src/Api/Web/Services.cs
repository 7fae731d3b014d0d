/*
 * Base for service endpoints. path joins serviceApi() and endPoint() with no separator, so
 * subclasses supply any slashes; requests go through the given client.
 */
using UnityEngine;

namespace Api.Web
{
    public abstract class Services
    {
        protected readonly WebClient _client;
        protected abstract string serviceApi();
        protected abstract string endPoint();

        protected string path
        {
            get
            {
                return serviceApi() + endPoint();
            }
        }
        public Services( WebClient client )
        {
            _client = client;
        }
    }
}
