using CI.HttpClient;

namespace Api.Web
{
    public class HealthCheckClient : SolrarelClient
    {
        /// <summary>
        /// Keeps SolrarelClient's JSON Accept header. Only the timeout shrinks, so a health check gives
        /// up after 3 s instead of 30 s.
        /// </summary>
        public HealthCheckClient() : base()
        {
            // Default timeout is 3 seconds (3000 milliseconds)
            Timeout = 3000;
        }
    }
}
