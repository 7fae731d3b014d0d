/*
 * Decides what to do after a backend request fails, and then carries that decision out.
 * HandleFailedCallback asks FigureOutSolutionForFailure for a single int. That int is either an
 * internal retry step (WebFailSolution, numbered from 10000) or a FailureResponse that
 * ChooseFailureResponse picked from the request's own list. Retry steps re-run the request, after
 * a token refresh on the third failure. FailureResponses answer the requester with Continue or
 * Cancel, or open an error popup whose title and message come from GenerateErrorText. The
 * request's failureHistory is the shared state: each decision is appended to it, so its length
 * counts the failures seen so far.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using TORLAVAN.Model;
using TORLAVAN.Model.Data;
using TORLAVAN.Model.Services;

public class BackendErrorHelper
{
	/// <summary>
	/// Internal steps that are not FailureResponses. Numbering them from 10000 lets
	/// HandleFailedCallback tell them apart from a FailureResponse cast to int with the single
	/// check solution &gt;= NonError, so any FailureResponse value must stay below 10000.
	/// </summary>
	private enum WebFailSolution
	{
		NonError = 10000,
		RefreshTokens,
		TryAgain
	}

	/// <summary>
	/// Returns either a WebFailSolution or a FailureResponse as an int, and appends it to
	/// failureHistory, so each call sees one more entry. When online and not "Not Found", the first
	/// and second failures retry. The third refreshes tokens; token and subscription paths return
	/// BlockNoPopup and UseCached instead. The fourth and later failures fall back to
	/// ChooseFailureResponse. When offline or "Not Found", it falls back at once.
	/// </summary>
	public int FigureOutSolutionForFailure(RemoteBackendRequest failedRequest, bool cachedVersionAvailable)
	{
		// Stays empty when the response carries no exception, so SkipAllRecovery then returns
		// false and the count-based retries apply.
		string exceptionText = "";
		string log = "<color=lightblue>[Error resolving] (" + failedRequest.fullPath + ")</color>";
		List<int> failureHistory = failedRequest.backendRequest.failureHistory;
		// This default is overwritten on every path: online with fewer than two or exactly two
		// recorded failures the first block sets it, and in every other case the fallback block
		// further down does.
		int solution = (int)WebFailSolution.TryAgain;
		if (failedRequest.Response.Exception != null)
		{
			exceptionText = failedRequest.Response.Exception.ToString();
			// ExceptionBody is appended so that a "Not Found" in the response body, and not only
			// in the exception message, also stops recovery.
			exceptionText = exceptionText + "\n " + failedRequest.Response.ExceptionBody;
			log = log + "Callback (" + failedRequest.fullPath.GetHashCode() + ") failed";
		}
		if (!SkipAllRecovery(exceptionText) && BackendProxy.instance.IsOnline)
		{
			if (failureHistory.Count < 2)
			{
				solution = (int)WebFailSolution.TryAgain;
				log = log + "\n<color=orange> ==> trying again. (" + ((failureHistory.Count != 0) ? "second retry" : "first retry") + ")</color>";
			}
			else if (failureHistory.Count == 2)
			{
				// Token endpoints never get a token refresh here; BlockNoPopup goes back as a
				// FailureResponse without consulting the requester's list.
				if (failedRequest.backendRequest.path.Contains("oauth2/token") || failedRequest.backendRequest.path.Contains("connect/token"))
				{
					solution = (int)BackendRequest.FailureResponse.BlockNoPopup;
				}
				else if (failedRequest.backendRequest.isSubscriptionApi)
				{
					solution = (int)BackendRequest.FailureResponse.UseCached;
				}
				else
				{
					solution = (int)WebFailSolution.RefreshTokens;
					log = log + "\n<color=orange> ==> failed too many times. => New solution: " + (WebFailSolution)solution + "</color>";
				}
			}
		}
		// The count is read before this call's Add. So with [TryAgain, TryAgain, RefreshTokens]
		// recorded (count 3), the fourth failure lands here. Being offline or hitting "Not Found"
		// skips the retry ladder entirely, even on the first failure.
		if (failureHistory.Count > 2 || !BackendProxy.instance.IsOnline || SkipAllRecovery(exceptionText))
		{
			solution = (int)ChooseFailureResponse(failedRequest, cachedVersionAvailable);
			log = log + "<color=red>Unable to resolve error.</color> Fallback action desired by requester: <color=cyan>" + (BackendRequest.FailureResponse)solution + "</color>";
		}
		// Recording the decision is what advances the ladder: the next failure of the same request
		// sees a count one higher.
		failedRequest.backendRequest.failureHistory.Add(solution);
		return solution;
	}

	public bool SkipAllRecovery(string exception)
	{
		// A plain, case-sensitive substring match on the exception text plus its body.
		if (exception.Contains("Not Found"))
		{
			return true;
		}
		return false;
	}

	public BackendRequest.FailureResponse ChooseFailureResponse(RemoteBackendRequest request, bool cachedVersionAvailable)
	{
		// Checks run in a fixed priority, not in the list's order: Ignore, then
		// NeedDifferentParams only for HTTP 400, then UseCached only when a cached response
		// exists, then BlockNoPopup, then Block. For example, a list of [UseCached, Block] with no
		// cache returns Block.
		List<BackendRequest.FailureResponse> list = request.backendRequest.failureResponses.ToList();
		if (list.Contains(BackendRequest.FailureResponse.Ignore))
		{
			return BackendRequest.FailureResponse.Ignore;
		}
		if (list.Contains(BackendRequest.FailureResponse.NeedDifferentParams) && (int)request.Response.StatusCode == 400)
		{
			return BackendRequest.FailureResponse.NeedDifferentParams;
		}
		if (list.Contains(BackendRequest.FailureResponse.UseCached) && cachedVersionAvailable)
		{
			return BackendRequest.FailureResponse.UseCached;
		}
		if (list.Contains(BackendRequest.FailureResponse.BlockNoPopup))
		{
			return BackendRequest.FailureResponse.BlockNoPopup;
		}
		if (list.Contains(BackendRequest.FailureResponse.Block))
		{
			return BackendRequest.FailureResponse.Block;
		}
		UnityEngine.Debug.LogError("Failed parsing FailureResponse, this should never happen");
		// An empty list, or one holding only NeedDifferentParams or UseCached whose conditions
		// fail, ends here and is treated as Ignore.
		return BackendRequest.FailureResponse.Ignore;
	}

	public void HandleFailedCallback(RemoteBackendRequest request, BackendResponse cachedResponse, Action<BackendProxy.FrontEndAction> sendResponseToRequester, Action retryRequestInternally, Action storeRequestForLater)
	{
		// A non-null cached response is the only thing that allows ChooseFailureResponse to pick
		// UseCached.
		int solution = FigureOutSolutionForFailure(request, cachedResponse != null);
		if (solution >= (int)WebFailSolution.NonError)
		{
			switch ((WebFailSolution)solution)
			{
			case WebFailSolution.NonError:
				sendResponseToRequester(BackendProxy.FrontEndAction.Continue);
				return;
			case WebFailSolution.RefreshTokens:
				// The refresh callback ignores its result, so the request is retried whether or
				// not the refresh succeeded.
				WebServicesProxy.instance.Webservices.RefreshTokens(delegate(BackendProxy.FrontEndAction frontEndAction, BackendResponse response, JObject json)
				{
					retryRequestInternally();
				});
				return;
			case WebFailSolution.TryAgain:
				retryRequestInternally();
				return;
			default:
				UnityEngine.Debug.LogError("[BackendProxy] Can't parse this error. This should never happen");
				return;
			}
		}
		// A request marked for postponement is stored once and then switched to DontCache, so
		// later failures of the same request do not store it again.
		if (request.backendRequest.cacheAction == BackendRequest.CacheType.AddToPostponedCache)
		{
			storeRequestForLater();
			request.backendRequest.SetCacheAction(BackendRequest.CacheType.DontCache);
		}
		BackendRequest.FailureResponse failureResponse = (BackendRequest.FailureResponse)solution;
		UnityEngine.Debug.Log("Switch Value: " + failureResponse.ToString());
		switch (failureResponse)
		{
		case BackendRequest.FailureResponse.Ignore:
			sendResponseToRequester(BackendProxy.FrontEndAction.Continue);
			return;
		// Gives the same Continue as Ignore; nothing from the cached response is passed from here,
		// and the requester receives only the action.
		case BackendRequest.FailureResponse.UseCached:
			sendResponseToRequester(BackendProxy.FrontEndAction.Continue);
			return;
		case BackendRequest.FailureResponse.Block:
		{
			string title;
			string message;
			if (request.backendRequest is BackendRequestACE)
			{
				Dictionary<string, object> aceParameters = (request.backendRequest as BackendRequestACE).AceParameters;
				GenerateErrorText(request, out title, out message, aceParameters);
				// For these three identifiers the requester gets Cancel at once, and the popup
				// below still opens with the same callbacks.
				if (request.backendRequest.failTestIdentifier == "PurchaseItem" || request.backendRequest.failTestIdentifier == "IdentifyUser" || request.backendRequest.failTestIdentifier == "TokenRefresh")
				{
					sendResponseToRequester(BackendProxy.FrontEndAction.Cancel);
				}
			}
			else if (request.backendRequest is BackendRequestCDN)
			{
				string relativePath = (request.backendRequest as BackendRequestCDN).RelativePath;
				UnityEngine.Debug.Log($"<color=lime>RelativePath: {relativePath}</color>");
				// GenerateErrorText reads the "path" key for CDN error codes, so it is supplied
				// here from RelativePath.
				Dictionary<string, object> optionalData = new Dictionary<string, object> { { "path", relativePath } };
				GenerateErrorText(request, out title, out message, optionalData);
			}
			else
			{
				// No parameters are passed here: GenerateErrorText reads parameters only for ACE
				// and CDN requests.
				GenerateErrorText(request, out title, out message, null);
			}
			UnityEngine.Debug.Log($"{this} - 'HandleFailedCallback' 2. Opening popup.");
			// The popup receives both the requester callback and the retry action, so the outcome
			// is left to the popup.
			ErrorPopupProxy.instance.OpenWebErrorPopup(request, sendResponseToRequester, retryRequestInternally, title, message);
			return;
		}
		case BackendRequest.FailureResponse.BlockNoPopup:
			sendResponseToRequester(BackendProxy.FrontEndAction.Cancel);
			return;
		case BackendRequest.FailureResponse.NeedDifferentParams:
			sendResponseToRequester(BackendProxy.FrontEndAction.Cancel);
			return;
		}
		UnityEngine.Debug.LogError("[BackendProxy] Can't parse this error. This should never happen");
	}

	private string LocaliseErrorMessageWithParameters(string localisationKey, params string[] replace)
	{
		string localised = LocalisationController.instance.GetString(localisationKey);
		// Placeholders are matched by argument position. With "Missing {0}" and the single
		// argument "abc", the result is "Missing <color=red>abc</color>"; placeholders without a
		// matching argument stay as they are.
		for (int i = 0; i < replace.Length; i++)
		{
			string argument = "<color=red>" + replace[i] + "</color>";
			localised = localised.Replace("{" + i + "}", argument);
		}
		return localised;
	}

	public void GenerateErrorText(RemoteBackendRequest request, out string title, out string message, Dictionary<string, object> parameters)
	{
		title = "";
		message = "";
		// Localised, code-specific text is used only when the request carries an errorCode and the
		// server answered 500 or 404. Any other status falls through to the generic English texts.
		bool isServerErrorOrNotFound = (int)request.Response.StatusCode == 500 || (int)request.Response.StatusCode == 404;
		if (request.backendRequest.errorCode != ErrorCode.None && isServerErrorOrNotFound)
		{
			if (request.backendRequest is BackendRequestACE)
			{
				// The parameters dictionary must hold contentUnitId here. The Dictionary indexer
				// throws KeyNotFoundException when the key is missing, and a null dictionary
				// throws as well.
				string contentUnitId = parameters["contentUnitId"].ToString();
				switch (request.backendRequest.errorCode)
				{
				case ErrorCode.ActivityResult:
					title = LocalisationController.instance.GetString("[ERROR]titleMissingResults");
					message = LocaliseErrorMessageWithParameters("[ERROR]getActivityResult", contentUnitId);
					break;
				case ErrorCode.OpenGradables:
					title = LocalisationController.instance.GetString("[ERROR]titleMissingResults");
					message = LocaliseErrorMessageWithParameters("[ERROR]retrieveOpenGradableActivities", contentUnitId);
					break;
				case ErrorCode.CourseContent:
				{
					title = LocalisationController.instance.GetString("[ERROR]titleMissingContent");
					// The subscription is looked up by the same content unit id, and its display
					// name fills placeholder {1}.
					string subscriptionRealUIName = SubscriptionProxy.instance.GetSubscriptionForExternalId(contentUnitId).FancyUIName;
					message = LocaliseErrorMessageWithParameters("[ERROR]getCourseContent", contentUnitId, subscriptionRealUIName);
					break;
				}
				}
			}
			else if (request.backendRequest is BackendRequestCDN)
			{
				switch (request.backendRequest.errorCode)
				{
				case ErrorCode.AssetBundle:
					title = LocalisationController.instance.GetString("[ERROR]titleMissingData");
					// CDN error codes need a "path" entry in parameters, which
					// HandleFailedCallback supplies from RelativePath.
					message = LocaliseErrorMessageWithParameters("[ERROR]assetBundleDownloader", parameters["path"].ToString());
					break;
				case ErrorCode.RCFDataRequest:
					title = LocalisationController.instance.GetString("[ERROR]titleMissingData");
					message = LocaliseErrorMessageWithParameters("[ERROR]RCFDataRequest", parameters["path"].ToString());
					break;
				}
			}
			// An error code with no matching case leaves message empty, so the message then starts
			// with the blank lines before the contact text.
			message = message + "\n\n" + LocalisationController.instance.GetString("[ERROR]contactCustomerService");
			message = message + "\n\n[code: <color=red>" + (int)request.backendRequest.errorCode + "</color>]";
		}
		else
		{
			switch (request.Response.StatusCode)
			{
			case System.Net.HttpStatusCode.Ambiguous:
			case System.Net.HttpStatusCode.Moved:
			case System.Net.HttpStatusCode.Redirect:
			case System.Net.HttpStatusCode.RedirectMethod:
			case System.Net.HttpStatusCode.NotModified:
			case System.Net.HttpStatusCode.UseProxy:
			case System.Net.HttpStatusCode.Unused:
			case System.Net.HttpStatusCode.RedirectKeepVerb:
			case System.Net.HttpStatusCode.PaymentRequired:
			case System.Net.HttpStatusCode.NotFound:
			case System.Net.HttpStatusCode.MethodNotAllowed:
			case System.Net.HttpStatusCode.ProxyAuthenticationRequired:
			case System.Net.HttpStatusCode.Gone:
			case System.Net.HttpStatusCode.NotImplemented:
			case System.Net.HttpStatusCode.HttpVersionNotSupported:
				title = "Server configuration error";
				message = "The server is unable to handle our request for an unknown reason.";
				break;
			case System.Net.HttpStatusCode.BadRequest:
			case System.Net.HttpStatusCode.NotAcceptable:
			case System.Net.HttpStatusCode.LengthRequired:
			case System.Net.HttpStatusCode.RequestEntityTooLarge:
			case System.Net.HttpStatusCode.RequestUriTooLong:
			case System.Net.HttpStatusCode.UnsupportedMediaType:
			case System.Net.HttpStatusCode.RequestedRangeNotSatisfiable:
			case System.Net.HttpStatusCode.ExpectationFailed:
				title = "Invalid request";
				message = "The server refuses to proccess our request as it was considered to be invalid.";
				break;
			case System.Net.HttpStatusCode.Unauthorized:
			case System.Net.HttpStatusCode.Forbidden:
			case System.Net.HttpStatusCode.Conflict:
			case System.Net.HttpStatusCode.PreconditionFailed:
				// A 403 from a CDN request is reported as a missing file. A 401, 409 or 412, or a
				// 403 from any other request, is reported as an access problem.
				if (request.backendRequest is BackendRequestCDN && request.Response.StatusCode == System.Net.HttpStatusCode.Forbidden)
				{
					title = "File does not exist";
					message = "The request wants to download a file that is not present on the server.";
				}
				else
				{
					title = "Access denied";
					message = "The request is not signed with the proper authentication to access this.";
				}
				break;
			case System.Net.HttpStatusCode.InternalServerError:
			case System.Net.HttpStatusCode.BadGateway:
			case System.Net.HttpStatusCode.ServiceUnavailable:
			case System.Net.HttpStatusCode.GatewayTimeout:
				title = "Server unavailable";
				message = "The server is not responding right now. Try again at a later time or use offline mode.";
				break;
			// Status 0 means no HTTP status was received; it is grouped with a request timeout as
			// a connection failure.
			case 0:
			case System.Net.HttpStatusCode.RequestTimeout:
				title = "No connection";
				message = "We could not reach the server. Please try again or use offline mode.";
				break;
			default:
				title = "Unknown error";
				message = "We encountered an unkown error. Please report this code + request";
				break;
			}
			// The numeric status is appended in red, for example "[code: 503]" for
			// ServiceUnavailable.
			message = message + "\n\n[code: <color=red>" + (int)request.Response.StatusCode + "</color>]";
		}
		// The offline state overrides everything built above, including the code line.
		if (!BackendProxy.instance.IsOnline)
		{
			title = "Data not available";
			message = "We require some data that isn't available offline, please go online and try again.";
		}
	}
}
