using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh data folder and the log of one run of the Player.</summary>
public sealed class Run : System.IDisposable
{
    public readonly string DataRoot;
    public readonly List<string> Log = new List<string>();
    public readonly Player Player;

    /// <summary>A new start: pass the DataRoot of a disposed run to start again on the same machine.</summary>
    public Run(bool withBackend = true, string dataRoot = null)
    {
        DataRoot = dataRoot ?? Path.Combine(Path.GetTempPath(), "program-tests", Path.GetRandomFileName());
        Debug.Verbose = false;
        // A new start is a new process: the proxies of an earlier run and its "quitting" flag are gone.
        foreach (string field in new[] { "quitting", "lookup" })
            typeof(TORLAVAN.Model.AbstractProxy).GetField(field, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, field == "quitting" ? false : null);
        typeof(UpgradeScreen).GetProperty("UpgradeScreenWasShown").SetValue(null, false);
        Screen.SetResolution(1920, 1080, true);
        Application.logMessageReceived += Record;
        Player = Player.Start(DataRoot, withBackend);
        // nor the avatar snapshot cache path that a static constructor took from an earlier run (perhaps while it quit)
        typeof(TORLAVAN.Student.View.Components.AvatarSnapshotCreator).GetField("localPath", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, Path.Combine(DataRoot, "AvatarSnapshotCache"));
        typeof(AvatarStorageHelper).GetField("localPath", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, Path.Combine(DataRoot, "AvatarCache"));
    }

    void Record(string condition, string stack, LogType type)
    {
        Log.Add(type + " " + condition);
    }

    public bool Until(System.Func<bool> condition, float seconds = 30f)
    {
        return Player.RunUntil(condition, seconds);
    }

    /// <summary>The backend stand-in (e.g. Backend.GiveSubscription(user, bundleId)).</summary>
    public Backend.BackendServer Backend => Player.Backend;

    /// <summary>The current location's name (the view under the overlays).</summary>
    public string Location => Object.FindObjectOfType<UView.ViewController>()?.currentLocation?.name;

    /// <summary>
    /// Signs in as the user does, with typed commands: Sign in, the page's username and password, its
    /// button signin, then OK on "Stay logged in" (ticked when asked). True once the app has left the login for ViewAppLoad.
    /// </summary>
    public bool SignIn(string user, string password, bool stayLoggedIn = false)
    {
        Player.Execute("click buttonSignIn");
        Player.Execute("type username " + user);
        Player.Execute("type password " + password);
        Player.Execute("click signin");
        if (!Until(() => Shows("[button okButton]") || Shows("page error:")) || !Shows("[button okButton]"))
            return false;
        if (stayLoggedIn)
            Player.Execute("click agreementToggle");
        Player.Execute("click okButton");
        return Until(() => Location != null && Location != "ViewLogin" && Location != "ViewAppStart");
    }

    /// <summary>A pointer click on the object, as a press on the screen sends it.</summary>
    public static void Press(GameObject target)
    {
        UnityEngine.EventSystems.ExecuteEvents.Execute(target, new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current), UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);
    }

    public bool Shows(string text)
    {
        return Player.Show().Contains(text);
    }

    public void Dispose()
    {
        Player.Quit();
        Application.logMessageReceived -= Record;
    }
}
