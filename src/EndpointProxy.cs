/*
 * Resolves service URLs for the selected stream. The endpoint set comes from the BaseURL section
 * of the Resources asset Data/EndpointInfo, keyed by stream name, with a hardcoded live set as the
 * fallback. Most root properties call SetUrls lazily on their first read; other properties append
 * path segments to those roots. Several account and API URLs choose between the Solrarel and ACE
 * roots according to the platform-user flag, which only SetSolrarelPlatformUserStatus changes.
 * Once an endpoint is cached, changing currentStream has no effect until SetUrls is called again.
 */
using Newtonsoft.Json.Linq;
using TORLAVAN.Model;
using static TORLAVAN.ApplicationDefs;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
public static class EndpointProxy
{
    /// <summary>
    /// Used both as the BaseURL key in EndpointInfo and to choose between the live and non-live
    /// client secret; only the exact string "Live" counts as live.
    /// </summary>
    public static string currentStream = "Live";

    private static TextAsset textAsset = null;

    private static bool _isSolrarelPlatformUser = true;

    public static bool IsLiveStreamBuild { get { return currentStream == "Live"; } }

    public static bool IsSolrarelPlatformUser { get { return _isSolrarelPlatformUser; } }

    /// <summary>
    /// Each root property calls SetUrls only while no endpoint has been chosen, so the first read
    /// fixes the endpoint for later reads.
    /// </summary>
    public static string SOLRAREL_MEC { get { if (baseUrlForCurrentStream == null) { SetUrls(); } return baseUrlForCurrentStream.SOLRAREL_MEC; } }

    /// <summary>
    /// Built on ACE_API_ROOT, so reading it can also trigger endpoint resolution.
    /// </summary>
    public static string SOLRAREL_LOGIN_URL { get { return ACE_API_ROOT + "acecoreauth/meeplatform/oauth/token"; } }

    public static string SOLRAREL_LOGOUT_URL { get { return SOLRAREL_MEC + "UserAccessControlService/Account/LogOff"; } }

    public static string SOLRAREL_EPUB_URL { get { if (baseUrlForCurrentStream == null) { SetUrls(); } return baseUrlForCurrentStream.SOLRAREL_EPUB_URL; } }

    public static string ACE_API_ROOT { get { if (baseUrlForCurrentStream == null) { SetUrls(); } return baseUrlForCurrentStream.ACE_API_ROOT; } }

    public static string ACE_ROOT { get { if (baseUrlForCurrentStream == null) { SetUrls(); } return baseUrlForCurrentStream.ACE_ROOT; } }

    public static string SOLRAREL_ROOT { get { if (baseUrlForCurrentStream == null) { SetUrls(); } return baseUrlForCurrentStream.SOLRAREL_ROOT; } }

    public static string SOLRAREL_API_ROOT { get { if (baseUrlForCurrentStream == null) { SetUrls(); } return baseUrlForCurrentStream.SOLRAREL_API_ROOT; } }

    public static string UNIVERSAL_CDN_BUCKET { get { if (baseUrlForCurrentStream == null) { SetUrls(); } return baseUrlForCurrentStream.UNIVERSAL_CDN_BUCKET; } }

    /// <summary>
    /// Depends on _isSolrarelPlatformUser, which is true until SetSolrarelPlatformUserStatus changes it. Read
    /// these after the status is set.
    /// </summary>
    public static string SOLRAREL_ACE_MEC_UNITY { get { return IsSolrarelPlatformUser ? SOLRAREL_BASE_MEC + "unityframework" : ACE_BASE_MEC + "torlavan"; } }

    public static string MEP_ACE_MEC_TORLAVAN { get { return ACE_BASE_MEC + "torlavan"; } }

    public static string SOLRAREL_ACE_MEC_ACCOUNT { get { return (IsSolrarelPlatformUser ? SOLRAREL_BASE_MEC : ACE_BASE_MEC) + "account"; } }

    public static string ACE_BASE_MEC { get { return ACE_API_ROOT + "ACEApi/Api/v1/"; } }

    public static string SOLRAREL_BASE_MEC { get { return SOLRAREL_API_ROOT + "acecoreapi/api/v1/"; } }

    /// <summary>
    /// The segment follows the microservices Authentication switch. SOLRAREL_BASE_AUTH always uses the
    /// authentication path.
    /// </summary>
    public static string SOLRAREL_BASE_MS_AUTH { get { return SOLRAREL_API_ROOT + (MicroservicesProxy.CurrentMicroservicesComponents.Authentication ? "acecoreapi/authentication/api/v1/" : "acecoreapi/api/v1/"); } }

    public static string SOLRAREL_BASE_AUTH { get { return SOLRAREL_API_ROOT + "acecoreapi/authentication/api/v1/"; } }

    public static string INDEX_TORLAVAN { get { return ACE_ROOT + "TORLAVAN/Index"; } }

    public static string RECOVER_USERNAME { get { return ACE_ROOT + "TORLAVAN/RecoverUserName"; } }

    public static string FORGOT_PASSWORD { get { return ACE_ROOT + "TORLAVAN/ForgotPassword"; } }

    public static string ABOUT_ME { get { return ACE_ROOT + "TORLAVAN/AboutThisApp"; } }

    public static string CREATE_ACCOUNT { get { if (baseUrlForCurrentStream == null) { SetUrls(); } return baseUrlForCurrentStream.SOLRAREL_IDENTITY_URL + "/Registration"; } }

    public static string SOLRAREL_OIDC_LOGIN_URL { get { if (baseUrlForCurrentStream == null) { SetUrls(); } return baseUrlForCurrentStream.SOLRAREL_IDENTITY_URL + "/connect/token"; } }

    public static string CLIENT_SECRET
    {
        get
        {
            // Any stream other than Live gets the non-live secret; both secrets are returned
            // lowercased.
            if (IsLiveStreamBuild)
            {
                return AppSecrets.SOLRAREL_LIVE_CLIENT_SECRET.ToLower();
            }
            else
            {
                return AppSecrets.SOLRAREL_NON_LIVE_CLIENT_SECRET.ToLower();
            }
        }
    }

    public static string NAVIO_MEP_CDN_BUCKET_NAME { get { if (baseUrlForCurrentStream == null) { SetUrls(); } return baseUrlForCurrentStream.NAVIO_MEP_CDN_BUCKET_NAME; } }

    public static string SOLRAREL_CDN_BUCKET_NAME { get { if (baseUrlForCurrentStream == null) { SetUrls(); } return baseUrlForCurrentStream.SOLRAREL_CDN_BUCKET_NAME; } }

    public static void SetSolrarelPlatformUserStatus(bool isSolrarelPlatformUser)
    {
        _isSolrarelPlatformUser = isSolrarelPlatformUser;
    }

    public static string SOLRAREL_APP_URL { get { if (baseUrlForCurrentStream == null) { SetUrls(); } return baseUrlForCurrentStream.SOLRAREL_APP_URL; } }

    private static void Load()
    {
        // When the asset is absent, the live set is built and parsed stays null, so GetAllStream
        // returns an empty list and SetUrls falls back to the live endpoint.
        textAsset = Resources.Load<TextAsset>("Data/EndpointInfo");
        if (textAsset == null)
        {
            SetLiveURLs();

            return;
        }
        parsed = JObject.Parse(textAsset.text);
    }

    /// <summary>
    /// Reloads the asset on every call and returns the property names under BaseURL, which are the
    /// stream names that can be assigned to currentStream.
    /// </summary>
    public static List<string> GetAllStream()
    {
        Load();
        var names = new List<string>();
        if (parsed == null)
        {
            return names;
        }
        var values = parsed.SelectTokens("BaseURL").SelectMany(t => t.Children().OfType<JProperty>()).Select(p => p.Name).ToArray();
        for (int i = 0; i < values.Count(); i++)
        {
            names.Add(values[i].ToString());
        }
        return names;
    }

    public static void SetUrls()
    {
        // The asset is loaded only when nothing has been parsed yet.
        if (parsed == null)
        {
            Load();
        }

        // The current stream's endpoint from EndpointInfo, else the live one.
        SetLiveURLs();

        // If the asset is missing or has no entry for currentStream, the null-conditional chain
        // yields null and the live endpoint is used; for example, "Dev" with no BaseURL.Dev gives
        // the live set.
        baseUrlForCurrentStream = parsed?.SelectToken("BaseURL." + currentStream)?.ToObject<Endpoint>() ?? liveEndPoint;
    }

    private static JObject parsed = null;
    private static Endpoint baseUrlForCurrentStream = null;
    private static Endpoint liveEndPoint = null;

    /// <summary>
    /// The eleven positional arguments are the live defaults, passed in the order the Endpoint
    /// constructor takes them.
    /// </summary>
    private static void SetLiveURLs()
    {
        liveEndPoint = new Endpoint(
            "https://www.learning-portal.example/",
            "https://epub.publisher.example/",
            "https://campus-lms.example/login",
            "https://lms-api-navio.example/",
            "https://lms-api.example/",
            "https://lms-cdn-eu1.example/cdn",
            "https://lms-cdn.example/cdn",
            "https://identity.learning-portal.example",
            "https://api.learning-app.example/",
            "https://lms-cdn.example/useruploadedfiles",
            "https://www.learning-app.example");
    }
}
