/*
 * Collects a class's lessons in insertion order. AddLesson ignores a lesson the list already
 * contains, so each one appears once.
 */
using System.Collections.Generic;
using System.Linq;
using Api;
using Newtonsoft.Json.Linq;
using TORLAVAN.Model.Data.Users;
using UnityEngine;

namespace TORLAVAN.Model.Data.Content
{
    public sealed class ClassLessonGroupVO
    {
        public List<LessonVO> lessons { get; private set; }

        public ClassLessonGroupVO()
        {
            lessons = new List<LessonVO>();
        }

        public void AddLesson(LessonVO classLesson)
        {
            if (lessons.Contains(classLesson))
                return;

            lessons.Add(classLesson);
        }
    }
}
