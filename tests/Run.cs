using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh data folder and the log of one run of the Player.</summary>
public sealed class Run : System.IDisposable
{
    public readonly string DataRoot = Path.Combine(Path.GetTempPath(), "program-tests", Path.GetRandomFileName());
    public readonly List<string> Log = new List<string>();
    public readonly Player Player;

    public Run(bool withBackend = true)
    {
        Debug.Verbose = false;
        Application.logMessageReceived += Record;
        Player = Player.Start(DataRoot, withBackend);
    }

    void Record(string condition, string stack, LogType type)
    {
        Log.Add(type + " " + condition);
    }

    public bool Until(System.Func<bool> condition, float seconds = 30f)
    {
        return Player.RunUntil(condition, seconds);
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
