/*
 * Parses a string into an enum while ignoring case, and returns the caller's default when parsing
 * fails.
 */
using System;

public static class EnumExtentions {

    public static T TryParseToEnum<T>(this string value, T defaultValue) where T : struct  {
        T result;
        if (Enum.TryParse(value, true, out result)) {
            return result;
        }
        return defaultValue;
    }
}
