/*
 * Builds requests to the service rooted at EndpointProxy.SOLRAREL_MEC and hands them to
 * BackendProxy.instance, which carries them out and reports to the caller's handler. Each method
 * picks an HTTP method, path, cache type and failure response, adds body fields for posts, and
 * sets a failTestIdentifier on most requests. It covers subscriptions, account checks, classes,
 * avatars, resource launch and activation codes. Results reach the caller only through the
 * handlers, so no method returns data.
 */
using System;
using CI.HttpClient;
using Newtonsoft.Json.Linq;
using TORLAVAN.Model;
using static TORLAVAN.Model.BackendProxy;
using TORLAVAN.Model.Data;
using UnityEngine;

/// <summary>
///  Represents the proxy for the Solrarel api
/// </summary>
public class SolrarelProxy : BaseWebFrontEndServiceProxy
{
    //Solrarel api calls
    private static string requestParameters = "status=active";
    /// <summary>
    /// Composed once when the static fields initialize, so every subscription search uses this
    /// fixed URL with status=active.
    /// </summary>
    private static string endPoint = EndpointProxy.SOLRAREL_MEC + "Svc/Subscription/Search?" + requestParameters;
    private static BackendRequest.Method requestType = BackendRequest.Method.Get;

    /// <summary>
    /// Wrapper for SolrarelProxy
    /// </summary>
    public static SolrarelProxy instance
    {
        // Each read goes through GetOrCreateProxy, not through a field of this class.
        get { return GetOrCreateProxy<SolrarelProxy>(); }
    }

    /// <summary>
    /// Gets the user's active subscriptions
    /// </summary>
    /// <param name="response"> Response handler</param>
    public void GetSubscriptions(BackendProxy.BackendProxyJSONHandler response, bool activeOnly = true, bool usingSearch = true)
    {
        // Uses the shared static method and endPoint, is stored in the info cache, and is marked
        // UseCached on failure.
        BackendRequest request = new BackendRequest(requestType,
                                                    endPoint,
                                                    BackendRequest.CacheType.AddToInfoCache,
                                                    new[] { BackendRequest.FailureResponse.UseCached },
                                                    "application/json",
                                                    true,
                                                    BackendRequest.JsonType.ParseJson,
                                                    ErrorCode.None,
                                                    false,
                                                    false,
                                                    true);
        request.failTestIdentifier = "GetSubscription";
        BackendProxy.instance.StringRequest(request, response);
    }

    /// <summary>
    /// Retrieves current User's details
    /// </summary>
    public void GetCurrentUserDetails(BackendProxy.BackendProxyJSONHandler response)
    {
        // Not cached and marked Block on failure, while the authorization check below uses
        // BlockNoPopup.
        var request = new BackendRequest(BackendRequest.Method.Get,
                                        EndpointProxy.SOLRAREL_MEC + "UserAccessControlService/Account/GetCurrentUser",
                                         BackendRequest.CacheType.DontCache,
                                         new[] { BackendRequest.FailureResponse.Block },
                                         "application/json");
        request.failTestIdentifier = "GetCurrentUserDetails";

        BackendProxy.instance.StringRequest(request, response, true);
    }

    /// <summary>
    /// Checks whether the user is authorized
    /// </summary>
    public void GetAuthorizationDetails(BackendProxy.BackendProxyJSONHandler response)
    {
        var request = new BackendRequest(BackendRequest.Method.Get,
                                         EndpointProxy.SOLRAREL_MEC + "UserAccessControlService/Account/IsAuthorized",
                                         BackendRequest.CacheType.DontCache,
                                         new[] { BackendRequest.FailureResponse.BlockNoPopup },
                                         "application/json");
        request.failTestIdentifier = "GetAuthorizationDetails";

        BackendProxy.instance.StringRequest(request, response, true);
    }

    /// <summary>
    /// Gets user's classes
    /// </summary>
    public void GetClasses(BackendProxy.BackendProxyJSONHandler response)
    {
        // The class list and class details go to the info cache, while the account and
        // authorization checks are not cached.
        var request = new BackendRequest(BackendRequest.Method.Get,
                                        EndpointProxy.SOLRAREL_MEC + "UserAccessControlService/Groups",
                                         BackendRequest.CacheType.AddToInfoCache,
                                         new[] { BackendRequest.FailureResponse.Block },
                                         "application/json");
        request.failTestIdentifier = "GetClasses";

        BackendProxy.instance.StringRequest(request, response, true);
    }

    /// <summary>
    /// Gets class information from the given class id
    /// </summary>
    /// <param name="groupID"> The class's id </param>
    public void GetClassInformation(string groupID, BackendProxy.BackendProxyJSONHandler response)
    {
        // groupID is appended as a path segment exactly as given, so "g7" gives
        // "UserAccessControlService/Groups/g7".
        var request = new BackendRequest(BackendRequest.Method.Get,
                                        EndpointProxy.SOLRAREL_MEC + "UserAccessControlService/Groups/" + groupID,
                                        BackendRequest.CacheType.AddToInfoCache,
                                        new[] { BackendRequest.FailureResponse.Block },
                                        "application/json");
        request.failTestIdentifier = "GetClassInformation";

        BackendProxy.instance.StringRequest(request, response, true);
    }

    /// <summary>
    /// Gets class members from the given class id
    /// </summary>
    /// <param name="groupID"> The class's id </param>
    public void GetClassMembers(string groupID, BackendProxy.BackendProxyJSONHandler response)
    {
        // Same path as GetClassInformation with "/Members" added, for example
        // ".../Groups/g7/Members".
        var request = new BackendRequest(BackendRequest.Method.Get,
                                        EndpointProxy.SOLRAREL_MEC + "UserAccessControlService/Groups/" + groupID + "/Members",
                                        BackendRequest.CacheType.AddToInfoCache,
                                        new[] { BackendRequest.FailureResponse.Block },
                                        "application/json");
        request.failTestIdentifier = "GetClassInformation";
        BackendProxy.instance.StringRequest(request, response, true);
    }

    /// <summary>
    /// Sign up for a class via the given code
    /// </summary>
    /// <param name="joiningCode"> the invitation code for the class </param>
    public void JoinClass(string joiningCode, BackendProxy.BackendProxyJSONHandler response)
    {
        // A post whose only body field is "value", which holds the joining code, and it is not
        // cached.
        var request = new BackendRequest(BackendRequest.Method.Post,
                                        EndpointProxy.SOLRAREL_MEC + "UserAccessControlService/Groups/Join",
                                         BackendRequest.CacheType.DontCache,
                                         new[] { BackendRequest.FailureResponse.BlockNoPopup },
                                         "application/json");
        request.AddField("value", joiningCode);

        BackendProxy.instance.StringRequest(request, response);
    }

    /// <summary>
    /// Sets the user's avatar
    /// </summary>
    /// <param name="pictureFilePath"> The path where the image has been saved </param>
    public void SetUserAvatar(string pictureFilePath, string MIMEtype, BackendProxy.BackendProxyJSONHandler response)
    {
        // A put that goes to the postponed cache instead of the info cache, marked UseCached on
        // failure.
        BackendRequest request = new BackendRequest(BackendRequest.Method.Put,
                                                    EndpointProxy.SOLRAREL_MEC + "UserAccessControlService/UserAvatar",
                                                    BackendRequest.CacheType.AddToPostponedCache,
                                                    new[] { BackendRequest.FailureResponse.UseCached },
                                                    "application/json");
        request.failTestIdentifier = "SetUserAvatar";

        // The upload name is the last part of the path, so "/data/pic.png" becomes "pic.png". The
        // file read is given LogErrorAndIgnore as its error response.
        request.fileToUpload = new FileContent(System.IO.Path.GetFileName(pictureFilePath), pictureFilePath,
            FileSystemProxy.instance.ReadAllBytes(pictureFilePath, FileSystemProxy.ErrorResponse.LogErrorAndIgnore), MIMEtype);

        BackendProxy.instance.StringRequest(request, response);
    }

    /// <summary>
    /// Gets the user's avatar image
    /// </summary>
    /// <param name="userID"> The user's id you want the profile image for </param>
    public void GetUserAvatar(string userID, BackendProxy.BackendProxyHandler response)
    {
        // Height and width are fixed at 128, so userID "u1" gives
        // "UserAccessControlService/UserAvatar/u1?height=128&width=128". The reply comes back as
        // bytes through ByteRequest, not as parsed JSON.
        BackendRequest request = new BackendRequest(BackendRequest.Method.BytesAllResponseContent,
                                                    EndpointProxy.SOLRAREL_MEC + String.Format("UserAccessControlService/UserAvatar/{0}?height={1}&width={2}", userID, 128, 128),
                                                    BackendRequest.CacheType.DontCache,
                                                    new[] { BackendRequest.FailureResponse.BlockNoPopup },
                                                    "application/json");
        request.failTestIdentifier = "GetUserAvatar";
        BackendProxy.instance.ByteRequest(request, response, this);
    }

    /// <summary>
    /// Sends a request to launch the given class resource
    /// </summary>
    /// <param name="contentID"> the content you want to open </param>
    public void LaunchClassResource(string contentID, string resourceType, BackendProxy.BackendProxyJSONHandler response)
    {
        // The failure responses are a one-element array whose element keeps the enum's default
        // value.
        BackendRequest request = new BackendRequest(BackendRequest.Method.Post,
                                                    EndpointProxy.SOLRAREL_MEC + "Svc/Subscription/Launch",
                                                    BackendRequest.CacheType.DontCache,
                                                    new BackendRequest.FailureResponse[1],
                                                    "application/json");

        string os = "win32";

        os = "linux32";
        // The OS field is "linux64" when the reported operating system text contains "64bit", and
        // "linux32" otherwise.
        if (SystemInfo.operatingSystem.Contains("64bit"))
        {
            os = "linux64";
        }

        request.AddField("ContentId", contentID);
        request.AddField("ResourceType", resourceType);
        request.AddField("OS", os);
        // The Action field is always "View".
        request.AddField("Action", "View");
        request.failTestIdentifier = "OpenClassResource";

        BackendProxy.instance.StringRequest(request, response);
    }

    public void RedirectViaSolrarelPortal(string url)
    {
        string accessToken, refreshToken;
        // Both tokens are read, but the refresh token is only checked for emptiness and is never
        // sent.
        WebServicesProxy.instance.Webservices.GetTokenData(out accessToken, out refreshToken);
        if (!String.IsNullOrEmpty(accessToken) &&
            !String.IsNullOrEmpty(refreshToken))
        {
            // The url must already contain a query string, because the token is joined with "&".
            // For example, "p?x=1" becomes "p?x=1&accesstoken=T". Nothing opens if either token is
            // empty.
            Application.OpenURL(url + string.Format("&accesstoken={0}", accessToken));
        }
    }

    //Controller for the Activation code
    public void ValidateActivationCode(string key, BackendProxy.BackendProxyJSONHandler response)
    {
        // The key is sent as the "activationcode" field of a post that is not cached.
        BackendRequest request = new BackendRequest(BackendRequest.Method.Post,
                                                    EndpointProxy.SOLRAREL_MEC + "Svc/Subscription/ValidateActivationCode",
                                                    BackendRequest.CacheType.DontCache,
                                                    new[] { BackendRequest.FailureResponse.BlockNoPopup },
                                                    "application/json");
        request.AddField("activationcode", key);
        request.failTestIdentifier = "ValidateActivationCode";
        BackendProxy.instance.StringRequest(request, response);
    }

    //Controller for the redemption of the code
    public void RedeemActivationCode(string key, BackendProxy.BackendProxyJSONHandler response)
    {
        BackendRequest request = new BackendRequest(BackendRequest.Method.Post,
                                                    EndpointProxy.SOLRAREL_MEC + "Svc/Subscription/RedeemActivationCode",
                                                    BackendRequest.CacheType.DontCache,
                                                    new[] { BackendRequest.FailureResponse.BlockNoPopup },
                                                    "application/json");

        // Redeeming sends the same activationcode field as validation, plus BlockEmail set to
        // false and two fixed help fields.
        request.AddField("BlockEmail", false);
        request.AddField("CustomerServicesUrl", "http://help.example");
        request.AddField("HelpUrl", "http://help.example");
        request.AddField("activationcode", key);
        request.failTestIdentifier = "RedeemActivationCode";
        BackendProxy.instance.StringRequest(request, response);
    }

    /// <summary>
    /// Call NavioHybrid API to get overlapping courses from user's bundle
    /// </summary>
    public void GetOverlappingCourses(BackendProxy.BackendProxyJSONHandler response)
    {
        // Stored in the info cache and marked UseCached on failure, the same as GetSubscriptions.
        BackendRequest request = new BackendRequest(BackendRequest.Method.Get,
                                                    EndpointProxy.SOLRAREL_MEC + "Svc/Subscription/RelatedBundles/NavioHybrid",
                                                    BackendRequest.CacheType.AddToInfoCache,
                                                    new[] { BackendRequest.FailureResponse.UseCached },
                                                    "application/json");
        request.failTestIdentifier = "NavioHybrid";
        BackendProxy.instance.StringRequest(request, response);
    }
}
