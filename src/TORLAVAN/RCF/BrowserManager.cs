/*
 * Hosts one embedded web browser and bridges it to Unity events. StartBrowser creates the browser
 * from a prefab, applies margins, wires the load, fetch-error, certificate-error and sad-tab
 * callbacks, registers the JavaScript function Unity.call, and installs a web-resource handler for
 * local content. Several members assume StartBrowser has already run. Messages from page script
 * pass through HandleJSCallback into the virtual HandleMessage, while loads and errors are raised
 * as C# events. Subclasses customise behaviour through the protected virtual hooks. OnDestroy
 * detaches the callbacks, blanks the page and destroys the browser object.
 */
using System;
using UnityEngine;


using ZenFulcrum.v3.EmbeddedBrowser;
using System.Collections;








namespace TORLAVAN.RCF
{
    public class BrowserManager : MonoBehaviour
    {
        /// <summary>
        /// Mobile Safari user-agent string exposed as a public constant.
        /// </summary>
        public const string kUserAgent = @"Mozilla/5.0 (iPhone; CPU iPhone OS 7_1_2 like Mac OS X) AppleWebKit/537.51.2 (KHTML, like Gecko) Version/7.0 Mobile/11D257 Safari/9537.53";

        /// <summary>
        /// Event: When the RCFLoader has loaded and is initilised this is called
        /// </summary>
        public event Action EventInitialised = () => { };
        /// <summary>
        /// Event: Error handler. Will call when app has errors, with JSON string as param.
        /// </summary>
        public event Action<string> EventError = _ => { };
        /// <summary>
        /// Event: This will fire if a resource fails to load during an activity and return the full Uri
        /// </summary>
        public event Action<string> EventResourceError = _ => { };

        /// <summary>
        /// StartBrowser instantiates this prefab. It must be a BrowserSprite, because the margin
        /// code casts to that type and would throw on a null cast result.
        /// </summary>
        [SerializeField]
        private Browser browserPrefab;



        /// <summary>
        /// Null until StartBrowser runs. Resize, SetCamera, LoadUrl and CallJavascript use it
        /// without a null check.
        /// </summary>
        public Browser browser { get; private set; }

        protected int marginLeft;

        protected int marginRight;

        protected int marginTop;

        protected int marginBottom;

        protected string dataPath;

        protected UnityOverlay overlay;

        public bool IsInteractable { get; private set; }

        /// <summary>
        /// Raised from HandleLoaded before OnLoaded. The no-op initialisers on this and the other
        /// events let them be invoked without a null check.
        /// </summary>
        public event Action EventUrlLoaded = () => { };














        /// <summary>
        /// Keeps the margins and overlay, replaces any existing browser, wires the browser
        /// callbacks, and installs a process-wide web-resource handler.
        /// </summary>
        public void StartBrowser(int width, int height, string contentPath, string cachePath, UnityOverlay overlay, int marginLeft, int marginRight, int marginTop, int marginBottom, bool isRCFLoader)
        {
            this.overlay = overlay;


            IsInteractable = true;

            this.marginLeft = marginLeft;
            this.marginRight = marginRight;
            this.marginTop = marginTop;
            this.marginBottom = marginBottom;

            Debug.Log("<color=green>" + UnityEngine.Time.realtimeSinceStartup.ToString() + " Start browser</color>");

            if (browser != null)
            {
                // A second call destroys the earlier browser, so one manager drives at most one
                // instance.
                Destroy(browser.gameObject);
            }

            browser = Instantiate<Browser>(browserPrefab);



            (browser as BrowserSprite).marginLeft = this.marginLeft;
            (browser as BrowserSprite).marginRight = this.marginRight;
            (browser as BrowserSprite).marginTop = this.marginTop;
            (browser as BrowserSprite).marginBottom = this.marginBottom;


            //Callbacks
            browser.onLoad += HandleLoadedCallback;
            browser.onFetchError += HandleErrorCallback;
            browser.onCertError += HandleErrorCallback;
            browser.onSadTab += HandleOnSad;

            // DispatchInit runs once the browser reports ready, and it raises EventInitialised.
            browser.WhenReady(DispatchInit);



            // Page script calling Unity.call reaches HandleJSCallback, with its arguments as a
            // JSON array.
            browser.RegisterFunction("Unity.call", HandleJSCallback);

            // webResources is static on BrowserNative, so the most recent StartBrowser call sets
            // it for the whole process.
            BrowserNative.webResources = new RCFWebResources(contentPath, cachePath, HandleFailedToLoadResource);

            dataPath = "localGame://";
            SetPaths(dataPath);

            ToggleInteractable(true);
        }

        public void Resize(int marginLeft, int marginRight, int marginTop, int marginBottom)
        {
            this.marginLeft = marginLeft;
            this.marginRight = marginRight;
            this.marginTop = marginTop;
            this.marginBottom = marginBottom;
            (browser as BrowserSprite).marginLeft = this.marginLeft;
            (browser as BrowserSprite).marginRight = this.marginRight;
            (browser as BrowserSprite).marginTop = this.marginTop;
            (browser as BrowserSprite).marginBottom = this.marginBottom;
            // Subclasses hook in here to react after the margins change; the base version does
            // nothing.
            ImplementWorkaround();
        }







        protected virtual void ImplementWorkaround() { }

        public void SetVisibility(bool value)
        {

        }

        public void SetInteractable(bool v)
        {


        }

        public void SetCamera(Camera cam)
        {
            // Puts the browser on the ActivityGUI layer and points both rendering and pointer
            // input at the given camera. The prefab needs BrowserSprite and PointerUIMesh
            // components.
            browser.gameObject.layer = LayerMask.NameToLayer("ActivityGUI");

            (browser.GetComponent<BrowserSprite>()).renderCamera = cam;
            (browser.GetComponent<PointerUIMesh>()).viewCamera = cam;
        }

        public virtual void LoadUrl(string url)
        {
            // The renderer is re-enabled here because UnloadUrl hides it.
            browser.GetComponent<Renderer>().enabled = true;
            browser.LoadURL(url, true);
        }

        public void UnloadUrl()
        {
            // Unity's boolean test is false for a destroyed object as well as for null.
            if (browser)
            {
                browser.GetComponent<Renderer>().enabled = false;
                browser.LoadURL("about:blank", true);//We want to load a blank page to prevent attempts to load cached local game resources....some hang ups
            }


            if (overlay != null)
            {
                if (overlay.IsShowing)
                {
                    overlay.Hide();
                }
            }
        }

        public void ToggleInteractable(bool interactionEnabled)
        {


            // Only records the flag; browser input itself is switched by SetInteraction.
            IsInteractable = interactionEnabled;


        }




        public void SetInteractionRect(int left, int top, int right, int bottom)
        {

        }

        public void SetInteraction(bool canInteract = false, int bottomMargin = 100, int topMargin = 0)
        {
            // Does nothing before StartBrowser or after the browser is destroyed.
            if (!browser)
            {
                return;
            }
            



            browser.EnableInput = canInteract;
        }

        private IEnumerator RoutineShowOverlay()
        {
            if (overlay != null)
            {
                // Polls once per frame until the overlay finishes initialising, then shows it.
                while (!overlay.IsInitalised)
                {
                    yield return null;
                }
                overlay.Show();
            }
            else
            {
                Debug.LogError("RCFLoader reports: No Overlay!");
                yield break;
            }


        }

        protected void OnDestroy()
        {
            if (browser == null)
            {
                return;
            }


            // Unsubscribes the same handlers StartBrowser added, before unloading and destroying
            // the browser object.
            browser.onLoad -= HandleLoadedCallback;
            browser.onFetchError -= HandleErrorCallback;
            browser.onCertError -= HandleErrorCallback;
            browser.onSadTab -= HandleOnSad;
            UnloadUrl();
            ToggleInteractable(false);
            if (browser == null)
            {
                return;
            }
            if (browser)
            {
                Destroy(browser.gameObject);
            }

        }

        protected virtual void SetPaths(string dataPath) { }

        protected virtual void DispatchInit()
        {

            // Overrides must call the base version to keep EventInitialised firing.
            EventInitialised();

            Debug.Log("Initialised!");
        }

        protected virtual void HandleMessage(string json) { }


        protected virtual void OnLoaded()
        {

        }

        private void HandleLoaded()
        {
            // Exceptions from EventUrlLoaded subscribers or from OnLoaded are logged here instead
            // of reaching the browser's load callback. A subscriber that throws also stops
            // OnLoaded from running.
            try
            {
                EventUrlLoaded?.Invoke();
                //Finally
                OnLoaded();

            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        protected void HandleLoadedCallback(JSONNode response)
        {
            Debug.Log("[BrowserManager] Loaded html: " + response.AsJSON);
            HandleLoaded();
        }

        /// <summary>
        /// Called when the JS makes a 'Unity.call' and should handle any messages
        /// </summary>
        /// <param name="arg">argument of Unity.call(arg,..)</param>
        protected virtual void HandleJSCallback(JSONNode args)
        {
            Debug.Log("JSCallback: " + args.Value);


            // Uses the first argument of Unity.call. Invalid and Object nodes are rejected, and
            // anything else is read as a percent-encoded string, so %7B%22a%22%3A1%7D reaches
            // HandleMessage as {"a":1}.
            var response = args[0];

            if (response.Type == JSONNode.NodeType.Invalid || response.Type == JSONNode.NodeType.Object)
            {
                Debug.LogError("Invalid or NULL json found from JS");
                return;
            }
            string json = (string)response;
            json = Uri.UnescapeDataString(json);
            HandleMessage(json);
        }

        /// <summary>
        /// Overload this method to handle any network errors etc. in a way that makes sense for where its used
        /// </summary>
        /// <param name="obj">Error message received</param>
        protected virtual void HandleErrorCallback(JSONNode obj)
        {
            // Fetch and certificate errors both arrive here. EventError subscribers receive the
            // error node's ToString text.
            Debug.LogErrorFormat("[RCFLoader] Error: {0}", obj.AsJSON);
            EventError(obj.ToString());
        }

        private void HandleOnSad()
        {
            Debug.LogError("Browser threw an OnSad! This is very bad.");
        }

        private void HandleOnFetch(JSONNode obj)
        {
            Debug.Log("On Fetch received: " + obj.AsJSON);
        }

        /// <summary>
        /// Called when we try to load a resource (i.e. load an image included inside an html) and it fails
        /// </summary>
        /// <param name="resourcePath"> Can be local path e.g {contentDirectory}RCF/rcfprefabs/0123/0/word/bounce/images/test.png OR an online URL</param>
        protected virtual void HandleFailedToLoadResource(string resourcePath)
        {
            // StartBrowser passes this to RCFWebResources, so resource failures surface here as
            // EventResourceError.
            EventResourceError(resourcePath);
        }

        protected void CallJavascript(string function, params JSONNode[] parameters)
        {
            // Needs a started browser; the parameters are forwarded unchanged to the page
            // function.
            browser.CallFunction(function, parameters);
        }



    }
}
