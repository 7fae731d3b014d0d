/*
 * Preloads lesson content in the background while a student is active and the backend is Online,
 * running its check at most once every 30 seconds of real time. Each check makes sure the current
 * lesson's activity data is present, then that of the next lesson in the same unit, ignoring
 * download failures. The last preloaded lesson is remembered so an unchanged lesson is not fetched
 * again.
 */
using TORLAVAN.Model.Data.Content;
using TORLAVAN.RCF;
using TORLAVAN.Model.Data;
using UnityEngine;

namespace TORLAVAN.Model
{
	public class PreloadProxy : AbstractLoadableProxy
	{
		public static PreloadProxy instance
		{
			get
			{
				return GetOrCreateProxy<PreloadProxy>();
			}
		}

		float lastCheck;
		LessonVO lastLessonPreload;

		protected override void Update()
		{
			// lastCheck starts at zero, so the first check runs once more than 30 seconds of real
			// time have passed since startup, and later checks follow at the same interval.
			if (Time.realtimeSinceStartup - lastCheck <= 30.0f)
			{
				return;
			}
			lastCheck = Time.realtimeSinceStartup;

			if (StudentProxy.instance.CurrentStudent == null || !BackendProxy.instance.IsOnline)
			{
				return;
			}

			UnitVO unit = StudentProgressProxy.instance.GetCurrentUnit();
			LessonVO currentLesson = StudentProgressProxy.instance.GetCurrentLesson(null);
			if (unit != null && currentLesson != null && currentLesson != lastLessonPreload)
			{
				RCFProxy.instance.EnsureActivityDataIsPresent(currentLesson, (int progress) =>
				{
				}, (DownloadManagerError.DownloadErrorType error) =>
				{
				}, () =>
				{
					// Only a completed download marks the lesson as preloaded, so an unfinished
					// one is requested again at the next check.
					lastLessonPreload = currentLesson;
				}, BackendRequest.FailureResponse.Ignore);

				// Preload next lesson
				int lessonIndex = unit.lessons.IndexOf(currentLesson);
				// IndexOf gives -1 when the lesson is not in the unit, and the last lesson has no
				// successor. For example, with four lessons an index of 3 fails the upper bound,
				// and nothing more is preloaded.
				if (lessonIndex >= 0 && lessonIndex < unit.lessons.Count - 1)
				{
					LessonVO nextLesson = unit.lessons[lessonIndex + 1];
					RCFProxy.instance.EnsureActivityDataIsPresent(nextLesson, (int progress) =>
					{
					}, (DownloadManagerError.DownloadErrorType error) =>
					{
					}, () =>
					{
					}, BackendRequest.FailureResponse.Ignore);
				}
			}
		}

		public override void Load()
		{
		}
	}
}
