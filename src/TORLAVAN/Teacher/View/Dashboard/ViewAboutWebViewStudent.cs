using Newtonsoft.Json.Linq;
using TORLAVAN.Model;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.RCF;
using TORLAVAN.Teacher.View.Admin;
using TORLAVAN.View;
using UnityEngine;
using UnityEngine.UI;

namespace TORLAVAN.Teacher.View.Dashboard{
	public class ViewAboutWebViewStudent : TORLAVAN.View.AbstractTORLAVANView
	{
		[SerializeField] private BrowserManager browser;
		[SerializeField] private Camera uiCamera;
		

		protected void Awake()
		{

			// The camera is assigned only once the browser raises EventInitialised. Subscribing in
			// Awake attaches the handler before Start runs.
			browser.EventInitialised += HandleInitialised;
			Debug.Log("SUBSCRIBE CALLBACKS!");

		}

		protected void Start()
		{
			// The WebView is always behind the UI Camera so the background color needs to be opaque.
			uiCamera.backgroundColor = Color.white;
		}

		private void HandleInitialised()
		{
			browser.SetCamera(uiCamera);
		}
    }
	
}
