/*
 * Holds feature show/hide flags for each environment, read from a JSON map of environment key to a
 * list of component objects. SetDetailedFunctionalityShowHideConfig maps
 * EndpointProxy.currentStream to that key. It then stores the parsed map, or a default entry for
 * the key when the JSON is empty. CurrentFunctionalityShowHideComponents returns the first list
 * item for the current key, so read it only after the config is set.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using static TORLAVAN.ApplicationDefs;

public static class FunctionalityShowHideProxy
{
    const string CURRENT_SIGN_COOKIE_FLAG = "CurrentSignCookieFlag";
    const string PREV_SIGN_COOKIE_FLAG = "PrevSignCookieFlag";

    private static Dictionary<string, List<FunctionalityShowHideComponents>> _detailedFunctionalityShowHideConfig = new Dictionary<string, List<FunctionalityShowHideComponents>>();
    private static string _currentStream = string.Empty;

    public static FunctionalityShowHideComponents CurrentFunctionalityShowHideComponents { get { return _detailedFunctionalityShowHideConfig[_currentStream][0]; } }

    /// <summary>
    /// Compares SignCookie with the value stored in PlayerPrefs at the last change and records the
    /// new value; for example, stored 0 and current true returns true once and false on later
    /// calls.
    /// </summary>
    public static bool IsSignCookieFlagChanged()
    {
        PlayerPrefs.SetInt(CURRENT_SIGN_COOKIE_FLAG, CurrentFunctionalityShowHideComponents.SignCookie ? 1 : 0);
        if (PlayerPrefs.GetInt(CURRENT_SIGN_COOKIE_FLAG) != PlayerPrefs.GetInt(PREV_SIGN_COOKIE_FLAG))
        {
            PlayerPrefs.SetInt(PREV_SIGN_COOKIE_FLAG, PlayerPrefs.GetInt(CURRENT_SIGN_COOKIE_FLAG));
            return true;
        }

        return false;
    }

    public static void SetDetailedFunctionalityShowHideConfig(string functionalityShowHideConfigJson)
    {
        Debug.Log("Functionality Show Hide Data:\n" + functionalityShowHideConfigJson);

        MapEnvironment();

        if (!string.IsNullOrEmpty(functionalityShowHideConfigJson))
        {
            _detailedFunctionalityShowHideConfig = JsonConvert.DeserializeObject<Dictionary<string, List<FunctionalityShowHideComponents>>>(functionalityShowHideConfigJson);
        }
        else
        {
            // Only the current key gets a default entry, so the getter still finds an item when no
            // JSON was supplied.
            _detailedFunctionalityShowHideConfig[_currentStream] = new List<FunctionalityShowHideComponents> { new FunctionalityShowHideComponents() };
        }
        Debug.Log("Current env: " + _currentStream);
    }

    /// <summary>
    /// Streams not listed here leave _currentStream unchanged, and it starts out empty.
    /// </summary>
    static void MapEnvironment()
    {
        switch (EndpointProxy.currentStream)
        {
            case "Dev":
                _currentStream = "dev";
                break;
            case "Beta":
                _currentStream = "qa";
                break;
            case "AlphaQA":
                _currentStream = "uat";
                break;
            case "Demo":
                _currentStream = "demo";
                break;
            case "Release":
                _currentStream = "rel";
                break;
            case "Live":
                _currentStream = "prod";
                break;
            case "AlphaLM":
                _currentStream = "int";
                break;
        }
    }
}

[System.Serializable]
public class FunctionalityShowHideComponents
{
    /// <summary>
    /// Newtonsoft fills these private fields through JsonProperty; analytics has no public getter.
    /// </summary>
    [JsonProperty(PropertyName = "analytics")]
    private bool _analytics;
    public bool SignCookie => _signCookie;

    [JsonProperty(PropertyName = "signCookie")]
    private bool _signCookie;
}
