/*
 * Holds the cursor textures for the select, move and scale states with fixed hotspot offsets, and
 * forwards the draw cursor from the palette's current choice.
 */
using UnityEngine;

public class CustomCursorIcons
{
    /// <summary>
    /// Read on each access, so it follows the latest palette choice and is null before any colour
    /// is picked or after the palette is destroyed.
    /// </summary>
    public Texture2D CurrentDrawCursor => ColorPalette.CurrentDrawCursor;
    public Texture2D SelectCursor { get; set; }
    public Texture2D MoveCursor { get; set; }
    public Texture2D ScaleCursor { get; set; }


    public Vector2 drawOffset { get; private set; }
    public Vector2 moveOffset { get; private set; }
    public Vector2 scaleOffset { get; private set; }
    public Vector2 selectOffset { get; private set; }

    public CustomCursorIcons(Texture2D select, Texture2D move, Texture2D scale)
    {
        this.SelectCursor = select;
        this.MoveCursor = move;
        this.ScaleCursor = scale;

        this.drawOffset = new Vector2(5, 46);
        this.moveOffset = new Vector2(25, 25);
        this.scaleOffset = new Vector2(25, 25);
        this.selectOffset = Vector2.zero;
    }
}
