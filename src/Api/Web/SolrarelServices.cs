/*
 * Root service: every path starts with EndpointProxy.SOLRAREL_MEC, and the empty endPoint leaves
 * the path as that base alone.
 */
namespace Api.Web
{
    public class SolrarelServices : Services
    {
        public SolrarelServices( WebClient client ) : base( client )
        { }

        protected override string serviceApi()
        {
            return EndpointProxy.SOLRAREL_MEC;
        }

        protected override string endPoint()
        {
            return "";
        }
    }
}
