using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

public static class JTokenExtensions
{
    /// <summary>
    /// The tokens (or an array token's items) as strings. A missing token gives null.
    /// </summary>
    public static List<string> Convert(this IEnumerable<JToken> tokens)
    {
        return tokens == null ? null : tokens.Select(t => t.ToString()).ToList();
    }
}
