namespace TORLAVAN.Teacher.View.Dashboard
{
    /// <summary>
    /// State of a level, unit or lesson download.
    /// </summary>
    public enum DownloadMode
    {
        NeedsDownload, Downloading, Paused, Complete
    }
}
