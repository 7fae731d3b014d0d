/*
 * Handles a custom-scheme URL passed to OpenedWithUrl: it strips the scheme, splits the rest on
 * underscores and sets a static flag when the first part is the password-reset id.
 */
using UnityEngine;

public class DeepLinking : MonoBehaviour
{
    public static string SCHEME = "elvotix";
    public static string ID_PASSWORD_RESET = "password-reset";
    public static bool LOAD_FORGOTTEN_PASSWORD = false;

    public void OpenedWithUrl(string key)
    {
        Debug.Log("<color=cyan>Input: " + key + "</color>");
        key = key.Replace(SCHEME + "://", string.Empty);

        string[] comps = key.Split('_');

        LOAD_FORGOTTEN_PASSWORD = string.Equals(comps[0], ID_PASSWORD_RESET);

        Debug.Log(comps[0] + "  " + ID_PASSWORD_RESET + "  " + LOAD_FORGOTTEN_PASSWORD);
    }

    public static string GeneratePasswordURL()
    {
        return SCHEME + "://" + ID_PASSWORD_RESET + "_{0}_{1}_{2}";
    }
}
