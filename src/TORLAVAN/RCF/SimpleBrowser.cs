/*
 * Shows a fixed local HTML page inside a UI viewport. Awake measures the viewport in screen pixels
 * and starts the browser centred horizontally with matching margins. DispatchInit extracts a zip
 * from streaming assets into the cache and loads the named HTML file from there, and OnLoaded then
 * passes the platform and version to the page. Click messages from the page open their response
 * text as a URL.
 */
using UnityEngine;
using UnityEngine.UI;
using TORLAVAN.Model;
using ZenFulcrum.v3.EmbeddedBrowser;
using System.IO;

namespace TORLAVAN.RCF
{
	public class SimpleBrowser : BrowserManager
	{
		/// <summary>
		/// Pixels from the top of the screen down to rect's origin in screen space; e.g. a
		/// 1080-pixel screen and an origin y of 400.4 give 1080 - 400 = 680.
		/// </summary>
		public int InteractionAreaHeight
		{
			get
			{
				var middlePoint = rect.TransformPointFromRectTransformToScreenSpace(cameraUI, Vector3.zero);
				return UnityEngine.Screen.height - Mathf.RoundToInt(middlePoint.y);
			}
		}
		[SerializeField] private RectTransform rect;
		[SerializeField] private RectTransform viewportRect;
		[SerializeField] private Camera cameraUI;
		[SerializeField] private UnityOverlay overlayManager;
		[SerializeField] private string streamingAssetsFileName = "tos.zip";
		[SerializeField] private string htmlName = "tos";
		[SerializeField] private Image background;
		[SerializeField] private Camera renderCamera;

		int width;
		int height;

		protected void Awake()
		{
			string streamingAssetsPath = Application.streamingAssetsPath;
			string cachePath = ApplicationProxy.instance.CacheDataPath;

			var rectBounds = viewportRect.rect;
			var min = viewportRect.TransformPointFromRectTransformToScreenSpace(cameraUI, rectBounds.min);
			var max = viewportRect.TransformPointFromRectTransformToScreenSpace(cameraUI, rectBounds.max);


			width = (int)(max.x - min.x);
			height = (int)(max.y - min.y);


			// The same centred margin is passed for left and right; e.g. a 1920 screen and a 1200
			// width give 360 each. The bottom and top margins come from the viewport's own
			// corners.
			int marginLeft = Mathf.RoundToInt((Screen.width - width) / 2f);
			int marginBottom = Mathf.RoundToInt(min.y);
			int marginTop = Screen.height - Mathf.RoundToInt(max.y);


			StartBrowser(width, height, streamingAssetsPath, cachePath, overlayManager, marginLeft, marginLeft, marginTop, marginBottom, false);
		}

		protected override void DispatchInit()
		{
			base.DispatchInit();
			ToggleInteractable(true);
			// Resized to the measured viewport size rather than the full screen.
			browser.Resize(width, height);

			StreamingAssetsProxy.instance.LoadZipFromStreamingAssets(streamingAssetsFileName, ApplicationProxy.instance.CacheDataPath, (success) =>
			{
				string url = "file://" + Path.Combine(ApplicationProxy.instance.CacheDataPath, htmlName + ".html");
				LoadUrl(url);
			});
		}

		protected override void OnLoaded()
		{
			base.OnLoaded();
			string platform = RCFConstants.Platform == PlatformType.Desktop ? "desktop" : "mobile";
			Debug.Log("Platform type: " + platform);
			CallJavascript("main", platform);
			CallJavascript("SetVersion", Model.Data.ApplicationInfo.VersionCode);
		}

		protected override void HandleMessage(string json)
		{
			Debug.Log("Received message: " + json);
			if (json != null)
			{
				var message = new BrowserMessage(json);
				// The raw response text of a click message is opened as a URL by the platform.
				if (message.Name == "click")
				{
					Application.OpenURL(message.ResponseString);
				}
			}
		}
	}
}
