namespace TORLAVAN.Student.View
{
    /// <summary>
    /// Which layout ViewError shows: a dialog or the full screen.
    /// </summary>
    public enum ErrorType
    {
        Dialogue,
        FullScreen
    }
}
