// Stand-in for ZenFulcrum Embedded Browser's Browser (a Chromium view): it fetches the page's text (over HTTP, from a
// file or through BrowserNative.webResources), keeps what the code gives it and records the calls into the page.
// Nothing is drawn and no script runs: SendFromPage and OpenFromPage act as the page.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace ZenFulcrum.v3.EmbeddedBrowser
{
    public class Browser : MonoBehaviour
    {
        public delegate void JSCallback(JSONNode args);

        public enum NewWindowAction { NewBrowser }

        private static readonly System.Net.Http.HttpClient Net = new System.Net.Http.HttpClient();
        private readonly Dictionary<string, JSCallback> _functions = new Dictionary<string, JSCallback>();
        private readonly List<Action> _whenReady = new List<Action>();
        private INewWindowHandler _newWindowHandler;
        private bool _awake;
        private int _loads;

        public event Action<JSONNode> onLoad = _ => { };
        public event Action<JSONNode> onFetchError = _ => { };
        public event Action<JSONNode> onCertError = _ => { };
        public event Action onSadTab = () => { };
        public event Action<Texture2D> afterResize = _ => { };

        /// <summary>The address last asked for; setting it loads that page.</summary>
        public string Url { get => _url; set => LoadURL(value, true); }
        private string _url = "";
        /// <summary>The text of the page last loaded ("" for about:blank).</summary>
        public string PageText { get; private set; }
        /// <summary>True once the browser is up (the frame after it wakes).</summary>
        public bool IsReady { get; private set; }
        public bool EnableInput { get; set; } = true;
        public PointerUIMesh UIHandler { get; set; }
        public int Width { get; private set; } = 512;
        public int Height { get; private set; } = 512;
        public Texture2D Texture { get; private set; }
        /// <summary>Every CallFunction so far: the page function's name and its arguments, in order.</summary>
        public List<KeyValuePair<string, JSONNode[]>> FunctionCalls { get; } = new List<KeyValuePair<string, JSONNode[]>>();
        public bool DevToolsShown { get; private set; }

        protected void Awake()
        {
            if (_awake)
                return;
            _awake = true;
            if (UIHandler == null)
                UIHandler = GetComponent<PointerUIMesh>();
            Engine.Post(() =>
            {
                IsReady = true;
                foreach (var action in _whenReady.ToArray())
                    action();
                _whenReady.Clear();
            });
        }

        /// <summary>Runs the action now when the browser is ready, else once it is.</summary>
        public void WhenReady(Action action)
        {
            if (IsReady)
                action();
            else
                _whenReady.Add(action);
        }

        public void RegisterFunction(string name, JSCallback callback)
        {
            _functions[name] = callback;
        }

        public void CallFunction(string name, params JSONNode[] arguments)
        {
            FunctionCalls.Add(new KeyValuePair<string, JSONNode[]>(name, arguments));
        }

        public void Resize(int width, int height)
        {
            Width = width;
            Height = height;
            Texture = new Texture2D(width, height);
            afterResize(Texture);
        }

        public void SetNewWindowHandler(NewWindowAction action, INewWindowHandler handler)
        {
            _newWindowHandler = handler;
        }

        public void ShowDevTools()
        {
            DevToolsShown = true;
        }

        /// <summary>
        /// Fetches the page in the background and then fires onLoad ({"status", "url"}) on the frame loop's thread,
        /// or onFetchError ({"error", "url"}) when it can't be had. Only the latest load reports.
        /// </summary>
        public void LoadURL(string url, bool force)
        {
            _url = url;
            int load = ++_loads;
            Action<int, string> answer = (status, text) => Engine.Post(() =>
            {
                if (load != _loads || !this)
                    return;
                var result = new JObject { ["url"] = url, ["status"] = status };
                if (status >= 200 && status < 400)
                {
                    PageText = text;
                    onLoad(new JSONNode(result));
                }
                else
                {
                    result["error"] = text;
                    onFetchError(new JSONNode(result));
                }
            });
            // localGame:// is the older form of the local-URL scheme.
            string local = url.StartsWith("localGame://") ? BrowserNative.LocalUrlPrefix + url.Substring("localGame://".Length) : url;
            if (url == "about:blank")
                answer(200, "");
            else if (local.StartsWith(BrowserNative.LocalUrlPrefix))
            {
                if (BrowserNative.webResources == null)
                    answer(0, "No web resources for " + url);
                else
                    BrowserNative.webResources.Request(local, answer);
            }
            else
                Task.Run(async () =>
                {
                    try
                    {
                        if (url.StartsWith("file://"))
                        {
                            answer(200, await File.ReadAllTextAsync(new Uri(url).LocalPath));
                            return;
                        }
                        using var response = await Net.GetAsync(url);
                        answer((int)response.StatusCode, await response.Content.ReadAsStringAsync());
                    }
                    catch (Exception e)
                    {
                        answer(0, e.Message);
                    }
                });
        }

        /// <summary>Acts as the page calling a function the code registered (e.g. "Unity.call"); the callback gets the arguments as an array.</summary>
        public void SendFromPage(string functionName, params JSONNode[] arguments)
        {
            var array = new JArray();
            foreach (var argument in arguments)
                array.Add(argument?.Token?.DeepClone() ?? JValue.CreateUndefined());
            _functions[functionName](new JSONNode(array));
        }

        /// <summary>Acts as the page opening a link in a new window: a new-window handler gets a new browser for it, else this one goes there.</summary>
        public Browser OpenFromPage(string url)
        {
            Browser target = _newWindowHandler != null ? _newWindowHandler.CreateBrowser(this) : this;
            target.LoadURL(url, true);
            return target;
        }
    }

    public interface INewWindowHandler
    {
        Browser CreateBrowser(Browser parent);
    }

    /// <summary>Turns pointer input into browser input; here it only keeps its camera.</summary>
    public class PointerUIMesh : MonoBehaviour
    {
        public Camera viewCamera { get; set; }
    }

    public static class BrowserNative
    {
        public const string LocalUrlPrefix = "https://game.local/";
        /// <summary>Answers the browser's requests for LocalUrlPrefix (and localGame://) addresses.</summary>
        public static WebResources webResources;
    }

    /// <summary>Serves local-URL requests: a subclass answers HandleRequest(id, url) with SendFile.</summary>
    public abstract class WebResources
    {
        private readonly Dictionary<int, Action<int, string>> _pending = new Dictionary<int, Action<int, string>>();
        private int _nextId;

        public abstract void HandleRequest(int id, string url);

        protected void SendFile(int id, FileInfo file, bool forceDownload = false)
        {
            Action<int, string> answer;
            lock (_pending)
            {
                if (!_pending.Remove(id, out answer))
                    return;
            }
            if (file.Exists)
                answer(200, File.ReadAllText(file.FullName));
            else
                answer(404, "Not found: " + file.FullName);
        }

        internal void Request(string url, Action<int, string> answer)
        {
            int id;
            lock (_pending)
            {
                id = ++_nextId;
                _pending[id] = answer;
            }
            HandleRequest(id, url);
        }
    }
}
