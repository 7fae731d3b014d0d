/*
 * Shows the teacher "About" page in an embedded browser, drawn beneath a header bar. On Awake, any
 * other active objects tagged as browsers are hidden. Start then stacks the UI camera above the
 * browser camera. When the back button is pressed, the hidden browsers are shown again and the
 * overlay closes.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using TORLAVAN.RCF;
using TORLAVAN.Teacher.View.Admin;
using UnityEngine;
using UnityEngine.UI;

namespace TORLAVAN.Teacher.View.Dashboard
{
	public class ViewAboutWebView : TORLAVAN.View.AbstractTORLAVANView
	{
		[Header("Prefabs")]
		[SerializeField] private ComponentTeacherHeader _prefabHeader;

		[SerializeField] private BrowserManager browser;
		[SerializeField] private Camera browserCamera;
		[SerializeField] private Camera uiCamera;
		[SerializeField] private RectTransform canvasRect;
		[SerializeField] private RectTransform interactionArea;

		/// <summary>
		/// Canvas height minus interaction area height, rounded to whole pixels. For example, a
		/// canvas of 1080 and an area of 980 give 100. Each read also writes a log line.
		/// </summary>
		public int InteractionAreaHeight
		{
			get
			{
				float areaHeight = interactionArea.rect.height;

				int viewHeight = Mathf.RoundToInt(canvasRect.rect.height - areaHeight);
				Debug.Log("InteractionArea Height: " + viewHeight + "px");
				return viewHeight;
			}
		}

		private ComponentTeacherHeader TeacherBar;
		private List<GameObject> previousHiddenBrowserGameObjects;
		private const string BROWSER_TAG = "browser";

		protected void Awake()
		{

			browser.EventInitialised += HandleInitialised;
			// The height is read in Awake, so it reflects the rect sizes as they are at that
			// moment.
			browser.SetInteractionRect(0, InteractionAreaHeight, 0, 0);

			// FindGameObjectsWithTag returns only active objects. The list is kept so
			// HandleEventBack can reactivate exactly the set that was hidden here.
			previousHiddenBrowserGameObjects = new List<GameObject>(GameObject.FindGameObjectsWithTag(BROWSER_TAG));
			//Don't hide the browser we can see!
			if (browser.browser != null && browser.browser.gameObject != null)
			{
				previousHiddenBrowserGameObjects.Remove(browser.browser.gameObject);
			}
			SetOtherBrowserVisibility(previousHiddenBrowserGameObjects, false);
		}

		public IEnumerator Start()
		{
			// A camera with higher depth renders later, so the UI camera draws over whatever the
			// browser camera outputs.
			uiCamera.depth = browserCamera.depth + 1;
			Canvas.ForceUpdateCanvases();
			// Waits until the end of the frame after the forced canvas layout, and only then shows
			// the browser.
			yield return new WaitForEndOfFrame();

			browserCamera.backgroundColor = Color.white;
			browser.gameObject.SetActive(true);
		}

		private void HandleInitialised()
		{

			// there is no depthPicking for ZFBrowser so we need to use the depth between 2 cameras
			// to stop the UI camera rendering the native webview. 
			browser.SetCamera(browserCamera);
		}

		private void SetOtherBrowserVisibility(List<GameObject> browserSprites, bool visibility)
		{
			foreach (GameObject o in browserSprites)
			{
				o.SetActive(visibility);
			}
		}

		protected override void OnCreate()
		{
            // The header is parented under the child Canvas, not the view root, so the canvas lays
            // it out.
            TeacherBar = Instantiate(_prefabHeader, GetComponentInChildren<Canvas>().transform, false);
            TeacherBar.Setup(ComponentTeacherHeader.HeaderType.About);
			TeacherBar.EventBack += HandleEventBack;
			TeacherBar.PopupMenuOpenChangedEvent += OnPopupMenuOpenChangedEvent;


            Analytics.AnalyticsTrackerProxy.instance.RegisterScreenView("Teacher About this App");
		}

		protected override void OnHideStart()
		{
			base.OnHideStart();
			Analytics.AnalyticsTrackerProxy.instance.CloseOverlayScreen("Teacher About this App");
		}

        private void OnPopupMenuOpenChangedEvent(bool opened)
        {
        }

		private void HandleEventBack(ComponentTeacherHeader sender)
		{	
			// Brings back the browsers hidden in Awake before the overlay closes.
			SetOtherBrowserVisibility(previousHiddenBrowserGameObjects, true);
			CloseOverlay(this);
		}

		private void DebugCameras()
		{
			// Logs the camera count, then each camera's parent name (when it has one), its name
			// and its depth.
			Camera[] cameras = FindObjectsByType<Camera>(FindObjectsSortMode.None);
			Debug.Log("DebugCameras : " + cameras.Length);
			foreach (Camera cam in cameras)
			{
				if (cam.transform.parent != null)
				{
					Debug.Log(cam.transform.parent.name + " : " + cam.transform.name + " : " + cam.depth);
				}
				else
				{
					Debug.Log(cam.transform.name + " : " + cam.depth);
				}
			}
		}
	}
}
