/*
 * Hosts the OpenID Connect sign-in page in an embedded browser sized to a UI viewport, and hands
 * the tokens it returns to the user model. Awake measures the viewport in screen pixels, derives
 * margins and starts the browser. Once the base class reports initialisation, the browser is made
 * interactable and resized. Once the page loads, a JavaScript callback is registered and the
 * page's entry functions are called. A message passed to HandleMessage is parsed into an
 * OIDCBrowserMessage, and one named Tokens passes the access and refresh tokens to UserProxy.
 * Pages that ask for a new window are opened with the system's URL handler instead.
 */
using Newtonsoft.Json.Linq;
using TORLAVAN.Model;
using TORLAVAN.RCF;
using System;
using UnityEngine;
using UnityEngine.UI;
using ZenFulcrum.v3.EmbeddedBrowser;

namespace TORLAVAN.OIDC
{
	public class OIDCBrowser : BrowserManager
	{
		[SerializeField] private RectTransform rect;
		[SerializeField] private RectTransform viewportRect;
		[SerializeField] private Camera cameraUI;
		[SerializeField] private UnityOverlay overlayManager;
		[SerializeField] private Image background;
		[SerializeField] private Camera renderCamera;

		/// <summary>
		/// Distance in pixels from the top of the screen down to rect's bottom-left corner, since
		/// screen y counts up from the bottom; for example, on a 1080-pixel screen a corner at y
		/// 200 gives 880.
		/// </summary>
		public int InteractionAreaHeight
		{
			get
			{
				var bottomLeft = rect.TransformPointFromRectTransformToScreenSpace(cameraUI, Vector3.zero);
				return Screen.height - Mathf.RoundToInt(bottomLeft.y);
			}
		}

        /// <summary>
        /// Viewport size in screen pixels, measured in Awake and reused in DispatchInit to resize
        /// the browser.
        /// </summary>
        int width;
        int height;

		protected void Awake()
		{
			WebviewManager.MakeWebviewInteractable();
			this.gameObject.AddComponent<OIDCBrowserNewWindowHandler>();
			string path = Application.streamingAssetsPath;
			string unityOverlayResourcesFolder = Application.streamingAssetsPath;
			var worldCorners = viewportRect.rect;
			// Both corners of the rect are converted through the UI camera, so width and height
			// are in screen pixels rather than canvas units.
			var min = viewportRect.TransformPointFromRectTransformToScreenSpace(cameraUI, worldCorners.min);
			var max = viewportRect.TransformPointFromRectTransformToScreenSpace(cameraUI, worldCorners.max);
			width = (int)(max.x - min.x);
			height = (int)(max.y - min.y);

			// The viewport is treated as horizontally centred, so the same margin is used on the
			// left and right; for example, a 1920 screen and a 1600 viewport give 160 on each
			// side. topMargin is the viewport's lower edge and bottomMargin is the gap between its
			// upper edge and the screen top, both measured with y counting up from the bottom.
			int leftRightMargin = Mathf.RoundToInt((Screen.width - width)/2f);
			int topMargin = Mathf.RoundToInt(min.y);
			int bottomMargin = Screen.height - Mathf.RoundToInt(max.y);
			StartBrowser(width, height, path, unityOverlayResourcesFolder, this.overlayManager, leftRightMargin, leftRightMargin, bottomMargin, topMargin, false);
		}

		void Start()
		{
		}

		protected override void DispatchInit()
		{
			// Runs after base initialisation, so the browser exists before it is made interactable
			// and resized to the size measured in Awake.
			base.DispatchInit();
			this.ToggleInteractable(true);

            // Set to exact size on generation.
			browser.Resize(width, height);
		}

		protected override void OnLoaded()
		{
			base.OnLoaded();
			Debug.Log("[OpenID] Browser Loaded");
			string osTpe = "mobile";

			osTpe = "desktop";

			// The callback is registered before the page functions run, so the page can already
			// reply through Unity.call. main receives the platform string, which is always desktop
			// here, and retriveToken runs after it.
			browser.RegisterFunction("Unity.call", new Browser.JSCallback(HandleJSCallback));
			CallJavascript("main", new JSONNode[] { osTpe });
			CallJavascript("retriveToken");
		}
		protected override void HandleMessage(string json)
		{
			if (json == null)
			{
				return;
			}
			Debug.Log("[OpenID]JS Call Received");
			OIDCBrowserMessage message = new OIDCBrowserMessage(json);

			// Unparseable JSON produces an invalid message, and this method ignores it.
			if (message.Valid)
			{
				if (message.Name == "Tokens")
				{
					// Returns input to the Unity UI, then passes the accessToken and refreshToken
					// fields of the response to the login. The user flag is always true here.
					WebviewManager.MakeUIInteractable();
					bool isSolrarelUser = true;
					Debug.Log("Is SOLRAREL User: " + isSolrarelUser.ToString());
					UserProxy.instance.OnOIDCLogin(message.Response.SelectToken("$.accessToken").ToString(), message.Response.SelectToken("$.refreshToken").ToString(), isSolrarelUser, true);
				}

			}

		}
	}

	/// <summary>
	/// Parses a page message of the form {name, response}. If the name is missing, ToString throws
	/// on null; the exception is caught, logged with the JSON, and marks the message invalid. If
	/// the response is missing, Response is left null while Valid stays true.
	/// </summary>
	public class OIDCBrowserMessage
	{
		public readonly bool Valid;
		public readonly string Name;
		public readonly JToken Response;

		public OIDCBrowserMessage(string json)
		{
			try
			{
				// Parse Client Message
				JObject obj = JObject.Parse(json);

				this.Name = obj.SelectToken("$.name").ToString();
				this.Response = obj.SelectToken("$.response");
				this.Valid = true;
			}
			catch (Exception e)
			{
				Debug.LogError("Exception: " + e + "\njson:\n" + json);
				this.Valid = false;
			}
		}
	}

	/// <summary>
	/// Replaces each new-window request with a temporary Browser. It waits until that browser has a
	/// URL, opens the URL with the operating system's handler, and then destroys the temporary
	/// object. CreateBrowser destroys the previous popup first, so one popup object exists at a
	/// time.
	/// </summary>
	[RequireComponent(typeof(Browser))]
	public class OIDCBrowserNewWindowHandler : MonoBehaviour, INewWindowHandler
	{
		Browser browser;
		GameObject popup;

		public void Start()
		{
			// Relies on the BrowserManager on the same object already having a browser when Start
			// runs.
			this.GetComponent<BrowserManager>().browser.SetNewWindowHandler(Browser.NewWindowAction.NewBrowser, this);
			Debug.Log(this);
		}

		public Browser CreateBrowser(Browser parent)
		{
			GameObject.Destroy(popup);
			popup = new GameObject("Temp Popup Browser");
			browser = popup.AddComponent<Browser>();

			// Started on the popup's own Browser component, so destroying the popup in a later
			// CreateBrowser call also ends this wait.
			browser.StartCoroutine(OpenInDefaultBrowser());

			return browser;
		}

		System.Collections.IEnumerator OpenInDefaultBrowser()
		{
			// Polls at the end of each frame until the popup has a non-empty URL.
			while (string.IsNullOrEmpty(browser.Url))
			{
				yield return new WaitForEndOfFrame();
			}

			Application.OpenURL(browser.Url);
			GameObject.Destroy(popup);
		}

	}

}
