// Stand-in for Unity's UnityWebRequest (UnityEngine.Networking): a GET really fetches over
// System.Net.Http (or reads the file of a file:// URL) in the background and completes its
// operation on the frame loop's thread.
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest
    {
        static readonly System.Net.Http.HttpClient client = new System.Net.Http.HttpClient();

        string url;

        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest { url = uri };
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            UnityWebRequestAsyncOperation op = new UnityWebRequestAsyncOperation();
            Task.Run(async () =>
            {
                byte[] bytes = null;
                try
                {
                    bytes = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)
                        ? File.ReadAllBytes(new Uri(url).LocalPath)
                        : await client.GetByteArrayAsync(url);
                }
                catch (Exception)
                {
                    // A failed request leaves no data, as Unity's does.
                }
                Engine.Post(() =>
                {
                    downloadHandler.data = bytes;
                    op.Complete();
                });
            });
            return op;
        }

        public static string EscapeURL(string s)
        {
            return WebUtility.UrlEncode(s);
        }

        public static string UnEscapeURL(string s)
        {
            return WebUtility.UrlDecode(s);
        }
    }
}
