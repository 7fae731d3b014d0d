/*
 * A WebClient subtype that adds nothing to WebClient's queueing and timeouts.
 */
namespace Api.Web
{
    public class AceClient : WebClient
    {
        public AceClient()
        {

        }
    }
}
