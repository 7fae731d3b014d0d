namespace TORLAVAN.Student.View.Components
{
    /// <summary>
    /// Where a lesson label sits around its map point.
    /// </summary>
    public enum LessonLabelLayout
    {
        TopLeft, TopMiddle, TopRight, BottomLeft, BottomMiddle, BottomRight
    }
}
