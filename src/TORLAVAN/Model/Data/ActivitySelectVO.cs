/*
 * Immutable pair of a lesson and the activity set within it that is in focus, both set once by the
 * constructor.
 */
using TORLAVAN.Model.Data.Content;

namespace TORLAVAN.Model.Data
{
    public sealed class ActivitySelectVO
    {
        public readonly ActivitySetVO focus;
        public readonly LessonVO lesson;

        public ActivitySelectVO(LessonVO lesson, ActivitySetVO focus)
        {
            this.lesson = lesson;
            this.focus = focus;
        }

    }
}
