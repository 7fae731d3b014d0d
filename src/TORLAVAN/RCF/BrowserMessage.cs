/*
 * Parses one JSON message from the embedded page into a name and a response, and records in Valid
 * whether parsing succeeded. Any exception is logged together with the raw JSON rather than
 * thrown.
 */
using System;
using UnityEngine;
using Newtonsoft.Json.Linq;

namespace TORLAVAN.RCF
{
	public class BrowserMessage
	{
		public readonly bool Valid;
		public readonly string Name;
		public readonly JObject JsonObject;
		public readonly JToken Response;
		public readonly string ResponseString;

		public BrowserMessage(string json)
		{
			try
			{
				JsonObject = JObject.Parse(json);
				Name = JsonObject.SelectToken("$.name").ToString();
				Response = JsonObject.SelectToken("$.response");
				ResponseString = "{}";
				if (Response != null)
				{
					ResponseString = Response.ToString();
				}
				if (Name == "contentUpdated" || Name == "click" || Name == "submitNextButtonIsAvailable")
                {
					Debug.Log("HTML: " + ResponseString);
                }
                else if(Name != "nextAnswerAvailable" && Name != "readyState")
                {
					// For other message names the response is re-parsed from its text, so a
					// missing response becomes an empty object parsed from "{}".
					Response = JToken.Parse(ResponseString);
                }

				Valid = true;
			}
			catch (Exception e)
			{
				Debug.LogError("Exception: " + e + "\njson:\n" + json);
				Valid = false;
			}
		}
	}
}
