using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TORLAVAN.USBSubscription
{
    public static class JsonExtensions
    {
        /// <summary>
        /// Parses the text as JSON; false, with a null token, when it is empty or not valid JSON.
        /// </summary>
        public static bool TryParse(this string json, out JToken token)
        {
            token = null;
            if (string.IsNullOrEmpty(json))
            {
                return false;
            }
            try
            {
                token = JToken.Parse(json);
                return true;
            }
            catch (JsonReaderException)
            {
                return false;
            }
        }
    }
}
