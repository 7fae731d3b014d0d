// Stand-in for ZenFulcrum Embedded Browser's Browser (a Chromium view): it fetches the page's text (over HTTP, from a
// file or through BrowserNative.webResources), starting on the page it was given, keeps what the code gives it and
// records the calls into the page.
// Nothing is drawn and no script runs: SendFromPage acts as the page, FillField and Submit as its user
// on a plain HTML form; a page function the code calls hands the page's JSON message block to the registered function
// that its body calls, as the page's script would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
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
        private bool _awake;
        private int _loads;

        public event Action<JSONNode> onLoad = _ => { };
        public event Action<JSONNode> onFetchError = _ => { };
        public event Action<JSONNode> onCertError = _ => { };
        public event Action onSadTab = () => { };
        public event Action<Texture2D> afterResize = _ => { };

        /// <summary>The address last asked for; setting it loads that page.</summary>
        public string Url { get => _url; set => LoadURL(value, true); }
        /// <summary>The page the browser starts on (a prefab's browser is given one).</summary>
        [SerializeField] private string _url = "";
        /// <summary>The text of the page last loaded ("" for about:blank).</summary>
        public string PageText { get; private set; }
        /// <summary>True once the browser is up (the frame after it wakes).</summary>
        public bool IsReady { get; private set; }
        public bool EnableInput { get; set; } = true;
        public PointerUIMesh UIHandler { get; set; }
        public Texture2D Texture { get; private set; }
        /// <summary>Every CallFunction so far: the page function's name and its arguments, in order.</summary>
        public List<KeyValuePair<string, JSONNode[]>> FunctionCalls { get; } = new List<KeyValuePair<string, JSONNode[]>>();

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
                if (_loads == 0 && _url != "")
                    LoadURL(_url, true);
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
            string page = PageText ?? "";
            Match body = Regex.Match(page, "function " + Regex.Escape(name) + @"\([^)]*\)\{([^}]*)\}");
            Match block = Regex.Match(page, "<script type=\"application/json\"[^>]*>(.*?)</script>", RegexOptions.Singleline);
            if (body.Success && block.Success)
                foreach (string f in _functions.Keys.Where(f => body.Groups[1].Value.Contains(f + "(")).ToList())
                    Engine.Post(() => SendFromPage(f, block.Groups[1].Value));
        }

        /// <summary>The values typed into the loaded page's form, by field name.</summary>
        public Dictionary<string, string> FormValues { get; } = new Dictionary<string, string>();

        /// <summary>The names of the loaded page's form inputs.</summary>
        public IEnumerable<string> FormInputs => Regex.Matches(PageText ?? "", "<input[^>]*name=\"([^\"]*)\"").Select(m => m.Groups[1].Value);

        /// <summary>The loaded page's form buttons: name, label.</summary>
        public IEnumerable<KeyValuePair<string, string>> FormButtons => Regex.Matches(PageText ?? "", "<button[^>]*name=\"([^\"]*)\"[^>]*>([^<]*)<")
            .Select(m => new KeyValuePair<string, string>(m.Groups[1].Value, WebUtility.HtmlDecode(m.Groups[2].Value)));

        /// <summary>The text of the page's element with id "error", or null.</summary>
        public string PageError => Regex.Match(PageText ?? "", "id=\"error\"[^>]*>([^<]*)<") is Match m && m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value) : null;

        /// <summary>Acts as the user typing into the page's form field; false when the page has none of that name.</summary>
        public bool FillField(string name, string text)
        {
            if (!FormInputs.Contains(name))
                return false;
            FormValues[name] = text;
            return true;
        }

        /// <summary>Acts as the user pressing the form's button: posts the form's fields to its action and loads the answer; false when there is no such button.</summary>
        public bool Submit(string button)
        {
            if (!FormButtons.Any(b => b.Key == button))
                return false;
            string action = WebUtility.HtmlDecode(Regex.Match(PageText, "<form[^>]*action=\"([^\"]*)\"").Groups[1].Value);
            var fields = FormInputs.Select(f => new KeyValuePair<string, string>(f, FormValues.TryGetValue(f, out string v) ? v : ""));
            LoadURL(new Uri(new Uri(_url), action).ToString(), true, new System.Net.Http.FormUrlEncodedContent(fields.Append(new KeyValuePair<string, string>(button, ""))));
            return true;
        }

        public void Resize(int width, int height)
        {
            // Nothing is drawn: the page's texture is 1 to 4096 pixels a side whatever size the layout asks for.
            Texture = new Texture2D(Math.Clamp(width, 1, 4096), Math.Clamp(height, 1, 4096));
            afterResize(Texture);
        }

        public void SetNewWindowHandler(NewWindowAction action, INewWindowHandler handler) { }

        public void ShowDevTools() { }

        /// <summary>
        /// Fetches the page in the background and then fires onLoad ({"status", "url"}) on the frame loop's thread,
        /// or onFetchError ({"error", "url"}) when it can't be had. Only the latest load reports.
        /// </summary>
        public void LoadURL(string url, bool force, System.Net.Http.HttpContent post = null)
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
                    FormValues.Clear();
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
                        using var response = post == null ? await Net.GetAsync(url) : await Net.PostAsync(url, post);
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
