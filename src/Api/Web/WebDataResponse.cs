using UnityEngine;
using CI.HttpClient;

namespace Api.Web
{
    /// <summary>
    /// The byte[] that results from doing a specified url.
    /// </summary>
    public class WebDataResponse : AbstractWebResponse<byte[]>
    {
        /// <summary>
        /// All work happens in the base constructor, including the non-WebException log.
        /// </summary>
        public WebDataResponse( HttpResponseMessage<byte[]> response ) : base( response )
        {

        }
    }
}
