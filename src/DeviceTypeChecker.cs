/*
 * Computes the screen's diagonal size in inches from its pixel size and Screen.dpi.
 */
using UnityEngine;


public static class DeviceTypeChecker
{

    public static bool isTablet;


    static float DeviceDiagonalSizeInInches()
    {
        float screenWidth = Screen.width / Screen.dpi;
        float screenHeight = Screen.height / Screen.dpi;
        // Pythagoras on the inch sizes: 6 by 8 inches gives a 10 inch diagonal.
        float diagonalInches = Mathf.Sqrt(Mathf.Pow(screenWidth, 2) + Mathf.Pow(screenHeight, 2));



        return diagonalInches;

    }

}
