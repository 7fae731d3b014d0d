/*
 * Returns a copy of a rect moved so its center sits on the given point, with the size unchanged.
 * Example: (0,0,10,10) moved to center (10,10) gives (5,5,10,10).
 */
using UnityEngine;

public static class RectExtensions {

    public static Rect SetCenter(this Rect org, Vector2 center) {
        Vector2 diff = center - org.center;
        return new Rect(
          org.x + diff.x,
          org.y + diff.y,
          org.width,
          org.height);
    }

}
