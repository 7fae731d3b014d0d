/*
 * Logs each manifest's text at most once per content manifest id, under an identifier that
 * GetManifestLogId can hand out beforehand so the entry can be found in the log. Both methods
 * share one static dictionary from id to log state.
 */
using System.Collections.Generic;

public static class ManifestLogger
{
    private static readonly Dictionary<string, LogData> loggedManifests = new Dictionary<string, LogData>();

    public static void TryLogManifest(string contentManifestId, string manifest)
    {
        LogData logData;
        if (loggedManifests.TryGetValue(contentManifestId, out logData))
        {
            if (!logData.HasBeenLogged)
            {
                // Only the first open of a registered id writes the manifest; later calls for that
                // id print nothing.
                UnityEngine.Debug.Log("Logging manifest [" + logData.Identifier + "]\n" + manifest);
                logData.HasBeenLogged = true;
            }
        }
        else
        {
            // An id that GetManifestLogId never registered is logged here with a warning and
            // marked as logged at once.
            UnityEngine.Debug.Log("<color=magenta>Opening a manifest that was not downloaded!</color>\n" + manifest);
            logData = new LogData(contentManifestId);
            logData.HasBeenLogged = true;
            loggedManifests.Add(contentManifestId, logData);
        }
    }

    public static string GetManifestLogId(string contentManifestId)
    {
        LogData logData;
        if (!loggedManifests.TryGetValue(contentManifestId, out logData))
        {
            logData = new LogData(contentManifestId);
            loggedManifests.Add(contentManifestId, logData);
        }

        return "Manifest will be logged on opening, please search for [" + logData.Identifier + "] in the log";
    }

    private class LogData
    {
        public bool HasBeenLogged { get; set; }
        public string Identifier { get; set; }

        public LogData(string identifier)
        {
            // Appends a random integer (the maximum is excluded), giving identifiers such as
            // abc_-41823.
            Identifier = identifier + "_" + UnityEngine.Random.Range(int.MinValue, int.MaxValue).ToString();
        }
    }
}
