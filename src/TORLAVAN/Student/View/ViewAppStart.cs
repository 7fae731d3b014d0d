/*
 * Runs the app's startup screen and decides where the user goes next. OnShowStart shows a loading
 * bar, keeps only four proxy types, unloads leftover scenes on a return visit, and then starts
 * RoutineStartup. That coroutine runs these steps in order: security check, localisation,
 * connection test, update check, two remote configs with cached copies on disk, stored tokens, and
 * then a token refresh or offline login. It ends by moving to ViewAppLoad or opening a transition
 * to ViewLogin. The update checks can yield forever, which stops startup at the upgrade overlay
 * until the view hides and StopAllCoroutines ends them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Analytics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TORLAVAN.Model;
using TORLAVAN.Model.Data;
using TORLAVAN.Model.Services;
using TORLAVAN.RCF;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using static Api.Web.WebServices;
using UButton = UnityEngine.UI.Button;
using Application = UnityEngine.Application;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using RuntimePlatform = UnityEngine.RuntimePlatform;

namespace TORLAVAN.Student.View {
    public class ViewAppStart : TORLAVAN.View.AbstractTORLAVANView {
		
		#region INSPECTOR PROPERTIES
		[Header("Components")]
		[SerializeField] private GameObject loadingUiPrefab;
		#endregion

		/// <summary>
		/// Created again from loadingUiPrefab on each show, as a child of this view; RoutineStartup
		/// moves it forward in fixed steps from 0.18 to 1.
		/// </summary>
		private LoadingUI loadingUI;

        #region Private and Protected
		/// <summary>
		/// Holds the data this view was shown with, so HandleEventValidatedLogin can pass it on to
		/// ViewLogin.
		/// </summary>
		private object startData;

		protected override void OnShowStart(object data) {
			base.OnShowStart(data);
			startData = data;
			loadingUI =	Instantiate(loadingUiPrefab, transform).GetComponent<LoadingUI>();

            Debug.Log("Removing all proxies");
            // The types listed here are the ones passed to be kept.
            AbstractProxy.RemoveAllProxiesExcept(new List<Type>()
            {
                typeof(DisplayProxy),
                typeof(AssetBundleService),
                typeof(EndpointProxy),
                typeof(AudioListenerProxy),
            });

            // lastLocation is non-null only when some earlier location exists, so a first launch
            // skips the fog reset and the scene unloading.
            if (_controller.lastLocation != null)
            {
                // Turn off fog
                RenderSettings.fog = false;

                // Unload all existing scenes to free memory.
                for (var i = SceneManager.sceneCount - 1; i >= 0; i--)
                {
                    var scene = SceneManager.GetSceneAt(i);

                    // SceneMain and any scene that is not fully loaded are left alone; every other
                    // scene gets an async unload that is not awaited.
                    if (scene.isLoaded && scene.name != "SceneMain")
                    {
                        SceneManager.UnloadSceneAsync(scene);
                    }
                }
            }

            StartCoroutine(RoutineStartup());
	    }
		
		protected override void OnHideStart()
		{
			// Stopping all coroutines also ends the endless yield loops in CheckVersion, which are
			// the only way out of a blocking upgrade screen.
			StopAllCoroutines();
			base.OnHideStart();
		}

		/// <summary>
		/// Does anything only when EndpointProxy.IsLiveStreamBuild is set. Online, it refreshes the
		/// cached versionInfo.txt from the CDN and takes the update decision from
		/// GetBuildVersionFromServer. Offline, it parses the cached file with CheckVersion(byte[]),
		/// skipping that step if the file is missing or empty.
		/// </summary>
		private IEnumerator CheckForAppUpdate()
		{
			Debug.Log("Checking app upgrade");

			//for upgrades on the server we have versioninfo in the staging directory

			if (EndpointProxy.IsLiveStreamBuild)
			{
				var localPath = System.IO.Path.Combine(RCFConstants.ContentPath, "versionInfo.txt");

				if (TORLAVAN.Model.BackendProxy.instance.IsOnline)
				{
					const string assetName = "versionInfo.txt";
					var found = false;
					byte[] response = null;
					Debug.Log("Loading versionInfo from CDN");
					CdnProxy.instance.GetDependency(assetName, (desiredAction, backendResponse) =>
					{
						found = true;
						response = backendResponse.byteData;
					}, this, BackendRequest.FailureResponse.Ignore);
					
					// The callback is the only place that sets found, so this loop waits until
					// CdnProxy reports back, whether or not it got data.
					while (!found)
						yield return null;

					// A null response falls back to the copy on disk, but that fallback is never
					// parsed here; only a non-null download overwrites the cached file.
					if (response == null)
					{
						response = FileSystemProxy.instance.ReadAllBytes(localPath, FileSystemProxy.ErrorResponse.Ignore);
						
					}
					else
					{
						FileSystemProxy.instance.WriteAllBytes(localPath, response);
					}
					
					yield return StartCoroutine(GetBuildVersionFromServer());
				}
				else
				{
					Debug.Log("Loading versionInfo from disk");
					var response = FileSystemProxy.instance.ReadAllBytes(localPath, FileSystemProxy.ErrorResponse.Ignore);
					if (response != null && response.Length > 0)
						yield return StartCoroutine(CheckVersion(response));
				}
			}
		}
		
		/// <summary>
		/// Picks the config text in this order: fresh CDN bytes (also written to disk), then the
		/// cached file, then an empty string when offline with no cache. The result always goes to
		/// FunctionalityShowHideProxy. If its sign-cookie flag changed, stored session data is
		/// removed before RoutineStartup loads tokens.
		/// </summary>
		private IEnumerator GetFunctionalityShowHideConfig()
		{
			var localPath = System.IO.Path.Combine(RCFConstants.ContentPath, "functionality_show_hide.json");
			var functionalityShowHideConfigData = string.Empty;

			if (TORLAVAN.Model.BackendProxy.instance.IsOnline)
			{
				const string assetName = "/menuconfig/meeplatform/functionality_show_hide.json";
				var found = false;
				byte[] response = null;
				CdnProxy.instance.GetFunctionalityShowHideConfig(assetName, (desiredAction, backendResponse) =>
				{
					found = true;
					response = backendResponse.byteData;
				}, this, BackendRequest.FailureResponse.Ignore);

				while (!found)
					yield return null;

				if (response != null)
				{
					FileSystemProxy.instance.WriteAllBytes(localPath, response);
					functionalityShowHideConfigData = System.Text.Encoding.UTF8.GetString(response);
				}
				else
				{
					if (FileSystemProxy.instance.Exists(localPath))
						functionalityShowHideConfigData = FileSystemProxy.instance.ReadAllText(localPath, FileSystemProxy.ErrorResponse.Ignore);
				}
			}
			else if (FileSystemProxy.instance.Exists(localPath))
				functionalityShowHideConfigData = FileSystemProxy.instance.ReadAllText(localPath, FileSystemProxy.ErrorResponse.Ignore);


			FunctionalityShowHideProxy.SetDetailedFunctionalityShowHideConfig(functionalityShowHideConfigData);
			if (FunctionalityShowHideProxy.IsSignCookieFlagChanged())
			{
				Debug.LogWarning("Sign cookie flag changed");
				WebServicesProxy.instance.Webservices.RemoveSessionData();
			}
			yield return null;
		}

		/// <summary>
		/// Follows the same CDN, cache, then empty-string order as GetFunctionalityShowHideConfig,
		/// for ms.json. A changed authentication flag also clears the stored session before
		/// TryLoadStoredTokens runs.
		/// </summary>
		private IEnumerator GetMicroServicesConfig()
		{
			var localPath = System.IO.Path.Combine(RCFConstants.ContentPath, "ms.json");
			var msConfigData = string.Empty;

			if (TORLAVAN.Model.BackendProxy.instance.IsOnline)
			{
				const string assetName = "/menuconfig/meeplatform/ms.json";
				var found = false;
				byte[] response = null;
				CdnProxy.instance.GetMicroServicesConfig(assetName, (desiredAction, backendResponse) =>
				{
					found = true;
					response = backendResponse.byteData;
				}, this, BackendRequest.FailureResponse.Ignore);

				while (!found)
					yield return null;

				if (response != null)
				{
					FileSystemProxy.instance.WriteAllBytes(localPath, response);
					msConfigData = System.Text.Encoding.UTF8.GetString(response);
				}
				else
				{
					if (FileSystemProxy.instance.Exists(localPath))
						msConfigData = FileSystemProxy.instance.ReadAllText(localPath, FileSystemProxy.ErrorResponse.Ignore);
				}
			}
			else if (FileSystemProxy.instance.Exists(localPath))
				msConfigData = FileSystemProxy.instance.ReadAllText(localPath, FileSystemProxy.ErrorResponse.Ignore);


			MicroservicesProxy.SetDetailedMicroservicesConfig(msConfigData);
			if (MicroservicesProxy.IsAuthenticationFlagChanged())
			{
				Debug.LogWarning("MicroServicesAuthenticationFlagChanged");
				WebServicesProxy.instance.Webservices.RemoveSessionData();
			}

			yield return null;
		}

		private IEnumerator GetBuildVersionFromServer()
		{
			bool isDone = false;
			JObject responseData = null;
			// The callback sets isDone, and the loop below waits on it. A null data object skips
			// the check entirely.
			AceProxy.instance.GetApplicationBuildVersion((BackendProxy.FrontEndAction desiredAction, BackendResponse response, JObject data) =>
			{
				isDone = true;
				responseData = data;
			});

			while (!isDone)
				yield return null;

			if (responseData != null)
			{
				// if we choose to update the app
				var updateType = responseData.SelectToken("$.updateType");
				// Both updateType and updateMessage must be present and non-empty. updateMessage
				// holds a JSON string that CheckVersion turns into a BuildNumberData.
				if (!string.IsNullOrEmpty(updateType?.ToString()))
				{
					var updateMessage = responseData.SelectToken("$.updateMessage");
					if (!string.IsNullOrEmpty(updateMessage?.ToString()))
					{
						var updateTypeData = updateType.ToObject<int>();
						yield return StartCoroutine(CheckVersion(updateTypeData, updateMessage.ToString()));
					}
				}
			}
		}

		/// <summary>
		/// Editor and player share a branch for macOS, Windows and Linux. Any other platform
		/// throws, and the exception escapes the update coroutine.
		/// </summary>
		private int GetCurrentPlatformBuildNumber(BuildNumberData buildNumberData)
		{
			switch (Application.platform)
			{
				case RuntimePlatform.OSXEditor:
				case RuntimePlatform.OSXPlayer:
					return buildNumberData.macBuildNumberLatest;
				case RuntimePlatform.WindowsPlayer:
				case RuntimePlatform.WindowsEditor:
					return buildNumberData.windowsBuildNumberLatest;
				case RuntimePlatform.IPhonePlayer:
					return buildNumberData.iosBuildNumberLatest;
				case RuntimePlatform.Android:
					return buildNumberData.androidBuildNumberLatest;
				case RuntimePlatform.LinuxPlayer:
				case RuntimePlatform.LinuxEditor:
					return buildNumberData.linuxBuildNumberLatest;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Does nothing once an upgrade screen has been shown. updateType 2 opens the overlay
		/// whatever the build numbers are. Otherwise the overlay opens only when the platform's
		/// latest build is higher than ApplicationInfo.BuildNumber, which counts as 0 if it cannot
		/// be parsed. Example: latest 120, current 118, type 0 opens the overlay and waits for it;
		/// with latest 118 or lower and type 0 or 1, it only logs up-to-date.
		/// </summary>
		private IEnumerator CheckVersion(int updateType, String updateMessageData)
		{
			if (UpgradeScreen.UpgradeScreenWasShown)
				yield break;

			var buildNumberData = JsonConvert.DeserializeObject<BuildNumberData>(updateMessageData);
			var currentPlatformBuildNumber = GetCurrentPlatformBuildNumber(buildNumberData);
			var currentBuild = 0;
			Int32.TryParse(ApplicationInfo.BuildNumber, out currentBuild);

			Debug.Log("This version:: " + currentBuild);
			Debug.Log("CurrentBuild number:: " + currentPlatformBuildNumber);

			if (updateType == 2 || currentPlatformBuildNumber > currentBuild)
			{
				OpenOverlay<UpgradeScreen>(new object[] { updateType, buildNumberData.title, buildNumberData.updateMessage, buildNumberData.url });
				// Type 0 is optional, so startup goes on once the screen reports it was shown.
				// Types 1 and 2 fall to the endless loop below.
				if (updateType == 0)
				{
					Debug.LogWarning("new version available.");
					while (!UpgradeScreen.UpgradeScreenWasShown)
					{
						yield return null;
					}
				}
				else
				{
					Debug.LogWarning(updateType == 2 ? "App discontinued." : "required new version available.");
					while (true)
					{
						yield return null;
					}
				}
			}
			else
			{
				Debug.Log("Version is up-to-date.");
			}
		}

		/// <summary>
		/// Reads a platform-specific pair of keys, for example wincur and winmin on Windows. A
		/// missing key makes SelectToken return null, so ToString throws. A value that is present
		/// but not numeric parses as 0.
		/// </summary>
		private static void GetVersionFromJson(JToken versionInfoFile, out int currentVersion, out int minimumVersion)
		{
			var curversion = "";
			var minversion = "";

			switch (Application.platform)
			{
				case RuntimePlatform.OSXEditor:
				case RuntimePlatform.OSXPlayer:
					curversion = versionInfoFile.SelectToken("$.osxcur").ToString();
					minversion = versionInfoFile.SelectToken("$.osxmin").ToString();
					break;

				case RuntimePlatform.WindowsPlayer:
				case RuntimePlatform.WindowsEditor:
					curversion = versionInfoFile.SelectToken("$.wincur").ToString();
					minversion = versionInfoFile.SelectToken("$.winmin").ToString();
					break;

				case RuntimePlatform.IPhonePlayer:
					curversion = versionInfoFile.SelectToken("$.ioscur").ToString();
					minversion = versionInfoFile.SelectToken("$.iosmin").ToString();
					break;

				case RuntimePlatform.Android:
					curversion = versionInfoFile.SelectToken("$.andcur").ToString();
					minversion = versionInfoFile.SelectToken("$.andmin").ToString();
					break;

				case RuntimePlatform.LinuxPlayer:
				case RuntimePlatform.LinuxEditor:
					curversion = versionInfoFile.SelectToken("$.lincur").ToString();
					minversion = versionInfoFile.SelectToken("$.linmin").ToString();
					break;

				default:
					throw new ArgumentOutOfRangeException();
			}

			Int32.TryParse(minversion, out minimumVersion);
			Int32.TryParse(curversion, out currentVersion);
		}

		/// <summary>
		/// Parses versionInfo.txt for offline starts. Any parse exception leaves all three numbers
		/// at 0, which passes as up-to-date. Example: build 100, min 105 opens a required overlay
		/// (type 1) and blocks forever; build 100, min 90, cur 110 opens an optional overlay (type
		/// 0) and waits until it is shown.
		/// </summary>
		private IEnumerator CheckVersion(byte[] response)
		{
			if (UpgradeScreen.UpgradeScreenWasShown)
				yield break;

			var thisVersion = 0;
			var minAppVersion = 0;
			var curAppVersion = 0;
			try
			{
				var versionJson = System.Text.Encoding.UTF8.GetString(response);
				Debug.Log(versionJson);
				var json = JToken.Parse(versionJson);
				Int32.TryParse(ApplicationInfo.BuildNumber, out thisVersion);
				GetVersionFromJson(json, out curAppVersion, out minAppVersion);
			}
			catch (Exception e)
			{
				Debug.LogError("Exception parsing version json: " + e);
			}

			if (thisVersion < minAppVersion)
			{
				Debug.LogWarning("required new version available: " + thisVersion + " " + curAppVersion + "");
				// Empty title, message and url are passed because versionInfo.txt carries no
				// display text.
				OpenOverlay<UpgradeScreen>(new object[] { 1, "", "", "" });
				while (true)
					yield return null;
			}

			if (thisVersion < curAppVersion)
			{
				Debug.LogWarning("new version available: " + thisVersion + " " + curAppVersion + "");
				OpenOverlay<UpgradeScreen>(new object[] { 0, "", "", "" });
				while (!UpgradeScreen.UpgradeScreenWasShown)
					yield return null;
			}
			else
			{
				Debug.Log("Version is up-to-date: " + thisVersion + " " + curAppVersion);
			}
		}

		/// <summary>
		/// Runs on every platform despite its name. When either window dimension is 1 pixel or
		/// less, it resets the window to the display's current resolution and refresh rate and
		/// keeps the current fullscreen mode.
		/// </summary>
		private void FixBrokenResolutionModeLinux()
		{
			if (Screen.width <= 1 || Screen.height <= 1)
			{
				var currentResolution = Screen.currentResolution;
				Screen.SetResolution(currentResolution.width, currentResolution.height, Screen.fullScreenMode, currentResolution.refreshRateRatio);

				Debug.LogWarning($"Resolution was 1x1. Tried correct it by changing it to {currentResolution.width}x{currentResolution.height}.");
			}
		}

		private IEnumerator RoutineStartup()
		{
			Debug.LogFormat("[ViewAppStart] Starting");
			Debug.Log($"Cache data path: {TORLAVAN.Model.ApplicationProxy.instance.CacheDataPath}");
			Debug.Log($"Available disk space: {FileSystemProxy.instance.GetDiskSpaceAvailable()}bytes.");

			FixBrokenResolutionModeLinux();

            // If the USB security check fails, startup ends at the quit overlay, and no
            // localisation or login step runs.
            if (Core.USBManager.IsUSBEnabled && !USBSecurityProxy.instance.PerformSecurityCheck())
            {
                Debug.LogFormat($"[{this} Closing because of security issues.");
                OpenOverlay<OverlayUSBSecurityQuit>();
                yield break;
            }

			// load localisation
			LocalisationController.instance.Load();
			// Analytics and preload loading are started here but not awaited; only localisation is
			// waited on below.
			AnalyticsTrackerProxy.instance.Load();
			AnalyticsTrackerProxy.instance.RegisterScreenView("Loading App");
			PreloadProxy.instance.Load();
			loadingUI.SetProgress(0.18f);

			while (LocalisationController.instance.IsLoaded == false)
				yield return null;
			loadingUI.SetProgress(0.22f);

			// The USB mode skips the network tests, update check, remote configs and login, and
			// goes straight to ViewAppLoad.
			if (Core.USBManager.IsUSBEnabled)
			{
				ChangeLocation<ViewAppLoad>();
				loadingUI.SetProgress(1f);
			}
			else
			{
				// Test Internet Connection
				loadingUI.SetProgress(0.24f);
				yield return StartCoroutine(ApplicationController.instance.TestInternetConnection());
				loadingUI.SetProgress(0.46f);

				// The update check runs before the configs and login, so a blocking upgrade screen
				// stops everything after it.
				yield return StartCoroutine(CheckForAppUpdate());

				yield return StartCoroutine(GetFunctionalityShowHideConfig());

				yield return StartCoroutine(GetMicroServicesConfig());

				// Stored tokens are loaded only after both config steps, which may have called
				// RemoveSessionData.
				WebServicesProxy.instance.Webservices.TryLoadStoredTokens();
				loadingUI.SetProgress(0.5f);

				// In addition to waiting for the server to come back, we want to have a minimum time of loading progress that is visible.
				// Otherwise it will just flash loading screen -> login screen
				yield return new WaitForSeconds(0.5f);

				// In case we are offline but the preferences button does connect us, test our connection.
				yield return StartCoroutine(ApplicationController.instance.TestInternetConnection());

				loadingUI.SetProgress(0.87f);

				// Try to do SSO
				// Then Check if we were logged in.
				var loggedIn = false;

				// Set by the refresh callbacks when a refresh fails or the user cannot be
				// identified. It sends the flow to a second connection test below.
				var unexpectedFailure = false;
				// Without remember-me, no automatic login is tried, and the user ends at the login
				// screen.
				if (WebServicesProxy.instance.Webservices.IsRememberMeOn)
				{
					if (TORLAVAN.Model.BackendProxy.instance.IsOnline)
					{
						Debug.Log($"<color=cyan>Stored tokens detected that are still refreshable: trying to refresh </color>");
						// The chain runs RefreshTokens, then IdentifyUser, then
						// ValidateAuthorization, and the wait ends when tracker.Finish is called.
						// On success, HandleEventValidatedLogin has already changed location, and
						// loggedIn stops the Cancel path below from running as well.
						yield return BaseWebFrontEndServiceProxy.WaitForServerCallback(tracker =>
						WebServicesProxy.instance.Webservices.RefreshTokens((frontEndAction, response, data) =>
						{
							if (frontEndAction == TORLAVAN.Model.BackendProxy.FrontEndAction.Continue)
							{
								UserProxy.instance.IdentifyUser((successStatus =>
								{
									if (successStatus >= 0)
									{
										UserProxy.instance.ValidateAuthorization(data, null, () =>
										{
											tracker.Finish(response.RawStatusCode);
											loggedIn = true;
											HandleEventValidatedLogin(frontEndAction, String.Empty, String.Empty);
										});
									}
									else
									{
										tracker.Finish(response.RawStatusCode);
										unexpectedFailure = true;
									}
								}));
							}
							else
							{
								// A refresh failure may come with no response, so
								// InternalServerError stands in as the status passed to
								// tracker.Finish.
								tracker.Finish(response?.RawStatusCode ?? System.Net.HttpStatusCode.InternalServerError);
								unexpectedFailure = true;
							}
						})
						);
						if (unexpectedFailure)
						{
							// In the case of timeout/unexpected failure
							// SSO has failed because it has no internet access, either because of lack of connection, or website is down.
							// If the SSO fails but we have "Remember Me" then we should proceed into islands by skipping login
							// and proceed with the username saved for the offline playthrough (no validation, no sessionid)
							yield return StartCoroutine(ApplicationController.instance.TestInternetConnection());
							// Still offline means the remembered user may play offline. Online
							// while the refresh still failed means the stored session is cleared,
							// so the user must log in again.
							if (!TORLAVAN.Model.BackendProxy.instance.IsOnline)
							{
								Debug.Log("Internet connection timed out.");
								OfflineLogin(out loggedIn);
							}
							else
							{
								WebServicesProxy.instance.Webservices.RemoveSessionData();
							}
						}
					}
					else
					{
						OfflineLogin(out loggedIn);
					}
				}

				// Any path that leaves loggedIn false, including remember-me being off, ends in
				// the Cancel branch and the ViewLogin transition.
				if (!loggedIn)
					HandleEventValidatedLogin(TORLAVAN.Model.BackendProxy.FrontEndAction.Cancel, string.Empty, string.Empty);

				loadingUI.SetProgress(1f);
			}
		}
		
		/// <summary>
		/// Sets loggedIn to true only when LoginWithOnlyUsername succeeds, and only then moves on
		/// through the Continue path.
		/// </summary>
		private void OfflineLogin(out bool loggedIn)
		{
			// Login as the remembered user for offline playthrough.
			if (UserProxy.instance.LoginWithOnlyUsername())
			{
				HandleEventValidatedLogin(TORLAVAN.Model.BackendProxy.FrontEndAction.Continue, String.Empty, String.Empty);
				loggedIn = true;
			}
			else
			{
				loggedIn = false;
			}
		}

		/// <summary>
		/// Continue records a successful login method and moves to ViewAppLoad. Any other action
		/// records a failed one and opens an iris-out transition of 0.75 to ViewLogin, passing
		/// along startData.
		/// </summary>
		private void HandleEventValidatedLogin(TORLAVAN.Model.BackendProxy.FrontEndAction frontEndAction, string message, string payload) {
			if (frontEndAction == TORLAVAN.Model.BackendProxy.FrontEndAction.Continue) {
				Debug.Log("[ViewAppStart] Validated login");
				AnalyticsTrackerProxy.instance.SendLoginMethod(true);
				ChangeLocation<ViewAppLoad>();
			} else {
				Debug.LogWarningFormat(@"<color=yellow>[ViewAppStart] Failed to validate login: {0}</color>", message);
				AnalyticsTrackerProxy.instance.SendLoginMethod(false);
				OpenOverlay<OverlayTransition>(TransitionVO.To<ViewLogin>(.75f, startData, false, true, TransitionVO.TransitionType.IrisOut, false));
			}
		}
		#endregion
	}

    /// <summary>
    /// Built by JsonConvert from the server's updateMessage. Any field missing from the JSON keeps
    /// its default: 0 for build numbers, which never triggers an update unless updateType is 2, and
    /// empty strings for title and url.
    /// </summary>
    [Serializable]
    public class BuildNumberData
	{
		[FormerlySerializedAs("win")] public int windowsBuildNumberLatest;
		[FormerlySerializedAs("mac")] public int macBuildNumberLatest;
		[FormerlySerializedAs("an")] public int androidBuildNumberLatest;
		[FormerlySerializedAs("ios")] public int iosBuildNumberLatest;
		[FormerlySerializedAs("lin")] public int linuxBuildNumberLatest;
		[FormerlySerializedAs("msg")] public string updateMessage;
		
		public string title = "";
		
		public string url = "";
	}
}
