/*
 * Content group for a class lesson. Its groupID combines the ID of the unit that contains the
 * lesson with a fixed text. Asset bundle collection is passed on to the lesson, and the tag lookup
 * returns null for every tag.
 */
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Model.Services;

namespace TORLAVAN.Model.Data
{
	/// <summary>Load data for a class lesson.</summary>
	public sealed class ClassLessonLoadVO : AbstractContentVO, IContentGroup
	{
		public readonly LessonVO lesson;

		public ClassLessonLoadVO(LessonVO lesson)
		{
			this.lesson = lesson;
		}

		public string groupID {
			get {
				return string.Format("ClassLesson:{0}:{1}", CourseProxy.instance.FindUnitForLesson(lesson).unitID, "no class room lesson id anymore");
			}
		}

		public void GetAssetBundles(AssetBundleList assets,bool isDownload) {
			lesson.GetAssetBundles(assets,isDownload);
		}

		public string GetAssetBundleForTag(string tag) {
			return null;
		}
	}
}
