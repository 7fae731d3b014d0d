/*
 * Describes one call to the backend: its method, path, caching and failure policy, the body fields
 * and the handlers that receive the result. The base class builds a JSON body from fields added
 * through AddField. BackendRequestACE appends its parameters to the path as a query string and can
 * send a different body. BackendRequestCDN rebuilds its download link in PreRetryActions. Both
 * subclasses change what gets sent only by overriding path, GetData or PreRetryActions.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using CdnAuthentication;
using CI.HttpClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Api;

namespace TORLAVAN.Model.Data
{
    public class BackendRequest
    {
        /// <summary>
        /// The path given here is stored as PathNoParameters. fields starts empty, so GetData
        /// returns null until AddField is called. customHeaders may stay null.
        /// </summary>
        public BackendRequest(Method method, string path, CacheType cacheAction, FailureResponse[] failureResponses, string dataType = "application/json", bool useByteArrayContent = true, JsonType jsonType = BackendRequest.JsonType.ParseJson, ErrorCode errorCode = ErrorCode.None, bool ignoreFieldsForCache = false, bool isCachedCall = false, bool isSubscriptionApi = false, Dictionary<string, string> customHeaders = null)
        {
            this.fields = new Dictionary<string, object>();
            this.PathNoParameters = path;
            this.cacheAction = cacheAction;
            this.failureResponses = failureResponses;
            this.failureHistory = new List<int>();
            this.dataType = dataType;
            this.UseByteArrayContent = useByteArrayContent;
            this.jsonType = jsonType;
            this.errorCode = errorCode;
            this.IsCachedCall = isCachedCall;
            this.isSubscriptionApi = isSubscriptionApi;
            this.customHeaders = customHeaders;
            this.IgnoreFieldsForCache = ignoreFieldsForCache;
            this.RESTmethod = method;
        }

        public FileContent fileToUpload { get; set; }

        public string failTestIdentifier { get; set; }

        public FailureResponse[] failureResponses { get; private set; }

        public Method RESTmethod { get; private set; }

        /// <summary>
        /// Virtual so a subclass can add to the stored path. The base class returns
        /// PathNoParameters unchanged.
        /// </summary>
        public virtual string path
        {
            get
            {
                return this.PathNoParameters;
            }
        }

        /// <summary>
        /// The protected setter lets a subclass such as BackendRequestCDN replace the path after
        /// construction.
        /// </summary>
        public string PathNoParameters { get; protected set; }

        public CacheType cacheAction { get; private set; }

        public JsonType jsonType { get; private set; }

        public string dataType { get; private set; }

        public Dictionary<string, object> fields { get; private set; }

        public Dictionary<string, string> customHeaders { get; set; }

        public ErrorCode errorCode { get; private set; }

        public bool UseByteArrayContent { get; private set; }

        public bool IgnoreFieldsForCache { get; private set; }

        public List<int> failureHistory;

        public BackendProxy.BackendProxyHandler resultHandler;
        public BackendProxy.BackendProxyJSONHandler jsonResultHandler;
        public BackendProxy.BackendProxyHeadersHandler headerResultHandler;
        public object context;

        public bool IsCachedCall { get; private set; }

        public bool isSubscriptionApi { get; private set; }

        /// <summary>
        /// Empty in the base class. BackendRequestCDN overrides it to rebuild its path.
        /// </summary>
        public virtual void PreRetryActions()
        {
        }

        /// <summary>
        /// This is the only way to change cacheAction after construction.
        /// </summary>
        public void SetCacheAction(CacheType updatedCacheType)
        {
            this.cacheAction = updatedCacheType;
        }

        /// <summary>
        /// A later call with the same name replaces the value. For example, AddField("a", 1)
        /// followed by AddField("a", 2) leaves a = 2.
        /// </summary>
        public void AddField(string name, object data)
        {
            if (this.fields.ContainsKey(name))
            {
                this.fields[name] = data;
            }
            else
            {
                this.fields.Add(name, data);
            }
        }

        /// <summary>
        /// Returns null when no fields were added. Otherwise the fields dictionary becomes compact
        /// single-line JSON, such as {"id":5}, which UtilsGeneric.GetBytes turns into bytes.
        /// </summary>
        public virtual byte[] GetData()
        {
            if (this.fields.Count == 0)
            {
                return null;
            }
            return UtilsGeneric.GetBytes(JObject.FromObject(this.fields).ToString(Formatting.None, new JsonConverter[0]));
        }

        /// <summary>
        /// Replaces the dictionary itself rather than copying it, so later AddField calls write
        /// into the caller's dictionary. A null argument makes later GetData and AddField calls
        /// throw.
        /// </summary>
        public void OverrideFieldsAnyway(Dictionary<string, object> fields)
        {
            this.fields = fields;
        }

        public enum CacheType
        {
            AddToInfoCache,
            AddToPostponedCache,
            DontCache
        }

        public enum FailureResponse
        {
            Ignore,
            UseCached,
            Block,

            BlockNoPopup,
            NeedDifferentParams
        }

        public enum JsonType
        {
            ParseJson,
            DontParseJson
        }

        public enum Method
        {
            Get,
            Post,
            Search,
            Put,
            Head,
            BytesAllResponseContent,

            BytesStreamResponseContent,
            PostHighPrio
        }
    }

    /// <summary>
    /// AceParameters feed both the query string and, when no other body has been set, the request
    /// body.
    /// </summary>
    public class BackendRequestACE : BackendRequest
    {
        public Dictionary<string, object> AceParameters { get; private set; }

        private Dictionary<string, object> OptionalBody { get; set; }
        
        public string OptionalBodyStringJson { get; set; } = string.Empty;

        public bool UseURLParams { get; private set; }

        /// <summary>
        /// Example: PathNoParameters "users" with AceParameters {id: 7} and UseURLParams true gives
        /// "users?" followed by the encoded parameters. Empty parameters, or UseURLParams false,
        /// give plain "users".
        /// </summary>
        public override string path
        {
            get
            {
                return base.path + this.GetAddition();
            }
        }

        public BackendRequestACE(BackendRequest.Method method, string path, Dictionary<string, object> parameters, BackendRequest.CacheType cacheAction, BackendRequest.FailureResponse[] failureResponse, bool useByteArrayContent = true, bool useURLParams = true, string optionalBodyStringJson = null, BackendRequest.JsonType jsonType = BackendRequest.JsonType.ParseJson, ErrorCode errorCode = ErrorCode.None, bool ignoreFieldsForCache = false, bool isCachedCall = false, Dictionary<string, string> customHeaders = null) : base(method, path, cacheAction, failureResponse, "application/json", useByteArrayContent, jsonType, errorCode, ignoreFieldsForCache, isCachedCall, false, customHeaders)
        {
            // A null argument becomes an empty dictionary, so GetAddition and GetData can read it
            // without null checks.
            if (Equals(parameters, null))
            {
                parameters = new Dictionary<string, object>();
            }
            this.AceParameters = parameters;
            this.UseURLParams = useURLParams;

            // Keeps the string.Empty default when the argument is null, because GetData treats
            // only a non-empty string as an override.
            if (optionalBodyStringJson != null)
            {
                OptionalBodyStringJson = optionalBodyStringJson;
            }
        }

        /// <summary>
        /// Precedence: a non-empty OptionalBodyStringJson is sent as is. Otherwise OptionalBody is
        /// used if anything was added to it, or else AceParameters. Returns null when the chosen
        /// dictionary is empty. With UseURLParams true and no override, the same parameters travel
        /// in both the query string and the body.
        /// </summary>
        public override byte[] GetData()
        {
            if (this.OptionalBodyStringJson != string.Empty)
            {
                Debug.Log("GetBytes from \n" + OptionalBodyStringJson);
                byte[] returnBytes = UtilsGeneric.GetBytes(this.OptionalBodyStringJson);
                Debug.Log(returnBytes);
                return returnBytes;
            }
            Dictionary<string, object> dictionary = this.AceParameters;
            if (this.OptionalBody != null)
            {
                dictionary = this.OptionalBody;
            }
            if (dictionary.Count == 0)
            {
                return null;
            }
            string someVal = JObject.FromObject(dictionary).ToString(Formatting.None, new JsonConverter[0]);
            Debug.Log(someVal);
            return UtilsGeneric.GetBytes(someVal);
        }

        /// <summary>
        /// Encodes every AceParameters entry. Returns "" when the result is empty or URL params are
        /// off, otherwise the text prefixed with "?".
        /// </summary>
        private string GetAddition()
        {
            string text = this.AceParameters.ToFormUrlEncodedContent().DecodeToString();
            if (string.IsNullOrEmpty(text) || !this.UseURLParams)
            {
                return "";
            }
            return "?" + text;
        }

        /// <summary>
        /// The body dictionary is created on first use. Dictionary.Add throws ArgumentException if
        /// the key v repeats. Once this dictionary exists, AceParameters still go into the query
        /// string but no longer form the body.
        /// </summary>
        public void OverrideBodyDictionary(string v, JToken answers)
        {
            if (this.OptionalBody == null)
            {
                this.OptionalBody = new Dictionary<string, object>();
            }
            this.OptionalBody.Add(v, answers);
        }

        /// <summary>
        /// JToken.ToString() produces indented JSON. This string takes precedence over OptionalBody
        /// in GetData, and a null answers throws NullReferenceException.
        /// </summary>
        public void OverrideBodyStringJson(JToken answers)
        {
            this.OptionalBodyStringJson = answers.ToString();
        }
    }

    /// <summary>
    /// A CDN request is never cached and carries a single failure response, which defaults to
    /// Block.
    /// </summary>
    public class BackendRequestCDN : BackendRequest
    {
        public BackendRequestCDN(BackendRequest.Method method, string path, string relativePath, BackendRequest.FailureResponse response = BackendRequest.FailureResponse.Block, ErrorCode errorCode = ErrorCode.None) : base(method, path, BackendRequest.CacheType.DontCache, new BackendRequest.FailureResponse[]
        {
            response
        }, "application/json", true, BackendRequest.JsonType.ParseJson, errorCode, false, false, false, null)
        {
            this.RelativePath = relativePath;
        }

        public string RelativePath { get; private set; }

        public override void PreRetryActions()
        {
            base.PreRetryActions();
            // Replaces PathNoParameters with a link generated for RelativePath, so the path passed
            // to the constructor is used only until the first call. The last argument is true only
            // when failTestIdentifier is exactly "GetCdnMicroServicesConfig".
            this.PathNoParameters = CdnLinkGenerator.GenerateDownloadLink(this.RelativePath, BackendRequest.Method.Get, string.Equals(failTestIdentifier, "GetCdnMicroServicesConfig"));
        }
    }
}
