/*
 * Extends CallbackData with the fields needed to send a request again, such as content type,
 * upload file and URL-parameter mode. GetSerialised adds these as extra members through the base
 * method, and the JObject constructor reads them back. BackendRequestStorageWrapper rebuilds a
 * request from these values.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TORLAVAN.Model.Data;

public class CallbackDataExtended : CallbackData
{
    public string DataType { get; private set; }
    public bool UseByteArrayContent { get; private set; }
    public string FileToUpload { get; private set; }
    public string FileToUploadMIME { get; private set; }
    public bool UseURLParams { get; private set; }
    public string OptionalBodyStringJson { get; private set; }
    /// <summary>
    /// A new outgoing request has no answer yet, so the base gets a null answer text and an empty
    /// byte array.
    /// </summary>
    public CallbackDataExtended(BackendRequest.Method action, string fullRequestPath, string requestFields, string dataType, bool useByteArrayContent, string fileToUpload, string fileToUploadMIME, string requestType, string requestAceFields, string requestBasePath, bool useURLParams, string optionalBodyStringJson) : base(action, fullRequestPath, requestFields, null, new byte[0], requestType, requestAceFields, requestBasePath)
    {
        DataType = dataType;
        UseByteArrayContent = useByteArrayContent;
        FileToUpload = fileToUpload;
        FileToUploadMIME = fileToUploadMIME;
        UseURLParams = useURLParams;
        OptionalBodyStringJson = optionalBodyStringJson;
    }

    public CallbackDataExtended(JObject json, byte[] answerBytes) : base(json, answerBytes)
    {
        DataType = json.SelectToken("DataType").ToString();
        // bool.Parse accepts the "True" and "False" strings that GetSerialised writes.
        UseByteArrayContent = bool.Parse(json.SelectToken("UseByteArrayContent").ToString());
        FileToUpload = json.SelectToken("FileToUpload").ToString();
        FileToUploadMIME = json.SelectToken("FileToUploadMIME").ToString();
        var useURLParams = json.SelectToken("UseURLParams");
        // A missing UseURLParams key means true.
        UseURLParams = useURLParams != null ? bool.Parse(useURLParams.ToString()) : true;
        // Paths containing submitopengradableactivities always read back with UseURLParams false,
        // whatever was stored.
        if(RequestPath.Contains("submitopengradableactivities"))
        {
            UseURLParams = false;
        }
        var optionalBodyStringJson = json.SelectToken("OptionalBodyStringJson");
        // Both "{}" and a missing key read back as an empty string; this is the inverse of the
        // "{}" substitution in GetSerialised.
        if(optionalBodyStringJson != null && optionalBodyStringJson.ToString() != "{}")
        {
            OptionalBodyStringJson = optionalBodyStringJson.ToString();
        }
        else
        {
            OptionalBodyStringJson = string.Empty;
        }
    }

    public override JObject GetSerialised(string extraParams = "")
    {
        if (!string.IsNullOrEmpty(extraParams))
            extraParams += ",";

        // The replacement is stored back into the property, so an empty value becomes "{}" after
        // serialising. It is inserted as raw JSON below.
        if (string.IsNullOrEmpty(OptionalBodyStringJson))
        {
            OptionalBodyStringJson = "{}";
        }
            
        // Booleans are written as quoted strings, and backslashes in the upload path become
        // forward slashes.
        extraParams += "\"DataType\": \"" + DataType + "\", " +
            "\"UseByteArrayContent\": \"" + UseByteArrayContent.ToString() + "\", " +
            "\"FileToUpload\": \"" + FileToUpload.Replace("\\", "/") + "\", " +
            "\"FileToUploadMIME\": \"" + FileToUploadMIME + "\", " +
            "\"UseURLParams\": \"" + UseURLParams.ToString() + "\", " +
            "\"OptionalBodyStringJson\": " + OptionalBodyStringJson;

        // The base adds a comma after these members and places them ahead of its own.
        return base.GetSerialised(extraParams);
    }
}
