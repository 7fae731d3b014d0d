/*
 * Static helpers: a Unix-time clock, UTF-8 conversion, recursive walks over a transform hierarchy
 * to set layers, sorting layers and bounds, and conversions between world, screen and camera
 * rectangles.
 */
using UnityEngine;
using System;
using System.Text;
using Newtonsoft.Json;


public static class UtilsGeneric
{
    public static long currentTimeStamp {
        get {
            // Milliseconds elapsed since the Unix epoch, in UTC.
            return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;           
        }
    }

	public static byte[] GetBytes(string str)
	{
		return Encoding.UTF8.GetBytes(str);
	}

	public static string GetString(byte[] byteArray)
	{
		return System.Text.Encoding.UTF8.GetString(byteArray);
	}

    public static void SetLayer(Transform t, string layer)
    {
        SetLayer(t, LayerMask.NameToLayer(layer));
    }

    public static void SetLayer(Transform t, int layer)
    {
        // Sets the layer on t and then recurses into every child, so the whole subtree ends up on
        // one layer.
        t.gameObject.layer = layer;
        
        for(int i = 0, j = t.childCount; i < j; i++)
        {
            SetLayer(t.GetChild(i), layer);
        }
    }

    public static void SetSortingLayer(Transform t, string layer)
    {
        Renderer r = t.GetComponent<Renderer>();

        if(r != null)
        {
            r.sortingLayerName = layer;
        }
        
        for(int i = 0, j = t.childCount; i < j; i++)
        {
            SetSortingLayer(t.GetChild(i), layer);
        }
    }

    /// <summary>
    /// b is grown, not replaced, so its starting value is part of the result. Bounds is a struct,
    /// so each recursive call returns the grown copy.
    /// </summary>
    public static Bounds GetFullBounds(Transform t, Bounds b)
    {
        if(t.GetComponent<Renderer>() != null)
        {
            b.Encapsulate(t.GetComponent<Renderer>().bounds);
        }

        for(int i = 0, j = t.childCount; i < j; i++)
        {
            b = GetFullBounds(t.GetChild(i), b);
        }

        return b;
    }

    public static Rect BoundsToScreenRect(Bounds bounds)
    {
        // Projects the top-left and bottom-right corners at z 0, then flips y so the rect's origin
        // is the screen's top left.
        Vector3 vmin = Camera.main.WorldToScreenPoint(new Vector3(bounds.min.x, bounds.max.y, 0));
        Vector3 vmax = Camera.main.WorldToScreenPoint(new Vector3(bounds.max.x, bounds.min.y, 0));
        return new Rect(vmin.x, Screen.height - vmin.y, vmax.x - vmin.x, vmin.y - vmax.y);
    }

    public static Rect GetCameraWorldRect(Camera cam, float z = 0f)
    {
        // z is the distance in front of the camera at which the screen corners are projected.
        Vector3 min = cam.ScreenToWorldPoint(new Vector3(0, 0, z));
        Vector3 max = cam.ScreenToWorldPoint(new Vector3(cam.pixelWidth, cam.pixelHeight, z));

        return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
    }

    public static bool ServerTypeIsLocal()
    {
        return false;
    }

    public static ScreenOrientation GetCurrentScreenOrientation()
    {
        // A square screen counts as portrait.
        if(Screen.width > Screen.height)
        {
            return ScreenOrientation.LandscapeLeft;
        }
        else
        {
            return ScreenOrientation.Portrait;
        }
    }

}
