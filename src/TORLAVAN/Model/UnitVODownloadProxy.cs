/*
 * Caches one download wrapper per course, unit and lesson object, so repeated requests for the
 * same item share state. Each GetDownloadVO overload creates its wrapper on the first request and
 * returns the stored one afterwards.
 */
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Teacher.View.Dashboard;
using System.Collections.Generic;

namespace TORLAVAN.Model
{
	public class UnitVODownloadProxy : AbstractLoadableProxy
	{
		#region Singleton Instance

		public static UnitVODownloadProxy instance
		{
			get
			{
				return GetOrCreateProxy<UnitVODownloadProxy>();
			}
		}

		#endregion

		/// <summary>
		/// One dictionary per level; keys use the value objects' own equality, so two keys that are
		/// equal under it share one wrapper.
		/// </summary>
		private readonly Dictionary<CourseVO, LevelVODownload> levelDownloads = new Dictionary<CourseVO, LevelVODownload>();
		private readonly Dictionary<UnitVO, UnitVODownload> unitDownloads = new Dictionary<UnitVO, UnitVODownload>();
		private readonly Dictionary<LessonVO, LessonVODownload> lessonDownloads = new Dictionary<LessonVO, LessonVODownload>();


		public LevelVODownload GetDownloadVO(CourseVO level)
		{
			if (!levelDownloads.ContainsKey(level))
			{
				levelDownloads.Add(level, new LevelVODownload(level));
			}

			return levelDownloads[level];
		}

		public UnitVODownload GetDownloadVO(UnitVO unit)
		{
			if (!unitDownloads.ContainsKey(unit))
			{
				unitDownloads.Add(unit, new UnitVODownload(unit));
			}

			return unitDownloads[unit];
		}

		public LessonVODownload GetDownloadVO(LessonVO lesson)
		{
			if (!lessonDownloads.ContainsKey(lesson))
			{
				lessonDownloads.Add(lesson, new LessonVODownload(lesson));
			}

			return lessonDownloads[lesson];
		}
	}
}
