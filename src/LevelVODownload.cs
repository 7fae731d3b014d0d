/*
 * Combines the per-unit downloads of a course into one download with shared start, pause, delete
 * and progress. The constructor collects each unit's download object, adds up their sizes and
 * subscribes to their events. Progress is the average of the units' progress, and the level state
 * comes from that value plus the Downloading and ManualDownload flags. The level completes once
 * every unit reports the Complete state.
 */
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Model.Data.Users;
using TORLAVAN.Teacher.View.Dashboard;
using System;
using System.Collections.Generic;

public class LevelVODownload : IDownloadManager
{
  public DownloadMode State { get; private set; }
  public bool Downloading { get; private set; }
  public bool ManualDownload { get; private set; }
  public float Progress { get; private set; }
  public long Size { get; private set; }

  public event Action<bool> DownloadComplete = (a) => { };
  public event Action<DownloadManagerError.DownloadErrorType> DownloadFailed = (a) => { };

  private List<UnitVODownload> Units;

  public LevelVODownload(CourseVO course)
  {
    Units = new List<UnitVODownload>();
    Size = 0;
    for (int i = 0; i < course.Units.Count; ++i)
    {
      //  Loop through units
      var unitVODownload = TORLAVAN.Model.UnitVODownloadProxy.instance.GetDownloadVO(course.Units[i]);

      Units.Add(unitVODownload);
      unitVODownload.DownloadComplete += CheckDownloadComplete;
      // Failures are forwarded unchanged, so one unit's error raises DownloadFailed on the level,
      // and the Downloading flag is left as it is.
      unitVODownload.DownloadFailed += (a) => { DownloadFailed(a); };
      Size += unitVODownload.Size;
    }

    UpdateStatus();
  }

  public void Delete()
  {
    Downloading = false;
    for (int i = 0; i < Units.Count; i++)
    {
      Units[i].Delete();
    }
    UpdateStatus();
  }

  public void Pause()
  {
    if (Downloading)
    {
      Downloading = false;
    }
    for (int i = 0; i < Units.Count; i++)
    {
      Units[i].Pause();
    }
    UpdateStatus();
  }

  public void Start()
  {
    // Set even when already downloading and never cleared here, so once started, partial progress
    // reports Paused or Downloading rather than NeedsDownload.
    ManualDownload = true;

    if (!Downloading)
    {
      Downloading = true;

      for (int i = 0; i < Units.Count; i++)
      {
        Units[i].Start();
      }
      UpdateStatus();
    }
  }

  public void UpdateDownload()
  {
    for (int i = 0; i < Units.Count; i++)
    {
      Units[i].UpdateDownload();
    }
  }

  /// <summary>
  /// Averages the units, e.g. three units at 1, 0.5 and 0 give 0.5, and stays 0 with no units.
  /// Then: no progress while idle is NeedsDownload, 1 or more is Complete, partial progress that
  /// was never started here is NeedsDownload, and anything else is Downloading or Paused by the
  /// flag.
  /// </summary>
  public float UpdateStatus()
  {
    Progress = 0;
    for (int i = 0; i < Units.Count; i++)
    {
      Progress += Units[i].UpdateStatus();
    }
    if (Units.Count > 0)
    {
      Progress /= Units.Count;
    }
    if (Progress <= 0 && !Downloading)
    {
      State = DownloadMode.NeedsDownload;
    }
    else if (Progress >= 1)
    {
      State = DownloadMode.Complete;
    }
    else if (Progress > 0 && !ManualDownload)
    {
      State = DownloadMode.NeedsDownload;
    }
    else
    {
      State = (Downloading ? DownloadMode.Downloading : DownloadMode.Paused);
    }
    return Progress;
  }

  /// <summary>
  /// The argument is ignored and all units are checked, so the level event fires only when every
  /// unit is Complete.
  /// </summary>
  private void CheckDownloadComplete(bool notUsed)
  {
    var downloadComplete = true;
    for (int i = 0; i < Units.Count; i++)
    {
      downloadComplete = downloadComplete && Units[i].State == DownloadMode.Complete;
    }

    if (downloadComplete)
    {
      Downloading = false;
      DownloadComplete(true);
    }
  }
}
