using System.Collections.Generic;
using System.Linq;
using System.Text;
using CI.HttpClient;

namespace Api
{
    public static class HttpContentExtensions
    {
        /// <summary>
        /// A form body (application/x-www-form-urlencoded) of the fields, each value as its text.
        /// </summary>
        public static IHttpContent ToFormUrlEncodedContent<T>(this Dictionary<string, T> fields)
        {
            return new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.Key, f.Value?.ToString())));
        }

        /// <summary>
        /// The content's bytes as UTF-8 text, e.g. "a=1&amp;b=x%20y" for a form body.
        /// </summary>
        public static string DecodeToString(this IHttpContent content)
        {
            return Encoding.UTF8.GetString(content.ReadAsByteArray());
        }
    }
}
