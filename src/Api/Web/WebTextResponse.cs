/*
 * Turns a text HTTP response body into a JObject, wrapping bodies that are not JSON objects so
 * they can still be parsed.
 */
using CI.HttpClient;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

namespace Api.Web
{
    public class WebTextResponse : AbstractWebResponse<string>
    {
        /// <summary>
        /// An empty JObject when the body is empty; null when Jsonify cannot parse the text.
        /// </summary>
        public JObject Data { get; private set; }

        public WebTextResponse(HttpResponseMessage<string> response) : base(response)
        {
            if (string.IsNullOrEmpty(response.Data))
            {
                Data = new JObject();
            }
            else
            {
                Data = Jsonify(response.Data);
            }
        }

        /// <summary>
        /// Builds Data the same way from the string result of a GenericWebResponse.
        /// </summary>
        public WebTextResponse(GenericWebResponse response)
        {
            if (string.IsNullOrEmpty(response.StringResult))
            {
                Data = new JObject();
            }
            else
            {
                Data = Jsonify(response.StringResult);
            }
        }

        /// <summary>
        /// Example: the input 42 becomes { "generatedRoot" : 42 }, and an array [1,2] goes under
        /// the same key. HTML pages are replaced with a fixed message.
        /// </summary>
        public static JObject Jsonify(string input)
        {
            if (input.StartsWith ("<") && input.Contains ("<html"))
            {
                input = "{ \"generatedRoot\" : \"No support for html responses\" }";
            }
            else if(input.StartsWith("["))
            {
                input = "{ \"generatedRoot\" : " + input + " }";
            }
            else if( !input.Contains("{"))
            {
                input = "{ \"generatedRoot\" : " + input + " }";
            }
            try
            {
                return JObject.Parse(input);
            } catch(Exception e)
            {
                Debug.LogWarning("<color=red>Parsing webresponse to json failed horribly:</color> " + e + "\n Input: " + input);
                // A failed parse is logged and null is returned, so callers must handle a null
                // Data.
                return null;
            }

        }
    }
}
