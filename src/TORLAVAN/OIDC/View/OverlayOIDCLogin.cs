/*
 * Shows the OIDC login view. While it is open, it hides every other active object tagged browser,
 * limits the embedded browser's interactive area, and loads the login URL once the browser has
 * initialised. Awake subscribes to browser events and hides the other browsers. Start puts the UI
 * camera above the browser camera and activates the browser after a frame. OnShowStart queues the
 * URL load for initialisation. DestroyView unsubscribes, re-shows the hidden browsers and resets
 * the cursor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TORLAVAN.Model;
using TORLAVAN.RCF;
using TORLAVAN.View;

using Analytics;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace TORLAVAN.OIDC.View
{
    public class OverlayOIDCLogin : AbstractTORLAVANView
    {
        [Header("Prefabs")] [SerializeField] private BrowserManager browser;

        [SerializeField] private Camera browserCamera;
        [SerializeField] private Camera uiCamera;
        [SerializeField] private RectTransform canvasRect;
        [SerializeField] private RectTransform interactionArea;

        const string BROWSER_TAG = "browser";
        /// <summary>
        /// Browsers hidden in Awake, kept so that DestroyView can reactivate exactly the same
        /// objects.
        /// </summary>
        List<UnityEngine.GameObject> previousHiddenBrowserGameObjects;

        /// <summary>
        /// Canvas height not covered by interactionArea, in canvas units rounded to a whole number;
        /// for example, a 1080 canvas with an 880 area gives 200. Awake passes it as the second
        /// inset of SetInteractionRect.
        /// </summary>
        public int InteractionAreaHeight
        {
            get
            {
                float interactionHeight = interactionArea.rect.height;
                int result = Mathf.RoundToInt(canvasRect.rect.height - interactionHeight);
                Debug.Log("InteractionArea Height: " + result + "px");
                return result;
            }
        }

        protected void Awake()
        {
            browser.EventInitialised += HandleInitialised;
            browser.EventUrlLoaded += HandleUrlLoaded;

            // Setting the interaction area here now instead of when initialised
            browser.SetInteractionRect(0, InteractionAreaHeight, 0, 0);

            // Find all other browsers and disable them.
            this.previousHiddenBrowserGameObjects = GameObject.FindGameObjectsWithTag(BROWSER_TAG).ToList();
            // Don't include the one you're about to use.
            if (this.browser.browser != null && this.browser.browser.gameObject != null)
            {
                this.previousHiddenBrowserGameObjects.Remove(this.browser.browser.gameObject);
            }
            // The tag search returns only active objects, so objects that were already inactive
            // are neither hidden here nor re-shown later.
            SetOtherBrowserVisibility(this.previousHiddenBrowserGameObjects, false);
        }

		public IEnumerator Start()
		{
            // A camera with higher depth renders later, so the UI draws over the browser image.
            this.uiCamera.depth = this.browserCamera.depth + 1;

            // Forces a layout pass and waits one frame before the browser object is activated.
            Canvas.ForceUpdateCanvases();
			yield return new WaitForEndOfFrame();
			this.browserCamera.backgroundColor = Color.white;
			// Delay showing the browser until we are ready
			this.browser.gameObject.SetActive(true);
		}

        void HandleInitialised()
        {
			browser.SetCamera(this.browserCamera);
		}
		void HandleUrlLoaded()
		{
		}

        void SetOtherBrowserVisibility(List<GameObject> browserSprites, bool visibility)
        {
            foreach (var gameObject in browserSprites)
            {
                gameObject.SetActive(visibility);
            }
        }

		protected override void OnShowStart(object data)
		{

			AnalyticsTrackerProxy.instance.RegisterScreenView("OIDC login page", null, null);
			base.OnShowStart(null);

            var url = data as string;
            // The URL is captured now and loaded when initialisation fires; if data is not a
            // string, url is null. This handler is added after the one in Awake, so
            // HandleInitialised sets the camera before the load starts.
            browser.EventInitialised += new Action(delegate ()
            {
                browser.LoadUrl(url);
            });
        }

		void OnPopupMenuOpenChangedEvent(bool opened)
		{
		}

        /// <summary>
        /// Logs each camera's name and depth, prefixed by its parent's name when it has a parent,
        /// to check render order.
        /// </summary>
        private void DebugCameras()
        {
            Camera[] cams = Camera.FindObjectsByType<Camera>(FindObjectsSortMode.None);
            Debug.Log("DebugCameras : " + cams.Length);
            foreach (Camera cam in cams)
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

        public override void DestroyView()
        {
            // Unsubscribes before re-showing the other browsers and running base teardown. Passing
            // null as the cursor texture restores the default cursor.
            browser.EventInitialised -= HandleInitialised;
            browser.EventUrlLoaded -= HandleUrlLoaded;
            SetOtherBrowserVisibility(this.previousHiddenBrowserGameObjects, true);
            base.DestroyView();

            Cursor.SetCursor(null, new Vector2(0, 0), CursorMode.Auto);
        }
    }
}
