/*
 * Holds the read-only fields of one library: metaHash keys its cache record, rcfPath is fetched
 * from the CDN, filePath receives the zip and version names its extraction folder.
 */
using TORLAVAN.RCF;

namespace TORLAVAN.RCF
{
    public class RCFLibrary
    {
        public readonly string metaHash;
        public readonly string rootPath;
        public readonly string rcfPath;
        public readonly string filePath;
        public readonly string version;
        public readonly string cssJson;

        public RCFLibrary(string metaHash, string rootPath, string rcfPath, string filePath, string version, string cssJson)
        {
            this.metaHash = metaHash;
            this.rootPath = rootPath;
            this.rcfPath = rcfPath;
            this.filePath = filePath;
            this.version = version;
            this.cssJson = cssJson;
        }
    } 
}
