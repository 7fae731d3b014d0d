using TORLAVAN.Model.Data;

namespace CdnAuthentication
{
    /// <summary>
    /// Builds the link of a file on the CDN from its path relative to the bucket. The bucket comes
    /// from EndpointProxy: the universal one, or the one of the user's platform.
    /// </summary>
    public static class CdnLinkGenerator
    {
        /// <summary>
        /// Access goes by the signed cookies sent with the request, so the link is the same for
        /// every method.
        /// </summary>
        public static string GenerateDownloadLink(string relativePath, BackendRequest.Method method, bool universal = false)
        {
            string bucket = universal ? EndpointProxy.UNIVERSAL_CDN_BUCKET
                : EndpointProxy.IsSolrarelPlatformUser ? EndpointProxy.SOLRAREL_CDN_BUCKET_NAME : EndpointProxy.NAVIO_MEP_CDN_BUCKET_NAME;
            return bucket.TrimEnd('/') + "/" + relativePath.TrimStart('/');
        }
    }
}
