/*
 * Formats times, durations and byte sizes as short display strings, and truncates text to a
 * length. FormatSizeString derives the magnitude and hands it to FormatSizeStringToMagnitude,
 * which does the scaling; the other methods stand alone.
 */
using UnityEngine;
using System;
using System.Globalization;

public static class UtilsString
{
    /// <summary>
    /// The 26 lower-case letters in order, with index 0 being "a".
    /// </summary>
    public static string[] alphabet = { "a","b","c","d","e","f","g","h","i","j","k","l","m","n","o","p","q","r","s","t","u","v","w","x","y","z" };


    public static string FormatRecentTime(DateTime time)
    {
        // Compares against local now, so time should be local too; a time in the future gives a
        // negative span and reads as "Just now".
        TimeSpan ago = DateTime.Now.Subtract(time);

        if(ago.TotalMinutes < 1)
        {
            return "Just now";
        }
        if(ago.TotalHours < 1)
        {
            // Uses the Minutes component, not the total, e.g. 90 seconds gives "1 minute ago".
            return ago.Minutes == 1 ? "1 minute ago" : ago.Minutes + " minutes ago";
        }
        if(ago.TotalDays < 1)
        {
            return ago.Hours == 1 ? "1 hour ago" : ago.Hours + " hours ago";
        }

        return time.ToString("dd/MM/yy");
    }

    public static string FormatMilliseconds(int milliseconds)
    {
        TimeSpan time = TimeSpan.FromMilliseconds(milliseconds);

        // An hour or more shows decimal hours, e.g. 5400000 ms gives "1.5 hrs". Below that the
        // result is whole minutes, or else whole seconds, and under one second the text is "0
        // hrs".
        if(time.TotalHours >= 1)
        {
            return String.Format(CultureInfo.InvariantCulture, "{0:0.0} hrs", time.TotalHours);
        }

        if(time.Minutes > 0)
        {
            return time.Minutes + " mins";
        }

        if(time.Seconds > 0)
        {
            return time.Seconds + " secs";
        }

        return "0 hrs";
    }

    public static string FormatTimeString(int time, bool[] timeFormat)
    {
        int numElements = 0;
        int hours = 0;
        int minutes = 0;
        int seconds = 0;

        if (time < 0)
        {
            time = 0;
        }
        // timeFormat needs four flags: hours, minutes, seconds and hundredths. A disabled unit
        // folds into the next enabled one, e.g. 3723456 ms with hours off gives "62:03:45".
        if (timeFormat[0])
        {
            hours = Mathf.FloorToInt(time / 3600000);
            time -= hours * 3600000;
            numElements += 1;
        }
        if (timeFormat[1])
        {
            minutes = Mathf.FloorToInt(time / 60000);
            time -= minutes * 60000;
            numElements += 1;
        }
        if (timeFormat[2])
        {
            seconds = Mathf.FloorToInt(time / 1000);
            time -= seconds * 1000;
            numElements += 1;
        }
        if (timeFormat[3])
        {
            numElements += 1;
        }

        //this is the ones position of the illionths
        int ms = Mathf.FloorToInt(time / 10);

        string hoursString = hours < 10 ? "0" + hours : hours.ToString();
        string minutesString = minutes < 10 ? "0" + minutes : minutes.ToString();
        string secondsString = seconds < 10 ? "0" + seconds : seconds.ToString();
        string millisecondsString = ms < 10 ? "0" + ms : ms.ToString();

        string[] timeValueString = new string[numElements];

        int index = 0;
        if (timeFormat[0])
        {
            timeValueString[index++] = hoursString;
        }
        if (timeFormat[1])
        {
            timeValueString[index++] = minutesString;
        }
        if (timeFormat[2])
        {
            timeValueString[index++] = secondsString;
        }
        if (timeFormat[3])
        {
            timeValueString[index++] = millisecondsString;
        }

        string stringRep = string.Empty;
        for (int i = 0; i < numElements; i++)
        {
            stringRep += timeValueString[i] + ((i < numElements - 1) ? ":" : string.Empty);
        }
        return stringRep;
    }

    private static readonly string[] SizeSuffixes = { "bytes", "kb", "mb", "gb", "tb", "pb", "eb", "zb", "yb" };

    public static string FormatSizeString(long value, out int mag, bool appendSuffix = true)
    {
        // The magnitude is the whole part of log base 1024, e.g. 3072 bytes gives 1 and so "3 KB".
        mag = (int)Mathf.Log(value, 1024);
        return FormatSizeStringToMagnitude(value, mag, appendSuffix);
    }

    public static string FormatSizeStringToMagnitude(long value, int mag, bool appendSuffix = true)
    {
        if (value < 0)
        {
            return "-" + FormatSizeStringToMagnitude(-value, mag, appendSuffix);
        }

        if (value == 0) { if (!appendSuffix) { return "0"; } else { return "0mb"; } } //Hard coded for 0 

        // Divides by 1024 to the power mag, using a shift of 10 bits per step; n0 then rounds to a
        // whole number with group separators.
        decimal adjustedSize = (decimal)value / (1L << (mag * 10));

        if (appendSuffix)
        {
            return string.Format("{0:n0} {1}", adjustedSize, SizeSuffixes[mag].ToUpper());
        }
        else
        {
            return string.Format("{0:n0}", adjustedSize);
        }
    }

    public static string Format(this string source, int threshold, string appendAfterThreshold = "")
    {
        // Cuts to threshold characters and adds the suffix only when something was cut, e.g.
        // "Hello world" with 5 and "..." gives "Hello...".
        return source.Length > threshold ? source.Substring(0, threshold) + appendAfterThreshold : source;
    }
}
