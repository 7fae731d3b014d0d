/*
 * Holds per-environment feature flags parsed from JSON, keyed by a short stream name derived from
 * EndpointProxy.currentStream, and exposes the first entry for the current stream.
 * SetDetailedMicroservicesConfig must run before CurrentMicroservicesComponents or
 * IsAuthenticationFlagChanged is read, or the lookup fails. PlayerPrefs keeps the last seen
 * authentication flag across runs.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
///  Represents the proxy for microservices information
/// </summary>
public static class MicroservicesProxy
{
    private const string CURRENT_AUTHENTICATION_FLAG = "CurrentAuthenticationFlag";
    private const string PREV_TAUTHENTICATION_FLAG = "PrevAuthenticationFlag";

    public static MsConfigComponents CurrentMicroservicesComponents
    {
        get
        {
            // Throws if the JSON had no key for the current stream or if that stream's list is
            // empty.
            return _detailedMsConfig[_currentMicroservicesStream][0];
        }
    }

    static Dictionary<string, List<MsConfigComponents>> _detailedMsConfig = new Dictionary<string, List<MsConfigComponents>>();
    static string _currentMicroservicesStream = string.Empty;

    public static bool IsAuthenticationFlagChanged()
    {
        PlayerPrefs.SetInt(CURRENT_AUTHENTICATION_FLAG, CurrentMicroservicesComponents.Authentication ? 1 : 0);
        // PlayerPrefs.GetInt returns 0 for a key never set, so on a first run a true flag reports
        // a change and a false flag does not.
        if (PlayerPrefs.GetInt(CURRENT_AUTHENTICATION_FLAG) != PlayerPrefs.GetInt(PREV_TAUTHENTICATION_FLAG))
        {
            // Storing the new value means a change is reported once, and a second call with the
            // same flag returns false.
            PlayerPrefs.SetInt(PREV_TAUTHENTICATION_FLAG, PlayerPrefs.GetInt(CURRENT_AUTHENTICATION_FLAG));
            return true;
        }
        return false;
    }

    public static void SetDetailedMicroservicesConfig(string msConfigJson)
    {
        Debug.Log("MS Data:\n" + msConfigJson);
        // Runs first so that the fallback entry below is stored under the mapped stream name.
        MapMicroservicesEnvironment();
        // Non-empty JSON replaces the whole dictionary, and its top-level keys must match names
        // such as "dev" or "prod". Empty input keeps any existing entries and adds one for the
        // current stream with every flag false.
        if (!string.IsNullOrEmpty(msConfigJson))
            _detailedMsConfig = JsonConvert.DeserializeObject<Dictionary<string, List<MsConfigComponents>>>(msConfigJson);
        else
            _detailedMsConfig[_currentMicroservicesStream] = new List<MsConfigComponents>() { new MsConfigComponents() };

        Debug.Log("Current MS env: " + _currentMicroservicesStream);
    }

    static void MapMicroservicesEnvironment()
    {
        switch (EndpointProxy.currentStream)
        {
            case "Dev":
                _currentMicroservicesStream = "dev";
                break;
            case "Beta":
                _currentMicroservicesStream = "qa";
                break;
            case "AlphaLM":
                _currentMicroservicesStream = "int";
                break;
            case "AlphaQA":
                _currentMicroservicesStream = "uat";
                break;
            case "Demo":
                _currentMicroservicesStream = "demo";
                break;
            case "Release":
                _currentMicroservicesStream = "rel";
                break;
            case "Live":
                _currentMicroservicesStream = "prod";
                break;
            // A stream not listed here keeps the previous value, which starts as an empty string.
            default:
                break;
        }
    }
}
