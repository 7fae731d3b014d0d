/*
 * Download tracker for one lesson. Two trackers are equal when their lessons share a lessonID; the
 * hash comes from the lesson object itself.
 */
using TORLAVAN.Model.Data.Content;

namespace TORLAVAN.Model.Data
{
    public sealed class LessonDownloadVO : ContentGroupDownload
    {
        public readonly LessonVO lesson;

        public LessonDownloadVO(LessonVO lesson, bool isAutoDownload) : base(lesson, isAutoDownload)
        {
            this.lesson = lesson;
        }

        public override int GetHashCode()
        {
            return lesson.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var other = obj as LessonDownloadVO;
            return other != null && other.lesson.lessonID == lesson.lessonID;
        }
    }
}
