/*
 * Routes every backend request to the live web service or to a delayed offline or forced-failure
 * path, depending on a four-state backend mode. Every result passes through GenerateResponse,
 * which stamps server time on success, stores info-cache answers, and on failure falls back to a
 * cached answer or hands off to the error helper to deliver, retry or queue the request. Switching
 * into Mixed runs TryGoingOnline: a health check, a token refresh or stealth login, then a replay
 * of queued requests that finally switches to Online. The mode, the cache and the
 * isSendingCachedCalls flag are shared by all these coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CI.HttpClient;
using Api.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TORLAVAN.Model.Data;
using TORLAVAN.Util;
using UnityEngine;
using TORLAVAN.Teacher.View.Dashboard;
using TORLAVAN.Model.Services;
using System.Net;

using Opencoding.CommandHandlerSystem;
using TORLAVAN.View;

namespace TORLAVAN.Model
{
	public class BackendProxy : AbstractProxy
	{
		public static BackendProxy instance
		{
			get
			{
				return GetOrCreateProxy<BackendProxy>();
			}
		}

		public bool IsOnline
		{
			get
			{
				return currentMode == BackendMode.Online;
			}
		}

		public bool IsOnlineOrMixed
		{
			get
			{
				return (currentMode == BackendMode.Online || currentMode == BackendMode.Mixed);
			}
		}

		/// <summary>
		/// Mixed counts as neither IsOnline nor IsOffline, and USB counts as offline, so checks
		/// against these properties treat a reconnect in progress differently from either end
		/// state.
		/// </summary>
		public bool IsOffline
		{
			get
			{
				return currentMode == BackendMode.Offline || currentMode == BackendMode.USB;
			}
		}

		public delegate void BackendProxyHeadersHandler(FrontEndAction desiredAction, BackendResponse response, Dictionary<string, string[]> headers);
		public delegate void BackendProxyJSONHandler(FrontEndAction desiredAction, BackendResponse response, JObject data);
		public delegate void BackendProxyHandler(FrontEndAction desiredAction, BackendResponse response);

		public enum FrontEndAction
		{
			Continue 	= 1000,
			Cancel 		= 1001,
		}

		/// <summary>
		/// Each subscriber is a coroutine run before one queued request is replayed. It writes its
		/// verdict into the Result&lt;bool&gt;, and a single false from any subscriber drops the
		/// request from the cache unsent.
		/// </summary>
		public event BackendCacheEmptyingCallback ImminentBackendCacheCallback;
		public delegate IEnumerator BackendCacheEmptyingCallback(BackendRequestStorageWrapper requestThatWillBeExecuted, Result<bool> allowedToExecuteCallback);

		/// <summary>
		/// Set to ServerTime.Time on every successful response in GenerateResponse.
		/// </summary>
		public DateTime LastValidCallbackInServerTime { get; set; }

		private BackendErrorHelper errorHelper;
		private BackendCache cache;

		public BackendErrorCauser ErrorCauser { get; private set; }
		private BackendMode currentMode;
		/// <summary>
		/// Guards SendCachedCallbacks so a second replay started while one is running returns at
		/// once instead of sending the same queued requests twice.
		/// </summary>
		private bool isSendingCachedCalls = false;

		private enum BackendMode
		{
			Online,
			Mixed,
			Offline,
			USB
		}

		private void HandleBackendProxyJSONHandler(FrontEndAction desiredAction, BackendResponse response, JObject data)
		{
		}

		protected void Awake()
		{
			// The cache, error helper and error causer are used by every request path, so they
			// must exist before the first request is handled.
			cache = new BackendCache();
			errorHelper = new BackendErrorHelper();
			ErrorCauser = new BackendErrorCauser();

			Debug.Log("[BackendProxy] Loaded");
		}

		protected void OnDestroy()
		{
			if (!quitting)
			{
				// Cache cleanup is skipped while quitting is set.
				cache.Cleanup();
			}
			Debug.Log("<color=red>[BackendProxy] Terminated</color>");
		}

		public void SetOnline(bool online)
		{
			// Fire-and-forget: the caller cannot wait for the switch, unlike with AsyncSetOnline.
			StartCoroutine(AsyncSetOnline(online));
		}

		public void GotoUSBMode()
		{
			StartCoroutine(SwitchMode(BackendMode.USB, true));
		}

		public IEnumerator AsyncSetOnline(bool online, bool force = false)
		{
			// Going online never jumps straight to Online unless already there. From Offline, true
			// gives Mixed, whose switch runs TryGoingOnline. From Online, true stays Online, which
			// does nothing unless forced. False always gives Offline.
			BackendMode desiredMode = online ? (currentMode == BackendMode.Online ? BackendMode.Online : BackendMode.Mixed) : BackendMode.Offline;
			yield return SwitchMode(desiredMode, force);
		}

		/// <summary>
		/// Shouldn't be called outside of ViewBackendDebugPanel
		/// </summary>
		public void SetMode(bool isOnlineMode)
		{
			// Sets the mode directly, with no health check or replay and without the USB guard in
			// SwitchMode.
			currentMode = isOnlineMode ? BackendMode.Online : BackendMode.Offline;
			Debug.LogWarning("[BackendProxy] Changed to " + currentMode.ToString());
		}

		private IEnumerator SwitchMode(BackendMode mode, bool forced)
		{
			// USB is a dead end: once entered, no SwitchMode call leaves it.
			if (currentMode == BackendMode.USB)
			{
				Debug.LogError("Trying to switch Mode (to " + mode.ToString() + ") while in USB Mode!");
				yield break;
			}

			// A forced switch to the current mode still runs; for example, a forced Mixed repeats
			// the whole TryGoingOnline sequence.
			if (currentMode == mode && !forced)
			{
				yield break;
			}

			// The mode is set before TryGoingOnline runs, so requests made meanwhile see Mixed.
			// TryGoingOnline can itself switch to Offline or Online, so the log below reports the
			// mode as it ends up.
			currentMode = mode;

			if (currentMode == BackendMode.Mixed)
			{
				yield return TryGoingOnline();
			}

			if (currentMode == BackendMode.Online)
			{
				Debug.LogWarning("<color=magenta>[BackendProxy] Changed to </color><color=lime>Online mode</color>");
			}
			else if (currentMode == BackendMode.Mixed)
			{
				Debug.LogWarning("<color=magenta>[BackendProxy] Changed to </color><color=yellow>Mixed mode</color>");
			}
			else
			{
				Debug.LogWarning("<color=magenta>[BackendProxy] Changed to </color><color=red>Offline mode</color>");
			}
		}

		public void ByteRequest(BackendRequest request, BackendProxyHandler resultHandler, object context)
		{
			if (currentMode == BackendMode.USB)
			{
				Debug.LogError("Trying to make a ByteRequest while in USB Mode!");
				return;
			}

			// The context is kept on the request because OfflineRequest and RetryRequest use a
			// non-null context to tell byte requests apart.
			request.context = context;
			request.resultHandler = resultHandler;
			HandleRequest(request, (remoteRequest) => { RemoteRespone(remoteRequest, remoteRequest.backendRequest.resultHandler); }, context);
		}

		public void StringRequest(BackendRequest request, BackendProxyJSONHandler resultHandler)
		{
			if (currentMode == BackendMode.USB)
			{
				Debug.LogError("Trying to make a StringRequest while in USB Mode!");
				return;
			}

			StringRequest(request, resultHandler, false);
		}

		/// <summary>
		/// Sends a string request, optionally also while in mixed mode.
		/// </summary>
		public void StringRequest(BackendRequest request, BackendProxyJSONHandler resultHandler, bool executeWhileInMixed)
		{
			if (currentMode == BackendMode.USB)
			{
				Debug.LogError("Trying to make a StringRequest while in USB Mode!");
				return;
			}

			// Stored on the request so RetryRequest can resend with the same handler.
			request.jsonResultHandler = resultHandler;
			HandleRequest(request, (remoteRequest) => { RemoteResponseJSON(remoteRequest, remoteRequest.backendRequest.jsonResultHandler); }, null, executeWhileInMixed);
		}

		public void HeadRequest(BackendRequest request, BackendProxyHeadersHandler resultHandler, object context = null)
		{
			request.headerResultHandler = resultHandler;
			HandleRequest(request, (remoteRequest) => { RemoteResponseHeader(remoteRequest, remoteRequest.backendRequest.headerResultHandler); }, context);
		}

		private void HandleRequest(BackendRequest request, WebServicesProxy.RemoteBackendServiceHandler resultHandler, object context = null, bool executeWhileInMixed = false)
		{
			// The error causer can make a request fail on purpose; it then gets a synthetic 500
			// after half a second without reaching the network.
			if (ErrorCauser.ShouldFailThisCallback(request))
			{
				StartCoroutine(ForceFailure(request, resultHandler));
			}
			else
			{
				// Online sends immediately. Mixed sends only when executeWhileInMixed is set, as
				// the cache replay does. Every other case goes through OfflineRequest.
				if (IsOnline || (executeWhileInMixed && currentMode == BackendMode.Mixed))
				{
					WebServicesProxy.instance.SendRequest(request, resultHandler, context);
				}
				else
				{
					StartCoroutine(OfflineRequest(request, resultHandler, executeWhileInMixed));
				}
			}
		}

		private IEnumerator OfflineRequest(BackendRequest request, WebServicesProxy.RemoteBackendServiceHandler resultHandler, bool executeWhileInMixed)
		{
			yield return new WaitForSeconds(0.5f); // Givelittle bit of breathing time before actual failure, so this can still be interpreted as callback.

			bool online = false;
			// Only requests that carry a context try to bring the backend online and wait for the
			// outcome; all others are reported as offline after the delay.
			if (request.context != null && !IsOnline)
			{
				SetOnline(true);
				// Waits frame by frame until the reconnect attempt leaves Mixed. If a reconnect is
				// already running, SetOnline does nothing and this simply waits for that one.
				while (currentMode == BackendMode.Mixed)
				{
					yield return null;
				}
				if (currentMode == BackendMode.Online)
				{
					online = true;
				}
			}
			if (online)
			{
				// Now that IsOnline holds, the second HandleRequest passes the request to
				// WebServicesProxy, unless the error causer fails it again.
				HandleRequest(request, resultHandler, request.context, executeWhileInMixed);
			}
			else
			{
				// The synthetic result goes through the same handler as a real one, so
				// GenerateResponse still decides between a cached answer and error handling.
				RemoteBackendRequest tmpRequest = new RemoteBackendRequest(request, false);
				tmpRequest.SetForOffline();
				resultHandler(tmpRequest);
			}
		}

		private IEnumerator ForceFailure(BackendRequest request, WebServicesProxy.RemoteBackendServiceHandler resultHandler)
		{
			yield return new WaitForSeconds(0.5f); // Givelittle bit of breathing time before actual failure, so this can still be interpreted as callback.

			RemoteBackendRequest tmpRequest = new RemoteBackendRequest(request, false);
			tmpRequest.SetForFailure(HttpStatusCode.InternalServerError);
			resultHandler(tmpRequest);
		}

		private void RetryRequest(RemoteBackendRequest request)
		{
			// Retrying picks the entry point from the request's shape: a context means
			// ByteRequest, HEAD means HeadRequest, and anything else means StringRequest. Each
			// re-enters HandleRequest, so the current mode is checked again. A retried string
			// request goes through the two-argument overload, so it no longer runs while Mixed.
			request.backendRequest.PreRetryActions();
			if (request.backendRequest.context != null)
			{
				ByteRequest(request.backendRequest, request.backendRequest.resultHandler, request.backendRequest.context);
			}
			else if (request.backendRequest.RESTmethod == BackendRequest.Method.Head)
			{
				HeadRequest(request.backendRequest, request.backendRequest.headerResultHandler);
			}
			else
			{
				StringRequest(request.backendRequest, request.backendRequest.jsonResultHandler);
			}
		}

		private void RemoteRespone(RemoteBackendRequest request, BackendProxyHandler resultHandler)
		{
			GenerateResponse(request, (BackendResponse response, FrontEndAction frontEndAction) =>
			{
				resultHandler.Invoke(frontEndAction, response);
				// The request is disposed right after the handler returns, so handlers must read
				// what they need from it synchronously.
				request.Dispose();
			});
		}

		private void RemoteResponseHeader(RemoteBackendRequest request, BackendProxyHeadersHandler resultHandler)
		{
			GenerateResponse(request, (BackendResponse response, FrontEndAction frontEndAction) =>
			{
				if (response == null)
				{
					Debug.LogWarning("Received an invalid server response");
				}

				Dictionary<string, string[]> headerDictionary;
				if (response != null)
				{
					WebHeaderCollection headers = request.Response.Headers;
					// Builds a name-to-values dictionary from the header collection, using the
					// header key at each index.
					headerDictionary = headers.ToStringDictionary((i) => { return headers.Keys[i]; });
				}
				else
				{
					headerDictionary = new Dictionary<string, string[]>();
				}

				resultHandler.Invoke(frontEndAction, response, headerDictionary);
				request.Dispose();
			});
		}

		private void RemoteResponseJSON(RemoteBackendRequest request, BackendProxyJSONHandler resultHandler)
		{
			GenerateResponse(request, (BackendResponse response, FrontEndAction frontEndAction) =>
			{
				JObject json = null;

				// JSON is parsed only for ParseJson requests. The raw text of the web response is
				// preferred, and response.data, which may come from a cached answer, is the
				// fallback. A parse error is logged, json stays null, and the handler is still
				// called.
				if (response != null && request.backendRequest.jsonType == BackendRequest.JsonType.ParseJson)
				{
					try
					{
						if (!string.IsNullOrEmpty(request.Response.StringResult))
						{
							Api.Web.WebTextResponse textResponse = (Api.Web.WebTextResponse)request.Response;
							json = textResponse.Data;
						}
						else if (!string.IsNullOrEmpty(response.data))
						{
							json = Api.Web.WebTextResponse.Jsonify(response.data);
						}
					}
					catch (Exception e)
					{
						Debug.LogErrorFormat("[BackendProxy] Failed to parse JSON: {0}, {1}\n{2}", request.fullPath, e.Message, e.StackTrace);
					}
				}
				else if (response == null)
				{
					Debug.LogWarning("Received an invalid server response");
				}

				if (request != null && resultHandler != null)
				{
					resultHandler(frontEndAction, response, json);
				}
				else
				{
					Debug.LogError("request: " + (request == null ? "<NULL>" : request.ToString()) + " resultHandler: " + (resultHandler == null ? "<NULL>" : resultHandler.ToString()));
				}
				request.Dispose();
			});
		}

		private void GenerateResponse(RemoteBackendRequest request, Action<BackendResponse, FrontEndAction> onResponseGenerated)
		{
			// Built from the raw response before success is checked, so the failure path can hand
			// it to the error helper when no cached answer exists.
			BackendResponse onlineResponse = new BackendResponse(request.Response, request.backendRequest);

			if (request.Success)
			{
				LastValidCallbackInServerTime = ServerTime.Time;
				// A success while Offline switches to Mixed and starts the reconnect sequence;
				// while Online this is a no-op.
				SetOnline(true);

				//Store callback in cache
				if (request.backendRequest.cacheAction == BackendRequest.CacheType.AddToInfoCache)
				{
					cache.StoreInfoServerAnswer(request, onlineResponse);
				}

				onResponseGenerated(onlineResponse, FrontEndAction.Continue);
				return;
			}

			BackendResponse offlineResponse;
			// Failure handling, in order: a cached answer is returned as-is whenever the mode is
			// not Online. A subscription request failing with no_internet opens the
			// temporary-error overlay, and the caller's handler is not invoked. Otherwise a cached
			// answer, if there is one, replaces the failed response before the error helper sees
			// it. For example, an Online request that fails but has a cached answer skips the
			// first branch and reaches the helper carrying the cached response.
			cache.TryGetInfoCallback(request, out offlineResponse);
			if (offlineResponse != null && !IsOnline)
			{
				onResponseGenerated(offlineResponse, FrontEndAction.Continue);
				return;
			}
			else if (onlineResponse.exceptionCode == "no_internet" && request.backendRequest.isSubscriptionApi)
			{
				UView.ViewController viewController = ViewControllerProxy.instance.GetViewController();
				viewController.OpenOverlay<OverlayTemporaryError>(null, true);
				return;
			}
			else
			{
				if (offlineResponse != null)
				{
					onlineResponse = offlineResponse;
				}
				HandleFailedCallBack(request, onResponseGenerated, onlineResponse, offlineResponse);
			}
		}

		private void HandleFailedCallBack(RemoteBackendRequest request, Action<BackendResponse, FrontEndAction> onResponseGenerated, BackendResponse response, BackendResponse offlineResponse)
		{
			// The helper chooses one of three outcomes: deliver the response with a front-end
			// action, retry through RetryRequest, or queue the request in the cache for
			// SendCachedCallbacks to replay.
			errorHelper.HandleFailedCallback(
				request,
				response,
				(frontEndAction) =>
				{
					// Show the temporary error overlay for subscription api requests without a usable offline response.
					if (request.backendRequest.isSubscriptionApi)
					{
						// A cached answer that itself carries an error counts as unusable, so the
						// overlay replaces the caller's handler here too.
						if (offlineResponse == null || offlineResponse.error != null)
						{
							UView.ViewController viewController = ViewControllerProxy.instance.GetViewController();
							viewController.OpenOverlay<OverlayTemporaryError>(null, true);
							return;
						}
					}

					onResponseGenerated(response, frontEndAction);
				},
				// Execute this when we need to retry.
				() =>
				{
					RetryRequest(request);
				},
				// Execute this when we need to store the request.
				() =>
				{
					cache.StoreRequestForLaterSend(request);
				});
		}

		public void StoreUserData(string username, string password, JObject loginResponseData, JObject authorizationData)
		{
			// These user-data members pass straight through to the cache.
			cache.StoreUserData(username, password, loginResponseData, authorizationData);
		}

		public bool GetUserData(string username, out JObject loginResponseData, out JObject authorizationData, out bool userExists)
		{
			return cache.GetUserData(username, out loginResponseData, out authorizationData, out userExists);
		}

		public bool GetUserData(string username, string password, out JObject loginResponseData, out JObject authorizationData, out bool userExists)
		{
			return cache.GetUserData(username, password, out loginResponseData, out authorizationData, out userExists);
		}

		public void EraseBackendCache()
		{
			cache.EraseAll();
		}

		private IEnumerator TryGoingOnline()
		{
			bool skip = false;

			// skip is written inside the health-check callback and read only after the wait
			// returns. A failed check forces Offline and ends the sequence before any token work.
			yield return BaseWebFrontEndServiceProxy.WaitForServerCallback((tracker) =>
			{
				HealthCheck.Call(new HealthCheckClient(),
					(response) =>
					{
						tracker.Finish(response.StatusCode);
						skip = !response.IsSuccessStatusCode;
					}
				);
			});

			if (skip)
			{
				// Worth noting that we're forcing this thing to go offline when it fails during the health check.
				yield return StartCoroutine(SwitchMode(BackendMode.Offline, true));
				yield break;
			}

			Debug.LogWarning("<color=magenta> -------------------- Starting stealth-login sequence -------------------- </color>");

			bool relogin = false;

			// Stored tokens are loaded only when no session exists, so a live session is refreshed
			// as-is.
			if (!WebServicesProxy.instance.Webservices.HasSession())
			{
				WebServicesProxy.instance.Webservices.TryLoadStoredTokens();
			}

			yield return BaseWebFrontEndServiceProxy.WaitForServerCallback((tracker) =>
			{
				WebServicesProxy.instance.Webservices.RefreshTokens((actionToTake, data, dataObject) =>
				{
					// Only a refresh that returns no data at all triggers a stealth login; a
					// non-null result is accepted whatever its status.
					if (data != null)
					{
						tracker.Finish(data.RawStatusCode);
					}
					else
					{
						tracker.Finish(HttpStatusCode.InternalServerError);
						relogin = true;
					}
				});
			});

			if (relogin)
			{
				if (ClassProxy.instance.CurrentClass != null)
				{
					// The class is recorded before login so the code can tell whether the user was
					// removed from it. In that case the sequence stops, the mode goes Offline,
					// and nothing is replayed.
					string markedClass = ClassProxy.instance.CurrentClass.ClassId;
					yield return UserProxy.instance.StealthLogin();
					// Comparing the class id from before and after the login shows whether the
					// login moved the user out of their class.
					if (markedClass != ClassProxy.instance.CurrentClass.ClassId)
					{
						Debug.LogWarning("<color=red>The user has been removed from class " + markedClass + ", aborting stealth login</color>");
						if (UserProxy.instance.IsTeacher || UserProxy.instance.IsTeacherAsStudent)
						{
							var viewController = ViewControllerProxy.instance.GetViewController();
							if (viewController != null)
							{
								Debug.LogError("Force load ViewClassSelect");
								viewController.GetComponent<UView.ViewController>().ChangeLocation<ViewClassSelect>();
							}
							else
							{
								Debug.LogError("Force load ViewTeacherModule");
								ViewControllerProxy.instance.GetViewController().ChangeLocation<ViewClassSelect>();
							}
						}
						else
						{
							Debug.LogError("Force logout");
							UserProxy.instance.Logout(false, false, false);
						}
						yield return StartCoroutine(SwitchMode(BackendMode.Offline, true));
						yield break;
					}
				}
				else
				{
					yield return UserProxy.instance.StealthLogin();
				}
			}

			Debug.LogWarning("<color=magenta> -------------------- Stealth-login sequence finished -------------------- </color>");

			// Without a session there is no replay, and the mode goes Offline.
			if (WebServicesProxy.instance.Webservices.HasSession())
			{
				yield return StartCoroutine(SendCachedCallbacks());
			}
			else
			{
				yield return StartCoroutine(SwitchMode(BackendMode.Offline, true));
			}
		}

		/// <summary>
		/// Replays queued requests for the current user in order, and only in Mixed or Online. For
		/// each request, every ImminentBackendCacheCallback subscriber runs in turn. Allowed
		/// requests are sent with executeWhileInMixed set so they go out before the mode reaches
		/// Online.
		/// </summary>
		public IEnumerator SendCachedCallbacks()
		{
			if (isSendingCachedCalls)
			{
				Debug.Log("Cancel sending cached calls because there are already calls being sent.");
				yield break;
			}
			if (!UserProxy.instance.IsLoggedIn)
			{
				Debug.Log("Cancel sending cached calls because user is not logged in.");
				yield break;
			}

			isSendingCachedCalls = true;

			if (currentMode == BackendMode.Mixed || currentMode == BackendMode.Online)
			{
				List<BackendRequestStorageWrapper> requests = cache.GetAllDelayedRequestsForCurrentUser();

				if (requests.Count > 0)
				{
					Debug.Log("<color=magenta>Gonna try sending cached callbacks servers (" + requests.Count + " callbacks)</color>");
				}

				for (int i = 0; i < requests.Count; i++)
				{
					BackendRequestStorageWrapper req = requests[i];

					if (req != null)
					{
						bool allowedToExecute = true;
						var invokeList = ImminentBackendCacheCallback?.GetInvocationList();

						if (invokeList != null)
						{
							foreach (Delegate d in invokeList)
							{
								object[] parameterArray = new object[] { req, new Result<bool>() };
								// The subscriber's coroutine runs to completion before its
								// Result<bool> is read back from the parameter array.
								yield return StartCoroutine((IEnumerator)d.DynamicInvoke(parameterArray));

								// The verdicts are ANDed together; for example, two subscribers
								// answering true and false give false.
								allowedToExecute = allowedToExecute && ((Result<bool>)parameterArray[1]).Value;
							}
						}

						if (allowedToExecute)
						{
							yield return BaseWebFrontEndServiceProxy.WaitForServerCallback((tracker) =>
							{
								StringRequest(req.BackendRequest, (actionToTake, data, dataObject) =>
								{
									if (actionToTake == FrontEndAction.Continue && data.Success)
									{
										// Remove the callback from the cache. The reason for the removal is taken outside to give the behavior more independence.
										cache.RemoveCallbackData(req.CallbackData);
									}
									else
									{
										// We don't really care about what the response of this is, it's nice to know that it has failed though as then we can perform some business logic on it later.
										Analytics.AnalyticsTrackerProxy.instance.SendCacheCallbackFailed(data.RawStatusCode, string.Format("({0}) {1}", req.BackendRequest.RESTmethod, req.BackendRequest.PathNoParameters));
										// Request failed, abandon mission and delay till next time we go online.
										Debug.LogWarning("Can not sent cache callback, move on to the next cached callback.");
										// Pushing i to the end stops the loop after this request.
										// For example, with five queued requests and the second
										// failing, i becomes 5, and requests two to five stay
										// cached for the next reconnect.
										i = requests.Count;
									}
									tracker.Finish(data.RawStatusCode);
								}, true);
							});
						}
						else
						{
							Debug.Log("<color=magenta> BackendProxy was not allowed to execute the cached callback </color> (" + req.BackendRequest.path + ")");
							cache.RemoveCallbackData(req.CallbackData);
						}
					}
				}

				if (currentMode == BackendMode.Mixed)
				{
					// Reached after the loop even when a replay failed, so Mixed always ends as
					// Online here.
					yield return StartCoroutine(SwitchMode(BackendMode.Online, true));
				}
			}
			else
			{
				Debug.Log("Skipping sending cached callbacks to the servers because the backend is in offline mode.");
			}

			isSendingCachedCalls = false;
			yield return null;
		}
	}
}
