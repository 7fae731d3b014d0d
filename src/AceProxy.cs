/*
 * Builds and sends the app's backend HTTP calls: activity results, player data, purchases,
 * rewards, open-gradable submissions, course content and sign-in helpers. Each public method fills
 * a BackendRequestACE with a path, parameters, a cache policy, failure responses and usually an
 * "isHybrid" header. It then passes the request and the caller's callback to
 * BackendProxy.instance.StringRequest, or HeadRequest for signed cookies, so results only ever
 * come back through that callback. Most requests copy the userID field, which Initialise sets, so
 * Initialise must run first. For several POSTs, EndpointProxy.IsSolrarelPlatformUser decides
 * whether the same dictionary goes out as a parameter dictionary or as a serialized JSON string.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static TORLAVAN.ApplicationDefs;
using TORLAVAN.Model;
using static TORLAVAN.Model.BackendProxy;
using static EndpointProxy;
using TORLAVAN.Model.Data;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Shared proxy over the backend endpoints. It holds no per-request state; the only field is the
/// user id that requests read when they are built.
/// </summary>
public class AceProxy : BaseWebFrontEndServiceProxy
{
    /// <summary>
    /// Empty until Initialise is called. Requests built before then send whatever value it holds at
    /// that moment, and the header setup falls back to UserProxy's active user when it is empty.
    /// </summary>
    private string userID;
    /// <summary>
    /// Every access goes through GetOrCreateProxy, so callers share one proxy and therefore one
    /// userID.
    /// </summary>
    public static AceProxy instance => AbstractProxy.GetOrCreateProxy<AceProxy>();

    /// <summary>
    /// Stores the id before calling Load, because Load checks the field and logs an error if it is
    /// null or empty.
    /// </summary>
    public void Initialise(string userID)
    {
        this.userID = userID;
        Load();
    }

    /// <summary>
    /// The empty-id check only logs; it does not stop later requests from being built with an empty
    /// userID.
    /// </summary>
    public override void Load()
    {
        base.Load();

        if (string.IsNullOrEmpty(userID))
            Debug.LogError($"Failed to set UserID = {userID}");
    }

    /// <summary>
    /// Rebuilds the ACE client headers from the current token data. Clearing CustomHeaders first
    /// removes every header set earlier, so only auth and the user-id header are left. With an
    /// empty userID, the header falls back to UserProxy.instance.activeUserID.
    /// </summary>
    void InitializeWebServicesHeaders()
    {
        var service = WebServicesProxy.instance.Webservices;
        service.ACEClient.CustomHeaders.Clear();
        service.SetAuthorizationHeaderACE(service.TokenData.AccessToken, service.TokenData.RefreshToken);
        service.UpdateSolrarelUserIdHeader(string.IsNullOrEmpty(userID) ? UserProxy.instance.activeUserID : userID);
    }

    /// <summary>
    /// Posts the isKMLI flag. The failure array has one element left at the enum's default value,
    /// unlike the methods that name Block or BlockNoPopup.
    /// </summary>
    public void Addupdatekmli(bool isKMLI, BackendProxyJSONHandler response)
    {
        // The platform-user status is set to true before the headers are rebuilt and before the
        // request is created.
        EndpointProxy.SetSolrarelPlatformUserStatus(true);
        InitializeWebServicesHeaders();

        var request = new BackendRequestACE(BackendRequest.Method.Post, SOLRAREL_BASE_AUTH + "addupdatekmli",
                new Dictionary<string, object> {
                    {"isKMLI", isKMLI},
                },
                BackendRequest.CacheType.DontCache, new BackendRequest.FailureResponse[1], true, true);

        request.failTestIdentifier = "AddUpdateKmli";

        BackendProxy.instance.StringRequest(request, response);
    }

    /// <summary>
    /// GET with no query parameters. The id token travels only as an "IDToken" header through the
    /// constructor's last argument, and failures use BlockNoPopup.
    /// </summary>
    public void TokenRefresh(string idToken, BackendProxyJSONHandler response)
    {
        EndpointProxy.SetSolrarelPlatformUserStatus(true);
        InitializeWebServicesHeaders();
        var request = new BackendRequestACE(BackendRequest.Method.Get, SOLRAREL_BASE_MS_AUTH + "token/refresh", null,
           BackendRequest.CacheType.DontCache, new BackendRequest.FailureResponse[] { BackendRequest.FailureResponse.BlockNoPopup },
           true, true, null, BackendRequest.JsonType.ParseJson, ErrorCode.None, false, false, new Dictionary<string, string> { { "IDToken", idToken } });

        request.failTestIdentifier = "TokenRefresh";

        BackendProxy.instance.StringRequest(request, response);
    }

    /// <summary>
    /// Sends a one-shot PlayerPrefs flag: "new_subscription" counts as true only when it equals 1.
    /// A missing key or any other value gives false through the default of 0.
    /// </summary>
    public void IdentifyUser(BackendProxyJSONHandler response)
    {
        EndpointProxy.SetSolrarelPlatformUserStatus(true);
        InitializeWebServicesHeaders();
        
        var isNewSubToCourse = PlayerPrefs.GetInt("new_subscription", 0) == 1;

        var request = new BackendRequestACE(BackendRequest.Method.Get, EndpointProxy.SOLRAREL_ACE_MEC_UNITY + "/identifyuser",
            new Dictionary<string, object> { 
                    {"isNewCourseSubscribed",isNewSubToCourse },
                },
            BackendRequest.CacheType.DontCache, new BackendRequest.FailureResponse[1] { BackendRequest.FailureResponse.BlockNoPopup },
            true, true);

        // Only when the flag is set is customHeaders replaced by a new dictionary holding
        // CookieKey. Its value is userID and the machine identifier joined by an underscore; for
        // example, user "u1" and machine "m9" give "u1_m9".
        if (isNewSubToCourse)
        {
            request.customHeaders = new Dictionary<string, string> 
            { 
                { "CookieKey", $"{userID}_{WebServicesProxy.instance.Webservices.machineIdentifier}"}
            };
        }
    
        request.failTestIdentifier = "IdentifyUser";


        BackendProxy.instance.StringRequest(request, response);

        // The key is removed once the request has been handed to BackendProxy, whatever the
        // response turns out to be. A later IdentifyUser call then sends false unless the flag is
        // written again.
        if (PlayerPrefs.HasKey("new_subscription"))
            PlayerPrefs.DeleteKey("new_subscription");
    }

    /// <summary>
    /// Reads stored results for one content unit. Results go into the info cache, failures block,
    /// and errors are tagged ErrorCode.ActivityResult.
    /// </summary>
    public void GetActivityResult(string contentUnitID, bool isHybridSubscription, BackendProxyJSONHandler response)
    {
        var request = new BackendRequestACE(BackendRequest.Method.Get, SOLRAREL_ACE_MEC_UNITY + "/getactivityresults",
            new Dictionary<string, object> { 
                { "userId", userID },
                { "contentUnitId", contentUnitID }
            },
            BackendRequest.CacheType.AddToInfoCache, new BackendRequest.FailureResponse[1] { BackendRequest.FailureResponse.Block },
            true, true, null, BackendRequest.JsonType.ParseJson, ErrorCode.ActivityResult, false, false, new Dictionary<string, string> { { "isHybrid", isHybridSubscription.ToString() } });

        request.failTestIdentifier = "GetActivityResult";

        BackendProxy.instance.StringRequest(request, response);
    }

    /// <summary>
    /// Saves one activity attempt in a postponed-cache POST. The body takes one of two shapes
    /// depending on IsSolrarelPlatformUser, and answers are attached only when they are non-null.
    /// </summary>
    public void StoreActivityResult(string activityId, JToken answers, int score, bool completed, string time, string contentUnitID, bool isHybridSubscription, BackendProxyJSONHandler response)
    {
        // Score and completion start as strings; for example, 80 and true become "80" and "True".
        // Non-platform users keep them that way.
        var body = new Dictionary<string, object> { 
            {"userId", userID },
            { "contentUnitId", contentUnitID},
            { "activitySetId", activityId },
            { "score", score.ToString() },
            { "complete", completed.ToString() },
            { "timeSpent", time },
        };

        // Platform path. Score and complete are swapped back to an int and a bool so they
        // serialize as a JSON number and boolean. The answers are wrapped and then stored as one
        // string field inside the body.
        if (EndpointProxy.IsSolrarelPlatformUser && answers != null)
        {
            body["score"] = score;
            body["complete"] = completed;

            Debug.Log(answers);
            Debug.Log($"<color=lime>Answers: </color>{answers}");

            //for hybrid jsons the object stored in activity_id var has to be sent as is, without the answers parent node
            var activityIdString = isHybridSubscription ? answers.SelectToken("activity_id").ToString() : "answers";
            // Hybrid answers are keyed by the text of their activity_id token and keep the whole
            // token as the value. Otherwise the key is "answers" and the value is the "answers"
            // child. For example, {"answers":[1,2]} gives {"answers":[1,2]}, and hybrid
            // {"activity_id":"A7",...} gives {"A7":{...the whole token...}}.
            JToken answerValue = isHybridSubscription ? answers : answers.SelectToken("answers");

            Dictionary<string, JToken> answerJson = new Dictionary<string, JToken> { { activityIdString, answerValue } };

            // The wrapper is serialized to text here, so the outer body later holds "answers" as a
            // JSON string, such as "{\"answers\":[1,2]}", not as a nested object.
            var answerString = JsonConvert.SerializeObject(answerJson);
            Debug.Log($"Latest ans: {answerString}");

            body.Add("answers", answerString);
        }

        // The two ternaries are complementary. Platform users send a null dictionary plus the
        // whole body as compact JSON, and everyone else sends the dictionary with no JSON string.
        var request = new BackendRequestACE(BackendRequest.Method.Post, SOLRAREL_ACE_MEC_UNITY + "/storeactivityresult",
            EndpointProxy.IsSolrarelPlatformUser ? null : body,
            BackendRequest.CacheType.AddToPostponedCache,
            new BackendRequest.FailureResponse[1],
            true, true, EndpointProxy.IsSolrarelPlatformUser ? JsonConvert.SerializeObject(body, Formatting.None) : null, BackendRequest.JsonType.ParseJson,
            ErrorCode.None, false, false, new Dictionary<string, string> { { "isHybrid", isHybridSubscription.ToString() } });

        request.failTestIdentifier = "StoreActivityResult";

        // Non-platform path. The same key and value are derived but handed to
        // OverrideBodyDictionary instead. Because the conditions at both branches are opposites,
        // at most one answers branch runs per call, and neither runs when answers is null.
        if (!EndpointProxy.IsSolrarelPlatformUser && answers != null)
        {
            Debug.Log(answers);
            Debug.Log($"<color=lime>Answers: </color>{answers}");

            var activityIdString = isHybridSubscription ? answers.SelectToken("activity_id").ToString() : "answers";
            JToken answerValue = isHybridSubscription ? answers : answers.SelectToken("answers");

            request.OverrideBodyDictionary(activityIdString, answerValue);
        }

        BackendProxy.instance.StringRequest(request, response);
    }

    /// <summary>
    /// Sends ApplicationInfo.VersionCode together with the content unit, and caches the response in
    /// the info cache.
    /// </summary>
    public void GetItemsForContentId(string contentUnitID, bool isHybridSubscription, BackendProxyJSONHandler response)
    {
        var request = new BackendRequestACE(BackendRequest.Method.Get, SOLRAREL_ACE_MEC_UNITY + "/getitemsforcourseid",
            new Dictionary<string, object> {
                { "contentUnitId", contentUnitID },
                { "versionNumber", ApplicationInfo.VersionCode }
            },
            BackendRequest.CacheType.AddToInfoCache, new BackendRequest.FailureResponse[1] { BackendRequest.FailureResponse.Block },
            true, true, null, BackendRequest.JsonType.ParseJson, ErrorCode.None, false, false, new Dictionary<string, string> { { "isHybrid", isHybridSubscription.ToString() } });

        request.failTestIdentifier = "GetItemsForContentUnitID";
        BackendProxy.instance.StringRequest(request, response);
    }

    /// <summary>
    /// Lists the user's purchased items for a content unit. It reads userID at build time and
    /// caches the response in the info cache.
    /// </summary>
    public void GetPurchasedItems(string contentUnitID, bool isHybridSubscription, BackendProxyJSONHandler response)
    {
        var request = new BackendRequestACE(BackendRequest.Method.Get, SOLRAREL_ACE_MEC_UNITY + "/getpurchaseditems",
            new Dictionary<string, object> {
                    {"contentUnitId", contentUnitID},
                    {"userId", userID}},
            BackendRequest.CacheType.AddToInfoCache, new BackendRequest.FailureResponse[1] { BackendRequest.FailureResponse.Block },
            true, true, null, BackendRequest.JsonType.ParseJson, ErrorCode.None, false, false, new Dictionary<string, string> { { "isHybrid", isHybridSubscription.ToString() } });

        request.failTestIdentifier = "GetPurchasedItems";

        BackendProxy.instance.StringRequest(request, response);
    }

    /// <summary>
    /// Uses the same platform-based body split as StoreActivityResult, but with DontCache and Block
    /// instead of the postponed cache.
    /// </summary>
    public void PurchaseItem(string itemID, string contentUnitID, bool isHybridSubscription, BackendProxyJSONHandler response)
    {
        var body = new Dictionary<string, object> { 
            { "userId", userID }, 
            { "contentUnitId", contentUnitID }, 
            { "itemID", itemID }
        };
        var request = new BackendRequestACE(BackendRequest.Method.Post, SOLRAREL_ACE_MEC_UNITY + "/purchaseitem",
            EndpointProxy.IsSolrarelPlatformUser ? null : body,
            BackendRequest.CacheType.DontCache, new BackendRequest.FailureResponse[] { BackendRequest.FailureResponse.Block },
            true, true, EndpointProxy.IsSolrarelPlatformUser ? JsonConvert.SerializeObject(body, Formatting.None) : null, BackendRequest.JsonType.ParseJson,
            ErrorCode.None, false, false, new Dictionary<string, string> { { "isHybrid", isHybridSubscription.ToString() } });

        request.failTestIdentifier = "PurchaseItem";
        BackendProxy.instance.StringRequest(request, response);
    }

    /// <summary>
    /// The optional forceEvenInMixedMode flag goes only to StringRequest's third argument. It
    /// defaults to false, the same as calling without it.
    /// </summary>
    public void GetPlayerData(string contentUnitID, bool isHybridSubscription, BackendProxyJSONHandler response, bool forceEvenInMixedMode = false)
    {
        var request = new BackendRequestACE(BackendRequest.Method.Get, SOLRAREL_ACE_MEC_UNITY + "/getplayerdata",
            new Dictionary<string, object> {
                { "userId", userID },
                { "contentUnitId", contentUnitID }
            },
            BackendRequest.CacheType.AddToInfoCache, new BackendRequest.FailureResponse[1] { BackendRequest.FailureResponse.Block }, true, true,
            null, BackendRequest.JsonType.ParseJson, ErrorCode.None, false, false, new Dictionary<string, string> { { "isHybrid", isHybridSubscription.ToString() } });

        request.failTestIdentifier = "GetPlayerData";

        BackendProxy.instance.StringRequest(request, response, forceEvenInMixedMode);
    }

    /// <summary>
    /// Every field is sent as a string, including currency through ToString; for example, 150
    /// becomes "150". This is the only request here that passes true in the first boolean after the
    /// error code.
    /// </summary>
    public void SavePlayerData(string avatar, string worldPosition, string unit, string lesson, string activity, string guide,
        int currency, string contentUnitID, bool isHybridSubscription, BackendProxyJSONHandler response)
    {
        var body = new Dictionary<string, object> { 
                { "userId", userID }, 
                { "contentUnitId", contentUnitID }, 
                { "avatar", avatar }, 
                { "worldPosition", worldPosition }, 
                { "unit", unit }, 
                { "lesson", lesson }, 
                { "activity", activity }, 
                { "guide", guide }, 
                { "currency", currency.ToString() }
        };
        var request = new BackendRequestACE(BackendRequest.Method.Post, SOLRAREL_ACE_MEC_UNITY + "/saveplayerdata",
            EndpointProxy.IsSolrarelPlatformUser ? null : body,
            BackendRequest.CacheType.AddToPostponedCache, new BackendRequest.FailureResponse[1] { BackendRequest.FailureResponse.UseCached }, 
            true, true, EndpointProxy.IsSolrarelPlatformUser ? JsonConvert.SerializeObject(body, Formatting.None) : null, BackendRequest.JsonType.ParseJson, 
            ErrorCode.None, true, false, new Dictionary<string, string> { { "isHybrid", isHybridSubscription.ToString() } });

        request.failTestIdentifier = "SavePlayerData";

        BackendProxy.instance.StringRequest(request, response);
    }

    /// <summary>
    /// When BackendProxy reports offline, no request is built and the callback runs at once with
    /// Continue and two nulls, so callers must accept a null response and null data.
    /// </summary>
    public void GetCourseContent(string contentUnitID, string versionString, bool isHybridSubscription, BackendProxyJSONHandler response)
    {
        if (!BackendProxy.instance.IsOffline)
        {
            // The path depends on the platform-user status: platform users get the manifest
            // endpoint under SOLRAREL_BASE_MEC, others the unity getcoursecontent endpoint. The
            // response is not parsed as JSON.
            var request = new BackendRequestACE(BackendRequest.Method.Get, EndpointProxy.IsSolrarelPlatformUser ? SOLRAREL_BASE_MEC + "manifest/getrcfmanifest" : SOLRAREL_ACE_MEC_UNITY + "/getcoursecontent",
                new Dictionary<string, object> { 
                    { "contentUnitId", contentUnitID }, 
                    { "manifestVersion", versionString } },
                    BackendRequest.CacheType.DontCache, new BackendRequest.FailureResponse[] { BackendRequest.FailureResponse.Block },
                    true, true, null, BackendRequest.JsonType.DontParseJson, ErrorCode.CourseContent, false, false, new Dictionary<string, string> { { "isHybrid", isHybridSubscription.ToString() } });

            request.failTestIdentifier = "GetCourseContent";

            BackendProxy.instance.StringRequest(request, response);
        }
        else
            response(BackendProxy.FrontEndAction.Continue, null, null);
    }

    /// <summary>
    /// The "value" field is always "0"; the medal is told apart only by medalTag. Uses the
    /// postponed cache with UseCached on failure.
    /// </summary>
    public void SendActivityMedal(string contentUnitID, string activityId, string medalTag, bool isHybridSubscription, BackendProxyJSONHandler response)
    {
        var body = new Dictionary<string, object> {
            {"userId", userID},
            {"contentUnitId", contentUnitID},
            {"activitySetId", activityId},
            {"value","0"},
            { "tag", medalTag}
        };
        var request = new BackendRequestACE(BackendRequest.Method.Post, SOLRAREL_ACE_MEC_UNITY + "/createuserrewardforactivityplay",
            EndpointProxy.IsSolrarelPlatformUser ? null : body,
            BackendRequest.CacheType.AddToPostponedCache, new BackendRequest.FailureResponse[1] { BackendRequest.FailureResponse.UseCached }, 
            true, true, EndpointProxy.IsSolrarelPlatformUser ? JsonConvert.SerializeObject(body, Formatting.None) : null, BackendRequest.JsonType.ParseJson, 
            ErrorCode.None, false, false, new Dictionary<string, string> { { "isHybrid", isHybridSubscription.ToString() } });

        request.failTestIdentifier = "SendActivityMedal";

        BackendProxy.instance.StringRequest(request, response);
    }

    /// <summary>
    /// The dictionary carries only contentUnitId. When rewards is non-null, OverrideBodyStringJson
    /// attaches that token to the request; with null rewards only the dictionary is sent. No
    /// failTestIdentifier is set.
    /// </summary>
    public void CreateUserRewardForClassPlay(string contentUnitID, bool isHybridSubscription, BackendProxyJSONHandler response, JToken rewards)
    {
        var request = new BackendRequestACE(BackendRequest.Method.Post, SOLRAREL_ACE_MEC_UNITY + "/createuserrewardforclassplay",
            new Dictionary<string, object> {
                {"contentUnitId",contentUnitID},
            },
            BackendRequest.CacheType.AddToPostponedCache, new BackendRequest.FailureResponse[1] { BackendRequest.FailureResponse.UseCached }, 
            true, true, null, BackendRequest.JsonType.ParseJson, ErrorCode.None, false, false, new Dictionary<string, string> { { "isHybrid", isHybridSubscription.ToString() } });

        if(rewards != null)
        {
            Debug.Log($"<color=lime>Rewards: </color>{rewards}");
            request.OverrideBodyStringJson(rewards);
        }

        BackendProxy.instance.StringRequest(request, response);
    }

    /// <summary>
    /// Fetches class rewards without caching. The single failure entry is the enum default, and no
    /// failTestIdentifier is set.
    /// </summary>
    public void GetClassRewards(string contentUnitID, bool isHybridSubscription, BackendProxyJSONHandler response)
    {
        var request = new BackendRequestACE(BackendRequest.Method.Get, SOLRAREL_ACE_MEC_UNITY + "/getclassrewards",
            new Dictionary<string, object> {
                { "userId", userID },
                { "contentUnitId", contentUnitID }
            },
            BackendRequest.CacheType.DontCache, new BackendRequest.FailureResponse[1], true, true,
            null, BackendRequest.JsonType.ParseJson, ErrorCode.None, false, false, new Dictionary<string, string> { { "isHybrid", isHybridSubscription.ToString() } });

        BackendProxy.instance.StringRequest(request, response);
    }

    /// <summary>
    /// Same platform split as the other POSTs, except the JSON string uses Formatting.Indented
    /// instead of Formatting.None.
    /// </summary>
    public void UpdateClassRewardsAsCollected(string contentUnitID, bool isHybridSubscription, BackendProxyJSONHandler response)
    {
        var body = new Dictionary<string, object> {
            {"userId", userID},
            {"contentUnitId", contentUnitID}
        };
        var request = new BackendRequestACE(BackendRequest.Method.Post, SOLRAREL_ACE_MEC_UNITY + "/updateclassrewardsascollected",
            EndpointProxy.IsSolrarelPlatformUser ? null : body,
            BackendRequest.CacheType.DontCache, new BackendRequest.FailureResponse[1], true, true,
            EndpointProxy.IsSolrarelPlatformUser ? JsonConvert.SerializeObject(body, Formatting.Indented) : null, BackendRequest.JsonType.ParseJson,
            ErrorCode.None, false, false, new Dictionary<string, string> { { "isHybrid", isHybridSubscription.ToString() } });

        BackendProxy.instance.StringRequest(request, response);
    }



    //OpenGradable Implementation

    public void SubmitOpenGradableActivity(string contentUnitID, JToken answers, string activityId, string hybridAnswers, 
        bool isHybridSubscription, string timeSpent, BackendProxyJSONHandler response)
    {
        // Targets the MEP_ACE_MEC_TORLAVAN base rather than the unity base, and puts the answers
        // JToken straight into the parameter dictionary. The second boolean is false here, while
        // every other request in this proxy passes true.
        var request = new BackendRequestACE(BackendRequest.Method.Post, MEP_ACE_MEC_TORLAVAN + "/submitopengradableactivities",
            new Dictionary<string, object>
            {
                {"userId", userID},
                { "contentUnitId", contentUnitID},
                {"answers",answers },
                { "hybridAnswers", hybridAnswers},
                { "activitySetId", activityId },
                { "timeSpent", timeSpent }
            },
            BackendRequest.CacheType.AddToPostponedCache, new BackendRequest.FailureResponse[1],
            true, false, null, BackendRequest.JsonType.ParseJson, ErrorCode.None, false, false, new Dictionary<string, string> { { "isHybrid", isHybridSubscription.ToString() } });

        // Platform users get Authorization and ClientId added to this request's own customHeaders,
        // built from the current TokenData access token. These headers do not come from
        // InitializeWebServicesHeaders.
        if (EndpointProxy.IsSolrarelPlatformUser)
        {
            request.customHeaders.Add("Authorization", $"Bearer {WebServicesProxy.instance.Webservices.TokenData.AccessToken}");
            request.customHeaders.Add("ClientId", AppSecrets.NAVIO_APP_ID);
        }

        request.failTestIdentifier = "StoreActivityResult";

        BackendProxy.instance.StringRequest(request, response);
    }
    
    /// <summary>
    /// Current open-gradable activities are cached in the info cache and their errors are tagged
    /// ErrorCode.OpenGradables. Platform users get the same per-request auth headers as the submit
    /// call.
    /// </summary>
    public void RetrieveOpenGradableActivities(string contentUnitID, bool isHybridSubscription, BackendProxyJSONHandler response)
    {
        var request = new BackendRequestACE(BackendRequest.Method.Get, MEP_ACE_MEC_TORLAVAN + "/retrieveopengradableactivities",
            new Dictionary<string, object>
            {
                {"userId", userID},
                {"contentUnitId", contentUnitID}
            },
            BackendRequest.CacheType.AddToInfoCache, new BackendRequest.FailureResponse[1] { BackendRequest.FailureResponse.Block }, true, true,
            null, BackendRequest.JsonType.ParseJson, ErrorCode.OpenGradables, false, false, new Dictionary<string, string> { { "isHybrid", isHybridSubscription.ToString() } });

        if (EndpointProxy.IsSolrarelPlatformUser)
        {
            request.customHeaders.Add("Authorization", $"Bearer {WebServicesProxy.instance.Webservices.TokenData.AccessToken}");
            request.customHeaders.Add("ClientId", AppSecrets.NAVIO_APP_ID);
        }

        request.failTestIdentifier = "RetrieveOpenGradable";

        BackendProxy.instance.StringRequest(request, response);
    }

    /// <summary>
    /// Same endpoint as RetrieveOpenGradableActivities, but with PreviousAttempt fixed to true and
    /// DontCache, so this response never replaces the cached current-attempt data.
    /// </summary>
    public void RetrievePreviousGradedActivities(string contentUnitID, bool isHybridSubscription, BackendProxyJSONHandler response)
    {
        bool PreviousAttempt = true;
        var request = new BackendRequestACE(BackendRequest.Method.Get, MEP_ACE_MEC_TORLAVAN + "/retrieveopengradableactivities",
            new Dictionary<string, object>
            {
                { "PreviousAttempt" , PreviousAttempt},
                {"userId", userID},
                {"contentUnitId", contentUnitID}
            },
            BackendRequest.CacheType.DontCache, new BackendRequest.FailureResponse[] { BackendRequest.FailureResponse.Block }, true, true,
            null, BackendRequest.JsonType.ParseJson, ErrorCode.OpenGradables, false, false, new Dictionary<string, string> { { "isHybrid", isHybridSubscription.ToString() } });

        if (EndpointProxy.IsSolrarelPlatformUser)
        {
            request.customHeaders.Add("Authorization", $"Bearer {WebServicesProxy.instance.Webservices.TokenData.AccessToken}");
            request.customHeaders.Add("ClientId", AppSecrets.NAVIO_APP_ID);
        }

        request.failTestIdentifier = "RetrieveOpenGradable";

        BackendProxy.instance.StringRequest(request, response);
    }

    /// <summary>
    /// Convenience overload that forwards a null classId, so no classId is sent, and leaves
    /// isHybridSubscription at false.
    /// </summary>
    public IEnumerator RedirectUser(RedirectUserPageType pageType, BackendProxyJSONHandler response)
    {
        yield return RedirectUser(pageType, null, response);
    }

    /// <summary>
    /// Iterator method: nothing runs, not even the token read, until a caller enumerates it, for
    /// example with Unity's StartCoroutine or a yield in another coroutine.
    /// </summary>
    public IEnumerator RedirectUser(RedirectUserPageType pageType, string classId, BackendProxyJSONHandler response, bool isHybridSubscription = false)
    {
        // Starting values only; GetTokenData assigns both through out parameters before they go
        // into the body.
        string accessToken = "";
        string refreshToken = "";
        WebServicesProxy.instance.Webservices.GetTokenData(out accessToken, out refreshToken);

        var body = new Dictionary<string, object> {
                {"accessToken", accessToken},
                {"refreshToken", refreshToken},
                { "page", pageType.ToString()}
            };

        // classId is added only when it is non-empty, so a null or "" id leaves the key out.
        if (!string.IsNullOrEmpty(classId))
            body.Add("classId", classId);

        var request = new BackendRequestACE(BackendRequest.Method.Get, SOLRAREL_ACE_MEC_ACCOUNT + "/redirect",
            body,
                BackendRequest.CacheType.DontCache, new BackendRequest.FailureResponse[1] { BackendRequest.FailureResponse.Block }, true, true,
                null, BackendRequest.JsonType.ParseJson, ErrorCode.None, false, false, new Dictionary<string, string> { { "isHybrid", isHybridSubscription.ToString() } });

        // When offline, the coroutine waits on AsyncSetOnline(true) to finish. The request is then
        // sent with no further check of the online state.
        if (!BackendProxy.instance.IsOnline)
        {
            yield return BackendProxy.instance.AsyncSetOnline(true);
        }
            

        BackendProxy.instance.StringRequest(request, response);
    }

    /// <summary>
    /// The parameter names keep the casing shown, "contentunitid" and "ActivitySetId", and the
    /// failTestIdentifier is set through an object initializer.
    /// </summary>
    public void GetActivityReviewStatus(string contentunitid, string activitySetId, bool isHybridSubscription, BackendProxyJSONHandler response)
    {
        var request = new BackendRequestACE(BackendRequest.Method.Get, SOLRAREL_ACE_MEC_UNITY + "/isActivityPendingForReview",
            new Dictionary<string, object>
            {
                { "contentunitid", contentunitid },
                { "ActivitySetId", activitySetId}
            },
            BackendRequest.CacheType.AddToInfoCache, new BackendRequest.FailureResponse[1], true, true,
            null, BackendRequest.JsonType.ParseJson, ErrorCode.None, false, false, new Dictionary<string, string> { { "isHybrid", isHybridSubscription.ToString() } })
        {
            failTestIdentifier = "isActivityPendingForReview"
        };

        BackendProxy.instance.StringRequest(request, response);
    }
    /// <summary>
    /// Posts only the assessment id. The request uses the postponed cache, and its failure array
    /// holds the enum's default value.
    /// </summary>
    public void UpdateActivityStatus(int userAssessmentId, bool isHybridSubscription, BackendProxyJSONHandler response)
    {
        var request = new BackendRequestACE(BackendRequest.Method.Post, SOLRAREL_ACE_MEC_UNITY + "/UpdateActivityStatus",
            new Dictionary<string, object>
            {
                { "userAssessmentId", userAssessmentId }
            },
            BackendRequest.CacheType.AddToPostponedCache, new BackendRequest.FailureResponse[1], true, true,
            null, BackendRequest.JsonType.ParseJson, ErrorCode.None, false, false, new Dictionary<string, string> { { "isHybrid", isHybridSubscription.ToString() } })
        {
            failTestIdentifier = "UpdateActivityStatus"
        };

        BackendProxy.instance.StringRequest(request, response);
    }

    /// <summary>
    /// Sends IsStudentNotification from isStudent. Platform users get per-request auth headers, as
    /// with the other MEP_ACE_MEC_TORLAVAN calls.
    /// </summary>
    public void GetNotifications(string classId, bool isStudent, bool isHybridSubscription, BackendProxyJSONHandler response)
    {
        var request = new BackendRequestACE(BackendRequest.Method.Get, MEP_ACE_MEC_TORLAVAN + "/getnotificationforgradable",
            new Dictionary<string, object>
            {
                { "classId", classId },
                { "IsStudentNotification", isStudent}
            },
            BackendRequest.CacheType.DontCache, new BackendRequest.FailureResponse[1], true, true,
            null, BackendRequest.JsonType.ParseJson, ErrorCode.None, false, false, new Dictionary<string, string> { { "isHybrid", isHybridSubscription.ToString() } })
        {
            failTestIdentifier = "getnotificationforgradable"
        };

        if (EndpointProxy.IsSolrarelPlatformUser)
        {
            request.customHeaders.Add("Authorization", $"Bearer {WebServicesProxy.instance.Webservices.TokenData.AccessToken}");
            request.customHeaders.Add("ClientId", AppSecrets.NAVIO_APP_ID);
        }


        BackendProxy.instance.StringRequest(request, response);
    }


    //OIDC Identifier functions
    public void GetOIDCPageURL(string machineIdentifier, string platform, BackendProxyJSONHandler response, bool isRegistration = false)
    {
        // isLoadTest is always false, and appURL always comes from EndpointProxy.
        // machineIdentifier is added only when it is non-empty.
        var param = new Dictionary<string, object> {
                    { "platform", platform},
                    { "isRegistration", isRegistration},
                    { "appURL", EndpointProxy.SOLRAREL_APP_URL},
                    {"isLoadTest",false}
                    };

        if (!string.IsNullOrEmpty(machineIdentifier))
            param.Add("machineIdentifier", machineIdentifier);

        // The "oidcintegration/" segment is inserted only when the Authentication microservice
        // component is off. Example: on gives {SOLRAREL_BASE_MS_AUTH}getresponseurl, off gives
        // {SOLRAREL_BASE_MS_AUTH}oidcintegration/getresponseurl.
        var request = new BackendRequestACE(BackendRequest.Method.Get, $"{EndpointProxy.SOLRAREL_BASE_MS_AUTH}{(!MicroservicesProxy.CurrentMicroservicesComponents.Authentication ? "oidcintegration/" : "")}getresponseurl", param,
            BackendRequest.CacheType.DontCache, new BackendRequest.FailureResponse[1], true, true, null, BackendRequest.JsonType.ParseJson, ErrorCode.None, false, false,
            null)
        {
            failTestIdentifier = "GetOIDCPageURL"
        };
        
        // Logs the final path, including the optional "oidcintegration/" segment, before sending.
        Debug.Log($"Request URL: {request.path}");
        BackendProxy.instance.StringRequest(request, response);
    }

    /// <summary>
    /// Queries the build version with productType fixed to "NavioUnityApp". The base is
    /// ACE_BASE_MEC, not a SOLRAREL base.
    /// </summary>
    public void GetApplicationBuildVersion(BackendProxyJSONHandler response)
    {
        var request = new BackendRequestACE(BackendRequest.Method.Get, $"{EndpointProxy.ACE_BASE_MEC}Account/getapplicationbuildversion", new Dictionary<string, object> {
            { "productType", "NavioUnityApp" }
        },
           BackendRequest.CacheType.DontCache, new BackendRequest.FailureResponse[1], true, true,
           null, BackendRequest.JsonType.ParseJson, ErrorCode.None, false, false,
           null)
        {
            failTestIdentifier = "GetApplicationBuildVersion"
        };

        BackendProxy.instance.StringRequest(request, response);
    }

    /// <summary>
    /// POSTs a JSON body with os, isNativeApp and browser. Both the URL segment and the isNativeApp
    /// value depend on whether the Authentication microservice component is on.
    /// </summary>
    public void GetMachineIdentifier(BackendProxyJSONHandler response)
    {
        JToken GetNativeAppValue()
        {
            // With Authentication on, isNativeApp is the JSON boolean true; with it off, it is the
            // number 1. For example, on gives {"isNativeApp": true} and off gives {"isNativeApp":
            // 1}.
            if (MicroservicesProxy.CurrentMicroservicesComponents.Authentication)
            {
                return true;
            }
            else
            {
                return 1;
            }
        }

        string GetBrowser()
        {
            // Always reports "Chrome", whatever the platform.
            return "Chrome";
        }
        // "coreplatform/" is inserted only when Authentication is off. The os value is the name of
        // SystemInfo.operatingSystemFamily, for example "Windows".
        var request = new BackendRequestACE(BackendRequest.Method.Post, $"{EndpointProxy.SOLRAREL_BASE_MS_AUTH}{(!MicroservicesProxy.CurrentMicroservicesComponents.Authentication ? "coreplatform/" : "")}getmachineidentifier", null,
            BackendRequest.CacheType.DontCache, new BackendRequest.FailureResponse[1], true, true, new JObject
            {
                ["os"] = SystemInfo.operatingSystemFamily.ToString(),
                ["isNativeApp"] = GetNativeAppValue(),
                ["browser"] = GetBrowser()
            }.ToString(), BackendRequest.JsonType.ParseJson, ErrorCode.None, false, false,
            null)
        {
            failTestIdentifier = "GetMachineIdentifier"
        };
        Debug.Log($"Request URL: {request.path}");

        BackendProxy.instance.StringRequest(request, response);
    }

    /// <summary>
    /// Sent through HeadRequest, so the callback is a headers handler and the result is read from
    /// response headers, not a JSON body. The flag is sent as isKmliChecked.
    /// </summary>
    public void GetSignedCookies(bool isKmliEnabled, BackendProxyHeadersHandler response)
    {
        var body = new Dictionary<string, object> { { "isKmliChecked", isKmliEnabled } };

        var request = new BackendRequestACE(BackendRequest.Method.Get, $"{EndpointProxy.SOLRAREL_BASE_MEC}coreplatform/getcloudfrontsignedcookie", body,
          BackendRequest.CacheType.DontCache, new BackendRequest.FailureResponse[1], true, true, null, BackendRequest.JsonType.ParseJson, ErrorCode.None, false, false,
          null)
        {
            failTestIdentifier = "GetSignedCookies"
        };

        BackendProxy.instance.HeadRequest(request, response);
    }

    /// <summary>
    /// Checks a joining code on the management endpoint. Nothing is cached, and the single failure
    /// entry is the enum default.
    /// </summary>
    public void ValidateJoiningCode(string joiningCode, BackendProxyJSONHandler response)
    {
        var request = new BackendRequestACE(BackendRequest.Method.Get, $"{EndpointProxy.SOLRAREL_BASE_MEC}management/validatejoiningcode", 
            new Dictionary<string, object> { { "joiningCode", joiningCode } },
            BackendRequest.CacheType.DontCache, new BackendRequest.FailureResponse[1], true, true, null, BackendRequest.JsonType.ParseJson, ErrorCode.None, false, false, 
            null)
        {
            failTestIdentifier = "ValidateJoiningCode"
        };

        BackendProxy.instance.StringRequest(request, response);
    }

    public void JoinClassOrInstitute(string joiningCode, string domainCode, BackendProxyJSONHandler response)
    {
        // solrarelUserId comes from the active user in UserProxy, not from this proxy's userID.
        // joiningType is always "C" and feTokenKey is always empty.
        var jsonParameters = new Dictionary<string, object>
        {
            { "domainClassJoiningCode" , joiningCode },
            { "joiningType" , "C" },
            { "feTokenKey" , "" },
            { "orgCode" , domainCode },
            { "solrarelUserId" ,  UserProxy.instance.activeUserID }
        };

        // The dictionary goes only as a JSON string built with default formatting; the parameter
        // dictionary argument is null.
        var request = new BackendRequestACE(BackendRequest.Method.Post, $"{EndpointProxy.SOLRAREL_BASE_MEC}management/joinclassorinstitute", null,
            BackendRequest.CacheType.DontCache, new BackendRequest.FailureResponse[1], true, true,
            JsonConvert.SerializeObject(jsonParameters), BackendRequest.JsonType.ParseJson, ErrorCode.None, false, false,
            null)
        {
            failTestIdentifier = "JoinClassOrInstitute"
        };

        BackendProxy.instance.StringRequest(request, response);
    }

    /// <summary>
    /// Checks review status for the current subscription, passing its ExternalId as the content
    /// unit id, and reduces the reply to a bool. onResponse runs only on Continue with non-null
    /// data; on any other outcome it is never called.
    /// </summary>
    public void CheckActivityReviewStatus(TORLAVAN.Model.Data.Content.ActivitySetVO activitySet, bool isHybridSubscription, System.Action<bool> onResponse)
    {
        var subscription = SubscriptionProxy.instance.GetCurrentSubscription();

        GetActivityReviewStatus(subscription.ExternalId, activitySet.ActivitySetID, isHybridSubscription, delegate (BackendProxy.FrontEndAction desiredAction, BackendResponse response, JObject data)
        {
            if (desiredAction == BackendProxy.FrontEndAction.Continue && data != null)
            {
                // Expects the data to contain a "generatedRoot" token and converts the first match
                // to a bool; for example, {"generatedRoot": true} gives true.
                var activitysReviewStatus = data.SelectTokens("generatedRoot").ToList()[0].ToObject<bool>();

                onResponse?.Invoke(activitysReviewStatus);

            }
        });
    }
}
