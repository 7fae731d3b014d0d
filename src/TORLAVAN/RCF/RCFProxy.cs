/*
 * Drives loading and checking of RCF content for courses, units, lessons and activities. Load
 * extracts the bundled player archive into the cache folder and reports loaded or failed. The
 * other methods either start download requests (RCFDataRequest, ImageRequest) or ask
 * RCFMetaDataCache which dependencies are already on disk, turning that into a fraction from 0 to
 * 1. Image dependencies come from ImageRequest.GetDependencies per lesson and are gathered per
 * unit or course. Deletion is passed on to RCFMetaDataCache, either for RCF content under an
 * identifier or image by image.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using Opencoding.CommandHandlerSystem;
using Analytics;
using TORLAVAN.Model;
using TORLAVAN.Model.Data;
using TORLAVAN.Model.Data.Content;
using UnityEngine;

namespace TORLAVAN.RCF
{
  public class RCFProxy : AbstractLoadableProxy
  {
    public static RCFProxy instance => GetOrCreateProxy<RCFProxy>();
    
    /// <summary>
    /// Sets the SharpZipLib default code page, which is a static setting, so it affects all zip
    /// reading and writing in the process once this proxy wakes.
    /// </summary>
    protected void Awake()
    {
      ICSharpCode.SharpZipLib.Zip.ZipConstants.DefaultCodePage = 0;
    }

    public override void Load()
    {
      base.Load();

      LoadPlayer();

      // Teachers are reported loaded right away, before the player archive callback in LoadPlayer
      // has fired; students are reported loaded only from that callback.
      if (UserProxy.instance.IsTeacher) DispatchLoaded();
    }

    void LoadPlayer()
    {
      string playerFile = RCFConstants.RCF_PLAYER_FILE;
      // Only the archive's file name is used: it is copied from streaming assets and unzipped into
      // the RCF cache folder, and the callback turns success or failure into the load result.
      StreamingAssetsProxy.instance.LoadZipFromStreamingAssets(playerFile, RCFConstants.CacheDataPath, new Action<bool>((a) =>
      {
        Debug.Log($"Completed: {a}, loading of RCF Player complete at {RCFConstants.CacheDataPath}");
        if (a) DispatchLoaded();
        else DispatchFailedToLoad("Data failed to Load", false);
      }));
    }

    #region Loading New RCF Content
    
    public void LoadLibrary(CourseVO course, Action<bool> onComplete)
    {
      // The first lambda is the failure path and the second the success path; onComplete gets
      // false or true accordingly.
      RCFLibraryManager.instance.EnsureRCFLibrary(course.Libraries, a =>
      {
        onComplete(false);
        Debug.LogError("Failed to download RCF libaries");
      }, () =>
      {
        Debug.Log("Loading of RCF libraries complete");
        onComplete(true);
      });
    }

    public void DeleteContent()
    {
      // Removes the whole <content>/rcf folder, so all downloaded RCF content goes, not just one
      // lesson's.
      FileSystemProxy.instance.Delete(RCFConstants.ContentPath);
     }
    #endregion
    
    #region RCFContent
    
    public void EnsureActivityDataIsPresent(LessonVO lesson, Action<int> percentageUpdate, Action<DownloadManagerError.DownloadErrorType> error, Action success, BackendRequest.FailureResponse response = BackendRequest.FailureResponse.Block)
    {
      // Collects each distinct RCFContent across the lesson's activity sets and starts one request
      // keyed by the lesson ID; the returned request is not kept.
      List<RCFContent> dependencies = instance.GetUniqueDependencies(lesson.activitySets);
      EnsureActivityDataIsPresent(lesson.lessonID, dependencies, percentageUpdate, error, success, response);
    }
  
    public RCFDataRequest EnsureActivityDataIsPresent(ActivityVO activity, Action<int> percentageUpdate, Action<DownloadManagerError.DownloadErrorType> error, Action success, BackendRequest.FailureResponse response = BackendRequest.FailureResponse.Block)
    {
      // success is not called directly: each time the request reports success, success is queued
      // with MainThreadCallbackService.
      Action successCallback = () => MainThreadCallbackService.instance.SubscribeCallback(success);
      // Activity requests use an empty identifier.
      return new RCFDataRequest("", activity.rcfContent, percentageUpdate, error, successCallback, response);
    }
    
    public RCFDataRequest EnsureActivityDataIsPresent(string identifier, IList<RCFContent> content, Action<int> percentageUpdate, Action<DownloadManagerError.DownloadErrorType> error, Action success, BackendRequest.FailureResponse response = BackendRequest.FailureResponse.Block)
    {
      Action successCallback = () => MainThreadCallbackService.instance.SubscribeCallback(success);
      return new RCFDataRequest(identifier, content, percentageUpdate, error, successCallback ,response);
    }
    
    /// <summary>
    /// Fraction of dependencies that RCFMetaDataCache reports as fully downloaded; an empty list
    /// counts as complete, and e.g. 3 of 4 done gives 0.75.
    /// </summary>
    public float GetStatus(IList<RCFContent> rcfDependencies)
    {
      if (rcfDependencies.Count == 0) return 1;
      
      var completeCount = 0;
      for (int i = 0; i < rcfDependencies.Count; i++)
      {
        if (!RCFMetaDataCache.instance.IsRCFContentFullyDownloaded(rcfDependencies[i])) continue;
        completeCount++;
      }

      if (completeCount == rcfDependencies.Count) return 1;
      return (float)completeCount/(float)rcfDependencies.Count;
    }
    
    #endregion
    #region Generic Content
    
    /// <summary>
    /// Same counting as GetStatus, but for a lesson's image files checked with DoesImageExist; a
    /// lesson with no images gives 1.
    /// </summary>
    public float GetImageStatus(LessonVO lesson)
    {
      var allFiles = ImageRequest.GetDependencies(lesson);
      if (allFiles.Count == 0) return 1;
      var completeCount = 0;
      for (int i = 0; i < allFiles.Count; i++)
      {
        if (!RCFMetaDataCache.instance.DoesImageExist(allFiles[i])) continue;
        completeCount++;
      }
      if (completeCount == allFiles.Count) return 1;
      return (float)completeCount/(float)allFiles.Count;
    }

    public static List<string> GetAllImageDependencies(CourseVO course)
    {
      var allFiles = new List<string>();
      for (var i = 0; i < course.Units.Count; i++)
      {
        allFiles.AddRange(GetAllImageDependencies(course.Units[i]));
      }
           
      return allFiles;
    }
	
    static List<string> GetAllImageDependencies(UnitVO unit)
    {
      var allFiles = new List<string>();
      for (var i = 0; i < unit.lessons.Count; i++)
      {
        allFiles.AddRange(ImageRequest.GetDependencies(unit.lessons[i]));
      }

      return allFiles;
    }
    
    /// <summary>
    /// There is no all-done shortcut here, but the ratio still gives 1 when every file exists.
    /// </summary>
    float GetStatus(List<string> allFiles)
    {
      var completeCount = 0;
      if (allFiles.Count == 0) return 1;
      for (int i = 0; i < allFiles.Count; i++)
      {
        if (!RCFMetaDataCache.instance.DoesImageExist(allFiles[i])) continue;
        completeCount++;
      }

      return (float) completeCount / (float) allFiles.Count;
    }
    
    public float GetStatus(LessonVO lesson)
    {
      var allFiles = ImageRequest.GetDependencies(lesson);
      return GetStatus(allFiles);
    }

    public float GetStatus(UnitVO unit)
    {
      var allFiles = GetAllImageDependencies(unit);
      return GetStatus(allFiles);
    }
    #endregion

    
    public void Delete(IList<RCFContent> rcfDependencies, string identifier)
    {
      RCFMetaDataCache.instance.Delete(rcfDependencies, identifier);
    }

    public void Delete(LessonVO lesson)
    {
      var allFiles = ImageRequest.GetDependencies(lesson);
      for (var i = 0; i < allFiles.Count; i++)
      {
        RCFMetaDataCache.instance.DeleteImage(allFiles[i]);
      }
    }
    
    public void Delete(UnitVO unit)
    {
      var allFiles = GetAllImageDependencies(unit);
      for (var i = 0; i < allFiles.Count; i++)
      {
        RCFMetaDataCache.instance.DeleteImage(allFiles[i]);
      }
    }

    public ImageRequest EnsureLessonDependencies(LessonVO lesson, Action<DownloadManagerError.DownloadErrorType> onError, Action<int> percentageUpdate, Action onSuccess, BackendRequest.FailureResponse responseType)
    {
      return new ImageRequest(lesson, onError, onSuccess, percentageUpdate, responseType);
    }
    
    /// <summary>
    /// Starts one ImageRequest per lesson and merges their callbacks. Every lesson that finishes,
    /// by success or error, adds to completed, and onSuccess fires once completed reaches the
    /// lesson count, even if some lessons failed. With no lessons, onSuccess fires at once and an
    /// empty list is returned.
    /// </summary>
    public List<ImageRequest> EnsureUnitDependencies(UnitVO unit, Action<DownloadManagerError.DownloadErrorType> onError = null, Action<int> percentageUpdate = null, Action onSuccess = null)
    {
      var output = new List<ImageRequest>();
      var percentages = new Dictionary<LessonVO, int>();
      var completed = 0;
      var total = unit.lessons.Count;
      if (total == 0)
      {
        onSuccess?.Invoke();
        return output;
      }
      var onSuccessDebouncer = new Action(() =>
      {
        completed++;
        if (completed >= total)
          onSuccess?.Invoke();
      });
      var onErrorDebouncer = new Action<DownloadManagerError.DownloadErrorType>(a =>
      {
        completed++;
        onError?.Invoke(a);
        if (completed >= total)
          onSuccess?.Invoke();
      });
      for (int i = 0; i < unit.lessons.Count; i++)
      {
        var lesson = unit.lessons[i];
        percentages.Add(lesson, 0);
        var request = EnsureLessonDependencies(lesson,  onErrorDebouncer, p=>
        {
          percentages[lesson] = p;
          // Progress is the mean of the per-lesson percentages, e.g. three lessons at 100, 50 and
          // 0 give 150/3 = 50.
          if (percentageUpdate != null)
            percentageUpdate((int)((float)percentages.Values.Sum()/(float)unit.lessons.Count));
        }, onSuccessDebouncer, BackendRequest.FailureResponse.Block);
        output.Add(request);
      }

      return output;
    }

    public List<RCFContent> GetUniqueDependencies(CourseVO course)
    {
      return GetUniqueDependencies(course.LookupActivitySets.Values.ToList());
    }
  
    /// <summary>
    /// Only the first activity of each set is read, so that activity's rcfContent stands for the
    /// set, and each set needs at least one activity. Contains uses RCFContent's equality to drop
    /// duplicates while keeping first-seen order.
    /// </summary>
    public List<RCFContent> GetUniqueDependencies(List<ActivitySetVO> activities)
    {
      var uniqueDependencies = new List<RCFContent>();
      for (int i = 0; i < activities.Count; i++)
      {
        for (int j = 0; j < activities[i].Activities[0].rcfContent.Count; j++)
        {
          if (uniqueDependencies.Contains(activities[i].Activities[0].rcfContent[j])) continue;
          uniqueDependencies.Add(activities[i].Activities[0].rcfContent[j]);
        }
      }

      return uniqueDependencies;
    }
    
  }
}
