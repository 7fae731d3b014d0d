// The start, standing in for the Unity player: it does Unity's part and no more. It builds the root
// objects of the first scene (SceneMain) that the code looks up, with `_ViewController` starting at
// ViewAppStart, starts the backend stand-in on 127.0.0.1 and runs the frame loop. Typed commands on
// standard input stand in for screen, mouse and keyboard:
//   show               prints the open views with their texts, buttons, toggles and input fields
//   click NAME         presses a button or toggle (or an IMGUI control with that text)
//   type NAME TEXT     fills an input field and ends editing
//   wait SECONDS       lets the frames run (for piped input)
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
        },
        ["SceneUMA"] = new[]
        {
            Root("UMAGenerator", typeof(UMA.UMAGeneratorBase)),
            Root("UMASlots", typeof(TORLAVAN.UMA.UMASlotLibrary)),
            Root("UMAOverlays", typeof(TORLAVAN.UMA.UMAOverlayLibrary)),
        },
    };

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
        Player player = new Player();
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
        foreach (GameObject view in OpenViews())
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
            }
        }
        foreach (string control in GUI.Drawn)
            sb.AppendLine("  (gui) " + control);
        return sb.ToString();
    }

    bool Click(string name, float waited, out string output)
    {
        output = "";
        GameObject go = FindActive(name);
        if (go != null)
            ExecuteEvents.Execute(go, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
        else if (GUI.Drawn.Any(c => c.Contains(name)))
            GUI.Click(name);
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
