/*
 * Converts strings to and from Base64 through ASCII, so non-ASCII characters encode as '?' and
 * decoded bytes above 127 become '?'.
 */
using UnityEngine;
using System;
using System.Text;

namespace TORLAVAN.Model.Services
{
    /// <summary>
    /// Service to encode and decode Base64 data
    /// </summary>
    public class Base64Proxy : AbstractProxy
    {
        public static string Base64Encode(string plainText)
        {
            byte[] bytesToEncode = Encoding.ASCII.GetBytes(plainText);
            string returnValue = Convert.ToBase64String(bytesToEncode);
            return returnValue;
        }

        public static string Base64Decode(string base64EncodedData)
        {
            // Throws FormatException on text that is not valid Base64, and null input throws.
            byte[] encodedDataAsBytes = System.Convert.FromBase64String(base64EncodedData);
            string returnValue = System.Text.Encoding.ASCII.GetString(encodedDataAsBytes);
            return returnValue;
        }
    }
}
