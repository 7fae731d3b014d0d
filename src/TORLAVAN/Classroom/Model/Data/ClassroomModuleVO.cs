/*
 * Immutable pair of a lesson and the view type to return to, both fixed at construction in
 * readonly fields.
 */
using System;
using TORLAVAN.Model.Data.Content;

namespace TORLAVAN.Classroom.Model.Data
{
    public class ClassroomModuleVO
    {
        public readonly LessonVO lesson;
        public readonly Type returnToLocation;

        public ClassroomModuleVO(LessonVO lesson, Type returnToLocation)
        {
            this.lesson = lesson;
            this.returnToLocation = returnToLocation;
        }
    }
}
