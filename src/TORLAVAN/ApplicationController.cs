/*
 * A lazily created proxy that, on Awake, registers debug commands, lowers background loading
 * priority, scales the drag threshold to screen DPI and loads the app manifest once.
 * TestInternetConnection is a coroutine that starts a health check, then yields each frame until
 * the callback sets the done flag and reports online status to BackendProxy.
 * ConnectToTheInternetAndTry instead hands the health check result to the caller's callback and
 * finishes after one frame without waiting for the response.
 */
using System.Collections;
using Api.Web;
using TORLAVAN.Content;
using TORLAVAN.Model;
using UnityEngine;
using UnityEngine.EventSystems;

namespace TORLAVAN
{
	public class ApplicationController : AbstractProxy
	{
		private bool _internetCheckDone;

		public static ApplicationController instance => GetOrCreateProxy<ApplicationController>();

		public bool IsSetup { get; private set; }

		public AppManifest ApplicationManifest { get; private set; }

		protected void Awake()
		{
			new DebugCommands();
			Application.backgroundLoadingPriority = ThreadPriority.Low;
			// Scales 10 pixels at 160 dpi linearly: 480 dpi gives 30 pixels. Anything that works
			// out below 10, including a reported dpi of 0, stays at 10.
			EventSystem.current.pixelDragThreshold = Mathf.Max(10, (int)(10f * Screen.dpi / 160f));
			Setup();
		}

		public void Setup()
		{
			// Setup is public and is also called from Awake, so this guard keeps the manifest from
			// loading twice.
			if (!IsSetup)
			{
				ApplicationManifest = (Resources.Load("Level1Manifest") as AppManifest);
				IsSetup = true;
			}
		}

		public IEnumerator TestInternetConnection()
		{
			// Cleared before the check starts, so a flag left set by an earlier check cannot end
			// the wait loop at once.
			_internetCheckDone = false;
			InternetCheck();
			while (!_internetCheckDone)
			{
				yield return null;
			}
			yield return null;
		}

		private void InternetCheck()
		{
			HealthCheck.Call(new HealthCheckClient(), delegate(CI.HttpClient.HttpResponseMessage<string> response)
			{
				_internetCheckDone = true;
				BackendProxy.instance.SetOnline(response.IsSuccessStatusCode);
			});
		}

		public IEnumerator ConnectToTheInternetAndTry(System.Action<bool> onComplete)
		{
			HealthCheck.Call(new HealthCheckClient(), delegate(CI.HttpClient.HttpResponseMessage<string> response)
			{
				onComplete.Invoke(response.IsSuccessStatusCode);
			});
			yield return null;
		}
	}
}
