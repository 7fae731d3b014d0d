using System;
using System.Collections.Generic;
using System.Net;

namespace TORLAVAN.Util
{
    public static class WebHeaderCollectionExtensions
    {
        /// <summary>
        /// Each header's values under the name that key gives for its index.
        /// </summary>
        public static Dictionary<string, string[]> ToStringDictionary(this WebHeaderCollection headers, Func<int, string> key)
        {
            Dictionary<string, string[]> result = new Dictionary<string, string[]>();
            for (int i = 0; i < headers.Count; i++)
            {
                result[key(i)] = headers.GetValues(i);
            }
            return result;
        }
    }
}
