/*
 * Maps a value to its fraction between min and max, e.g. 15 in 10..20 gives 0.5. The result is not
 * clamped, and equal bounds give 0.
 */
using UnityEngine;

public static class UtilsMath
{
    public static float GetScalarBetween(float value, float min, float max)
    {
        return (max - min) != 0 ? (value - min) / (max - min) : 0;
    }
}
