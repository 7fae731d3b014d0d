/*
 * Converts between colors and six- or eight-digit hex text, and adds extension methods that return
 * a color with one channel replaced.
 */
using System;
using System.Globalization;
using UnityEngine;

public static class UtilsColor
{
    public static string ColorToHex(Color32 color)
    {
        // Gives RRGGBB in upper case with alpha dropped, e.g. (255, 128, 0) gives "FF8000".
        return color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2");
    }

    public static Color HexToColor(string hex)
    {
        // Prefixes are removed wherever they occur. At least six digits must remain, and alpha is
        // read only when exactly eight do; otherwise the color is opaque.
        hex = hex.Replace("0x", "");
        hex = hex.Replace("#", "");

        byte a = 255;

        byte r = byte.Parse(hex.Substring(0,2), NumberStyles.HexNumber);
        byte g = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
        byte b = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);

        if (hex.Length == 8)
        {
            a = byte.Parse(hex.Substring(6, 2), NumberStyles.HexNumber);
        }
        
        return new Color32(r, g, b, a);
    }

    [Obsolete("Use WithAlpha")]
    public static Color ChangeAlpha(Color c, float a)
    {
        c.a = a;
        return c;
    }

    /// <summary>
    /// Color is a struct, so target is a copy and the caller's value is unchanged.
    /// </summary>
    public static Color WithRed(this Color target, float red)
    {
        target.r = red;
        return target;
    }

    public static Color WithGreen(this Color target, float green)
    {
        target.g = green;
        return target;
    }

    public static Color WithBlue(this Color target, float blue)
    {
        target.b = blue;
        return target;
    }

    public static Color WithAlpha(this Color target, float alpha)
    {
        target.a = alpha;
        return target;
    }
}
