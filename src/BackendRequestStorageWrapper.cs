/*
 * Rebuilds a BackendRequest from stored CallbackDataExtended so a saved request can be sent again.
 * The cache action and failure responses come from the caller rather than from the stored data.
 */
using CI.HttpClient;
using Newtonsoft.Json.Linq;
using TORLAVAN.Model;
using TORLAVAN.Model.Data;
using System.Collections.Generic;
using System.IO;

public class BackendRequestStorageWrapper
{
    public CallbackDataExtended CallbackData { get; private set; }
    public BackendRequest BackendRequest { get; private set; }

    public BackendRequestStorageWrapper(BackendRequest.CacheType cacheAction, BackendRequest.FailureResponse[] failureResponses, CallbackDataExtended callbackData)
    {
        CallbackData = callbackData;

        // RequestType holds the full type name as a string. An ACE request is rebuilt from its
        // base path and its ACE field JSON, and any other type is rebuilt as a plain
        // BackendRequest.
        if (callbackData.RequestType == typeof(BackendRequestACE).ToString())
        {
            Dictionary<string, object> aceFields = JObject.Parse(callbackData.RequestAceFields).ToObject<Dictionary<string, object>>();
            BackendRequest = new BackendRequestACE(callbackData.Method, callbackData.RequestBasePath, aceFields, cacheAction, failureResponses, callbackData.UseByteArrayContent, callbackData.UseURLParams, callbackData.OptionalBodyStringJson);
        }
        else
        {
            BackendRequest = new BackendRequest(callbackData.Method, callbackData.RequestPath, cacheAction, failureResponses, callbackData.DataType, callbackData.UseByteArrayContent);
            // RequestFields must be a JSON object; JObject.Parse throws otherwise.
            BackendRequest.OverrideFieldsAnyway(JObject.Parse(callbackData.RequestFields).ToObject<Dictionary<string, object>>());
            if (!string.IsNullOrEmpty(callbackData.FileToUpload))
            {
                // Only non-ACE requests get their upload file reattached. The bytes are read from
                // the stored path, and read errors are logged and ignored.
                BackendRequest.fileToUpload = new FileContent(Path.GetFileName(callbackData.FileToUpload), callbackData.FileToUpload, FileSystemProxy.instance.ReadAllBytes(callbackData.FileToUpload, FileSystemProxy.ErrorResponse.LogErrorAndIgnore), callbackData.FileToUploadMIME);
            }
        }
    }
}
