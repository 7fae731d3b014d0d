// The start, standing in for the Unity player: it does Unity's part and no more. It builds the root
// objects of the first scene (SceneMain) that the code looks up, with `_ViewController` starting at
// ViewAppStart, starts the backend stand-in on 127.0.0.1 and runs the frame loop. Typed commands on
// standard input stand in for screen, mouse and keyboard:
//   show               prints the open views with their texts, buttons, toggles and input fields
//   click NAME         presses a button or toggle (or an IMGUI control with that text, or submits an open page's form through its button NAME)
//   type NAME TEXT     fills an input field and ends editing (or, with none of that name, a field of an open page's form)
//   wait SECONDS       lets the frames run (for piped input)
//   page FUNCTION JSON the open page calls the function the code registered with it (e.g. Unity.call) with the JSON
//                      arguments (an array: its items); `show` lists the calls the code made into the page
//   quit               ends
// click and type wait up to ten seconds of frames for NAME to appear.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Player
{
    const float CommandTimeout = 10f;

    /// <summary>Scene name -> the root objects (name, components) that the code looks up in it.</summary>
    static readonly Dictionary<string, KeyValuePair<string, Type[]>[]> scenes = new Dictionary<string, KeyValuePair<string, Type[]>[]>
    {
        ["SceneMain"] = new[]
        {
            Root("_ViewController", typeof(UView.ViewController)),
            Root("EventSystem", typeof(EventSystem)),
            Root("Main Camera", typeof(Camera)),
            Root("UnityOverlay", typeof(UnityOverlay)),
            // Nothing looks this one up: the scene holds it, and no code opens it (ToggleVisibility is false).
            Root("DebugMenu", typeof(utils.GameDebugMenuService)),
        },
        ["SceneUMA"] = new[]
        {
            Root("UMAGenerator", typeof(UMA.UMAGeneratorBase)),
            Root("UMASlots", typeof(TORLAVAN.UMA.UMASlotLibrary)),
            Root("UMAOverlays", typeof(TORLAVAN.UMA.UMAOverlayLibrary)),
        },
        ["SceneActivityRCFSet"] = new[] { Root("RCFActivitySet", typeof(TORLAVAN.IXVALIN.RCFActivitySetController)) },
        ["SceneOverlayResults"] = new[] { Root("ResultsGuide", typeof(TORLAVAN.UMA.UMACharacterController)), Root("CameraCharacter", typeof(Camera)) },
    };

    /// <summary>"Type.field" -> the subclass of the field's type that the prefab holds there.</summary>
    static readonly Dictionary<string, Type> prefabs = new Dictionary<string, Type>
    {
        ["OverlayOIDCLogin.browser"] = typeof(TORLAVAN.OIDC.OIDCBrowser),
        ["BrowserManager.browserPrefab"] = typeof(TORLAVAN.IXVALIN.BrowserSprite),
        ["TeacherTimer.addSecondButton"] = typeof(TeacherTimerButton), ["TeacherTimer.addMinuteButton"] = typeof(TeacherTimerButton),
        ["TeacherTimer.removeSecondButton"] = typeof(TeacherTimerButton), ["TeacherTimer.removeMinuteButton"] = typeof(TeacherTimerButton),
    };

    /// <summary>"Type.field" -> how many items the prefab holds in that array (the error popup's layouts for 1, 2 and 3 buttons, a medal per Medal, a book's 4 page buttons, two texts a digit).</summary>
    static readonly Dictionary<string, int> arrays = new Dictionary<string, int>
    {
        ["ErrorUI.buttonUIs"] = 3, ["ErrorButtonUI.buttons"] = 3, ["ErrorButtonUI.buttonTexts"] = 3,
        ["OverlayResults._spriteMedals"] = 6,
        ["OverlayBookSpreadView.PageButtons"] = 4, ["TimerDigits.minuteDigits"] = 2, ["TimerDigits.secondDigits"] = 2,
        ["TeacherTimer.timerTextMin10"] = 2, ["TeacherTimer.timerTextMin"] = 2, ["TeacherTimer.timerTextSec10"] = 2, ["TeacherTimer.timerTextSec"] = 2,
    };

    /// <summary>"Type.field" whose object the prefab keeps in a container of its own (the activity HUD shows and hides its buttons' containers).</summary>
    static readonly string[] wrapped = new[] { "Pause", "Back", "Next", "Done", "CheckAnswers", "OneByOne", "All", "Replay", "TryAgain" }.Select(b => "ActivityHUDStudent.button" + b).ToArray();

    /// <summary>Type -> builds the content its prefab holds beyond placeholders.</summary>
    static readonly Dictionary<Type, Action<MonoBehaviour>> builders = new Dictionary<Type, Action<MonoBehaviour>>
    {
        [typeof(TORLAVAN.Student.View.OverlayStudentSettings)] = v => Tabs(v, ("Toggle_Settings", null), ("Toggle_Join_Class", typeof(JoinClassUI)), ("Toggle_My_Courses", typeof(ActivateCourseUI))),
    };

    /// <summary>Fills the view's toggleSet: for each tab a toggle named after it and the panel it shows, holding the tab's component.</summary>
    static void Tabs(MonoBehaviour view, params (string name, Type panel)[] tabs)
    {
        const System.Reflection.BindingFlags field = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
        var list = (System.Collections.IList)view.GetType().GetField("toggleSet", field).GetValue(view);
        foreach (var tab in tabs)
        {
            object item = Activator.CreateInstance(list.GetType().GetGenericArguments()[0]);
            GameObject toggle = new GameObject(tab.name), panel = new GameObject(tab.name + "Panel");
            toggle.transform.SetParent(view.transform, false);
            panel.transform.SetParent(view.transform, false);
            item.GetType().GetField("toggle", field).SetValue(item, toggle.AddComponent<Toggle>());
            item.GetType().GetField("activates", field).SetValue(item, panel);
            if (tab.panel != null)
                panel.AddComponent(tab.panel);
            list.Add(item);
        }
    }

    static KeyValuePair<string, Type[]> Root(string name, params Type[] components)
    {
        return new KeyValuePair<string, Type[]>(name, components);
    }

    public Backend.BackendServer Backend { get; private set; }

    /// <summary>Builds the first scene and, unless told not to, starts the backend stand-in; the frames run through Step.</summary>
    public static Player Start(string dataRoot, bool withBackend = true)
    {
        Engine.Reset();
        Engine.DataRoot = dataRoot;
        Engine.SceneTable.Clear();
        foreach (var scene in scenes)
            Engine.SceneTable[scene.Key] = scene.Value.ToList();
        foreach (var prefab in prefabs)
            Engine.PrefabFields[prefab.Key] = prefab.Value;
        foreach (var array in arrays)
            Engine.PrefabArrays[array.Key] = array.Value;
        Engine.PrefabWrapped.UnionWith(wrapped);
        foreach (var builder in builders)
            Engine.PrefabBuilders[builder.Key] = builder.Value;
        Player player = new Player();
        // StreamingAssets: each folder there is the zip the code reads (RCFPlayer/ -> RCFPlayer.zip).
        foreach (string folder in Directory.GetDirectories(Application.streamingAssetsPath))
            if (!File.Exists(folder + ".zip"))
                System.IO.Compression.ZipFile.CreateFromDirectory(folder, folder + ".zip", System.IO.Compression.CompressionLevel.Optimal, true);
        if (withBackend)
            player.Backend = global::Backend.BackendServer.StartFromSettings(dataRoot);
        SceneManager.LoadScene("SceneMain");
        GameObject controller = GameObject.Find("_ViewController");
        controller.tag = "GameController";
        controller.GetComponent<UView.ViewController>().startingLocation = "ViewAppStart";
        GameObject.Find("Main Camera").tag = "MainCamera";
        return player;
    }

    public void Step(float deltaTime)
    {
        Engine.Step(deltaTime);
    }

    /// <summary>Runs frames of the given length until the condition holds or the time is spent.</summary>
    public bool RunUntil(Func<bool> condition, float seconds, float deltaTime = 0.1f)
    {
        for (float t = 0f; t < seconds; t += deltaTime)
        {
            if (condition())
                return true;
            Step(deltaTime);
            Thread.Sleep(1);
        }
        return condition();
    }

    public void Quit()
    {
        Engine.Quit();
        Backend?.Stop();
    }

    /// <summary>Runs one typed command on frames of a fixed length (for tests) and returns what it prints.</summary>
    public string Execute(string line)
    {
        string output = null;
        float waited = 0f;
        while (!TryExecute(line, waited, out output))
        {
            Step(0.1f);
            Thread.Sleep(1);
            waited += 0.1f;
        }
        return output;
    }

    /// <summary>
    /// Runs a typed command if it can run now. False when it waits: for its target to appear (up to
    /// ten seconds) or, for `wait`, for the seconds to pass.
    /// </summary>
    public bool TryExecute(string line, float waited, out string output)
    {
        output = "";
        string[] parts = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0)
            return true;
        switch (parts[0])
        {
            case "show":
                output = Show();
                return true;
            case "click" when parts.Length > 1:
                return Click(line.Trim().Substring(6).Trim(), waited, out output);
            case "type" when parts.Length > 2:
                return Type(parts[1], parts[2], waited, out output);
            case "page" when parts.Length > 2:
                return Page(parts[1], parts[2], waited, out output);
            case "wait" when parts.Length > 1:
                return waited >= float.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture);
            case "quit":
                Application.Quit();
                return true;
            default:
                output = "unknown command: " + line + "\n";
                return true;
        }
    }

    /// <summary>The open location, then the overlays in the order they were opened.</summary>
    static IEnumerable<GameObject> OpenViews()
    {
        UView.ViewController controller = UnityEngine.Object.FindObjectOfType<UView.ViewController>();
        if (controller == null)
            return new GameObject[0];
        return new[] { controller.currentLocation }.Concat(controller.showingOverlays).Where(v => v != null).Select(v => v.gameObject);
    }

    /// <summary>The pages of the browsers that the open views host, last opened first.</summary>
    static IEnumerable<ZenFulcrum.v3.EmbeddedBrowser.Browser> OpenPages()
    {
        return OpenViews().Reverse().SelectMany(v => v.GetComponentsInChildren<TORLAVAN.IXVALIN.BrowserManager>()).Select(m => m.browser).Where(b => b != null && b.PageText != null);
    }

    static T Get<T>(GameObject go) where T : Component
    {
        return go.GetComponents<T>().FirstOrDefault();
    }

    /// <summary>Active objects by name, the views last opened first.</summary>
    static GameObject FindActive(string name)
    {
        foreach (GameObject view in OpenViews().Reverse())
            foreach (Transform t in view.GetComponentsInChildren<Transform>())
                if (t.gameObject.name == name)
                    return t.gameObject;
        return GameObject.Find(name);
    }

    static string Label(GameObject go)
    {
        Text text = go.GetComponentsInChildren<Text>().FirstOrDefault(t => !string.IsNullOrEmpty(t.text));
        return text != null ? " \"" + text.text + "\"" : "";
    }

    public static string Show()
    {
        StringBuilder sb = new StringBuilder();
        foreach (GameObject view in OpenViews().Concat(UnityEngine.Object.FindObjectsOfType<TORLAVAN.Student.View.Components.ActivityHUDStudent>().Select(h => h.gameObject)))
        {
            sb.AppendLine("== " + view.name);
            foreach (Transform t in view.GetComponentsInChildren<Transform>())
            {
                GameObject go = t.gameObject;
                if (Get<Button>(go) is Button b)
                    sb.AppendLine("  [button " + go.name + "]" + Label(go) + (b.interactable ? "" : " (disabled)"));
                else if (Get<Toggle>(go) is Toggle tg)
                    sb.AppendLine("  [toggle " + go.name + " " + (tg.isOn ? "on" : "off") + "]" + Label(go));
                else if (Get<InputField>(go) is InputField input)
                    sb.AppendLine("  [input " + go.name + ": " + input.text + "]");
                else if (Get<Text>(go) is Text text && !string.IsNullOrEmpty(text.text) && !go.GetComponentsInParent<Button>().Any())
                    sb.AppendLine("  " + go.name + ": " + text.text.Replace("\n", " / "));
                else if (Get<TMPro.TMP_Text>(go) is TMPro.TMP_Text tmp && !string.IsNullOrEmpty(tmp.text) && !go.GetComponentsInParent<Button>().Any())
                    sb.AppendLine("  " + go.name + ": " + tmp.text.Replace("\n", " / "));
            }
            foreach (TORLAVAN.IXVALIN.BrowserManager manager in view.GetComponentsInChildren<TORLAVAN.IXVALIN.BrowserManager>())
                if (manager.browser != null && manager.browser.PageText != null)
                {
                    var page = manager.browser;
                    foreach (string field in page.FormInputs)
                        sb.AppendLine("  [page input " + field + ": " + (page.FormValues.TryGetValue(field, out string v) ? v : "") + "]");
                    foreach (var button in page.FormButtons)
                        sb.AppendLine("  [page button " + button.Key + "] \"" + button.Value + "\"");
                    if (page.PageError != null)
                        sb.AppendLine("  page error: " + page.PageError);
                }
        }
        foreach (string control in GUI.Drawn)
            sb.AppendLine("  (gui) " + control);
        foreach (var browser in UnityEngine.Object.FindObjectsOfType<ZenFulcrum.v3.EmbeddedBrowser.Browser>().Where(b => b.FunctionCalls.Count > 0))
            sb.AppendLine("  (page calls) " + string.Join(", ", browser.FunctionCalls.TakeLast(12).Select(c => c.Key + "(" + string.Join(",", c.Value.Select(a => a.AsJSON)) + ")")));
        return sb.ToString();
    }

    /// <summary>The page of the latest ready browser calls the code's function FUNCTION with the JSON arguments.</summary>
    bool Page(string function, string json, float waited, out string output)
    {
        output = "";
        var browser = UnityEngine.Object.FindObjectsOfType<ZenFulcrum.v3.EmbeddedBrowser.Browser>().LastOrDefault(b => b.IsReady);
        if (browser == null && waited < CommandTimeout)
            return false;
        try
        {
            var args = Newtonsoft.Json.Linq.JToken.Parse(json);
            browser.SendFromPage(function, (args as Newtonsoft.Json.Linq.JArray ?? new Newtonsoft.Json.Linq.JArray(args)).Select(a => new ZenFulcrum.v3.EmbeddedBrowser.JSONNode(a)).ToArray());
        }
        catch (Exception e)
        {
            output = "page: " + e.Message + "\n";
        }
        return true;
    }

    bool Click(string name, float waited, out string output)
    {
        output = "";
        GameObject go = FindActive(name);
        if (go != null)
            ExecuteEvents.Execute(go, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
        else if (GUI.Drawn.Any(c => c.Contains(name)))
            GUI.Click(name);
        else if (OpenPages().Any(p => p.Submit(name)))
            return true;
        else if (waited < CommandTimeout)
            return false;
        else
            output = "not found: " + name + "\n";
        return true;
    }

    bool Type(string name, string text, float waited, out string output)
    {
        output = "";
        GameObject go = FindActive(name);
        InputField input = go == null ? null : Get<InputField>(go);
        if (input == null)
        {
            if (OpenPages().Any(p => p.FillField(name, text)))
                return true;
            if (waited < CommandTimeout)
                return false;
            output = "not found: " + name + "\n";
            return true;
        }
        input.text = text;
        input.DeactivateInputField();
        return true;
    }

    public static int Main(string[] args)
    {
        int at = Array.IndexOf(args, "--data");
        string dataRoot = at >= 0 && at + 1 < args.Length ? args[at + 1]
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "Program");
        Directory.CreateDirectory(dataRoot);
        Player player = Start(dataRoot, !args.Contains("--offline"));
        var commands = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
                commands.Add(line);
            commands.Add("quit");
        }) { IsBackground = true }.Start();

        Stopwatch clock = Stopwatch.StartNew();
        double last = 0;
        string pending = null;
        double pendingSince = 0;
        while (!Engine.QuitRequested)
        {
            double now = clock.Elapsed.TotalSeconds;
            while (pending != null || commands.TryTake(out pending))
            {
                if (!player.TryExecute(pending, (float)(now - pendingSince), out string output))
                    break;
                Console.Out.Write(output);
                Console.Out.Flush();
                pending = null;
                pendingSince = now;
            }
            if (pending == null)
                pendingSince = now;
            player.Step((float)(now - last));
            last = now;
            Thread.Sleep(16);
        }
        player.Quit();
        return 0;
    }
}
